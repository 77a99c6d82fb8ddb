/*
 * Verb token for the hypothetical form, built with or without a source range. It differs from its
 * base only in appending a fixed suffix from qo.rw to the display text.
 */
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    /// <summary>
    /// 動詞の仮定形を表す句です。
    /// </summary>
    public class 動詞仮定形字句 : 動詞字句
    {
        /// <summary>
        /// <see cref="動詞仮定形字句" /> オブジェクトのコンストラクタです。
        /// </summary>
        public 動詞仮定形字句(string value, 動詞語 verb)
            : base(value,verb)
        {
        }

        public 動詞仮定形字句(string value, 動詞語 verb, CodeRange range)
            : base(value, verb,range)
        {
        }

        public override string DisplayText
        {
            get
            {
                return base.DisplayText + qo.rw.qj();
            }
        }
    }
}
