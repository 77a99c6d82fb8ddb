/*
 * Generic void delegate taking two arguments of independently chosen types.
 */
namespace Parsing
{
	internal delegate void PairAction<T1, T2>(T1 arg1, T2 arg2);
}
