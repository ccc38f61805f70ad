using System;
using System.Collections.Generic;

namespace FendeVel.Platform.General
{
    /// <summary>
    /// A Dictionary that can also return its values in sorted order, using an optional
    /// SortComparer. Keys, lookup and key equality behave as in the base Dictionary.
    /// </summary>
    public class ValueSortedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public ValueSortedDictionary()
            : base()
        {
        }

        public ValueSortedDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        public ValueSortedDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        public ValueSortedDictionary(int capacity)
            : base(capacity)
        {
        }

        public ValueSortedDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
            : base(dictionary, comparer)
        {
        }

        public ValueSortedDictionary(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer)
        {
        }

        /// <summary>
        /// Serialization constructor, passed straight to Dictionary's.
        /// </summary>
        public ValueSortedDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #region Additional constructors to support IComparer
        /// <summary>
        /// The constructors that take a sort comparer use the default key equality comparer.
        /// </summary>
        public ValueSortedDictionary(IComparer<TValue> sortComparer)
        {
            SortComparer = sortComparer;
        }

        public ValueSortedDictionary(IDictionary<TKey, TValue> dictionary, IComparer<TValue> sortComparer)
            : base(dictionary)
        {
            SortComparer = sortComparer;
        }

        public ValueSortedDictionary(int capacity, IComparer<TValue> sortComparer)
            : base(capacity)
        {
            SortComparer = sortComparer;
        }
        #endregion Additional constructors to support IComparer

        public IComparer<TValue> SortComparer { get; set; }

        public ICollection<TValue> SortedValues
        {
            get
            {
                // Builds and sorts a new list on every read, so changes to that list never reach
                // the dictionary. With no SortComparer, List.Sort uses TValue's default comparer
                // and throws InvalidOperationException if TValue cannot be compared. The sort is
                // not stable, so equal values may come out in any order.
                List<TValue> values = new List<TValue>();
                foreach (KeyValuePair<TKey, TValue> pair in this)
                {
                    values.Add(pair.Value);
                }

                if (SortComparer == null)
                {
                    values.Sort();
                }
                else
                {
                    values.Sort(SortComparer);
                }

                return values;
            }
        }
    }
}
