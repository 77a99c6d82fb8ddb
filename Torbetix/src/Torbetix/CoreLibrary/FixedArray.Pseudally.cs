namespace Torbetix.CoreLibrary
{
    using System.Xml.Serialization;

    /// <summary>
    /// 固定長配列の疑似表現を提供します。
    /// </summary>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/fixedarray.htm")]
    public class 固定長配列 : 固定長配列<IProduireValue>
    {
        /// <summary>
        /// The length is fixed here, and every slot starts as null.
        /// </summary>
        public 固定長配列(int length)
            : base(length)
        { }

        // ############# Overrides of IPConvertable members

        /// <summary>
        /// 要素を取得します。
        /// </summary>
        /// <param name="index1">取得する要素を示す添字。1から始まる</param>
        public override IProduireValue GetPItem(int index1)
        {
            // Elements are already script values, so no conversion is needed. The 1-based indexer
            // throws outside 1 to 個数.
            return this[index1];
        }

        /// <summary>
        /// 要素にセットします。
        /// </summary>
        /// <param name="index1">セットする要素を示す添字。1から始まる</param>
        public override void SetPItem(int index1, IProduireValue value)
        {
            // The value goes through the indexer, which clones ICloneable values and rejects
            // positions outside 1 to 個数.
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
        /// システムの既定の等値比較子を使用して、  2 つのオブジェクトが等しいかどうかを確認します。
        /// </summary>
        /// <param name="valueA">最初のオブジェクトと比較するオブジェクト。</param><param name="valueB">2 番目のオブジェクトと比較するオブジェクト。</param>
        /// <returns>
        /// 指定した型が等しい場合は true。それ以外の場合は false。
        /// </returns>
        protected override bool CompareValue(IProduireValue valueA, IProduireValue valueB)
        {
            // Equality between elements is decided by ComparePValue.
            return ComparePValue(valueA, valueB);
        }
    }
}
