namespace Parsing
{
	using Torbetix.Ast;

	internal interface IItReferenceHolder
	{
		IItReferedPhrase ItReferedPhrase { get; set; }

		/// <summary>
		/// Lets callers test for a referred phrase without reading it.
		/// </summary>
		bool HasItReferedPhrase { get; }
	}
}
