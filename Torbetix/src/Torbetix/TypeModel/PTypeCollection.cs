/*
 * A dictionary of script types keyed by their Name. The add methods differ only in how they treat
 * a duplicate name: Add throws, AddOrSet replaces, and Register keeps the existing type.
 */
using System.Collections.Generic;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 名前から型を引ける型の一覧
    /// </summary>
    public class PTypeCollection : Dictionary<string, PType>
    {
        /// <summary>
        /// 型を追加します。同じ名前の型があれば例外になります。
        /// </summary>
        public void Add(PType type)
        {
            Add(type.Name, type);
        }

        /// <summary>
        /// 型を追加します。同じ名前の型があれば置き換えます。
        /// </summary>
        public void AddOrSet(PType type)
        {
            this[type.Name] = type;
        }

        /// <summary>
        /// 型を登録します。同じ名前の型がすでにあれば登録しません。
        /// </summary>
        public void Register(PType type)
        {
            if (!ContainsKey(type.Name))
            {
                Add(type.Name, type);
            }
        }

        /// <summary>
        /// 型を削除します。
        /// </summary>
        public bool Remove(PType type)
        {
            PType current;
            // Removes the entry only when it is this exact instance, so removing a stale type
            // leaves a newer type of the same name in place.
            if (TryGetValue(type.Name, out current) && current == type)
            {
                return Remove(type.Name);
            }
            return false;
        }

        /// <summary>
        /// 型の一覧を返します。
        /// </summary>
        public PType[] GetList()
        {
            // Returns a snapshot array that later changes to the collection do not affect.
            var list = new PType[Count];
            Values.CopyTo(list, 0);
            return list;
        }
    }
}
