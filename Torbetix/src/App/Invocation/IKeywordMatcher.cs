/*
 * Extends the token factory contract with a test for one Torbetix.Keywords value.
 */
namespace App.Invocation
{
    interface IKeywordMatcher : Parsing.ITokenFactory
    {
        bool MatchKeyword(Torbetix.Keywords keyword);
    }
}
