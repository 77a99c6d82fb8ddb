/*
 * Matches one fixed string and creates a fresh T through its parameterless constructor; node and
 * the matched text t are not passed to the token.
 */
using App.Invocation;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace Bindings;

/// <summary>
/// 指定した字句型を生成するレクサー
/// </summary>
internal class GenericTokenFactory<T> : StringMatcher where T : Token, new()
{
    internal GenericTokenFactory(string text) : base(text) { }

    public override bool AcceptsType(System.Type type)
        => type.IsAssignableFrom(typeof(T));

    public override bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(T));

    public override Token CreateToken(TrieNode<ITokenFactory> node, string t)
        => new T();
}
