using System.Xml.Serialization;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 静的変数を参照する式。
    /// </summary>
    public class 静的変数式 : PhraseContainer
    {
        /// <summary>
        /// 静的識別記号。
        /// </summary>
        internal readonly Fragments.ExclamationToken Definition;

        /// <summary>
        /// 参照される句。
        /// </summary>
        public readonly IPhrase Inner;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="dot"></param>
        internal 静的変数式(IPhrase inner, Fragments.ExclamationToken dot)
        {
            // The ExclamationToken is stored as Definition and comes after Inner in Phrases,
            // matching its place after the referenced phrase.
            this.Definition = dot;
            this.Inner = inner;
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.静的変数式;

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType()
        {
            // A type-name token stands for the type itself, so its ProduireType is used in place
            // of the value type.
            if (Inner is IPTypeToken)
            {
                return (Inner as IPTypeToken).ProduireType;
            }
            return Inner.GetPType();
        }

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            return $"{Text}({GetType().Name})";
        }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => new IPhrase[] { Inner, this.Definition };
    }
}
