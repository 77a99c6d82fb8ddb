/*
 * Terminal token holding only matched text, tagged with the 定型字句 phrase type.
 */
namespace Torbetix.Ast
{
    // 助詞になる前の文字列
    [TokenKind(PhraseTypes.定型字句)]
    public class 定型字句 : TerminalToken
    {
        internal 定型字句(string value) : base(value) { }

        public override PhraseTypes PhraseType { get => PhraseTypes.定型字句; }
    }
}
