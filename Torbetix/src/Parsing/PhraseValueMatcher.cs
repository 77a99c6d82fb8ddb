/*
 * Delegate that tries to get a value from a phrase, returning success and the value through out.
 */
namespace Parsing
{
	using Torbetix;
	using Torbetix.Ast;

	internal delegate bool PhraseValueMatcher(IPhrase phrase, out IProduireValue value, bool flag, App.Invocation.ScopeBase scope);
}
