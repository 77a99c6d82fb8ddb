/*
 * Two verb token kinds. The inflected verb is never negative and appends a fixed qo.rw suffix to
 * its display text; the continuative-form base verb adds nothing to its base.
 */
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class 活用動詞字句 : 動詞字句
    {
        public override bool IsNegative => false;

        public override string DisplayText => base.DisplayText + qo.rw.qi();

        public 活用動詞字句(string value, 動詞語 verb, CodeRange range)
            : base(value, verb, range)
        {
        }
    }

    public class 連用形動詞基底字句 : 動詞字句
    {
        public 連用形動詞基底字句(string value, 動詞語 verb)
            : base(value, verb)
        {
        }

        internal 連用形動詞基底字句(string value, 動詞語 verb, CodeRange range)
            :base(value,verb,range)
        {
        }
    }
}
