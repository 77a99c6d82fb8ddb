/*
 * Keeps a table of files registered by file name and serves their bytes, text, path or a cached
 * object on demand. The same name keys both the file table and a cache of objects set through
 * SetCache, and Remove and Clear empty both.
 */
namespace Torbetix {
	/// <summary>
	/// プロジェクトリソースを扱うクラス。
	/// </summary>
	public class DesignerResource : IQualetroResource {
		/// <summary>
		/// ファイル情報からリソースを登録する。
		/// </summary>
		public void Add(string filename) {
			System.IO.FileInfo f = new System.IO.FileInfo(filename);
			// Keyed by the name without its directory, so a later file with the same name replaces
			// the earlier one.
			plus[f.Name] = f;
		}

		/// <summary>
		/// リソースの名前からバイト配列を取得する。
		/// </summary>
		public byte[] GetBytes(string key) {
			System.IO.FileInfo info;
			if (!plus.TryGetValue(key, out info)) {
				return null;
			}
			return FileUtils.ToBytes(System.IO.File.OpenRead(info.FullName));
		}

		/// <summary>
		/// リソースの名前からテキストを取得する。
		/// </summary>
		public string GetText(string key) {
			System.IO.FileInfo info;
			if (!plus.TryGetValue(key, out info)) {
				return null;
			}
			return FileUtils.OpenText(info.FullName);
		}

		/// <summary>
		/// リソースに入っているファイルを取得する。
		/// </summary>
		public System.IO.FileInfo[] GetFiles() {
			System.IO.FileInfo[] result = new System.IO.FileInfo[plus.Count];

			int index = 0;
			foreach (System.IO.FileInfo info in plus.Values) {
				result[index++] = info;
			}
			return result;
		}

		public object GetData(string 名前) {
			System.IO.FileInfo info;
			if (!plus.TryGetValue(名前, out info)) return null;
			// A cached object is returned only for a registered name; otherwise the file's full
			// path is returned.
			if (cached.ContainsKey(名前)) return cached[名前];
			return info.FullName;
		}

		public void Clear() {
			plus.Clear();
			cached.Clear();
		}

		public void Save(string key, string path) {
			System.IO.FileInfo info;
			if (!plus.TryGetValue(key, out info)) {
				return;
			}
			// File.Copy without an overwrite flag throws when path already exists.
			System.IO.File.Copy(info.FullName, path);
		}

		public void Remove(string key) {
			plus.Remove(key);
			cached.Remove(key);
		}

		internal bool Contains(string 名前) {
			return plus.ContainsKey(名前);
		}

		public void SetCache(string 名前, object result) {
			cached[名前] = result;
		}

		private System.Collections.Generic.Dictionary<string, System.IO.FileInfo> plus = new System.Collections.Generic.Dictionary<string, System.IO.FileInfo>();
		private System.Collections.Generic.Dictionary<string, object> cached = new System.Collections.Generic.Dictionary<string, object>();
	}
}
