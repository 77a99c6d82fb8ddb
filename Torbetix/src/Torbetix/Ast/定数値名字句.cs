/*
 * Terminal token for a constant-value name; it stores only its text and phrase type.
 */
namespace Torbetix.Ast
{
    // 定数値名
    [TokenKind(PhraseTypes.定数値名字句)]
    public class 定数値名字句 : TerminalToken
    {
        internal 定数値名字句(string value) : base(value) { }

        public override PhraseTypes PhraseType { get => PhraseTypes.定数値名字句; }
    }
}
