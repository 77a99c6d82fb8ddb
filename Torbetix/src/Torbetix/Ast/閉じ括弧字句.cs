/*
 * Represents a closing bracket token, which reports IsOpen as false and its phrase type as a
 * closing bracket. It reads each character by index from qt.sa.it().
 */
using static Torbetix.Ast.括弧字句;

namespace Torbetix.Ast
{
    /// <summary>
    /// 閉じ括弧字句です。
    /// </summary>
    public class 閉じ括弧字句 : 括弧字句
    {
        internal 閉じ括弧字句(int c) : base(c) { }
        /// <summary>
        /// Turns the bracket type and flag into the base value through A, which the using static
        /// directive brings in from 括弧字句.
        /// </summary>
        internal 閉じ括弧字句(BracketTypes c, bool d) : base(A(c, d)) { }

        /// <summary>
        /// 指定した要素番号の文字です。
        /// </summary>
        /// <param name="index">要素番号</param>
        /// <returns>文字</returns>
        public override char this[int index] => qt.sa.it()[index];

        /// <summary>
        /// 常にfalseです。
        /// </summary>
        public override bool IsOpen => false;

        public override PhraseTypes PhraseType => PhraseTypes.閉じ括弧字句;
    }
}
