/*
 * Fixed-size table with one slot per PhraseTypes member, where each slot is found by casting the
 * enum value to int.
 */
using System;

namespace Torbetix
{
    public class DelegateList<T>
    {
        readonly T[] list;

        public DelegateList()
        {
            // Sizing the array by the number of enum names assumes the members run from 0 to n-1;
            // a member with a larger value would index past the end.
            list = new T[Enum.GetNames(typeof(PhraseTypes)).Length];
        }

        public T this[PhraseTypes index]
        {
            get
            {
                return list[(int)index];
            }
            set
            {
                list[(int)index] = value;
            }
        }

        public void Add(PhraseTypes phraseType, T value)
        {
            list[(int)phraseType] = value;
        }

        public bool TryGetValue(PhraseTypes phraseType, out T item)
        {
            item = list[(int)phraseType];
            // An unassigned slot, or one set to null, reports false. For a non-nullable value type
            // T, the null comparison is always true.
            return item != null;
        }
    }
}
