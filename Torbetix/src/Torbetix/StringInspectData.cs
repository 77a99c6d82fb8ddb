/*
 * Inspect data for a string value, with an optional type.
 */
using Torbetix.TypeModel;

namespace Torbetix;

/// <summary>
/// 長い文字列を含む文字列を表すインスペクトデータです。
/// </summary>
public class StringInspectData : IInspectData
{
	public string Data;

	internal StringInspectData(string data)
	{
		this.Data = data;
	}

	/// <summary>
	/// 値の型
	/// </summary>
	public readonly PType ProduireType;

	internal StringInspectData(string data, PType type)
		: this(data)
	{
		this.ProduireType = type;
	}

	public string Title
	{
		get
		{
			// Titles over 50 characters are cut: a 60-character string shows its first 50
			// characters plus "...", which makes 53.
			if (Data.Length > 50)
			{
				return Data.Substring(0, 50) + "...";
			}
			return Data;
		}
	}
}
