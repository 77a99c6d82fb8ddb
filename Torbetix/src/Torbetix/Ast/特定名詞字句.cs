/*
 * A terminal token for a keyword that holds its text and its Keywords value, and also marks itself
 * as a literal phrase.
 */
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class 特定名詞字句 : TerminalToken, IKeywordToken, IToken, IPhrase, IStatement, ICodeElement, ILiteralPhrase
    {
        private readonly Keywords keyword;

        public override PhraseTypes PhraseType => PhraseTypes.KeywordToken;

        public Keywords Keyword => keyword;

        public 特定名詞字句(string value, Keywords keyword)
            : base(value)
        {
            this.keyword = keyword;
        }
    }
}
