/*
 * Holds a value and its initial value, both converted to DataType through DataHelper.VerifyValue
 * on every read and write. Instances are equated and ordered by their current Value. DataType is
 * taken from the argument, from a given Type, or is string with empty values by default.
 */
using System;
using System.Xml.Serialization;

namespace FendeVel.Platform.General
{
    class CoObject : IComparable<CoObject>, IEquatable<CoObject>
    {
        private object mValue;
        private object mInitialValue;

        private void _init()
        {
            // Empty strings match the string DataType set below.
            mValue = string.Empty;
            mInitialValue = string.Empty;

            DataType = typeof(string);
        }

        private void Assign(object obj)
        {
            // DataType is the runtime type of obj, so obj must not be null. The fields are stored
            // directly, without going through VerifyValue.
            DataType = obj.GetType();
            mValue = obj;
            mInitialValue = obj;
        }

        public CoObject()
        {
            _init();
        }

        public CoObject(object obj)
        {
            Assign(obj);
        }

        /// <summary>
        /// DataType is the given type, so Value's setter verifies obj into it.
        /// </summary>
        public CoObject(Type t, object obj)
        {
            DataType = t;
            Value = obj;
            InitialValue = obj;
        }

        [XmlIgnore]
        public Type DataType { get; private set; }

        [XmlIgnore]
        public object Value
        {
            get { return DataHelper.VerifyValue(DataType, mValue); }
            set { mValue = DataHelper.VerifyValue(DataType, value); }
        }

        public object InitialValue
        {
            get { return DataHelper.VerifyValue(DataType, mInitialValue); }
            set { mInitialValue = DataHelper.VerifyValue(DataType, value); }
        }

        #region Boolean operator support
        /// <summary>
        /// The operators compare current Values, so two instances holding equal values are equal
        /// even when their initial values differ.
        /// </summary>
        public static bool operator ==(CoObject i1, CoObject i2)
        {
            return Compare(i1, i2) == 0;
        }

        public static bool operator !=(CoObject i1, CoObject i2)
        {
            return Compare(i1, i2) != 0;
        }

        public static bool operator <(CoObject i1, CoObject i2)
        {
            return Compare(i1, i2) < 0;
        }

        public static bool operator <=(CoObject i1, CoObject i2)
        {
            return Compare(i1, i2) <= 0;
        }

        public static bool operator >(CoObject i1, CoObject i2)
        {
            return Compare(i1, i2) > 0;
        }

        public static bool operator >=(CoObject i1, CoObject i2)
        {
            return Compare(i1, i2) >= 0;
        }
        #endregion Boolean operator support

        #region IComparable implementation support
        public override bool Equals(object other)
        {
            return (other != null && other is CoObject) && (Compare(this, (CoObject)other) == 0);
        }

        public bool Equals(CoObject other)
        {
            return Compare(this, other) == 0;
        }

        public int CompareTo(CoObject other)
        {
            return Compare(this, other);
        }

        public override int GetHashCode()
        {
            // Every instance hashes to 23. This keeps the hash consistent with value-based
            // equality, but hash sets and dictionaries put all instances in one bucket.
            return 23;
        }
        #endregion IComparable implementation support

        #region Instance compare support
        /// <summary>
        /// A null argument sorts first, as in DataHelper.Compare, so comparing with null, including
        /// through the operators, gives not equal.
        /// </summary>
        public static int Compare(CoObject i1, CoObject i2)
        {
            if (i1 is null || i2 is null)
                return DataHelper.Compare(i1, i2);
            return DataHelper.Compare(i1.Value, i2.Value);
        }
        #endregion Instance compare support
    }
}
