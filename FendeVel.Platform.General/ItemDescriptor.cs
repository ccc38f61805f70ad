/*
 * A general item record with id, parent id, type id, sequence, code, name, description and a
 * numeric value. Equals, CompareTo and all six operators go through Compare, which orders by ID,
 * then Code, then Name. GetHashCode uses ID alone, which stays consistent because equal items
 * share an ID.
 */
using System;

namespace FendeVel.Platform.General
{
    public class ItemDescriptor : IComparable<ItemDescriptor>, IEquatable<ItemDescriptor>
    {
        #region Contructors and initilization
        public ItemDescriptor()
        {
            _init();
        }

        public ItemDescriptor(string code)
        {
            _init();
            // Name starts out equal to code.
            Code = code;
            Name = code;
        }

        public ItemDescriptor(ItemDescriptor item)
        {
            // Copies through _assign without calling _init. TypeID is not among the copied fields,
            // so it keeps its default of 0.
            _assign(item);
        }

        public ItemDescriptor(string code, string name)
        {
            _init();
            Code = code;
            Name = name;
        }

        public ItemDescriptor(string code, string name, string description)
        {
            _init();
            Code = code;
            Name = name;
            Description = description;
        }

        private void _assign(ItemDescriptor item)
        {
            ID = item.ID;
            ParentID = item.ParentID;
            Sequence = item.Sequence;
            Code = item.Code;
            Name = item.Name;
            Description = item.Description;
            Value = item.Value;
        }

        private void _init()
        {
            // Sequence -1 and Value 0 are the reset values. TypeID is not reset here, so Init
            // leaves it as it was.
            ID = 0;
            ParentID = 0;
            Sequence = -1;
            Code = string.Empty;
            Name = string.Empty;
            Description = string.Empty;
            Value = 0d;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Outside the class, only SetID changes ID, and both Compare and GetHashCode depend on it.
        /// </summary>
        public int ID { get; private set; }

        public int TypeID { get; set; }

        public int ParentID { get; set; }

        public int Sequence { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double Value { get; set; }
        #endregion

        #region Class Methods
        public virtual void Init()
        {
            _init();
        }

        public virtual void Assign(ItemDescriptor item)
        {
            // Copies every field _assign lists; TypeID keeps its current value.
            _assign(item);
        }

        public void SetID(int id)
        {
            ID = id;
        }

        public override string ToString()
        {
            return Code + ": " + Name;
        }

        public string NameDescription()
        {
            return Name + ": " + Description;
        }
        #endregion

        #region Boolean operator support
        public static bool operator ==(ItemDescriptor i1, ItemDescriptor i2)
        {
            return Compare(i1, i2) == 0;
        }

        public static bool operator !=(ItemDescriptor i1, ItemDescriptor i2)
        {
            return Compare(i1, i2) != 0;
        }

        public static bool operator <(ItemDescriptor i1, ItemDescriptor i2)
        {
            return Compare(i1, i2) < 0;
        }

        public static bool operator <=(ItemDescriptor i1, ItemDescriptor i2)
        {
            return Compare(i1, i2) <= 0;
        }

        public static bool operator >(ItemDescriptor i1, ItemDescriptor i2)
        {
            return Compare(i1, i2) > 0;
        }

        public static bool operator >=(ItemDescriptor i1, ItemDescriptor i2)
        {
            return Compare(i1, i2) >= 0;
        }
        #endregion Boolean operator support

        #region IComparable implementation support
        public override bool Equals(object other)
        {
            return (other != null && other is ItemDescriptor) && (Compare(this, (ItemDescriptor)other) == 0);
        }

        public bool Equals(ItemDescriptor other)
        {
            return Compare(this, other) == 0;
        }

        public int CompareTo(ItemDescriptor other)
        {
            return Compare(this, other);
        }

        public override int GetHashCode()
        {
            int hash = 23;
            // Changing ID through SetID changes the hash, so an item should not get a new ID while
            // it is stored in a hash set or dictionary.
            hash = (hash * 37) + ID;

            return hash;
        }
        #endregion IComparable implementation support

        #region Instance compare support
        public static int Compare(ItemDescriptor i1, ItemDescriptor i2)
        {
            int result = 0;

            // cover reference (non-null) cases
            if (DataHelper.ReferenceCompare<ItemDescriptor>(i1, i2, out result))
            {
                return result;
            }

            // No field other than ID, Code and Name affects the result. E.g. two items with ID 0
            // and codes "A" and "B" compare negative, whatever their names. Code and Name use
            // culture-aware, case-sensitive string.Compare.
            result = i1.ID.CompareTo(i2.ID);
            if (result == 0)
            {
                result = string.Compare(i1.Code, i2.Code);
            }
            if (result == 0)
            {
                result = string.Compare(i1.Name, i2.Name);
            }

            return result;
        }
        #endregion Instance compare support
    }
}
