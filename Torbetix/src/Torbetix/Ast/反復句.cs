/*
 * A phrase pairing an inner phrase with a 反復後置句, typed as an array whose element type comes from
 * the inner phrase. Phrases holds only Inner, so Text, Range, hit testing and Replace cover the
 * inner phrase and not IteratorPhrase.
 */
using System.Xml.Serialization;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 明示的に反復句を形成する。
    /// </summary>
    public class 反復句 : PhraseContainer
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="itr"></param>
        internal 反復句(IPhrase expr, 反復後置句 itr)
        {
            // Both fields are readonly. Replacing a phrase through the container cannot change
            // them.
            this.Inner = expr;
            this.IteratorPhrase = itr;
        }

        /// <summary>
        /// 中身。
        /// </summary>
        public readonly IPhrase Inner;

        /// <summary>
        /// 反復後置句。
        /// </summary>
        public readonly 反復後置句 IteratorPhrase;

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.反復句;

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType()
        {
            // An untyped inner phrase gives the generic array type from PluginManager. A typed one
            // gives a flexible array of that type, so a string inner phrase gives a flexible
            // string array.
            var ptype = this.Inner.GetPType();
            if (ptype == null)
            {
                return PluginManager.GetProduireType(WKTypes.配列形);
            }
            else
            {
                return PTypeArray.GetInstance(ptype, PTypeArray.ArrayKind.Flex);
            }
        }

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            // Unlike the base ToString, this leaves out the range.
            return $"{this.Text}({this.GetType().Name})";
        }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => new IPhrase[] { this.Inner };
    }
}
