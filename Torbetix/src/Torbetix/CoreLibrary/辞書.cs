/*
 * Implements the script dictionary. 辞書<T> keeps entries in a Dictionary keyed by IProduireValue,
 * and 辞書 is the IProduireValue-valued form registered with the type system. Entries come from
 * managed dictionaries, evaluated dictionary literals or key=value text. They go back out as text,
 * pair lists, inspect data, or managed Hashtable and generic dictionary instances. String keys are
 * wrapped as runtime values before lookup, and array values stored through the IProduireValue
 * indexer, and therefore through 設定 and 一括設定, are cloned.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using App.Invocation;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/dictionary.htm")]
[対応型(typeof(Dictionary<object, object>))]
[変換型(typeof(Hashtable))]
[説明("見出しとそれに対応する値を持つ種類です。")]
public sealed class 辞書 : 辞書<IProduireValue>
{
	public 辞書() : base(dictionaryType) { }

	public 辞書(string? value) : base(dictionaryType)
	{
		this.内容 = value;
	}

	internal 辞書(IDictionary dic) : base(dic) { }

	/// <summary>
	/// Looked up once per class; static field initializers run before the first instance is
	/// created, so the constructors see it set.
	/// </summary>
	private static readonly PTypePlugin? dictionaryType = PluginManager.GetProduireType(WKTypes.辞書) as PTypePlugin;
}

[変換器(typeof(辞書変換器))]
public class 辞書<T> : PObjectPlugin, IPStringConvertable, IInspectable
{
	/// <summary>
	/// Keys are converted to runtime values and values are cast to T; Dictionary.Add throws if two
	/// source keys convert to equal keys.
	/// </summary>
	internal 辞書(IDictionary dic) : this()
	{
		foreach (object key in dic.Keys)
		{
			object value = dic[key];
			IProduireValue prkey = PConverter._CreateFromObj(key);
			T value2 = PConverter.CastTo<T>(value);

			this.Entries.Add(prkey, value2);
		}
	}

	internal 辞書(Hashtable ht) : this((IDictionary)ht) { }

	/// <summary>
	/// String keys of the literal are used as text, and the other keys and all values are
	/// evaluated. If any evaluation fails, construction stops with the entries added so far,
	/// whereas FromConstant returns null in that case.
	/// </summary>
	internal 辞書(ScopeBase ievaluator, 辞書定数句 ast) : this()
	{
		for (int i = 0; i < ast.Values.Length; i++)
		{
			IProduireValue prkey;
			if (ast.GetKeyString(i) is string str) prkey = new 文字列(str);
			else if (!ievaluator.TryEvaluateOrdinal(ast.Keys[i], out prkey)) return;

			IProduireValue pritem;
			if (!ievaluator.TryEvaluateOrdinal(ast.Values[i], out pritem)) return;
			T value = PConverter.CastTo<T>(pritem);
			this.Entries.Add(prkey, value);
		}
	}

	internal Dictionary<IProduireValue, T> Entries = new();

	protected 辞書(PType produireType)
	{
		this.produireType = produireType;
	}

	public 辞書() { }

	public 辞書(string value) : this()
	{
		this.内容 = value;
	}

	/// <summary>
	/// Always builds the IProduireValue-valued 辞書 whatever T is; duplicate keys in the literal make
	/// Add throw.
	/// </summary>
	internal static 辞書? FromConstant(ScopeBase evaluator, 辞書定数句 ast)
	{
		辞書 辞書 = new 辞書();
		for (int i = 0; i < ast.Values.Length; i++)
		{
			IProduireValue prkey;
			if (ast.GetKeyString(i) is string str) prkey = new 文字列(str);
			else if (!evaluator.TryEvaluateOrdinal(ast.Keys[i], out prkey)) return null;

			IProduireValue pritem;
			if (!evaluator.TryEvaluateOrdinal(ast.Values[i], out pritem)) return null;

			辞書.Entries.Add(prkey, pritem);
		}
		return 辞書;
	}

	/// <summary>
	/// Removing a key that is not present is silently ignored.
	/// </summary>
	[自分から]
	[動詞("消す", "削除")]
	public void 削除([を] IProduireValue キー) => Entries.Remove(キー);

	[自分から]
	[動詞("取得")]
	public T 取得([を] IProduireValue キー)
	{
		return 得る(キー);
	}

	/// <summary>
	/// Unlike the indexers, which return default for a missing key, 得る and 取得 throw.
	/// </summary>
	[自分から]
	[動詞("得る", よみ = "える")]
	public T 得る([を] IProduireValue キー)
	{
		if (Entries.TryGetValue(キー, out T? item)) return item;
		else throw new ProduireException("指定したキーが辞書に見つかりません。");
	}

	[自分へ]
	[動詞("設定")]
	public void 設定([として] IProduireValue キー, [を] T 内容)
	{
		this[キー] = 内容;
	}

	[自分へ]
	[手順("存在するか")]
	public bool 存在するか([が] IProduireValue キー) => Entries.ContainsKey(キー);

	/// <summary>
	/// Keys and values are paired by position up to the shorter list. Extra items are ignored, and
	/// a repeated key keeps its last value.
	/// </summary>
	[自分へ]
	[動詞("一括設定")]
	public void 一括設定([として] IProduireValue[] キー一覧, [を] T[] 一覧)
	{
		for (int i = 0; i < 一覧.Length && i < キー一覧.Length; i++)
		{
			this[キー一覧[i]] = 一覧[i];
		}
	}

	[自分を]
	[動詞("すべて消す", "クリア")]
	public void すべて消す() => Entries.Clear();

	[設定項目]
	public int 個数 => Entries.Count;

	/// <summary>
	/// Keys converted to text in the enumeration order of Entries; 見出し一覧 returns the same keys as
	/// runtime values.
	/// </summary>
	[設定項目][非表示]
	public string[] 見出し
	{
		get
		{
			string[] list = new string[Entries.Count];
			int index = 0;
			foreach (KeyValuePair<IProduireValue, T> item2 in Entries) { list[index++] = PConverter.ConvertTo<string>(item2.Key); }
			return list;
		}
	}

	[設定項目]
	public IProduireValue[] 見出し一覧
	{
		get
		{
			IProduireValue[] list = new IProduireValue[Entries.Count];
			int index = 0;
			foreach (KeyValuePair<IProduireValue, T> item2 in Entries) { list[index++] = item2.Key; }
			return list;
		}
	}


	[設定項目]
	public string? 内容
	{
		// Writes one key=value line per entry. Line breaks inside values become a literal \n so
		// each entry stays on one line, and a null value prints as empty.
		get
		{
			System.Text.StringBuilder sb = new();
			foreach (var (key, value) in Entries)
			{
				if (sb.Length > 0) sb.AppendLine();
				T value2 = value;
				string? rvalue;
				if (value2 != null)
				{
					rvalue = PConverter.ToString(value2);
					rvalue = rvalue.Replace(Environment.NewLine, @"\n");
				}
				else
				{
					rvalue = "";
				}
				sb.Append(PConverter.ToString(key));
				sb.Append("=");
				sb.Append(rvalue);
			}
			return sb.ToString();
		}
		set
		{
			// Parses line by line without clearing existing entries, so it merges and overwrites.
			// Lines without '=' or with an empty key are skipped. The split is at the first '=',
			// so a=b=c stores key a with value b=c. A value wrapped in braces becomes a 配列, and
			// anything else stays a string.
			StringReader strreader = new(value!);
			while (true)
			{
				string? str = strreader.ReadLine();
				if (str == null) break;
				int index = str.IndexOf('=');
				if (index == -1) continue;
				string left = str[..index];
				if (string.IsNullOrEmpty(left)) continue;
				文字列 value1 = new 文字列(left);
				string right = str[++index..];
				if (right.StartsWith("{") && right.EndsWith("}"))
				{
					配列 value2 = new 配列(right);
					this[value1] = PConverter.CastTo<T>(value2);
				}
				else
				{
					this[value1] = PConverter.CastTo<T>(right);
				}
			}
		}
	}

	[設定項目]
	public 辞書組み合わせ<T>[] 一覧
	{
		// Returns a snapshot of the pairs, so later changes to the dictionary don't alter it.
		get
		{
			List<辞書<T>.辞書組み合わせ<T>> list = new List<辞書<T>.辞書組み合わせ<T>>();
			foreach (KeyValuePair<IProduireValue, T> item2 in Entries)
			{
				list.Add(new(item2.Key, item2.Value));
			}
			return list.ToArray();
		}
	}

	/// <summary>
	/// Inspectable values whose data is a list become expandable entries labelled (key)=(name), and
	/// other inspect data is wrapped under the (key) label. Plain values show as (key) followed by
	/// their text.
	/// </summary>
	public override IInspectData GetInspectData()
	{
		List<IInspectData> list = new(Entries.Count);
		foreach (KeyValuePair<IProduireValue, T> t in Entries)
		{
			string index = "(" + PConverter.ToString(t.Key) + ")";
			if (t.Value is IInspectable)
			{
				IInspectable? inspectable = t.Value as IInspectable;
				if (inspectable == null)
				{
					list.Add(new StringInspectData(index + "無"));
					continue;
				}
				IInspectData obj = inspectable.GetInspectData();
				if (obj is ListInspectData)
				{
					ListInspectData? listInspectData = obj as ListInspectData;
					list.Add(new VirtualInspectData("", index + "=(" + listInspectData!.Name + ")", inspectable));
				}
				else list.Add(new ListInspectData(index, obj));
			}
			else list.Add(new StringInspectData(index + PConverter.ToString(t.Value)));
		}
		return new ListInspectData($"辞書 [{Entries.Count}]", list);
	}

	/// <summary>
	/// Lookups by string first wrap the key with PConverter._CreateFromObj. Null keys throw, and a
	/// missing key returns default rather than throwing.
	/// </summary>
	[設定項目]
	public T? this[string key]
	{
		get
		{
			if (key == null) throw new ProduireException("キーが無です。");
			IProduireValue key2 = PConverter._CreateFromObj(key);
			Entries.TryGetValue(key2, out T? value);
			return value;
		}
		set
		{
			if (key == null) throw new ProduireException("無をキーとすることはできません。");
			IProduireValue key2 = PConverter._CreateFromObj(key);
			Entries[key2] = value!;
		}
	}

	[設定項目]
	public T? this[IProduireValue key]
	{
		get
		{
			if (key == null) throw new ProduireException("キーが無です。");
			Entries.TryGetValue(key, out T? value);
			return value;
		}
		set
		{
			// Assigning an existing key overwrites its value; the clone is made before the
			// null-key check.
			if (value is 配列形) value = (T)(value as 配列形)!.Clone();
			if (key == null) throw new ProduireException("無をキーとすることはできません。");
			Entries[key] = value!;
		}
	}

	/// <summary>
	/// null, object and Hashtable requests get a Hashtable, whose Add throws if converted keys
	/// collide. Other generic IDictionary types are created through their parameterless
	/// constructor, using the first two generic arguments as key and value types. They are filled
	/// through the indexer, so colliding keys overwrite. Strings get 内容, and anything else returns
	/// false.
	/// </summary>
	public override bool ToManagedValue(Type managedType, out object? result)
	{
		if (WKTypes.IProduireValue == managedType)
		{
			result = this;
		}
		else if (managedType == null || managedType == WKTypes.Object || managedType == typeof(Hashtable))
		{
			Hashtable hashtable = new Hashtable();
			foreach (var (key, value) in Entries)
			{
				hashtable.Add(PConverter.ConvertTo<object>(key), PConverter.CastTo<object>(value));
			}
			result = hashtable;
		}
		else if (typeof(IDictionary).IsAssignableFrom(managedType) && managedType.IsGenericType)
		{
			IDictionary dictionary = (Activator.CreateInstance(managedType) as IDictionary)!;
			Type[] gargs = managedType.GetGenericArguments();
			foreach (var (key, value) in Entries)
			{
				dictionary[PConverter.ConvertTo(key, gargs[0])] = PConverter.CastTo(value, gargs[1])!;
			}
			result = dictionary;
		}
		else if (managedType == WKTypes.String)
		{
			result = this.内容;
		}
		else
		{
			result = null;
			return false;
		}

		return true;
	}

	/// <summary>
	/// 辞書の種類の一つの組み合わせを指します。
	/// </summary>
	[種類(ClassLoadMode.Explicit)]
	public class 辞書組み合わせ<Tv> : IProduireClass
	{
		/// <summary>
		/// Set only by the constructor, so a pair never changes after 一覧 creates it.
		/// </summary>
		private IProduireValue key;
		private Tv value;

		/// <summary>
		/// 辞書組み合わせの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="key">辞書に使われるキー</param>
		/// <param name="value">値として使われるオブジェクト</param>
		public 辞書組み合わせ(IProduireValue key, Tv value)
		{
			this.key = key;
			this.value = value;
		}

		/// <summary>
		/// 見出しを取得します
		/// </summary>
		[設定項目]
		public IProduireValue キー => this.key;

		/// <summary>
		/// 辞書へ収録されている値を取得します
		/// </summary>
		[設定項目]
		public Tv 内容 => value;

		/// <summary>
		/// Also returns the key=value string when no target type is given.
		/// </summary>
		public bool ToManagedValue(Type managedType, out object? result)
		{
			if (WKTypes.IProduireValue == managedType) result = this;
			else if (managedType == null || managedType == WKTypes.String) result = $"{キー}={内容}";
			else
			{
				result = null;
				return false;
			}
			return true;
		}
	}
}
