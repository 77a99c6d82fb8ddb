/*
 * Read-only value describing one call-stack entry, made of a procedure, its code range and a
 * length, and compared on all three fields.
 */
using Torbetix.Ast;

namespace Torbetix;

public struct InspectorCalleeInfo
{
	public readonly Procedure Procedure;
	public readonly CodeRange Range;
	public readonly int Length;
	internal InspectorCalleeInfo(Procedure procedure, CodeRange range, int length)
	{
		Procedure = procedure;
		Range = range;
		Length = length;
	}

	public override bool Equals(object obj)
	{
		var info = (InspectorCalleeInfo)obj;
		return Procedure == info.Procedure && Range.Equals(info.Range) && Length == info.Length;
	}
	public override int GetHashCode()
	{
		return Procedure.GetHashCode() + Range.GetHashCode() + Length.GetHashCode();
	}
	public override string ToString()
	{
		// Shows the procedure's display name, then the range, then the struct's type name.
		return string.Format("{0}@{1}({2})", Procedure.DisplayName, Range, GetType().Name);
	}
}
