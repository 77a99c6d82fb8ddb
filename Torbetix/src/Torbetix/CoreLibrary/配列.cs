/*
 * Provides the general-purpose script array that holds any IProduireValue, built on the
 * list-backed 配列<T>. Element access goes through the base indexer, so writes past the end grow the
 * list. Text content is parsed straight into the backing list.
 */
namespace Torbetix.CoreLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Parsing;
    using Torbetix.TypeModel;

    /// <summary>
    /// すべての型の値を保持できる配列を提供します。
    /// </summary>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/array.htm")]
    [対応型(typeof(List<object>))]
    [変換型(typeof(ArrayList))]
    public class 配列 : 配列<IProduireValue>
    {
        #region コンストラクタの項目

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列()
        {
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        internal 配列(string c)
            : this()
        {
            this.内容 = c;
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列(params int[] value)
            : this()
        {
            // Each int is converted to the element type and stored by position through
            // SetFromTypedArray.
            this.SetFromTypedArray(value);
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列(params float[] value)
            : this()
        {
            this.SetFromTypedArray(value);
        }

        /// <summary>
        /// 配列の新しいインスタンスを初期化します。
        /// </summary>
        public 配列(object[] value)
            : base(value)
        {
        }

        internal 配列(List<IProduireValue> c)
            : base(c)
        {
        }

        #endregion

        #region メソッドのオーバーライド

        /// <summary>
        /// 要素を取得します。
        /// </summary>
        /// <param name="index1">取得する要素を示す添字。1から始まる</param>
        public override IProduireValue GetPItem(int index1)
        {
            return this[index1];
        }

        /// <summary>
        /// 要素にセットします。
        /// </summary>
        /// <param name="index1">セットする要素を示す添字。1から始まる</param>
        public override void SetPItem(int index1, IProduireValue value)
        {
            // Uses the base indexer: a position one past the end appends, and a larger one pads
            // the gap with default entries first.
            this[index1] = value;
        }

        /// <summary>
        /// 渡された値が配列に指定できる値かを確認し、必要ならば変換を行います。
        /// 指定できる場合はtrueを、それ以外の場合はfalseを返します。
        /// </summary>
        protected override bool CastValue(ref IProduireValue value)
        {
            return CastPValue(ref value);
        }

        /// <summary>
        /// 列挙子を返します。
        /// </summary>
        [除外]
        public override IEnumerator<IProduireValue> GetEnumerator()
        {
            return this.rawList.GetEnumerator();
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
                TextCursor compiler = new TextCursor(value, 0);

                // Unlike the base setter, ParseStatement writes the parsed values directly into
                // rawList, without a SetList pass through CastPValue.
                this.rawList.Clear();
                ParseStatement(compiler, this.rawList);
            }
        }

        #endregion

        /// <summary>
        /// Chooses the concrete array for a script array type. No element type gives a plain 配列. An
        /// abstract managed type is swapped for the one from GetFlexType. The chosen type is then
        /// created through its parameterless constructor.
        /// </summary>
        internal static 配列形 CreateFor(PTypeArray array)
        {
            if (array.ElementPType == null)
            {
                return new 配列();
            }

            if (array.ManagedType.IsAbstract)
            {
                array = array.GetFlexType();
            }
            return (配列形)Activator.CreateInstance(array.ManagedType);
        }
    }
}
