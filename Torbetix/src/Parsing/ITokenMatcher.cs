/*
 * Contract for testing the token at a cursor against a type and finding a typed match index in
 * text.
 */
namespace Parsing
{
	using Torbetix.Ast;
	using System;

	internal interface ITokenMatcher
	{
		bool MatchesType(TokenCursor cursor, Type type);

		bool Matches(TokenCursor cursor);

		bool IsCompatible(TokenCursor cursor, Type type);

		int FindIndex(string text, int start, Type type);
	}
}
