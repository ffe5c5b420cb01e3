/*
 * Acts as a sparse array keyed by any int index: only assigned slots are kept, in a
 * SortedDictionary, and reading an unset slot returns the constructor's default instead of
 * throwing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melretro.SQLsafe.Common.Helpers
{
    public sealed class SmartArray<T> : IEnumerable<T>
    {
        private readonly SortedDictionary<int, T> list;
        private readonly T defaultValue;

        public SmartArray() : this(default(T))
        {
        }

        public SmartArray(T defaultValue)
        {
            list = new SortedDictionary<int, T>();
            this.defaultValue = defaultValue;
        }

        public T this[int index]
        {
            get
            {
                T result;

                return list.TryGetValue(index, out result) ? result : defaultValue;
            }
            set
            {
                list[index] = value;
            }
        }

        public void Remove(int index)
        {
            list.Remove(index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Yields only stored values, in ascending index order, so unset slots are skipped
            // rather than returned as the default.
            return list.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.Values.GetEnumerator();
        }
    }
}
