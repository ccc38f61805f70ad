/*
 * Builds a named property set from a Specification and serves it to component-model consumers such
 * as a property grid. The constructor makes one ChameleonProperty per specified property and
 * stores it under its name. ToList then walks the stored values in sorted order and keeps those
 * the includer accepts. That one walk feeds both the changed-only list and the full descriptor
 * collection that GetProperties returns. GetPropertyOwner returns this same object for every
 * descriptor.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace FendeVel.Platform.General
{
    /// <summary>
    /// A property set made from a Specification: one ChameleonProperty per specified property,
    /// keyed by name. As its own type descriptor it shows those properties to a property grid.
    /// </summary>
    public class Chameleon : CustomTypeDescriptor
    {
        public Chameleon(Specification specification)
        {
            Specification = specification;
            Properties = new ValueSortedDictionary<string, ChameleonProperty>();

            // Assigning through the indexer does not throw on a duplicate name: a later property
            // with the same Name replaces the earlier one, leaving one entry.
            foreach (SpecificationProperty specProp in specification.Properties)
            {
                Properties[specProp.Name] = new ChameleonProperty(specProp);
            }
        }

        public Specification Specification { get; private set; }

        public ValueSortedDictionary<string, ChameleonProperty> Properties { get; private set; }

        public bool TryGetProperty(string name, out ChameleonProperty chamProp)
        {
            return Properties.TryGetValue(name, out chamProp);
        }

        /// <summary>
        /// The properties that includer keeps, in name order.
        /// </summary>
        public List<ChameleonProperty> ToList(IIncluder<ChameleonProperty> includer)
        {
            List<ChameleonProperty> list = new List<ChameleonProperty>();

            foreach (ChameleonProperty chamProp in Properties.SortedValues)
            {
                if (includer.Include(chamProp))
                {
                    list.Add(chamProp);
                }
            }

            return list;
        }

        public List<ChameleonProperty> ToChangedList()
        {
            return ToList(new ChameleonPropertyChangedIncluder());
        }

        #region CustomTypeDescriptor overrides
        public override PropertyDescriptorCollection GetProperties()
        {
            // Each ChameleonProperty goes into the collection as a PropertyDescriptor, in the same
            // order ToList produces.
            return new PropertyDescriptorCollection(ToList(new ChameleonPropertyAllIncluder()).ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
        {
            // The attribute filter is ignored, so every property is returned whatever attributes
            // are asked for.
            return GetProperties();
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion
    }
}
