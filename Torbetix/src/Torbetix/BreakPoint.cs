/*
 * Describes an interpreter stop position. When a procedure is known, the position is kept as a
 * line relative to that procedure. LineNo, IsAtLine, Equals and ToString all read this relative
 * form, and absolute lines come from Procedure.GetLineNo. BreakPointCollection keeps breakpoints
 * as a list and can drop all of those in one file.
 */
using Torbetix.Ast;
using System;

namespace Torbetix;

/// <summary>
/// インタープリタの停止位置
/// </summary>
[Serializable]
public class BreakPoint : BreakRange
{
	/// <summary>
	/// Null when the scope had no procedure; line numbers are then absolute.
	/// </summary>
	[NonSerialized]
	public readonly Procedure? Procedure;
	/// <summary>
	/// Line offset from procedure.GetLineNo(1), or the absolute line when Procedure is null.
	/// </summary>
	public readonly int LocalLineNo;

	public BreakPoint() : base() { }

	internal BreakPoint(global::App.Invocation.IVariableTable element, Torbetix.Ast.CodeRange range) : base(element.CurrentFile().FullPath, range)
	{
		// A scope that matches none of these patterns leaves Procedure at null.
		if (element is global::Bindings.ProcedureScope2 cpro)
		{
			Procedure = cpro.CurrentProcedure2;
		}
		else if (element is global::Bindings.ConstructScope)
		{
			Procedure = null;
		}
		else if (element is global::App.Invocation.ScopeBase annotation)
		{
			Procedure = annotation.CurrentProcedure();
		}

		// Example: with Start.LineNo 14 and a procedure whose GetLineNo(1) is 10, LocalLineNo is
		// 15 - 10 = 5.
		LocalLineNo = GetLocalLineNo(Procedure, range.Start.LineNo + 1);
	}

	/// <summary>
	/// The base position is derived from the local line, and the statement length is 0.
	/// </summary>
	public BreakPoint(Procedure procedure, int localLineNo, int row) : base(procedure.Construct.ProduireFile.FullPath, procedure.GetLineNo(localLineNo), row, 0)
	{
		LocalLineNo = localLineNo;
		Procedure = procedure;
	}

	public static int GetLocalLineNo(Procedure? procedure, int lineNo)
	{
		if (procedure == null)
			return lineNo;
		var construct = procedure.Construct;
		var fastStartLine = procedure.GetLineNo(1);
		return lineNo - fastStartLine;
	}

	/// <summary>
	/// 同じ位置を指しているか判定
	/// </summary>
	public override bool Equals(object? obj)
	{
		var b = obj as BreakPoint;
		if (b == null)
			return false;

		// Breakpoints without a Procedure compare by path, local line and Row alone, because both
		// name properties return "".
		return
			b.FullPath == FullPath &&
			b.ConstructName == ConstructName &&
			b.ProcedureName == ProcedureName &&
			b.LocalLineNo == LocalLineNo &&
			b.Row == Row;
	}

	/// <summary>
	/// 指定の行番号と同じ行を指しているならtrue
	/// </summary>
	internal bool IsAtLine(int lineNo)
	{
		int l;
		if (Procedure != null)
			l = Procedure.GetLineNo(LocalLineNo);
		else
			l = LineNo;

		return lineNo == l;
	}

	/// <summary>
	/// 構造名
	/// </summary>
	public string ConstructName
	{
		get
		{
			if (Procedure == null) { return ""; }
			return Procedure.Construct is GlobalConstruct ? "(全体)" : Procedure.Construct.Name;
		}
	}

	/// <summary>
	/// プロシージャ名
	/// </summary>
	public string ProcedureName
	{
		get
		{
			if (Procedure == null) { return ""; }
			return Procedure.VerbName;
		}
	}

	/// <summary>
	/// Recomputed from the procedure on each read, so it follows the procedure's current line
	/// mapping.
	/// </summary>
	public override int LineNo => Procedure == null ? lineNo : Procedure.GetLineNo(LocalLineNo);

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public override string ToString()
	{
		// Row is stored zero-based, so 1 is added to show the column.
		return string.Format("{0}→{1} {2}行目の{3}文字目", ConstructName, ProcedureName, LocalLineNo, Row + 1);
	}
}

public class BreakPointCollection : System.Collections.Generic.List<BreakPoint>
{
	/// <summary>
	/// 指定のファイルにあるブレークポイントをすべて削除します。
	/// </summary>
	public void RemoveFile(string fullPath)
	{
		for (var n = 0; n < Count; n++)
		{
			if (this[n].FullPath == fullPath)
			{
				RemoveAt(n);
				// Stepping back makes the element that shifted into slot n get checked next.
				// Example: removing index 2 moves old index 3 into 2.
				n--;
			}
		}
	}
}
