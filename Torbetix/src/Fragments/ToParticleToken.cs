/*
 * Particle token for と with phrase type と助詞, printed as its text followed by its class name.
 */
using Torbetix;
using Torbetix.Ast;

namespace Fragments;

internal class ToParticleToken : 助詞字句
{
	public ToParticleToken() : base("と")
	{

	}
    public override PhraseTypes PhraseType => PhraseTypes.と助詞;
    public override string ToString()
    {
        return string.Format("{0}({1})", Text, GetType().Name);
    }
}
