using Torbetix.Ast;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Torbetix;

/// <summary>
/// 停止範囲
/// </summary>
[Serializable]
public class BreakRange
{
	public readonly string FileName;
	public readonly string FullPath;
	protected readonly int lineNo;
	public readonly int Row;
	public readonly int StatementLength;
	public readonly Torbetix.Ast.CodeRange Range;

	public BreakRange()
	{

	}

	public BreakRange(string fullPath, int lineNo, int row, int statementLength)
	{
		if (!string.IsNullOrEmpty(fullPath))
			FileName = Path.GetFileName(fullPath);

		FullPath = fullPath;
		this.lineNo = lineNo;
		Row = row;
		StatementLength = statementLength;
		Range = Torbetix.Ast.CodeRange.Empty;
	}

	public BreakRange(string fullPath, Torbetix.Ast.CodeRange range)
	{
		if (!string.IsNullOrEmpty(fullPath))
			FileName = Path.GetFileName(fullPath);

		FullPath = fullPath;
		this.lineNo = range.Start.LineNo;
		// The range's Row is one-based and is stored zero-based; ToString adds one back.
		Row = range.Start.Row - 1;
		StatementLength = range.Length;
		Range = range;
	}

	public virtual int LineNo => lineNo;

	/// <summary>
	/// The text of line LineNo, read from the file the same way the parser reads it; null when the
	/// file cannot be read or has no such line.
	/// </summary>
	public string LineText
	{
		get
		{
			if (string.IsNullOrEmpty(FullPath) || LineNo < 1 || !File.Exists(FullPath))
				return null;
			string text = FileUtils.OpenText(FullPath);
			if (text == null)
				return null;
			string[] lines = text.Split('\n');
			return LineNo <= lines.Length ? lines[LineNo - 1].TrimEnd('\r') : null;
		}
	}

	public override string ToString()
	{
		return $"{FullPath} {LineNo}行目の{Row + 1}文字目";
	}
}
