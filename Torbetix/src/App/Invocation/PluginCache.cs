/*
 * Keeps a table of object plugins keyed by an object's hash code joined with a type name, so that
 * a plugin built for one base object and type can be found again instead of being built twice.
 * Register adds an entry and TryGet looks one up, both using Key. Release removes a plugin's entry
 * and then walks its child plugins recursively. Close empties the whole table.
 */
using System.Collections.Generic;
using Torbetix;
using Torbetix.TypeModel;

namespace App.Invocation
{
	/// <summary>
	/// 処理系内でオブジェクトが入れ子になっているとき、その関係を削除するために使うクラス
	/// </summary>
	internal class PluginCache:IQualetroHostWatcherService,IIreHostService
	{
		/// <summary>
		/// 処理系が作成したオブジェクトプラグインのテーブル
		/// </summary>
		private Dictionary<string, PObjectPlugin> linkedObjectPlugins = new Dictionary<string, PObjectPlugin>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PluginCache()
		{
		}

		/// <summary>
		/// オブジェクトが入れ子となるプラグインを関係テーブルから削除する
		/// </summary>
		/// <param name="plugin"><see cref="PObjectPlugin"/>オブジェクト</param>
		internal void Release(PObjectPlugin plugin)
		{
			string keyp;
			// The key here has the same shape as Key but uses the plugin's ManagedObject hash, so
			// the entry is found only when ManagedObject is the base object it was registered
			// under.
			var kind = plugin.ManagedObject.GetHashCode();

			keyp = kind.ToString() + plugin.ProduireType.Name;

			if (linkedObjectPlugins.ContainsKey(keyp))
			{
				linkedObjectPlugins.Remove(keyp);
			}

			// Child plugins are released recursively, so a composite plugin frees its parts too;
			// null children are skipped, and a null child array ends the walk.
			if (plugin.GetChildPlugins() != null)
			{
				foreach (var plug in plugin.GetChildPlugins())
				{
					if (plug != null)
					{
						Release(plug);
					}
				}
			}
		}

		/// <summary>
		/// 入れ子となっているオブジェクトが処理系に存在しているかどうかを検査する
		/// </summary>
		/// <param name="baseObject">検査する<see cref="IProduireClass"/>インターフェイスを実装しているオブジェクト</param>
		/// <param name="extendClass">入れ子になっている型を表す<see cref="PType"/></param>
		/// <param name="result">処理系が作成した入れ子のオブジェクトプラグイン</param>
		internal bool TryGet(IProduireClass baseObject,PType extendClass, out PObjectPlugin result)
		{
			var key = Key(baseObject, extendClass);
			return linkedObjectPlugins.TryGetValue(key, out result);
		}

		/// <summary>
		/// 新たにオブジェクトプラグインを入れ子のオブジェクトの関係テーブルに追加する
		/// </summary>
		/// <param name="baseObject">検査する<see cref="IProduireClass"/>インターフェイスを実装しているオブジェクト</param>
		/// <param name="obj">追加するオブジェクトプラグイン</param>
		internal void Register(IProduireClass baseObject, PObjectPlugin obj)
		{
			var key = Key(baseObject, obj.ProduireType);
			// Dictionary.Add throws ArgumentException when the same base object and type name pair
			// is already present, so a second registration fails rather than replacing the first.
			linkedObjectPlugins.Add(key, obj);
		}

		/// <summary>
		/// インスタンスが廃棄されるときに呼び出される
		/// </summary>
		public void Close()
		{
			linkedObjectPlugins.Clear();
		}

		private static string Key(IProduireClass baseObject, PType extendClass)
		{
			// Example: a base object whose hash code is 42 and a type named X give the key "42X";
			// different objects with equal hash codes share a key.
			return baseObject.GetHashCode().ToString() + extendClass.Name;
		}
	}
}
