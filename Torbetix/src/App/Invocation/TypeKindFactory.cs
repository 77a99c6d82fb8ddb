/*
 * Produces 種類字句 tokens that carry the type given at construction, so each factory instance serves
 * the name or names of one type.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Invocation;

internal
class TypeKindFactory : ITokenFactory
{
    private readonly PType ptype;

    public TypeKindFactory(PType type) => ptype = type;

    public bool AcceptsType(System.Type h) => h.IsAssignableFrom(typeof(種類字句));

    public bool AcceptsPhraseType(PhraseTypes h) => h == PPhrase.GetPhraseType(typeof(種類字句));

    /// <summary>
    /// Every token from this instance holds the same ptype; only the matched text t differs.
    /// </summary>
    public Token CreateToken(TrieNode<ITokenFactory> c, string t)
        => new 種類字句(t, ptype);
}
