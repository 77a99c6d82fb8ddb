/*
 * Token interface adding the Keywords value that identifies which keyword it is.
 */
namespace Torbetix
{
    using Torbetix.Ast;

    public interface IKeywordToken : IToken, IPhrase, IStatement, ICodeElement
    {
        Keywords Keyword { get; }
    }
}
