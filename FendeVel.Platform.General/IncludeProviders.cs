/*
 * Selection and ordering rules for ChameleonProperty collections. Two includers choose which
 * properties to keep, either all of them or only changed ones. Two comparers sort by category then
 * display name, or by display name alone, after DataHelper.ReferenceCompare has settled any
 * reference-only case.
 */
using System.Collections.Generic;

namespace FendeVel.Platform.General
{
    #region IIncluderProvider implementations for Chameleon classes
    public class ChameleonPropertyAllIncluder : IIncluder<ChameleonProperty>
    {
        public bool Include(ChameleonProperty chamProp)
        {
            return true;
        }
    }

    public class ChameleonPropertyChangedIncluder : IIncluder<ChameleonProperty>
    {
        public bool Include(ChameleonProperty chamProp)
        {
            // Changed is true when the current value differs from the initial one.
            return chamProp.Changed;
        }
    }
    #endregion IIncluderProvider implementations for Chameleon classes

    #region IComparer implementations for Chameleon classes
    public class ChameleonPropertyCategoryComparer : IComparer<ChameleonProperty>
    {
        #region IComparer<ChameleonProperty> Members
        public int Compare(ChameleonProperty x, ChameleonProperty y)
        {
            // cover reference (non-null) cases
            int result;
            if (DataHelper.ReferenceCompare<ChameleonProperty>(x, y, out result))
            {
                return result;
            }

            // Display name only breaks ties, e.g. two "Misc" properties are ordered by their
            // display names.
            result = string.Compare(x.Category, y.Category);
            if (result == 0)
            {
                result = string.Compare(x.DisplayName, y.DisplayName);
            }

            return result;
        }
        #endregion
    }

    public class ChameleonPropertyDisplayNameComparer : IComparer<ChameleonProperty>
    {
        #region IComparer<ChameleonProperty> Members
        public int Compare(ChameleonProperty x, ChameleonProperty y)
        {
            // cover reference (non-null) cases
            int result;
            if (DataHelper.ReferenceCompare<ChameleonProperty>(x, y, out result))
            {
                return result;
            }

            // string.Compare here is culture-aware and case-sensitive.
            result = string.Compare(x.DisplayName, y.DisplayName);

            return result;
        }
        #endregion
    }
    #endregion IComparer implementations for Chameleon classes    
}
