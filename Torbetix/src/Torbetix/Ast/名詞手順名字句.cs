/*
 * Verb token variant tagged 名詞手順名: it appends " (名詞手順)" to the inherited display text and returns
 * null from GetPType.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // 名詞型手順
    [TokenKind(PhraseTypes.名詞手順名)]
    public class 名詞手順名字句 : 動詞字句
    {
        internal 名詞手順名字句(string value, 動詞語 verb) : base(value, verb) { }

        public override string DisplayText => base.DisplayText + " (名詞手順)";

        public override PhraseTypes PhraseType { get => PhraseTypes.名詞手順名; }

        public override PType GetPType() => null;
    }
}
