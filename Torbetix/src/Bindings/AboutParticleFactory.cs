/*
 * Matches the two listed particle strings and turns either into an AboutParticleToken2 that
 * carries the matched text, through one shared instance.
 */
using App.Invocation;
using Fragments;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace Bindings;

/// <summary>
/// "について"・"に対して"の助詞レクサー
/// </summary>
internal class AboutParticleFactory : StringListMatcher
{
    public static readonly AboutParticleFactory Instance = new();

    private AboutParticleFactory() : base(new string[] { "について", "に対して" }) { }

    /// <summary>
    /// Accepts AboutParticleToken2 or any base of it, so a request for 助詞字句 also takes this
    /// factory.
    /// </summary>
    public override bool AcceptsType(System.Type type)
        => type.IsAssignableFrom(typeof(AboutParticleToken2));

    public override bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(AboutParticleToken2));

    public override Token CreateToken(TrieNode<ITokenFactory> node, string t)
        => new AboutParticleToken2(t);
}
