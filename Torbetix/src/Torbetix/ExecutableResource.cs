/*
 * Wraps a ResourceManager and returns its entries by key as raw objects, byte arrays or text, and
 * can write a byte entry to a file. Text comes straight from string entries or is decoded from
 * byte entries with the encoding FileUtils detects.
 */
using System.IO;
using System.Reflection;
using System.Resources;

using Boolean = System.Boolean;
using Exception = System.Exception;

namespace Torbetix
{
	/// <summary>
	/// リソース内の集合を管理する型。
	/// </summary>
	public class ExecutableResource : IQualetroResource
	{
		ResourceManager rm;

		/// <summary>
		/// エントリ アセンブリにあるリソースを取得する新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="resourcePath"></param>
		public ExecutableResource(string resourcePath)
		{
			Assembly asm = Assembly.GetEntryAssembly();
			// The path constructor appends ".Items" to the base name, so passing "App" looks up
			// the resource set "App.Items" in the entry assembly.
			rm = new ResourceManager(resourcePath + ".Items", asm);
			return;
		}

		public ExecutableResource(ResourceManager rm)
		{
			this.rm = rm;
		}

		public void Add(string filename)
		{
		}
		public void Clear()
		{
		}


		#region IQualetroResource


		public object GetData(string 名前)
		{
			return rm.GetObject(名前);
		}

		public byte[] GetBytes(string key)
		{
			object obj = rm.GetObject(key);
			// A missing key or an entry that is not a byte array gives null.
			return obj as byte[];
		}

		public string GetText(string key)
		{
			object obj = rm.GetObject(key);
			if (obj is string)
			{
				return obj as string;
			}
			else if (obj is byte[] bytes)
			{
				return FileUtils.DetectEncoding(bytes).GetString(bytes);
			}
			// Missing keys and entries that are neither strings nor byte arrays give null.
			return null;
		}

		/// <summary>
		/// データをファイルに保存します。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="path"></param>
		public void Save(string key, string path)
		{
			byte[] bytes = rm.GetObject(key) as byte[];
			File.WriteAllBytes(path, bytes);
		}

		public void SetCache(string 名前, object result)
		{
		}

		#endregion //IQualetroResource

	}
}
