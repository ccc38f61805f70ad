/*
 * Describes one dynamic property of a Chameleon for PropertyDescriptor consumers such as a
 * property grid. It is seeded from a SpecificationProperty and keeps three values: current,
 * initial and default. Each value is converted to PropertyType through DataHelper.VerifyValue on
 * every read and write. Changed compares current with initial, and IsDefaultValue compares current
 * with default. GetValue and SetValue act on the same-named property inside the Chameleon
 * component passed in, not on this instance. Equality, ordering and hashing depend only on Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;

namespace FendeVel.Platform.General
{
    public class ChameleonProperty : PropertyDescriptor,
        IComparable<ChameleonProperty>, IEquatable<ChameleonProperty>
    {
        #region Default values
        private const string DefaultCategory = "Misc";
        #endregion

        /// <summary>
        /// Cached attribute set, built on first read of Attributes and replaced by the
        /// AttributeArray setter.
        /// </summary>
        private AttributeCollection mAttributeCollection;

        private string mDisplayName;
        private string mDescription;
        private string mCategory;
        private bool mBrowsable;
        private bool mReadOnly;
        private Type mPropertyType;

        private object mValue;
        private object mDefaultValue;
        private object mInitialValue;

        private void _init()
        {
            mDisplayName = string.Empty;
            mDescription = string.Empty;
            mCategory = DefaultCategory;
            mBrowsable = true;
            mReadOnly = false;
            mPropertyType = typeof(string);

            mValue = null;
            mInitialValue = null;
            mDefaultValue = null;
            IsRequired = false;
        }

        /// <summary>
        /// Copies the display metadata and seeds current, initial and default from the
        /// specification's default, so a new property starts unchanged and at its default.
        /// Browsable and IsRequired are not taken from the specification and keep the values _init
        /// set.
        /// </summary>
        public void Assign(SpecificationProperty specProperty)
        {
            mDisplayName = specProperty.Label;
            mDescription = specProperty.Description;
            mCategory = specProperty.Category;
            mReadOnly = specProperty.ReadOnly;
            mPropertyType = specProperty.DataType;

            mValue = DataHelper.VerifyValue(PropertyType, specProperty.DefaultValue);
            mInitialValue = DataHelper.VerifyValue(PropertyType, specProperty.DefaultValue);
            mDefaultValue = DataHelper.VerifyValue(PropertyType, specProperty.DefaultValue);

        }

        public ChameleonProperty(SpecificationProperty specProperty)
            : base(specProperty.Name, new Attribute[0])
        {
            // _init runs first so that every field Assign leaves untouched still has a defined
            // starting value.
            _init();
            Assign(specProperty);
        }

        /// <summary>
        /// Compares the stored current and initial fields with DataHelper.Compare; any nonzero
        /// result counts as changed.
        /// </summary>
        public bool Changed { get { return DataHelper.Compare(mValue, mInitialValue) != 0; } }

        public void ResetValue()
        {
            // With a null default, the current value is left as it is. CanResetValue reports the
            // same condition.
            if (mDefaultValue != null)
            {
                mValue = mDefaultValue;
            }
        }

        #region Property overrides
        public override Type ComponentType
        {
            get { return typeof(Chameleon); }
        }

        public override string DisplayName
        {
            get { return mDisplayName; }
        }

        public override string Description
        {
            get { return mDescription; }
        }

        public override Type PropertyType
        {
            get { return mPropertyType; }
        }

        public override string Category
        {
            get { return mCategory; }
        }

        public override bool IsBrowsable
        {
            get { return mBrowsable; }
        }

        public override bool IsReadOnly
        {
            get { return mReadOnly; }
        }
        #endregion

        #region Public propoerties
        public bool IsRequired { get; set; }

        public object Value
        {
            // The value is converted on every read and write, so callers always see a value of the
            // declared type.
            get { return DataHelper.VerifyValue(PropertyType, mValue); }
            set { mValue = DataHelper.VerifyValue(PropertyType, value); }
        }

        public object InitialValue
        {
            get { return DataHelper.VerifyValue(PropertyType, mInitialValue); }
            set { mInitialValue = DataHelper.VerifyValue(PropertyType, value); }
        }

        public object DefaultValue
        {
            get { return DataHelper.VerifyValue(PropertyType, mDefaultValue); }
            set { mDefaultValue = DataHelper.VerifyValue(PropertyType, value); }
        }

        #endregion

        public string ToPropertyString()
        {
            // A null value is written as empty text, e.g. a property Width with no value gives
            // "Width=".
            return string.Format("{0}={1}", Name, (Value != null) ? Value : string.Empty);
        }

        public override string ToString()
        {
            // Current is read through Value, while initial and default are shown as their raw
            // stored fields.
            return string.Format("{0} Current: {1} Initial: {2} Default: {3}",
                Name,
                (Value == null) ? "null" : Value,
                (mInitialValue == null) ? "null" : mInitialValue,
                (mDefaultValue == null) ? "null" : mDefaultValue
                );
        }

        public bool IsDefaultValue
        {
            // ChamHelper.DropDefaults uses this to decide which config entries to remove.
            get { return DataHelper.Compare(mValue, mDefaultValue) == 0; }
        }

        #region PropertyDescriptor overrides
        protected override AttributeCollection CreateAttributeCollection()
        {
            // The attributes are built from the fields as they are now and then cached, so a later
            // Assign call does not change them.
            List<Attribute> list = new List<Attribute>();
            list.Add(new BrowsableAttribute(IsBrowsable));
            list.Add(new ReadOnlyAttribute(IsReadOnly));
            list.Add(new CategoryAttribute(Category));

            mAttributeCollection = new AttributeCollection(list.ToArray());
            return mAttributeCollection;
        }

        protected override void FillAttributes(IList attributeList)
        {
            foreach (Attribute a in this.Attributes)
            {
                attributeList.Add(a);
            }
        }

        public override AttributeCollection Attributes
        {
            get
            {
                // Built lazily on first read.
                if (mAttributeCollection == null)
                {
                    CreateAttributeCollection();
                }

                return mAttributeCollection;
            }
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                // A new array is copied from the cached collection on each read.
                Attribute[] attributes = new Attribute[Attributes.Count];
                int i = 0;
                foreach (Attribute a in Attributes)
                {
                    attributes[i++] = a;
                }

                return attributes;
            }
            set
            {
                mAttributeCollection = new AttributeCollection(value);
            }
        }

        public override bool CanResetValue(object component)
        {
            return mDefaultValue != null;
        }

        public override void ResetValue(object component)
        {
            ResetValue();
        }

        /// <summary>
        /// Reads from the same-named property held by the Chameleon passed in. A null value of a
        /// value type becomes a default instance, e.g. 0 for int. Any other kind of component
        /// yields null.
        /// </summary>
        public override object GetValue(object component)
        {
            object value = null;

            Chameleon chameleon = component as Chameleon;

            if (chameleon != null)
            {
                ChameleonProperty chamProp = chameleon.Properties[this.Name];

                if (chamProp != null)
                {
                    value = chamProp.Value;

                    if ((value == null) && (chamProp.PropertyType.IsValueType))
                    {
                        value = Activator.CreateInstance(chamProp.PropertyType);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Writes into the same-named property of the Chameleon passed in; any other component is
        /// ignored.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            Chameleon chameleon = component as Chameleon;

            if (chameleon != null)
            {
                ChameleonProperty chamProp = chameleon.Properties[this.Name];

                if (chamProp != null)
                {
                    chamProp.Value = value;
                }
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Always false, so designers treat the value as not needing serialization.
            return false;
        }
        #endregion

        #region Boolean operator support
        /// <summary>
        /// Every operator goes through Compare, which looks only at Name, so two properties with
        /// the same name are equal whatever their values.
        /// </summary>
        public static bool operator ==(ChameleonProperty i1, ChameleonProperty i2)
        {
            return Compare(i1, i2) == 0;
        }

        public static bool operator !=(ChameleonProperty i1, ChameleonProperty i2)
        {
            return Compare(i1, i2) != 0;
        }

        public static bool operator <(ChameleonProperty i1, ChameleonProperty i2)
        {
            return Compare(i1, i2) < 0;
        }

        public static bool operator <=(ChameleonProperty i1, ChameleonProperty i2)
        {
            return Compare(i1, i2) <= 0;
        }

        public static bool operator >(ChameleonProperty i1, ChameleonProperty i2)
        {
            return Compare(i1, i2) > 0;
        }

        public static bool operator >=(ChameleonProperty i1, ChameleonProperty i2)
        {
            return Compare(i1, i2) >= 0;
        }
        #endregion Boolean operator support

        #region IComparable implementation support
        public override bool Equals(object other)
        {
            return (other != null && other is ChameleonProperty) && (Compare(this, (ChameleonProperty)other) == 0);
        }

        public bool Equals(ChameleonProperty other)
        {
            return Compare(this, other) == 0;
        }

        public int CompareTo(ChameleonProperty other)
        {
            return Compare(this, other);
        }

        public override int GetHashCode()
        {
            // Hashes Name alone, which matches equality by name.
            int hash = 23;
            hash = (hash * 37) + Name.GetHashCode();

            return hash;
        }
        #endregion IComparable implementation support

        #region Instance compare support
        public static int Compare(ChameleonProperty i1, ChameleonProperty i2)
        {
            int result = 0;

            // cover reference (non-null) cases
            if (DataHelper.ReferenceCompare<ChameleonProperty>(i1, i2, out result))
            {
                return result;
            }

            // Reached only when DataHelper.ReferenceCompare could not settle the result from the
            // references. string.Compare here is case-sensitive and culture-aware.
            result = string.Compare(i1.Name, i2.Name);

            return result;
        }
        #endregion Instance compare support
    }
}
