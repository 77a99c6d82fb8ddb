/*
 * Implements the growable, 1-based script array on top of a List<T>, with the sorting, adding,
 * inserting, removing, conversion and inspection operations that scripts call. Script positions
 * start at 1, and methods subtract one before touching rawList. Reads past the end yield
 * default(T), while writes past the end pad the list. Methods whose names end in したもの copy
 * rawList, change the copy and return it, leaving this array as it was. Bulk loads go through
 * SetPItem and PConverter, so element conversion is decided by the subclass overrides. GetLengths
 * and SetValues turn nested arrays into multi-dimensional .NET arrays.
 */
namespace Torbetix.CoreLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Reflection;
    using Parsing;
    using Torbetix.TypeModel;

    /// <summary>
    /// 配列の中で値を<see cref="Object"/>で保持するものを除くすべての配列の基底クラスです。
    /// </summary>
    /// <typeparam name="T">格納する値の型</typeparam>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/array.htm")]
    public class 配列<T> : 配列形<T>
    {
        /// <summary>
        /// Backing store for the elements; script position n is rawList[n - 1].
        /// </summary>
        protected List<T> rawList;

        /// <summary>
        /// Counts nested GetInspectData calls on this instance; a value of 1 on entry means the
        /// array is already being inspected further up the call chain.
        /// </summary>
        private int inspectDepth;

        #region コンストラクタの項目

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列()
            : this(new List<T>())
        {
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        internal 配列(List<T> c)
        {
            // Stores the list as given, so the array and the caller share it; the したもの methods
            // pass in a list they have just copied.
            this.rawList = c;
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        internal 配列(T[] c)
            : this()
        {
            // Goes through SetFromTypedArray rather than storing c, so each item is wrapped and
            // converted to the element type before SetPItem stores it.
            this.SetFromTypedArray(c);
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列(IList rawList)
        {
            // This constructor does not chain to this(), so rawList is still null here and
            // SetList(IList) has to allocate it.
            this.SetList(rawList);
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        internal 配列(string[] c)
            : this()
        {
            this.SetFromTypedArray(c);
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        internal 配列(string c)
            : this()
        {
            // Assigning 内容 parses the text and replaces the contents with the parsed values.
            this.内容 = c;
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列(object[] value)
            : this()
        {
            this.SetFromTypedArray(value);
        }

        #endregion

        #region メソッドの項目

        /// <summary>
        /// 配列の要素を適当に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("適当に")]
        [並べ替える動詞()]
        public override void 適当に並べ替える()
        {
            this.rawList.Sort(new RandomOrderComparer<T>());
        }

        /// <summary>
        /// 配列の要素を並べ替えます。
        /// </summary>
        [自分を()]
        [並べ替える動詞()]
        public void 並べ替える([で()]PDelegate 比較手順, IScope scope)
        {
            // Each comparison is handed to QualetroCustomComparer<T> along with the script
            // procedure and its scope; the list is sorted in place.
            this.rawList.Sort(new QualetroCustomComparer<T>(比較手順, scope));
        }

        /// <summary>
        /// 配列を小さい順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("小さい順に")]
        [並べ替える動詞()]
        public override void 小さい順に並べ替える()
        {
            // Text and untyped elements are compared as numbers: they are converted to double,
            // sorted and written back. For example, "10" and "9" come out as 9, 10, where a text
            // comparison would put "10" first.
            if (typeof(T) == WKTypes.String || typeof(T) == WKTypes.IProduireValue)
            {
                var sources = this.ToTypedArray<double>();
                
                Array.Sort(sources);
                // SetFromTypedArray clears rawList and reloads it from the doubles, so the
                // original element objects are replaced by converted ones.
                this.SetFromTypedArray(sources);
                return;
            }

            // Other element types use the default comparer of T; EnsureAsList simply returns
            // rawList when it is set.
            this.EnsureAsList().Sort();
        }

        /// <summary>
        /// 配列を昇順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("昇順に")]
        [並べ替える動詞()]
        public override void 昇順に並べ替える()
        {
            // Uses the default comparer of T; List.Sort throws InvalidOperationException when T
            // has no default ordering.
            this.rawList.Sort();
        }

        /// <summary>
        /// 配列を降順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("降順に")]
        [並べ替える動詞()]
        public override void 降順に並べ替える()
        {
            this.rawList.Sort(ReverseComparer<T>.Instance);
        }

        /// <summary>
        /// 配列を逆順に並べ替えます。
        /// </summary>
        [自分を()]
        [補語("逆に")]
        [並べ替える動詞()]
        public void 逆に並べ替える()
        {
            // Reverses the current order without comparing values, so [3, 1, 2] becomes [2, 1, 3].
            this.rawList.Reverse();
        }

        /// <summary>
        /// 配列へ値を追加します。
        /// </summary>
        [自分へ()]
        [動詞("追加", "加える")]
        public void 追加([を()]T 値)
        {
            this.AddChecked(this.rawList, 値);
        }

        /// <summary>
        /// 配列へ値を追加した後の配列を取得します。
        /// </summary>
        [自分へ()]
        [動詞("追加", "加える")]
        public List<T> 追加したもの([を()]T 値)
        {
            // Copies rawList first, so only the returned list gains the value; the copy is shallow
            // and the elements are shared.
            List<T> result = new List<T>(this.rawList);

            this.AddChecked(result, 値);
            return result;
        }

        /// <summary>
        /// Shared by both add paths. CastValue may replace the value with a converted one through
        /// ref, and a false result throws before the list is touched.
        /// </summary>
        private void AddChecked(List<T> list, T value)
        {
            if (!this.CastValue(ref value))
            {
                throw new ProduireException("配列の要素型と違う型の値は、追加できません。");
            }

            list.Add(value);
        }

        /// <summary>
        /// 配列へ複数の値を一括追加します。
        /// </summary>
        [自分へ()]
        [動詞("一括追加")]
        public void 一括追加([を()]T[] 一覧)
        {
            this.AddRangeChecked(this.rawList, 一覧);
        }

        /// <summary>
        /// 配列へ複数の値を一括追加した後の配列を取得します。
        /// </summary>
        [自分へ()]
        [動詞("一括追加")]
        public List<T> 一括追加したもの([を()]T[] 一覧)
        {
            List<T> result = new List<T>(this.rawList);

            this.AddRangeChecked(result, 一覧);
            return result;
        }

        /// <summary>
        /// Checks and converts every item before adding any, so a rejected item leaves the list
        /// unchanged. The converted values are written back into the caller's array through ref
        /// value[i].
        /// </summary>
        private void AddRangeChecked(List<T> list, T[] value)
        {
            int count = value.Length;

            for (int i = 0; i < count; i++)
            {
                if (!this.CastValue(ref value[i]))
                {
                    throw new ProduireException("配列の要素型と違う型の値は、追加できません。");
                }
            }

            list.AddRange(value);
        }

        /// <summary>
        /// 指定した要素を指定した位置へ挿入します。
        /// </summary>
        [動詞("挿入")]
        public void へ挿入([へ()]int 番号, [を()]T 値)
        {
            // Passes this array itself as the target, so the insertion happens in place.
            this.InsertChecked(this, 値, 番号);
        }

        /// <summary>
        /// 指定した要素を指定した位置へ挿入します。
        /// </summary>
        [動詞("挿入")]
        public void 番目へ挿入([自分序数詞("番", "へ")]int 番号, [を()]T 値)
        {
            this.InsertChecked(this, 値, 番号);
        }

        /// <summary>
        /// 指定した要素を指定した位置へ挿入した後の配列を取得します。
        /// </summary>
        [動詞("挿入")]
        public 配列<T> へ挿入したもの([へ()]int 番号, [を()]T 値)
        {
            // Wraps a shallow copy of rawList in a new 配列<T>, so InsertChecked changes only the
            // copy.
            配列<T> result = new 配列<T>(new List<T>(this.rawList));

            this.InsertChecked(result, 値, 番号);
            return result;
        }

        /// <summary>
        /// 指定した要素を指定した位置へ挿入した後の配列を取得します。
        /// </summary>
        [動詞("挿入")]
        public 配列<T> 番目へ挿入したもの([自分序数詞("番", "へ")]int 番号, [を()]T 値)
        {
            配列<T> result = new 配列<T>(new List<T>(this.rawList));

            this.InsertChecked(result, 値, 番号);
            return result;
        }

        /// <summary>
        /// index1 is the script's 1-based position: 1 inserts before the first element and count +
        /// 1 appends. Larger positions also append instead of failing; with 3 elements, index1 = 9
        /// gives index 8, which is &gt;= 4, so the value goes at the end. Positions below 1 throw.
        /// </summary>
        private void InsertChecked(配列<T> list, T value, int index1)
        {
            int index = index1 - 1;

            if (index < 0)
            {
                throw new ProduireException(PErrors.範囲外, new object[]{ "挿入位置", index1 });
            }
            // CastValue may replace value with its converted form through ref before it is stored.
            this.CastValue(ref value);

            int count = list.個数;

            if (index >= count + 1)
            {
                // Appending goes through 追加, which runs CastValue again via AddChecked and throws
                // if that call reports false.
                list.追加(value);
                return;
            }
            else
            {
                list.rawList.Insert(index, value);
            }
        }

        /// <summary>
        /// 指定した要素を指定した位置へ挿入した後の配列を取得します。
        /// </summary>
        [動詞("一括挿入")]
        public List<T> 番目へ一括挿入([自分序数詞("番", "へ")]int 番号, [を()]T[] 一覧)
        {
            // Works on a copy of rawList and returns it, exactly as 番目へ一括挿入したもの does; this array
            // is left unchanged.
            List<T> result = new List<T>(this.rawList);

            InsertRangeChecked(result, 一覧, 番号);
            return result;
        }

        /// <summary>
        /// 指定した要素を指定した位置へ挿入した後の配列を取得します。
        /// </summary>
        [動詞("一括挿入")]
        public List<T> 番目へ一括挿入したもの([自分序数詞("番", "へ")]int 番号, [を()]T[] 一覧)
        {
            List<T> result = new List<T>(this.rawList);

            InsertRangeChecked(result, 一覧, 番号);
            return result;
        }

        /// <summary>
        /// Same position rules as InsertChecked: 1 inserts at the front, count + 1 or beyond
        /// appends the whole block, and below 1 throws. Inserting [7, 8] at 2 into [1, 2, 3] gives
        /// [1, 7, 8, 2, 3]. The position is checked before the null test.
        /// </summary>
        private void InsertRangeChecked(List<T> result, T[] value, int index1)
        {
            int index = index1 - 1;

            if (index < 0)
            {
                throw new ProduireException(PErrors.範囲外, new object[] { "挿入位置", index1 });
            }

            if (value == null)
            {
                throw new ProduireException("配列に一括挿入する配列を指定してください。");
            }
            int count = value.Length;

            for (int i = 0; i < count; i++)
            {
                // Each item is converted in place in the caller's array before the block is
                // inserted.
                this.CastValue(ref value[i]);
            }

            if (index >= result.Count + 1)
            {
                result.AddRange(value);
                return;
            }
            else
            {
                result.InsertRange(index, value);
            }
        }

        /// <summary>
        /// 配列から番目を消した後の配列を取得します。
        /// </summary>
        [動詞("削除", "消す")]
        public 配列形<T> 自分の番目を消したもの([自分序数詞("番", "を")]int 番号)
        {
            // The ordinal, 列 and 番 forms all forward to 消したもの, which does the range check and the
            // copy.
            return this.消したもの(番号);
        }

        /// <summary>
        /// 配列を指定した番目から削除した後の配列を取得します。
        /// </summary>
        [自分から()]
        [動詞("削除", "消す")]
        public 配列形<T> 列目を消したもの([序数詞("列", "を")]int 番号)
        {
            return this.消したもの(番号);
        }

        /// <summary>
        /// 配列を指定した番目から削除した後の配列を取得します。
        /// </summary>
        [自分から()]
        [動詞("削除", "消す")]
        public 配列形<T> 番目を消したもの([序数詞("番", "を")]int 番号)
        {
            return this.消したもの(番号);
        }

        /// <summary>
        /// 配列を指定した番目から削除した後の配列を取得します。
        /// </summary>
        /// <param name="番号">変更する要素を示す内部インデックス(第1添字)</param>
        [自分から()]
        [動詞("削除", "消す")]
        public 配列形<T> 消したもの([を()]int 番号)
        {
            // Converts the 1-based position to a list index; the error message adds one back so
            // that it shows the position the script used.
            番号--;

            // Unlike reads through the indexer, a removal outside 1..count throws instead of
            // returning a default.
            if (番号 < 0 || this.rawList.Count <= 番号)
            {
                throw new ProduireException(PErrors.範囲外, new object[]{ "指定した要素", 番号 + 1 });
            }

            // Removes from a shallow copy wrapped in a new 配列<T>, so this array keeps all of its
            // elements.
            var newList = new List<T>(this.rawList);

            newList.RemoveAt(番号);
            return new 配列<T>(newList);
        }

        /// <summary>
        /// 自分の番目を消します。
        /// </summary>
        [動詞("削除", "消す")]
        public void 自分の番目を消す([自分序数詞("番", "を")]int 番号)
        {
            // These forms forward to 消す, which removes in place.
            this.消す(番号);
        }

        /// <summary>
        /// 指定した番目を消します。
        /// </summary>
        [自分から()]
        [動詞("削除", "消す")]
        public void 列目を消す([序数詞("列", "を")]int 番号)
        {
            this.消す(番号);
        }

        /// <summary>
        /// 指定した番目を消します。
        /// </summary>
        [自分から()]
        [動詞("削除", "消す")]
        public void 番目を消す([序数詞("番", "を")]int 番号)
        {
            this.消す(番号);
        }

        /// <summary>
        /// 指定した番目を消します。
        /// </summary>
        [自分から()]
        [動詞("削除", "消す")]
        public void 消す([を()]int 番号)
        {
            // Same range check as 消したもの, but RemoveAt runs on rawList itself and shifts later
            // elements down; removing position 2 from [a, b, c] leaves [a, c].
            番号--;

            if (番号 < 0 || this.rawList.Count <= 番号)
            {
                throw new ProduireException(PErrors.範囲外, new object[]{ "指定した要素", 番号 + 1 });
            }

            this.rawList.RemoveAt(番号);
        }

        /// <summary>
        /// すべて消します。
        /// </summary>
        [自分を()]
        [動詞("すべて消す", "クリア")]
        public void すべて消す()
        {
            this.rawList.Clear();
        }

        /// <summary>
        /// 配列を表配列化したものを取得します。
        /// </summary>
        [自分を()]
        [動詞("テーブル化", "表配列化")]
        public 表配列 テーブル化()
        {
            // Builds one row per element. An element that is a 配列 becomes a cloned row, so the
            // table does not share it, and any other value becomes a one-element row; [[1, 2], 3]
            // gives the rows [1, 2] and [3].
            List<配列> tables = new List<配列>(this.rawList.Count);

            foreach (T item in this.rawList)
            {
                // Every element must implement IProduireValue, because this direct cast throws
                // InvalidCastException otherwise.
                IProduireValue value = (IProduireValue)item;
                if(value is 配列)
                {
                    tables.Add((配列)((value as 配列).クローン));
                }
                else
                {
                    var newTable = new 配列();

                    newTable.追加(value);
                    tables.Add(newTable);
                }
            }
            return new 表配列(tables);
        }

        #endregion

        #region 設定項目

        /// <summary>
        /// <see cref="配列"/>の要素数を取得します。
        /// </summary>
        [設定項目]
        public override int 個数
        {
            get
            {
                return rawList.Count;
            }
        }

        /// <summary>
        /// 出現する語順を気にしない内容を取得または設定します。
        /// </summary>
        [設定項目]
        public override string 内容
        {
            get
            {
                return base.内容;
            }
            set
            {
                // Parses the text from position 0 into a fresh list. SetList then replaces the
                // contents and runs CastPValue on each parsed value.
                TextCursor compiler = new TextCursor(value, 0);
                List<IProduireValue> list = new List<IProduireValue>();

                ParseStatement(compiler, list);
                // The cast selects the IList<IProduireValue> overload. List<IProduireValue>
                // converts equally well to the untyped IList, so without the cast the call would
                // be ambiguous.
                this.SetList((IList<IProduireValue>)list);
            }
        }

        /// <summary>
        /// 配列と同じ値を保持する新規配列を取得します。
        /// </summary>
        [設定項目]
        public override 配列形<T> クローン
        {
            get
            {
                // Decides per element type, not per element: when T implements ICloneable every
                // element is cloned, otherwise the references are copied. The 配列<T>(T[])
                // constructor then reloads them through SetFromTypedArray, which converts each
                // value again.
                int count = this.rawList.Count;
                T[] values = new T[count];

                if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
                {
                    for (int i = 0; i < count; i++)
                    {
                        T value = this.rawList[i];

                        values[i] = (T)(value as ICloneable).Clone();
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = this.rawList[i];
                    }
                }
                return new 配列<T>(values);
            }
        }

        /// <summary>
        /// 配列が保持できる要素の数を取得または設定します。
        /// </summary>
        [設定項目]
        public int 格納数
        {
            get
            {
                return this.rawList != null ? this.rawList.Capacity : this.rawList.Count;
            }
            set
            {
                // Changes only the reserved storage; List<T> throws ArgumentOutOfRangeException
                // when the value is below the current count.
                this.EnsureAsList().Capacity = value;
            }
        }

        #endregion

        #region メソッドのオーバーライド

        /// <summary>
        /// When A equals T, the list is sorted in place with the comparer cast to
        /// IComparer&lt;T&gt;. Otherwise the elements are converted to A[], sorted there and loaded
        /// back through SetFromTypedArray, which replaces the element objects.
        /// </summary>
        internal override void SortWith<A>(IComparer<A> c)
        {
            if (typeof(T) == typeof(A))
            {
                this.rawList.Sort((IComparer<T>)c);
            }
            else
            {
                var array = this.ToTypedArray<A>();

                Array.Sort(array, c);
                this.SetFromTypedArray(array);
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
            // Clones per element at run time: an item whose object implements ICloneable is
            // cloned, and any other item is shared. The list goes straight to the List
            // constructor, so unlike クローン no conversion runs.
            List<T> list = new List<T>(rawList.Count);

            foreach (T item in rawList)
            {
                ICloneable icl = item as ICloneable;

                if (icl != null)
                {
                    list.Add((T)icl.Clone());
                }
                else
                {
                    list.Add(item);
                }
            }

            return new 配列<T>(list);
        }

        #endregion

        #region indexer

        /// <summary>
        /// 配列の要素を取得または設定します。
        /// </summary>
        /// <param name="index">取得または設定する要素を示す素数(第1添字)</param>
        [設定項目]
        public override T this[int index]
        {
            get
            {
                // Reads below 1 throw, but reads past the end return default(T); with 3 elements,
                // this[5] yields default(T).
                if(index < 1)
                {
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index, (object)this.個数);
                }

                if(rawList.Count < index)
                {
                    return default(T);
                }
                index--;
                return this.rawList[index];
            }

            set
            {
                index--;
                // An array assigned as an element is cloned first, so later changes to the source
                // array do not show through this one.
                if (value is 配列形<T>)
                {
                    value = (T)(value as 配列形<T>).Clone();
                }

                if (index < 0)
                {
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index, (object)this.個数);
                }
                this.CastValue(ref value);

                // A write inside the list replaces the element. A write past the end pads the gap
                // with a converted default(T) and then appends; with 2 elements, this[5] = x adds
                // padding at positions 3 and 4 and x at 5.
                if (index < rawList.Count)
                {
                    rawList[index] = value;
                }
                else
                {
                    T emptyValue = default(T);

                    // The padding value goes through CastValue once, and that same result is added
                    // at every padded position.
                    this.CastValue(ref emptyValue);

                    for (int i = rawList.Count; i < index; i++)
                    {
                        rawList.Add(emptyValue);
                    }
                    rawList.Add(value);
                }
            }
        }

        /// <summary>
        /// 配列の要素を取得または設定します。
        /// </summary>
        /// <param name="index">取得または設定する要素を示す素数(第1添字)</param>
        [設定項目]
        public override T this[long index]
        {
            // Same rules as the int indexer; the long position is narrowed to int only after it
            // has been checked against rawList.Count.
            get
            {
                if (index < 1)
                {
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index, (object)this.個数);
                }

                if (rawList.Count < index)
                {
                    return default(T);
                }
                index--;
                return this.rawList[(int)index];
            }

            set
            {
                index--;
                if (value is 配列形<T>)
                {
                    value = (T)(value as 配列形<T>).Clone();
                }

                if (index < 0)
                {
                    throw new ProduireException((int)PErrors.要素番号範囲外, (object)index, (object)this.個数);
                }
                this.CastValue(ref value);

                if (index < rawList.Count)
                {
                    rawList[(int)index] = value;
                }
                else
                {
                    T emptyValue = default(T);

                    this.CastValue(ref emptyValue);

                    for (int i = rawList.Count; i < index; i++)
                    {
                        rawList.Add(emptyValue);
                    }
                    rawList.Add(value);
                }
            }
        }

        /// <summary>
        /// 番目を取得または設定します。
        /// </summary>
        [設定項目]
        public override T this[番目 ordinal]
        {
            get
            {
                // Ordinal reads: positions below 1 throw, and positions past 個数 return default(T).
                int index1 = ordinal.Index;

                if (index1 < 1)
                {
                    throw new ProduireException(PErrors.範囲外, new object[] { "配列の添字", index1 });
                }

                if (index1 > this.個数)
                {
                    return default(T);
                }
                return this.AsIList()[index1 - 1];
            }
        }

        /// <summary>
        /// 列目を取得または設定します。
        /// </summary>
        [設定項目]
        public override T[] this[列目 ordinal]
        {
            // Column read over nested rows. Each element that is a 配列<T> contributes its entry at
            // the ordinal, or default(T) if the row is shorter; other elements leave default(T).
            // With rows [1, 2] and [3], column 2 is [2, default].
            get
            {
                T[] result = new T[this.個数];

                for (int i = 1; i < this.個数 + 1; i++)
                {
                    object value = GetPItem(i);

                    if (value is 配列<T>)
                    {
                        配列<T> valueTable = value as 配列<T>;
                        int index1 = ordinal.Index;

                        if (index1 > valueTable.個数)
                        {
                            result[i - 1] = default(T);
                        }
                        else
                        {
                            var list = valueTable.AsIList();

                            result[i - 1] = list[index1 - 1];
                        }
                    }
                }
                return result;
            }
        }

        #endregion

        /// <summary>
        /// 指定した一覧の値で配列の内容を置き換えます。
        /// </summary>
        public void SetList(IList<IProduireValue> list)
        {
            // Clears and refills through SetPItem at increasing 1-based positions after
            // CastPValue. With 配列's indexer-based SetPItem, each position is one past the end when
            // written, so items are appended rather than padded.
            int count = list.Count;

            this.rawList.Clear();

            for (int i = 0; i < count; i++)
            {
                IProduireValue item = list[i];

                CastPValue(ref item);
                this.SetPItem(i + 1, item);
            }
        }

        /// <summary>
        /// 指定した一覧の値で配列の内容を置き換えます。
        /// </summary>
        public void SetList(IList list)
        {
            // This overload runs from the 配列(IList) constructor before rawList exists, so it
            // allocates a list sized to the input.
            if (this.rawList == null)
            {
                this.rawList = new List<T>(list.Count);
            }
            this.rawList.Clear();

            int index1 = 1;

            foreach (object item in list)
            {
                // Each raw .NET object is wrapped by PConverter.CreateValue before SetPItem stores
                // it.
                this.SetPItem(index1, PConverter.CreateValue(item));
                index1++;
            }
        }

        /// <summary>
        /// The method's own type parameter T hides the class's T, so the result has the requested
        /// type. Each element is read through GetPItem and cast to IPConvertable for
        /// PConverter._To, which throws if an element is not one.
        /// </summary>
        internal override T[] ToTypedArray<T>()
        {
            int count = this.rawList.Count;
            T[] result = new T[count];

            for (int i = 0; i < count; i++)
            {
                result[i] = PConverter._To<T>((IPConvertable)GetPItem(i + 1));
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole contents: clears, reserves room for array.Length items, then stores
        /// each value by 1-based position.
        /// </summary>
        internal override void SetFromArray(Array array)
        {
            int count = array.Length;

            this.rawList.Clear();
            this.rawList.Capacity = count;

            for (int i = 0; i < count; i++)
            {
                this.SetPItem(i + 1, PConverter.CreateValue(array.GetValue(i)));
            }
        }

        /// <summary>
        /// A null source leaves the array empty. Each item is wrapped unless it is already an
        /// IProduireValue, then converted to the element type taken from produireType before
        /// SetPItem stores it.
        /// </summary>
        internal override void SetFromTypedArray<T1>(T1[] value)
        {
            this.rawList.Clear();

            if (value == null)
            {
                return;
            }
            int count = value.Length;

            this.rawList.Capacity = count;

            PType elementPType = PTypeArray.GetElementType(this.produireType);

            for (int i = 0; i < count; i++)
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

        /// <summary>
        /// 指定した型へ変換します。
        /// </summary>
        public override bool ToManagedValue(System.Type managedType, out object result)
        {
            // Returns true on every path that does not throw; a null result from the branches
            // below falls through to the fallback at the end.
            if (managedType != null)
            {
                // Script array types are converted through 配列形.ConvertFrom, any IProduireValue
                // target receives this array itself, and a string target receives the 内容 text.
                if (WKTypes.配列形.IsAssignableFrom(managedType))
                {
                    var array = PTypeArray.GetPArrayType(managedType);

                    result = 配列形.ConvertFrom(array, (配列形)this);
                }
                else if (WKTypes.IProduireValue.IsAssignableFrom(managedType))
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
                    else if (managedType.IsArray)
                    {
                        // GetLengths records the largest count at each nesting depth, and depth i
                        // becomes dimension rank - i - 1, so the outermost level is the last
                        // dimension. For [[1, 2, 3], [4, 5, 6]] at rank 2, lengths is [2, 3],
                        // lenArray is [3, 2], and 3 (outer 0, inner 2) lands at [2, 0]. Dimensions
                        // without a matching depth keep length 0.
                        var array_et = managedType.GetElementType();
                        var rank = managedType.GetArrayRank();
                        var lenArray = new int[rank];
                        var length = new List<int>();

                        this.GetLengths(length, 0);
                        for (int i = 0; i < lenArray.Length && i < length.Count; i++)
                        {
                            lenArray[rank - i - 1] = length[i];
                        }
                        var array = Array.CreateInstance(array_et, lenArray);
                        var index = new int[rank];

                        this.SetValues(array, array_et, index, 0);
                        result = array;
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
                        // Other list-compatible targets get a new List<object> holding the
                        // elements converted by ToTypedArray<object>.
                        result = new List<object>(this.ToTypedArray<object>());
                    }
                    else
                    {
                        // No conversion applies here. The error names the type as PluginManager
                        // maps it, or the .NET type when no mapping exists.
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
                // Fallback for a null result: an untyped array gives object[], and a typed one
                // gives an array of the matching .NET element type with each non-null element
                // converted. Null elements leave their slot at that type's default.
                if (this.produireType.IsAssignable(配列形.ArrayPType))
                {
                    result = this.ToTypedArray<object>();
                }
                else
                {
                    System.Type elementManaged = PTypeManaged.GetCorrespondType((this.produireType as PTypeArray).ElementPType);

                    Array arr = Array.CreateInstance(elementManaged, this.rawList.Count);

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

        /// <summary>
        /// 入れ子の配列をたどり、深さごとの最大の要素数を集めます。
        /// </summary>
        internal void GetLengths(List<int> lengths, int depth)
        {
            // Adds an entry when this depth is reached for the first time, otherwise keeps the
            // larger count, so ragged rows are sized by their longest; [[1], [2, 3]] gives [2, 2].
            // Only 配列<T> elements are descended into.
            if (lengths.Count <= depth)
            {
                lengths.Add(this.rawList.Count);
            }
            else if (lengths[depth] < this.rawList.Count)
            {
                lengths[depth] = this.rawList.Count;
            }

            foreach (T item in this.rawList)
            {
                if (item is 配列<T> child)
                {
                    child.GetLengths(lengths, depth + 1);
                }
            }
        }

        /// <summary>
        /// 入れ子の配列の要素を、多次元の配列へ要素の型に変換して移します。深さdepthの位置は、
        /// 後ろの次元から順に入ります。
        /// </summary>
        internal void SetValues(Array array, System.Type elementType, int[] index, int depth)
        {
            // index is shared across the recursion; each level writes only its own slot, rank -
            // depth - 1. At the last dimension every item is converted with PConverter.CastTo.
            // Non-array items above it are skipped, so that region keeps its default values.
            int rank = index.Length;

            for (int i = 0; i < this.rawList.Count; i++)
            {
                index[rank - depth - 1] = i;
                T item = this.rawList[i];

                if (depth < rank - 1)
                {
                    if (item is 配列<T> child)
                    {
                        child.SetValues(array, elementType, index, depth + 1);
                    }
                }
                else
                {
                    array.SetValue(PConverter.CastTo(item, elementType), index);
                }
            }
        }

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

            // When this instance is entered a second time during one inspection, it contains
            // itself, so a placeholder text is returned instead of recursing. The counter is per
            // instance, so distinct nested arrays are still listed.
            if (this.inspectDepth == 1)
            {
                return new StringInspectData(loopText + "(" + this.produireType.Name + ")");
            }
            this.inspectDepth++;

            List<IInspectData> list = new List<IInspectData>(this.rawList.Count);

            // Null elements are skipped. Text and numbers become text entries prefixed with their
            // 1-based position, and inspectable values stay expandable.
            for (int i = 1; i <= this.rawList.Count; i++)
            {
                var item = this.GetPItem(i);

                if (item != null)
                {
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
            }

            // Restores the counter so that the next inspection starts from 0.
            this.inspectDepth--;
            return new ListInspectData("配列 [" + this.rawList.Count.ToString() + "]", list);
        }

        /// <summary>
        /// Returns the live backing list, not a copy; changes made through it change this array.
        /// </summary>
        internal override IList<T> AsIList() => this.rawList;

        /// <summary>
        /// Returns rawList when it is set, and otherwise creates and stores an empty list.
        /// </summary>
        protected List<T> EnsureAsList()
        {
            if (this.rawList != null)
            {
                return this.rawList;
            }

            return this.rawList = this.rawList != null ? new List<T>(this.rawList) : new List<T>();
        }

        internal override IList AsRawList() => this.rawList;

        /// <summary>
        /// 指定した値を保持する配列を作成します。
        /// </summary>
        public static 配列<T> Create(params T[] values)
        {
            // The Create overloads return null for null input rather than an empty array.
            if (values == null)
            {
                return null;
            }
            return new 配列<T>(values);
        }

        /// <summary>
        /// 指定した一覧の値を保持する配列を作成します。
        /// </summary>
        public static 配列<T> Create(IList rawList)
        {
            if (rawList == null)
            {
                return null;
            }
            return new 配列<T>(rawList);
        }

        /// <summary>
        /// 指定した配列の値を保持する配列を作成します。
        /// </summary>
        public static 配列<T> Create(配列形 source)
        {
            if (source == null)
            {
                return null;
            }
            // Copies from any array form through its raw list and the 配列(IList) constructor, so
            // each element is rewrapped with PConverter.CreateValue.
            return new 配列<T>(source.AsRawList());
        }
    }
}
