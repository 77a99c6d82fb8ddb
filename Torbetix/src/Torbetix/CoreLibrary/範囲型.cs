/*
 * Represents an inclusive integer range that a foreach can walk and that the host runtime can turn
 * into a string or a boxed struct. Start and end can be set freely. The text form joins start and
 * end with "～", and equality tests and string conversion both go through that text.
 */
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 整数の範囲を表現する型です。
    /// for文やforeach文で利用できます。
    /// プリンシパルの「配列」と「foreach文」との関係のように、「範囲型」は「foreach文」で利用でき、
    /// 指定した範囲内の整数値をイテレート（反復）します。
    /// 範囲型は開始値から終了値までを許容するので、降順の場合でも問題なくイテレートできます（実装上、OutOfRangeを起こさない）。
    /// 「範囲型」は IEnumerable インターフェイスを継承しており、
    /// ここで明示的に宣言しているわけではありませんが、LINQメソッドでフィルタリング、コレクション化などさまざまな操作ができます。
    /// </summary>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/range.htm")]
    public struct 範囲型 : IProduireValue, IPConvertable, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IEnumerable<int>
    {
        int begin;
        int end;

        public 範囲型(int begin, int end)
        {
            this.begin = begin;
            this.end = end;
        }

        [設定項目]
        public int 開始値
        {
            get => begin;
            set => begin = value;
        }

        [設定項目]
        public int 終了値
        {
            get => end;
            set => end = value;
        }

        [設定項目]
        public string 内容
        {
            get => begin + "～" + end;
            // Assignments are ignored; the text is always rebuilt from start and end.
            set { }
        }

        public bool ToManagedValue(Type managedType, out object result)
        {

            // A null target type still counts as success, with a null result.
            if (managedType == null)
                result = null;
            else if (managedType == WKTypes.String)
                result = 内容;
            else if (managedType.IsAssignableFrom(GetType()))
                result = this;
            else
            {
                result = null;
                return false;
            }
            return true;
        }

        bool IPComparable.Compare(IPValueType c, OperatorTypes d)
        {
            if (d == OperatorTypes.Equal) return c.内容 == 内容;
            // Every operator other than Equal is treated as not-equal, so the same text, such as
            // "1～5", compares equal.
            return c.内容 != 内容;
        }

        public PPrimitiveType PrimitiveType => PPrimitiveType.Struct;

        public PType ProduireType => RangeProduireType;

        public IEnumerator<int> GetEnumerator()
        {
            List<int> list = new List<int>();

            int begin = this.begin;
            int end = this.end;

            // Equal bounds fall to the else branch and yield that one value.
            if (end > begin)
                for (int i = begin; i <= end; i++)
                    list.Add(i);
            else
            {
                // A reversed range still yields ascending values, so 5 to 2 gives 2, 3, 4, 5.
                for (int i = end; i <= begin; i++)
                    list.Add(i);

            }

            // The whole list is built first, so a very wide range allocates every value up front.
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        static readonly PType RangeProduireType = PluginManager.GetProduireType(typeof(範囲型));
    }
}
