/*
 * A verb token in the continuative form, built from text and a verb word, whose display text
 * appends the value of qa.re.Qo() to the base token's.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 動詞連用要素です。
    /// </summary>
    public class 動詞連用形字句 : 動詞字句
    {
        public 動詞連用形字句(string value, 動詞語 verb):
            base(value, verb)
        { }
        internal 動詞連用形字句(string content, 動詞語 verb, CodeRange range) : base(content, verb, range)
        {
        }

        public override string DisplayText => base.DisplayText + qa.re.Qo();
    }
}
