/*
 * Particle token for が with phrase type が助詞, printed as its text followed by its class name.
 */
using Torbetix;
using Torbetix.Ast;

namespace Fragments;

internal class GaParticleToken : 助詞字句
{
	public GaParticleToken():base("が")
	{

	}

	public override PhraseTypes PhraseType => PhraseTypes.が助詞;

	public override string ToString()
        {
            return string.Format("{0}({1})", Text, GetType().Name);
        }
}
