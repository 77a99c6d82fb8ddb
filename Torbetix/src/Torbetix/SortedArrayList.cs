/*
 * List wrapper whose Add and AddRange place each item at a position found by binary search with
 * Comparer<T>.Default, keeping ascending order as long as only these two methods add items. Insert
 * and the indexer setter write at the given position without checking order, which can break the
 * ordering the search depends on. All other members pass straight through to the inner List<T>.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torbetix
{
    /// <summary>
    /// 挿入する際にソートされるリストを表します。
    /// </summary>
    public class SortedArrayList<T> : IList<T>
    {
        readonly List<T> list = new List<T>();

        #region IList<T> メンバ

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                list[index] = value;
            }
        }
        #endregion

        #region ICollection<T> メンバ

        public void Add(T index)
        {
            int i = searchInsertIndex(index);
            list.Insert(i, index);
        }

        public void AddRange(IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Returns the index of an equal item if the search meets one, otherwise the first position
        /// holding a greater item. For example, inserting 4 into [1,3,5]: middle 1 holds 3, which
        /// is less, so low becomes 2; middle 2 holds 5, which is greater, so high becomes 1; the
        /// result is 2, giving [1,3,4,5].
        /// </summary>
        int searchInsertIndex(T index)
        {
            int low = 0;
            // An empty list gives high = -1, so the loop is skipped and index 0 is returned.
            int high = low + list.Count - 1;

            while (low <= high)
            {
                var middle = getMiddle(low, high);
                // Comparer<T>.Default throws when comparing non-null objects whose type implements
                // neither IComparable<T> nor IComparable.
                var c = Comparer<T>.Default.Compare(list[middle], index);

                if (c == 0)
                {
                    // Among equal items, the new one goes wherever the search first lands, so
                    // insertion order among equals is not kept.
                    return middle;
                }
                else if (c < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return low;
        }

        static int getMiddle(int low, int high)
        {
            // Adds half the gap to low instead of computing (low + high) / 2, so the sum cannot
            // overflow int.
            return low + ((high - low) >> 1);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int Count => list.Count;

        public bool IsReadOnly => false;

        public bool Remove(T item)
        {
            return list.Remove(item);
        }

        #endregion

        #region IEnumerable<T> メンバ

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IEnumerable メンバ

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }


        #endregion
    }
}
