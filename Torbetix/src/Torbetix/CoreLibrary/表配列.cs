/*
 * Stores a table as a list of row arrays, where each row is a 配列 of arbitrary values and rows may
 * differ in length. Rows and columns are numbered from 1 at the script level and converted to
 * zero-based positions internally. The row indexer setter pads with null rows, so several loops
 * here skip or stop at null entries. Text goes in and out through 内容, which ParseRows parses, and
 * delimited output goes through ToDelimitedText. Searches report zero-based positions, and column
 * search and column extraction start at the second row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Parsing;

namespace Torbetix.CoreLibrary;

/// <summary>
/// 表の情報を保持します。
/// 行と列で構成され、それぞれ任意の要素を保持できます。
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/table.htm")]
public sealed class 表配列 : PObjectPlugin, IPStringConvertable, ICloneable
{
	/// <summary>
	/// Row list; entries can be null where the indexer padded past the end.
	/// </summary>
	internal List<配列>? Rows;
	internal 表配列(List<配列>? raw)
	{
		produireType = Torbetix.TypeModel.PluginManager.GetProduireType(typeof(表配列));
		Rows = raw;
	}

	public 表配列() : this(new List<配列>())
	{
	}

	/// <summary>
	/// The rows are built by parsing value through the setter of 内容.
	/// </summary>
	internal 表配列(string? value)
	{
		this.内容 = value;
	}

	[自分("の")]
	[動詞("交換")]
	public void 交換([と] int 列その1, [を] int 列その2)
	{
		this.列交換(列その1, 列その2);
	}

	[自分("の")]
	[動詞("交換")]
	public void 列交換([序数詞("列", "と")] int 列その1, [序数詞("列", "を")] int 列その2)
	{
		// Columns are one-based, and zero or negative numbers throw. Rows too short to hold either
		// column are skipped. The first null row ends the loop, so rows after it are not touched.
		int column1 = 列その1 - 1;
		if (column1 < 0) throw new ProduireException(10, 64, column1 + 1, 列その1);
		int column2 = 列その2 - 1;
		if (column2 < 0) throw new ProduireException(10, 64, column2 + 1, 列その2);
		int length = this.Rows!.Count;
		for (int i = 0; i < length; i++)
		{
			配列? row = this.Rows[i];
			if (row == null) break;
			if (row.個数 <= column1 || row.個数 <= column2) continue;
			IProduireValue value1 = row[column1 + 1];
			row[column1 + 1] = row[column2 + 1];
			row[column2 + 1] = value1;
		}
	}

	[自分("の")]
	[動詞("交換")]
	public void 行交換([序数詞("行", "と")] int 列その1, [序数詞("行", "を")] int 列その2)
	{
		// Rows are one-based. Zero or negative numbers throw, but rows past the end make this a
		// silent no-op.
		int row1 = 列その1 - 1;
		if (row1 < 0) throw new ProduireException(10, 64, row1 + 1, 列その1);
		int row2 = 列その2 - 1;
		if (row2 < 0) throw new ProduireException(10, 64, row2 + 1, 列その2);
		int length = this.Rows!.Count;
		if (length <= row1 || length <= row2) return;
		配列 temp = this.Rows[row1];
		this.Rows[row1] = this.Rows[row2];
		this.Rows[row2] = temp;
	}

	/// <summary>
	/// With acceptCompleteMatch the values are compared for equality by PConverter.Compare and type
	/// is ignored. Otherwise the keyword's text is searched for inside the cell's text, so keyword
	/// ab matches cab, and case-insensitivity only affects that substring path.
	/// </summary>
	private bool Matches(IProduireValue targetValue, IProduireValue comparisonValue, bool acceptCompleteMatch, StringComparison type)
	{
		if (acceptCompleteMatch) return PConverter.Compare(targetValue, comparisonValue, OperatorTypes.Equal);
		string str = PConverter.ToString(comparisonValue);
		return PConverter.ToString(targetValue).IndexOf(str, type) != -1;
	}

	[自分を]
	[並べ替える動詞]
	internal void SortBy([を] IPObject obj, [へ] PLiteral mode) { }

	[動詞("探す", "検索")]
	public int[] 探す([を] IProduireValue キーワード, [序数詞("行", "から")][省略(-1)] int 行, [助詞("列", "から")][省略(-1)] int 列,
		[で][省略] PLiteral オプション,IreHost host)
	{
		bool b = false;
		StringComparison strComparison = StringComparison.CurrentCulture;

		// Only 大小区別しない and 完全一致 change behaviour; a missing or other option keeps case-sensitive
		// substring matching.
		switch (オプション?.Value)
		{
			case "大小区別しない":
				strComparison = StringComparison.CurrentCultureIgnoreCase;
				break;
			case "完全一致":
				b = true;
				break;
		}

		// Progress is reported only when the host supplies a progress service.
		var res = host.GetSerivce<HostServiceAdapter>()?.ProgressHost;

		List<int> list = [];
		// A column search takes precedence when both row and column are given, and with neither
		// the result is empty. The scan starts at the second row and records every matching row as
		// a zero-based position, so a match in the third row yields 2.
		if (列 != -1)
		{
			int length = this.Rows!.Count;
			for (int i = 1; i < length; i++)
			{
				配列 row = this.Rows[i];
				// 列 is passed to the row indexer as a one-based number, like its other callers
				// here.
				IProduireValue columnValue = row[列];
				if (this.Matches(columnValue, キーワード, b, strComparison)) list.Add(i);
				if(res != null) res.Process(i, length, default);
			}

			if (res != null) res.Process(length, length, default);
		}
		else if (行 != -1)
		{
			// The row number is one-based, but only the zero-based column of the first match is
			// returned, e.g. a match in column 3 gives [2].
			配列 row = this.Rows![行 - 1];
			int length = row.個数;
			for (int i = 0; i < length; i++)
			{
				IProduireValue columnValue = row[i + 1];
				if (this.Matches(columnValue, キーワード, b, strComparison))
				{
					list.Add(i);
					break;
				}

				if (res != null) res.Process(i, length, default);
			}

			if (res != null) res.Process(length, length, default);
		}
		return list.ToArray();
	}

	[補語("すべて")]
	[動詞("探す", "検索")]
	public int[] すべて探す([を] IProduireValue キーワード, [序数詞("行", "から")][省略(-1)] int 行, [序数詞("列", "から")][省略(-1)] int 列,
		[で][省略] PLiteral オプション, IScope scope)
	{
		bool isThisComplete = false;
		StringComparison stringComparison = StringComparison.CurrentCulture;
		switch (オプション?.Value)
		{
			case "大小区別しない":
				stringComparison = StringComparison.CurrentCultureIgnoreCase;
				break;
			case "完全一致":
				isThisComplete = true;
				break;
		}

		// Every cell of every row is tested, and the zero-based row position is added once per
		// matching cell, so a row with two matching cells appears twice.
		List<int> list = [];
		int c = this.Rows!.Count;
		for (int i = 0; i < c; i++)
		{
			int count = this.Rows[i].個数;
			for (int j = 0; j < count; j++)
			{
				IProduireValue columnValue = this.Rows[i][j + 1];
				if (this.Matches(columnValue, キーワード, isThisComplete, stringComparison))
					list.Add(i);
			}
		}
		return list.ToArray();
	}

	[動詞("取り出す")]
	public 配列? 取り出す([序数詞("行", "から")][省略(-1)] int row, [序数詞("列", "から")][省略(-1)] int col)
	{
		// A column is collected from the second row onward into a new 配列. A row is returned as the
		// stored row object itself, so edits to it change the table. With neither argument the
		// result is null.
		if (col != -1)
		{
			List<IProduireValue> raw = [];
			for (int y = 1; y < Rows!.Count; y++)
			{
				配列 r = Rows[y];
				IProduireValue out1 = r[col];
				raw.Add(out1);
			}
			return new 配列(raw);
		}
		else if (row != -1) return Rows![row - 1];
		else return null;
	}

	[自分から]
	[動詞("削除", "消す")]
	public 表配列 列目を消す([序数詞("列", "を")] int 列番号)
	{
		// Deletes the column from each existing row in place, so this table's rows change too and
		// the returned table shares the same row objects.
		int row = 列番号 - 1;
		List<配列> list = new(Rows!.Count);
		for (int i = 0; i < Rows.Count; i++)
		{
			配列 subarray = Rows[i];
			subarray.消す(row + 1);
			list.Add(subarray);
		}
		return new(list);
	}

	[自分から]
	[動詞("削除", "消す")]
	public 表配列 行目を消す([序数詞("行", "を")] int 行番号)
	{
		// Rows are range-checked and removed from a copied list, which leaves this table's row
		// list unchanged, though the row objects are still shared.
		int row = 行番号 - 1;
		if (row < 0 || Rows!.Count <= row) throw new ProduireException(PErrors.範囲外,"指定した行", 行番号);
		List<配列> list = [.. Rows!];
		list.RemoveAt(row);
		return new(list);
	}

	[自分から]
	[動詞("削除", "消す")]
	public 表配列 消す([を] int 番号) => 行目を消す(番号);

	[自分を]
	[手順名("CSVへ", "変換")]
	public string CSVへ変換() => ToDelimitedText(",", true);

	[自分を]
	[手順名("カンマ区切りへ", "変換")]
	public string カンマ区切りへ変換() => ToDelimitedText(",", true);

	[自分を]
	[手順名("タブ区切りへ", "変換")]
	public string タブ区切りへ変換() => ToDelimitedText("\t", false);

	[自分を]
	[手順名("TSVへ", "変換")]
	public string TSVへ変換() => ToDelimitedText("\t", false);

	/// <summary>
	/// Numbers are written as they are. When quot is set, other values are wrapped in double quotes
	/// with embedded quotes doubled, so a"b becomes "a""b". Tab output never quotes, and null rows
	/// are skipped.
	/// </summary>
	private string ToDelimitedText(string split, bool quot)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < Rows!.Count; i++)
		{
			配列 array = Rows[i];
			if (array == null) continue;
			string[] array2 = new string[array.個数];
			for (int j = 1; j <= array.個数; j++)
			{
				string text = PConverter.ToString(array[j]);
				if (array[j] is 数値) array2[j - 1] = text;
				else if (quot)
				{
					if (text.IndexOf('\"') != -1) text = text.Replace("\"", "\"\"");
					array2[j - 1] = "\"" + text + "\"";
				}
				else array2[j - 1] = text;
			}
			// Rows are separated by Environment.NewLine, with none after the last row.
			if (i > 0) sb.Append(Environment.NewLine);
			sb.Append(string.Join(split, array2));
		}
		return sb.ToString();
	}

	[設定項目]
	public 表配列 クローン => Clone() as 表配列;

	[設定項目]
	public string? 内容
	{
		get
		{
			// Joins the text form of each non-null row with newlines.
			StringBuilder builder = new StringBuilder();
			bool flag = true;
			foreach (配列 item in Rows!)
			{
				if (item == null) continue;
				if (flag) flag = false;
				else builder.Append(Environment.NewLine);

				builder.Append(item.内容);
			}
			return builder.ToString();
		}
		set => Rows = ParseRows(value);
	}

	/// <summary>
	/// An optional leading '{' is consumed. Each pass parses one row with ParseStatement and skips
	/// a following newline. A ',' moves on to the next row, a '}' ends parsing, and any other
	/// character continues with another row, so rows may be separated by commas or line breaks.
	/// </summary>
	private static List<配列> ParseRows(string? text)
	{
		List<配列> list = [];
		TextCursor l = new(text!, 0);
		if (l.CurrentChar() == '{') l.Advance();

		while (true)
		{
			if (l.IsAtEnd())
			{
				break;
			}

			List<IProduireValue> list2 = [];
			配列形<IProduireValue>.ParseStatement(l, list2);

			配列 item = new(list2);

			if (!l.IsAtEnd() && l.IsAtNewline()) l.Advance();

			list.Add(item);

			if (l.IsAtEnd())
			{
				break;
			}

			if (l.CurrentChar() == ',')
			{
				l.Advance();
				continue;
			}

			if (l.CurrentChar() != '}') continue;

			l.Advance();
			break;
		}
		return list;
	}

	/// <summary>
	/// Counts padded null rows too.
	/// </summary>
	[設定項目]
	public int 個数 => Rows!.Count;

	public 配列 this[int index]
	{
		// One-based; there is no range check of its own here, so an invalid number surfaces as the
		// List's exception.
		get
		{
			index--;
			return Rows![index];
		}
		set
		{
			// Stores a clone, so later edits to the assigned row don't reach the table. Past the
			// end the list is padded with null rows: with 2 rows, setting row 5 adds nulls at
			// positions 2 and 3 and puts the row at 4.
			index--;
			配列 newobj = (配列)value.クローン;
			if (index < Rows!.Count)
			{
				Rows[index] = newobj;
			}
			else
			{
				for (int i = Rows.Count; i < index; i++) Rows.Add(null!);

				Rows.Add(newobj);
			}
		}
	}

	[設定項目]
	public 配列 this[番目 ordinal] => this[ordinal.Index];

	[設定項目]
	public 配列 this[行目 ordinal] => this[ordinal.Index];

	/// <summary>
	/// IProduireValue gives the table itself and string gives 内容. Every other requested type gets
	/// an array of string arrays, one per row, and the method always reports success.
	/// </summary>
	public override bool ToManagedValue(Type managedType, out object? result)
	{
		if (WKTypes.IProduireValue == managedType) result = this;
		else if (managedType == WKTypes.String) result = this.内容;
		else
		{
			List<string[]> list = new();
			foreach (配列 item in Rows!) list.Add(PConverter.ConvertTo<string[]>(item));
			result = list.ToArray();
		}
		return true;
	}

	/// <inheritdoc/>
	public override IInspectData GetInspectData()
	{
		// Labels use the one-based row position, and null rows are skipped without renumbering the
		// others. A row whose data is already a list gets the label prefixed to its name instead
		// of an extra wrapper.
		List<IInspectData> list = new List<IInspectData>();

		for (int i = 0; i < Rows!.Count; i++)
		{
			if (Rows[i] != null)
			{
				string text = $"({i + 1})";
				IInspectData inspectData = Rows[i].GetInspectData();
				if (inspectData is ListInspectData)
				{
					ListInspectData listInspectData = inspectData as ListInspectData;
					listInspectData.Name = text + listInspectData.Name;
					list.Add(listInspectData);
				}
				else list.Add(new ListInspectData(text, inspectData));
			}
		}

		return new ListInspectData("配列", list);
	}

	public object? Clone()
	{
		表配列 table = new 表配列();

		// Each row is cloned, so the copy shares no row objects with the source; padded null rows stay null.
		foreach (配列 item in Rows!) table.Rows!.Add((配列)item?.クローン);
		return table;
	}
}
