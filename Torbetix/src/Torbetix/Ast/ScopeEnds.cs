/*
 * Lists the ways a scope can end: normally, by returning a value, by a break, or by a continue.
 */
#nullable enable
namespace Torbetix.Ast
{
    public enum ScopeEnds
    {
        None,
        ReturnedValue,
        Breaked,
        Continue
    }
}
