/*
 * Named tree node holding a collection of child inspect data.
 */
using System.Collections.Generic;

namespace Torbetix;

/// <summary>
/// 変数の一覧からツリーリストを参照する際の情報を取り扱います。
/// </summary>
public class ListInspectData : IInspectData
{
	/// <summary>
	/// 配列に格納されているオブジェクのタイトルが格納されます。
	/// </summary>
	public string Name;
	/// <summary>
	/// 配列に格納されている配列の一覧を参照します。
	/// </summary>
	public readonly ICollection<IInspectData> Data;
	public ListInspectData(string name, ICollection<IInspectData> data)
		:
		this(name)
	{
		this.Data = data;
	}
	public ListInspectData(string name, IInspectData data)
		:
		this(name)
	{
		// A single child is wrapped in a one-element collection.
		this.Data = [data];
	}

	/// <summary>
	/// Both public constructors chain here to set Name.
	/// </summary>
	private ListInspectData(string name)
	{
		this.Name = name;
	}
}
