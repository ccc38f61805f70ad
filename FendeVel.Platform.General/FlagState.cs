/*
 * Keeps up to 32 on/off flags in one uint and offers set, clear, toggle and test operations on bit
 * masks, with the number also readable as text for XmlSerializer through State. The generic
 * subclass accepts flags as any IConvertible, usually an enum, turns them into a uint with
 * Convert.ToUInt32, and prints the names of the enum values that are set. Equality compares the
 * numeric value, and implicit conversions let a uint or a T stand where a FlagState is expected.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text;

namespace FendeVel.Platform.General
{
    public class FlagState
        : IEquatable<FlagState>
    {
        public FlagState()
        {
        }

        public FlagState(uint flags)
        {
            m_state = flags;
        }

        uint m_state = 0;

        public uint Value { get { return m_state; } set { m_state = value; } }

        [XmlText]
        public string State
        {
            get { return Value.ToString(); }
            set
            {
                long val;
                // Read wide, so the high-bit states the getter writes read back from XML; negative
                // numbers wrap, e.g. "-1" gives all 32 bits.
                if (Int64.TryParse(value, out val))
                {
                    Value = (uint)val;
                }
            }
        }

        public void Clear()
        {
            m_state = 0;
        }
        public void Clear(uint flags)
        {
            Set(flags, false);
        }

        /// <summary>
        /// Clearing and then inverting sets all 32 bits, giving 0xFFFFFFFF.
        /// </summary>
        public void SetAll()
        {
            Clear();
            ToggleAll();
        }

        public void Set(uint flags)
        {
            Set(flags, true);
        }
        /// <summary>
        /// A zero mask with set true clears every flag, and with set false does nothing; e.g. state
        /// 6 with Set(2, false) becomes 4.
        /// </summary>
        public void Set(uint flags, bool set)
        {
            if (flags > 0)
            {
                if (set)
                {
                    m_state |= flags;
                }
                else
                {
                    //clear
                    m_state &= ~flags;
                }
            }
            else
            {
                if (set)
                {
                    //would set all, so make it zero
                    m_state = 0;
                }
            }
        }
        public void ToggleAll()
        {
            m_state = ~m_state;
        }
        /// <summary>
        /// The net effect is an exclusive or: bits present in both are cleared and the rest of the
        /// mask is set, e.g. state 1100 toggled by 1010 gives 0110 in binary.
        /// </summary>
        public void Toggle(uint bitsToToggle)
        {
            uint common = m_state & bitsToToggle;
            m_state = m_state & (~common);
            m_state |= (bitsToToggle & (~(bitsToToggle & common)));
        }

        /// <summary>
        /// True only when every bit of flags is set, e.g. state 6 gives true for 2 and false for 3;
        /// a zero mask asks whether no flag is set at all.
        /// </summary>
        public bool IsSet(uint flags)
        {
            if (flags > 0)
            {
                return (m_state & flags) == flags;
            }

            //if 0 comapre - only good if state = 0
            return m_state == 0;
        }

        public bool AreAnySet(uint flags)
        {
            // A zero mask always gives false.
            return ((m_state & flags) != 0);
        }

        public bool IsEmpty()
        {
            return m_state == 0;
        }

        public bool Equals(FlagState state)
        {
            return state != null && this.Value == state.Value;
        }

        /// <summary>
        /// One constant for all instances keeps equal values, which share the same Value, hashing
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public override bool Equals(object obj)
        {
            bool res = false;
            if (obj != null)
            {
                try
                {
                    // Compares a FlagState by its Value, and anything else Convert.ToUInt32
                    // accepts, so FlagState equals the uint 5.
                    res = (obj is FlagState) ? Equals((FlagState)obj) : (Value == Convert.ToUInt32(obj));
                }
                catch (Exception) { }
            }
            return res;
        }
        /// <summary>
        /// Counts set bits by shifting right until nothing remains, e.g. 11, binary 1011, gives 3.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                uint curr = m_state;

                while (curr > 0)
                {
                    if ((curr & 1) > 0)
                    {
                        ++count;
                    }
                    curr >>= 1;
                }
                return count;
            }
        }
        public override string ToString()
        {
            return String.Format("{0}", m_state);
        }

        #region C#
        public static implicit operator FlagState(uint flags)
        {
            return new FlagState(flags);
        }
        #endregion
    }


    public class FlagState<T>
        : FlagState
        where T : IConvertible
    {
        public FlagState()
        { }

        public FlagState(T flags)
            :base(Val(flags))
        { }

        public FlagState(uint flags)
            : base(flags)
        {
        }


        public void Clear(T flags)
        {
            base.Clear(Val(flags));
        }

        public void Toggle(T bitsToToggle)
        {
            base.Toggle(Val(bitsToToggle));
        }

        public void Set(T flags)
        {
            base.Set(Val(flags), true);
        }
        public void Set(T flags, bool set)
        {
            base.Set(Val(flags), set);
        }


        public bool IsSet(T flags)
        {
            return base.IsSet(Val(flags));
        }

        public bool AreAnySet(T flags)
        {
            return AreAnySet(Val(flags));
        }

        /// <summary>
        /// Lists the names of enum values whose bits are all set, comma-joined in the order
        /// Enum.GetNames returns them and limited to the first 32 names. E.g. with A=1, B=2, C=4
        /// and state 5 the result is 'A,C'. A name with value 0 appears only when the state is
        /// zero.
        /// </summary>
        public override string ToString()
        {
            string[] names = Enum.GetNames(typeof(T));
            uint[] values = (uint[])Enum.GetValues(typeof(T));

            StringBuilder sb = new StringBuilder();
            int count = names.Length > 32 ? 32 : names.Length;

            for (int i = 0; i < count; ++i)
            {
                if (base.IsSet(values[i]))
                {
                    if (sb.Length > 0)
                        sb.Append(",");
                    sb.Append(names[i]);
                }
            }
            return sb.ToString();
        }

        #region Utility
        /// <summary>
        /// Convert.ToUInt32 throws OverflowException for negative values or values above the uint
        /// range.
        /// </summary>
        static uint Val(T flags)
        {
            return Convert.ToUInt32(flags);
        }
        #endregion

        #region C#
        public static implicit operator FlagState<T>(T flags)
        {
            return new FlagState<T>(flags);
        }
        public static implicit operator FlagState<T>(uint flags)
        {
            return new FlagState<T>(flags);
        }
        #endregion
    }
}
