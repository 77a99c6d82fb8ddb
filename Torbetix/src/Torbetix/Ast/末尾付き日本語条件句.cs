/*
 * Extends 日本語条件句 with a condition tail token that follows the comparison. It keeps the base
 * class's handling of the left side, right side and phrase list, and reports its own phrase kind.
 */
using System.Diagnostics;

namespace Torbetix.Ast
{
    /// <summary>
    /// 末尾字句を伴う、日本語で表現された条件句を表します。
    /// </summary>
    public class 末尾付き日本語条件句 : Torbetix.Ast.日本語条件句, IProduireClass
    {
        /// <summary>
        /// 是非などの末尾字句への参照を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Torbetix.Ast.条件末尾字句 _末尾;

		internal 末尾付き日本語条件句(IPhrase[] phrases, IPhrase leftPhrase, IPhrase rightPhrase, Torbetix.Ast.条件末尾字句 末尾)
            : base(phrases, leftPhrase, rightPhrase)
        {
            // Stored as given; a null token is not rejected.
            this._末尾 = 末尾;
        }

        /// <summary>
        /// 是非等の語句を取得します。
        /// </summary>
        ///<returns>是非等の語句</returns>
        [設定項目("末尾")]
        public Torbetix.Ast.条件末尾字句 末尾
        {
            get { return this._末尾; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.末尾付き日本語条件句; }
        }
    }
}
