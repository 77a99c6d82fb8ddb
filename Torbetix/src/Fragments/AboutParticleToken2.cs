/*
 * Particle token for the about-style particles; it reports AboutParticleToken as its phrase type
 * and prints its text with its class name.
 */
using Torbetix;
using Torbetix.Ast;

namespace Fragments;

/// <summary>
/// "について"を表す助詞字句
/// </summary>
[非表示]
[TokenKind(PhraseTypes.AboutParticleToken)]
internal class AboutParticleToken2 : 助詞字句
{
    internal AboutParticleToken2(string value)
        : base(value) { }

    public override PhraseTypes PhraseType => PhraseTypes.AboutParticleToken;

    public override string ToString() => $"{Text}({GetType().Name})";
}
