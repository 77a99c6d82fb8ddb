/*
 * Turns a matched particle into its token class: a few trie keys get dedicated tokens, keys found
 * in a fixed set of core particles become 主要助詞字句, and the rest become plain 助詞字句.
 */
using System.Linq;
using Fragments;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation;

/// <summary>
/// 助詞レクサー
/// </summary>
internal class ParticleTokenFactory : ITokenFactory
{
    public static readonly ParticleTokenFactory Instance = new();

    /// <summary>
    /// Core particles whose forms become 主要助詞字句; membership is tested with each entry's Contains.
    /// </summary>
    readonly static IPParticle[] SpecialParticles = [
        PParticle.を,
        PParticle.へ,
        PParticle.から,
        PParticle.まで,
        PParticle.として,
        PParticle.で,
        PParticle.だけ
    ];

    protected ParticleTokenFactory() { }

    public bool AcceptsType(System.Type type)
        => type.IsAssignableFrom(typeof(助詞字句));

    // カテゴリーと種類
    public bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(助詞字句));

    public Token CreateToken(TrieNode<ITokenFactory> node, string t)
    {
        // The token class is chosen by the trie node's key, while t becomes the text of the 主要助詞字句
        // and 助詞字句 tokens.
        var content = node.Key;

        // Dedicated keys are tested before the core set, so a key such as が never reaches the set
        // lookup and always gives GaParticleToken.
        return content switch
        {
            "である" => new CopulaDeToken(),
            "が"     => new GaParticleToken(),
            "について" => new AboutParticleToken2(content),
            "の"     => new 連体詞の字句(),
            _ =>
            SpecialParticles.Any(particle => particle.Contains(content)) ? new 主要助詞字句(t)
            : new 助詞字句(t)
        };
    }
}
