/*
 * Describes one configurable property for XML storage: name, label, category, flags, notes,
 * allowed-values text, type and default value. The serializer ignores the type and default
 * directly and carries them as strings through DataTypeString and DefaultValueAsString. The
 * default and current values are converted to DataType by DataHelper.VerifyValue on every read and
 * write.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace FendeVel.Platform.General
{
    [XmlRootAttribute("PropertySpec", Namespace=@"", IsNullable=false)]
    public class SpecificationProperty
    {
        #region Default values
        private const string DefaultName = "new";
        private const string DefaultLabel = "label";
        private const string DefaultCategory = "Misc";
        #endregion

        #region Private fields
        private string mName;
        private object mDefaultValue;
        private object mCurrentValue;
        #endregion

        #region Contructors and initilization
        private void _init()
        {
            Name = DefaultName;
            Label = DefaultLabel;
            Category = DefaultCategory;
            Description = string.Empty;
            Notes = string.Empty;
            ReadOnly = false;
            Required = false;
            Values = string.Empty;

            // Name was just set to "new", so this yields typeof(string).
            DataType = Name.GetType();
            mDefaultValue = null;
            mCurrentValue = null;
        }

        public SpecificationProperty()
        {
            _init();
        }
        #endregion

        #region Public properties
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                // Trims on assignment, e.g. " width " is stored as "width".
                mName = value.Trim();
            }
        }

        public string Label { get; set; }

        public string Category { get; set; }

        public bool ReadOnly { get; set; }
        public bool Required { get; set; }

        public string Description { get; set; }

        public string Notes { get; set; }

        public string DataTypeString
        {
            get
            {
                // Writes the full type name, e.g. "System.Int32". Type.GetType returns null for a
                // name it cannot resolve.
                return DataType.ToString();
            }
            set
            {
                DataType = Type.GetType(value);
            }
        }

        public string DefaultValueAsString
        {
            get
            {
                return DefaultValue.ToString();
            }
            set
            {
                // The string goes through DefaultValue, so it is converted to DataType.
                // DataTypeString is declared earlier, so XML written in declaration order restores
                // the type before the default.
                DefaultValue = value;
            }
        }

        public string Values { get; set; }
        #endregion

        #region Public properties (hidden from xml serialization
        [XmlIgnore]
        public Type DataType { get; set; }

        [XmlIgnore]
        public object DefaultValue
        {
            get
            {
                return DataHelper.VerifyValue(DataType, mDefaultValue);
            }
            set
            {
                mDefaultValue = DataHelper.VerifyValue(DataType, value);
            }
        }

        [XmlIgnore]
        public object CurrentValue
        {
            get
            {
                return DataHelper.VerifyValue(DataType, mCurrentValue);
            }
            set
            {
                mCurrentValue = DataHelper.VerifyValue(DataType, value);
            }
        }
        #endregion

        #region Public methods
        public int CompareValueTo(object compareValue)
        {
            // Both compare methods use DataHelper.Compare on the stored value after it has been
            // converted to DataType.
            return DataHelper.Compare(CurrentValue, compareValue);
        }

        public int CompareDefaultValueTo(object compareValue)
        {
            return DataHelper.Compare(DefaultValue, compareValue);
        }

        public override string ToString()
        {
            return string.Format("Name={0}: Label={1}", Name, Label);
        }
        #endregion
    }
}
