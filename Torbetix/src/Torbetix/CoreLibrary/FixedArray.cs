/*
 * Implements a fixed-length, 1-based array over a plain T[] whose size is set when it is created.
 * Unlike the list-backed array, reads and writes outside 1..個数 throw instead of returning defaults
 * or growing. Among the members here, only SetFromArray changes the length, by replacing the
 * backing array. Sorting works in place on rawArray with Array.Sort. Conversion and bulk loads
 * move each element through GetPItem and SetPItem, so element conversion happens in one place.
 */
namespace Torbetix.CoreLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Parsing;
    using Torbetix.TypeModel;

    /// <summary>
    /// 固定長配列の基底クラスです。
    /// </summary>
    /// <typeparam name="T">格納する値の型</typeparam>
    public class 固定長配列<T> : 配列形<T>, IEnumerable
    {
        /// <summary>
        /// Backing array whose length is the element count; the T[] constructor stores the caller's
        /// array without copying it.
        /// </summary>
        protected T[] rawArray;

        private int inspectDepth;

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 固定長配列(int length)
        {
            // Every slot starts at default(T).
            this.rawArray = new T[length];
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 固定長配列(T[] arrayData)
        {
            this.rawArray = arrayData;
        }

        /// <summary>
        /// With no element type, an IProduireValue-based 固定長配列 of length len is made. Otherwise the
        /// managed type's constructor taking one int is invoked through Activator.CreateInstance.
        /// </summary>
        internal static 配列形 CreateSized(PTypeArray array, int len)
        {
            配列形 result;

            if (array.ElementPType == null)
            {
                result = new 固定長配列(len);
            }
            else
            {
                result = (配列形)Activator.CreateInstance(array.ManagedType, len);
            }
            return result;
        }

        #region メソッドの項目

        /// <summary>
        /// 配列の要素を適当に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("適当に")]
        [並べ替える動詞()]
        public override void 適当に並べ替える()
        {
            Array.Sort(this.rawArray, new RandomOrderComparer<T>());
        }

        /// <summary>
        /// 配列の要素を並べ替えます。
        /// </summary>
        [自分を()]
        [並べ替える動詞()]
        public void 並べ替える([で()]PDelegate 比較手順, IScope scope)
        {
            Array.Sort(this.rawArray, new QualetroCustomComparer<T>(比較手順, scope));
        }

        /// <summary>
        /// 配列を小さい順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("小さい順に")]
        [並べ替える動詞()]
        public override void 小さい順に並べ替える()
        {
            // Text and untyped elements are ordered by numeric value: they are converted to
            // double, sorted and written back position by position through SetFromTypedArray.
            if (typeof(T) == WKTypes.String || typeof(T) == WKTypes.IProduireValue)
            {
                var sources = this.ToTypedArray<double>();

                Array.Sort(sources);
                this.SetFromTypedArray(sources);
                return;
            }
            // Other element types sort in place with the default comparer of T.
            Array.Sort(this.rawArray);
        }

        /// <summary>
        /// 配列を昇順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("昇順に")]
        [並べ替える動詞()]
        public override void 昇順に並べ替える()
        {
            Array.Sort(this.rawArray);
        }

        /// <summary>
        /// 配列を降順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("降順に")]
        [並べ替える動詞()]
        public override void 降順に並べ替える()
        {
            Array.Sort(this.rawArray, ReverseComparer<T>.Instance);
        }

        #endregion

        #region 設定項目

        /// <summary>
        /// 配列の要素数を取得します。
        /// </summary>
        [設定項目]
        public override int 個数
        {
            get { return this.rawArray.Length; }
        }

        /// <summary>
        /// 配列と同じ値を保持する新規配列を取得します。
        /// </summary>
        [設定項目]
        public override 配列形<T> クローン
        {
            // Array.Clone makes a shallow copy: the new array has its own slots but shares the
            // element objects.
            get { return new 固定長配列<T>((T[])this.rawArray.Clone()); }
        }

        #endregion

        /// <summary>
        /// 指定した添字の値を取得または設定します。
        /// </summary>
        /// <param name="index1">取得または設定する値を示す添字(1から始まる)</param>
        [設定項目]
        public override T this[int index1]
        {
            get
            {
                // Strict bounds: any position outside 1..Length throws, including reads past the
                // end.
                if (index1 < 1 || rawArray.Length < index1)
                {
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index1, (object)this.個数);
                }
                index1--;
                return rawArray[index1];
            }

            set
            {
                // An ICloneable value is cloned before the bounds check and CastValue, so the
                // stored element is independent of the assigned object.
                if (value is ICloneable)
                {
                    value = (T)((ICloneable)value).Clone();
                }

                if (index1 < 1 || rawArray.Length < index1)
                {
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index1, (object)this.個数);
                }
                index1--;
                this.CastValue(ref value);
                rawArray[index1] = value;
            }
        }

        /// <summary>
        /// 指定した添字の値を取得または設定します。
        /// </summary>
        [設定項目]
        public override T this[long index1]
        {
            get
            {
                if (index1 < 1 || rawArray.Length < index1)
                {
                    // On an empty array, every position reports 値未設定 rather than an index error.
                    if (this.個数 == 0)
                    {
                        throw new ProduireException((int)PErrors.値未設定, new object[0]);
                    }
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index1, (object)this.個数);
                }
                index1--;
                return rawArray[index1];
            }

            set
            {
                if (value is ICloneable)
                {
                    value = (T)((ICloneable)value).Clone();
                }

                if (index1 < 1 || rawArray.Length < index1)
                {
                    if (this.個数 == 0)
                    {
                        throw new ProduireException((int)PErrors.値未設定, new object[0]);
                    }
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index1, (object)this.個数);
                }
                index1--;
                this.CastValue(ref value);
                rawArray[index1] = value;
            }
        }

        /// <summary>
        /// このインスタンスのコピーである新しいオブジェクトを作成します。
        /// </summary>
        /// <returns>
        /// このインスタンスのコピーであるオブジェクト。
        /// </returns>
        public override object Clone()
        {
            return new 固定長配列<T>((T[])this.rawArray.Clone());
        }

        #region ToManagedValue

        /// <summary>
        /// 指定した型へ変換します。
        /// </summary>
        public override bool ToManagedValue(System.Type managedType, out object result)
        {
            // Returns true on every path that does not throw. Only the exact IProduireValue type
            // gets this early. A System.Array target receives the backing array itself without a
            // copy. Other array targets are built one-dimensional, each element converted by
            // PConverter.ToManagedValue.
            if (managedType != null)
            {
                if (WKTypes.配列形.IsAssignableFrom(managedType))
                {
                    var array = PTypeArray.GetPArrayType(managedType);

                    result = 配列形.ConvertFrom(array, (配列形)this);
                }
                else if (managedType == WKTypes.IProduireValue)
                {
                    result = this;
                }
                else if (managedType == WKTypes.String)
                {
                    result = this.内容;
                }
                else
                {
                    IPConverter converter;

                    if (PConverter.CanConvert(this.GetType(), managedType, out converter))
                    {
                        if (converter.TryConvertTo(this, managedType, out result))
                        {
                            return true;
                        }
                    }
                    else if (managedType == typeof(Array))
                    {
                        result = this.rawArray;
                    }
                    else if (managedType.IsArray)
                    {
                        System.Type elementType = managedType.GetElementType();

                        Array arr = Array.CreateInstance(elementType, this.rawArray.Length);

                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr.SetValue(PConverter.ToManagedValue((IPConvertable)this.GetPItem(i + 1), elementType), i);
                        }
                        result = arr;
                    }
                    else if (managedType == WKTypes.Object)
                    {
                        // `object`を格納したコレクションとして作る
                        result = null;
                    }
                    else if (managedType.IsAssignableFrom(WKTypes.IProduireValue))
                    {
                        result = this;
                    }
                    else if (managedType.IsAssignableFrom(typeof(List<object>)))
                    {
                        var objects = new List<object>(this.ToTypedArray<object>());

                        result = objects;
                    }
                    else
                    {
                        var type = PluginManager.ConvertType(managedType);

                        if (type == null)
                        {
                            throw new ProduireException("配列を" + managedType.Name + "へ変換できませんでした。");
                        }
                        else
                        {
                            throw new ProduireException("配列を" + type.Name + "へ変換できませんでした。");
                        }
                    }
                }
            }
            else
            {
                result = null;
            }

            if (result == null)
            {
                // Fallback for a null result. An untyped array yields object[], each non-null
                // element passed to PConverter.ConvertTo with no target type. A typed one yields
                // an array of the matching .NET element type. Null elements leave default slots.
                if (this.produireType.IsAssignable(配列形.ArrayPType))
                {
                    var objects = new object[this.rawArray.Length];

                    for (int i = 0; i < objects.Length; i++)
                    {
                        var item = this.GetPItem(i + 1);

                        if (item != null)
                        {
                            object item1 = PConverter.ConvertTo(item, (System.Type)null);

                            objects[i] = item1;
                        }
                    }

                    result = objects;
                }
                else
                {
                    System.Type elementManaged = PTypeManaged.GetCorrespondType((this.produireType as PTypeArray).ElementPType);

                    Array arr = Array.CreateInstance(elementManaged, this.rawArray.Length);

                    for (int i = 0; i < arr.Length; i++)
                    {
                        var item = GetPItem(i + 1);

                        if (item != null)
                        {
                            object item1 = PConverter.ConvertTo(item, elementManaged);

                            arr.SetValue(item1, i);
                        }
                    }
                    result = arr;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Torbetix.COM がこのオブジェクトに関する情報を取得する際の情報を作成します。
        /// </summary>
        /// <remarks>
        /// このメソッドは、Torbetix.COM から使用されます。
        /// </remarks>
        [除外]
        public override IInspectData GetInspectData()
        {
            const string loopText = "[循環するため省略]";

            // Per-instance reentry guard: an array that contains itself shows a placeholder on the
            // second visit instead of recursing.
            if (this.inspectDepth == 1)
            {
                return new StringInspectData(loopText + "(" + this.produireType.Name + ")");
            }
            this.inspectDepth++;

            List<IInspectData> list = new List<IInspectData>(this.rawArray.Length);

            for (int i = 1; i <= this.rawArray.Length; i++)
            {
                // Every position gets an entry, prefixed with its 1-based position.
                var item = this.GetPItem(i);
                string indexText = "(" + i.ToString() + ")";

                if (item is 文字列 || item is 数値)
                {
                    list.Add(new StringInspectData(indexText + PConverter.ToString(item)));
                }
                else if (item is IInspectable)
                {
                    IInspectable iitem = item as IInspectable;

                    list.Add(new VirtualInspectData(indexText, item.ProduireType.Name, iitem));
                }
                else
                {
                    list.Add(new StringInspectData(indexText + PConverter.ToString(item)));
                }
            }
            this.inspectDepth--;
            return new ListInspectData("固定長配列 [" + this.rawArray.Length.ToString() + "]", list);
        }

        // ############# Override methods

        internal override T[] ToTypedArray<T>()
        {
            T[] sources = new T[this.rawArray.Length];

            // i holds the length and j walks the positions. The method's own T hides the class's
            // T, so each element is read through GetPItem and converted to the requested type.
            for (int i = this.rawArray.Length, j = 0; j < i; j++)
            {
                sources[j] = PConverter._To<T>((IPConvertable)GetPItem(j + 1));
            }
            return sources;
        }

        internal override void SetFromTypedArray<T1>(T1[] value)
        {
            // Copies only as many items as both arrays hold: a longer source is truncated, and a
            // shorter one leaves the remaining slots unchanged. Each item is wrapped if needed and
            // converted to the element type before SetPItem.
            int count = this.rawArray.Length;
            int count1 = value.Length;
            PType elementPType = PTypeArray.GetElementType(this.produireType);

            for (int i = 0; i < count && i < count1; i++)
            {
                T1 item = value[i];
                IProduireValue pitem;

                if (item is IProduireValue)
                {
                    pitem = ((item as IProduireValue));
                }
                else
                {
                    pitem = PConverter.CreateValue(item);
                }

                PConverter._ConvertValue(elementPType, ref pitem);
                this.SetPItem(i + 1, pitem);
            }
        }

        // ############# Overrides of IPConvertable members

        /// <summary>
        /// 要素を取得します。
        /// </summary>
        /// <param name="index1">取得する要素を示す添字。1から始まる</param>
        public override IProduireValue GetPItem(int index1)
        {
            // Reads through the bounds-checked indexer, then wraps the raw element as a script
            // value.
            return PConverter.CreateValue(this[index1]);
        }

        /// <summary>
        /// 要素にセットします。
        /// </summary>
        /// <param name="index1">セットする要素を示す添字。1から始まる</param>
        public override void SetPItem(int index1, IProduireValue value)
        {
            // Converts the script value to T with PConverter.ConvertTo, then stores it through the
            // indexer, which also clones ICloneable values and runs CastValue.
            this[index1] = (T)PConverter.ConvertTo(value, typeof(T));
        }

        internal override void SortWith<W>(IComparer<W> c)
        {
            // Same-type comparers sort rawArray in place; other comparers sort a converted copy
            // that is then written back position by position.
            if (typeof(T) == typeof(W))
            {
                Array.Sort(this.rawArray, (IComparer<T>)c);
            }
            else
            {
                var array = this.ToTypedArray<W>();

                Array.Sort(array, c);
                this.SetFromTypedArray(array);
            }
        }

        internal override void SetFromArray(Array array)
        {
            int count = array.Length;
            // Replaces rawArray with a new array of the source's length, so this is how a fixed
            // array changes size; each value is then wrapped and stored.
            this.rawArray = new T[count];

            for (int i = 0; i < count; i++)
            {
                this.SetPItem(i + 1, PConverter.CreateValue(array.GetValue(i)));
            }
        }

        /// <summary>
        /// Both views expose rawArray itself. Through IList a T[] is fixed-size, so Add or Remove
        /// on it throws NotSupportedException.
        /// </summary>
        internal override IList<T> AsIList() => this.rawArray;

        internal override IList AsRawList() => this.rawArray;
    }
}
