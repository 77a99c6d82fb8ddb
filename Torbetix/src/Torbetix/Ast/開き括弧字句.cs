/*
 * Represents an opening bracket token that mirrors 閉じ括弧字句, but reports IsOpen as true and its
 * phrase type as an opening bracket. It reads each character by index from qt.sa.iT().
 */
using static Torbetix.Ast.括弧字句;

namespace Torbetix.Ast
{
    /// <summary>
    /// 開き括弧字句です。
    /// </summary>
    public class 開き括弧字句 : 括弧字句
    {
        internal 開き括弧字句(int c) : base(c) { }
        /// <summary>
        /// Turns the bracket type and flag into the base value through A, the same way as the
        /// closing bracket.
        /// </summary>
        internal 開き括弧字句(BracketTypes c, bool d) : base(A(c, d)) { }

        /// <summary>
        /// 指定した要素番号の文字です。
        /// </summary>
        /// <param name="index">要素番号</param>
        /// <returns>文字</returns>
        public override char this[int index] => qt.sa.iT()[index];

        /// <summary>
        /// 常にtrueです。
        /// </summary>
        public override bool IsOpen => true;

        public override PhraseTypes PhraseType => PhraseTypes.開き括弧字句;
    }
}
