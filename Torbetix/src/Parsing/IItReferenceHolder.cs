/*
 * Getter and setter pair plus a presence check for a stored IItReferedPhrase.
 */
namespace Parsing
{
	using Torbetix.Ast;

	internal interface IItReferenceHolder
	{
		IItReferedPhrase ItReferedPhrase();

		void ItReferedPhrase(IItReferedPhrase value);

		bool HasItReferedPhrase();
	}
}
