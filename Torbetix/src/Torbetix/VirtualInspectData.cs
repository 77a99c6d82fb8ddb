/*
 * Tree node whose children are loaded from an IInspectable on the first request and then cached.
 */
namespace Torbetix;

/// <summary>
/// 中身の存在を遅延して読み込む事ができるツリーリストを取り扱います。
/// </summary>
public class VirtualInspectData : IInspectData
{
	private string _prefix;
	private string _name;
	IInspectable _value;
	IInspectData _inspectData;
	public VirtualInspectData(string prefix, string name, IInspectable value)
	{
		_prefix = prefix;
		_name = name;
		_value = value;
	}
	public string Name
	{
		get
		{
			return _prefix + _name;
		}
	}

	public IInspectData GetInspectData()
	{
		// On the first call only, a ListInspectData result is used directly and its name replaces
		// the one shown in Name. Any other result is wrapped in a list named by the prefix.
		if (_inspectData == null)
		{
			var value = _value.GetInspectData();
			if (value is ListInspectData)
			{
				var listValue = value as ListInspectData;
				_name = listValue.Name;
				_inspectData = listValue;
			}
			else
			{
				_inspectData = new ListInspectData(_prefix, value);
			}
		}
		return _inspectData;
	}
}
