using System.Xml.Serialization;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 明示的に反復句を形成する。
    /// </summary>
    public class 反復後置句 : PhraseContainer
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="keyword"></param>
        internal 反復後置句(IPhrase arr, KeywordToken keyword)
        {
            this.keyword = keyword;
            this.ArrayPhrase = arr;
        }

        /// <summary>
        /// 反復を示すキーワード。
        /// </summary>
        internal readonly KeywordToken keyword;

        /// <summary>
        /// Arrayとして動作する句。
        /// </summary>
        public readonly IPhrase ArrayPhrase;

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.反復後置句;

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType()
        {
            // The type of this phrase is the element type of the array being iterated, not the
            // array type.
            return this.GetElementPType();
        }

        /// <summary>
        /// 要素のデータ型。
        /// </summary>
        internal PType GetElementPType()
        {
            // Null comes back when the phrase is not an array or its type is unknown.
            var ptype = this.ArrayPhrase.GetPType();
            if (ptype is PTypeArray)
            {
                return (ptype as PTypeArray).ElementPType;
            }
            return null;
        }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => new IPhrase[] { this.ArrayPhrase, this.keyword };

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            return $"{this.Text}({this.GetType().Name})";
        }

    }
}
