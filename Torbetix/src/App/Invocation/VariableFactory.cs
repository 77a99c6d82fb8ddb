/*
 * Produces 変数字句 tokens bound to the variable given to the primary constructor, one factory per
 * variable, with the matched text as the token's name.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation;

internal
class VariableFactory(Torbetix.Ast.PVariable variable) : ITokenFactory
{
    private readonly Torbetix.Ast.PVariable _variable = variable;

    public bool AcceptsType(System.Type h) => h.IsAssignableFrom(typeof(変数字句));

    public bool AcceptsPhraseType(PhraseTypes h) => h == PPhrase.GetPhraseType(typeof(変数字句));

    public Token CreateToken(TrieNode<ITokenFactory> c, string t) => new 変数字句(_variable, t);
}
