/*
 * Phrases that mark parse failures. An error code, a changeable reason and the offending phrases
 * are kept together, and the display text is built from the reason and code. Hit testing stops at
 * a plain error. IncompleteStatement instead has a fixed reason and lets hit tests reach its
 * children.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 句読析エラー句。
    /// </summary>
    public class ParseErrorPhrase : PhraseContainer
    {
        /// <summary>
        /// These message texts are shared. IncompleteStatement always uses UnparsableProgramError
        /// as its reason.
        /// </summary>
        internal static string ConstAssignmentError = "定数(数値や文字列など)に代入できません。";
        internal static string NotInterpretableError = "として解釈できません";
        internal static string StatementError = "文として解釈できません";
        internal static string MissingError = "がありません。";
        internal static string DefinitionFollowError = "定義の後にプログラムは書けません";
        internal static string UnparsableProgramError = "次のプログラムが解釈できません";

        /// <summary>
        /// These are the offending phrases, stored as given. Text and Range are computed from them.
        /// </summary>
        private readonly IPhrase[] phrases;
        /// <summary>
        /// The error code, such as "PE-62". It appears after the reason in DisplayText.
        /// </summary>
        private readonly string _kind;
        /// <summary>
        /// Not readonly, because the Reason setter can change it after construction.
        /// </summary>
        private string _reason;
        internal ParseErrorPhrase(string kind, string reason, params IPhrase[] phrases)
        {
            this._kind = kind;
            this._reason = reason;
            this.phrases = phrases;
        }

        /// <summary>
        /// エラーの理由。
        /// </summary>
        public string Reason { get { return this._reason; } set { this._reason = value; } }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => this.phrases;

        /// <summary>
        /// 表示するテキスト。
        /// </summary>
        public override string DisplayText => "[エラー]" + this._reason + " " + this._kind;

        /// <summary>
        /// 指定された座標上にある要素を返す。
        /// </summary>
        public override ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            // The error itself is returned, so a position inside it never resolves to a child
            // phrase.
            return this;
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.ParseError;
    }

    /// <summary>
    /// 不完全な文のエラー句。
    /// </summary>
    public class IncompleteStatement : ParseErrorPhrase
    {
        /// <summary>
        /// Only the code and phrases vary. The reason is always UnparsableProgramError.
        /// </summary>
        internal IncompleteStatement(string kind, params IPhrase[] phrases)
            : base(kind, ParseErrorPhrase.UnparsableProgramError, phrases)
        {
        }

        /// <summary>
        /// 指定された座標上にある要素を返す。
        /// </summary>
        public override ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            // Unlike the base, this descends into the children, so phrases inside an incomplete
            // statement can still be found by position.
            return PPhrase.HitTestPhrase(comp, this.Phrases);
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.IncompleteStatement;
    }
}
