/*
 * Generic delegate building a TResult value from two arguments of chosen types.
 */
namespace Parsing
{
	internal delegate TResult TokenBuilder<TResult, T1, T2>(T1 arg1, T2 arg2);
}
