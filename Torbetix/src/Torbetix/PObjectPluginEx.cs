/*
 * Builds a composite object plugin that holds, besides its base object, one part plugin for each
 * type that the plugin type implements, so that a lookup by type can be routed to the matching
 * part. The constructor registers the composite and each wrapper part in the creator's shared
 * PluginCache, and it reuses parts already cached for the same base object and type; with no
 * creator, a private cache is used. SelectPObject and ToManagedValue search the parts before
 * falling back to this object. The finalizer releases the cache entries, and Create chooses
 * between this composite and a plain PObjectPlugin.
 */
using System;
using App.Invocation;

namespace Torbetix
{
	/// <summary>
	/// 実装する型ごとのプラグインオブジェクトを束ねる拡張プラグインオブジェクトを提供します。
	/// </summary>
	public sealed class PObjectPluginEx : PObjectPlugin
	{
		/// <summary>
		/// Parallel to pType.Implements: index i holds the part for Implements[i], or null when
		/// that type is an interface. The whole array is null when there are no implements.
		/// </summary>
		private readonly PObjectPlugin[] coheredPlugins;

		private PluginCache links;

		private PObjectPluginEx(ICreator creator, TypeModel.PTypePlugin pType, IProduireClass baseObject)
			: base(pType)
		{
			this.baseObject = baseObject;

			if (creator == null)
			{
				links = new PluginCache();
			}
			else
			{
				links = ((IIreServiceContainer)creator).GetSerivce<PluginCache>();
				// Registering first means that later lookups for this base object and type,
				// including those made while the parts below are built, return this instance.
				links.Register(baseObject, this);
			}

			var implements = pType.Implements;

			if (implements != null)
			{
				coheredPlugins = new PObjectPlugin[implements.Length];
				for (int i = 0; i < implements.Length; i++)
				{
					TypeModel.PType type = implements[i];

					// A part already cached for this base object and type is reused. Otherwise, a
					// wrapper type gets a fresh instance that is bound to the base object and
					// registered, and any other class type goes through Create, which can build a
					// nested composite.
					if (!links.TryGet(baseObject, type, out coheredPlugins[i]))
					{
						if (type.ManagedType.IsInterface == false)
						{
							if (type.IsWarpperType)
							{
								var type_plg = (type as TypeModel.PTypePlugin).CreateInstance(creator, false, null) as PObjectPlugin;
								coheredPlugins[i] = type_plg;

								var drv = type_plg.ManagedObject as IPDriverType;
								if (drv != null)
								{
									drv.SetBaseObject(baseObject);
								}

								links.Register(baseObject, type_plg);
							}
							else
							{
								coheredPlugins[i] = Create(creator, type as TypeModel.PTypePlugin, baseObject);
							}
						}
					}
				}
			}
			else
			{
				coheredPlugins = null;
			}
		}

		/// <summary>
		/// Runs when the garbage collector finalizes this object, and removes the cache entries of
		/// this plugin and its parts.
		/// </summary>
		~PObjectPluginEx()
		{
			links.Release(this);
		}

		/// <summary>
		/// <see cref="produireType"/>が<paramref name="searchType"/>で指定される<see cref="PType"/>プロパティと派生関係を持っているかどうかを検査します。
		/// この戻り値が<c>true</c>のとき、指定される<see cref="PType"/>プロパティと派生関係を持っていることを示します。
		/// </summary>
		/// <param name="searchType">派生関係を検査するための<see cref="PType"/>オブジェクト。</param>
		/// <param name="result">派生関係を持つプラグインオブジェクト。</param>
		public override bool SelectPObject(TypeModel.PType searchType,out IPObject result)
		{
			var implements = produireType.Implements;

			if (implements != null)
			{
				for (int i = 0; i < implements.Length; i++)
				{
					// The first implemented type that equals or inherits from searchType and has a
					// built part wins; if none matches, this object answers only when its own type
					// inherits from searchType.
					if ((implements[i] == searchType || implements[i].IsInherit(searchType)) && coheredPlugins[i] != null)
					{
						result = coheredPlugins[i];
						return true;
					}
				}
			}

			if (produireType.IsInherit(searchType))
			{
				result = this;
				return true;
			}
			else
			{
				result = null;
				return false;
			}			
		}

		/// <summary>
		/// このオブジェクトを処理系の周囲の値へ変換します。
		/// </summary>
		/// <param name="managedType">周囲の値の型を表す<see cref="Type"/>オブジェクト。</param>
		/// <param name="result">変換した値。</param>
		public override bool ToManagedValue(Type managedType, out object result)
		{
			foreach (var plg in coheredPlugins ?? new PObjectPlugin[0])
			{
				// The match is on the exact runtime type of each part's managed object, so a
				// managedType that is only a base class or interface of it falls through to the
				// base conversion.
				if (plg != null && plg.ManagedObject.GetType() == managedType)
				{
					return plg.ToManagedValue(managedType, out result);
				}
			}

			return base.ToManagedValue(managedType, out result);
		}		

		/// <summary>
		/// コアレスされているプラグインオブジェクトプロキシをすべて取得します。
		/// </summary>
		/// <returns>プラグインオブジェクトプロキシの配列。</returns>
		internal override PObjectPlugin[] GetChildPlugins()
		{
			return this.coheredPlugins;
		}

		/// <summary>
		/// <see cref="PObjectPluginEx"/>オブジェクトを作成します。
		/// </summary>
		/// <param name="creator"><see cref="ICreator"/>オブジェクト。</param>
		/// <param name="baseObject">基底オブジェクト。</param>
		/// <returns>プラグインオブジェクトプロキシ。</returns>
		public static PObjectPlugin Create(ICreator creator, IProduireClass baseObject)
		{
			var pType = TypeModel.PluginManager.GetProduireType(baseObject.GetType()) as TypeModel.PTypePlugin;
			return Create(creator, pType, baseObject);
		}

		/// <summary>
		/// <see cref="PObjectPluginEx"/>オブジェクトを作成します。
		/// </summary>
		/// <param name="creator"><see cref="ICreator"/>オブジェクト。</param>
		/// <param name="pType">プラグイン型オブジェクト。</param>
		/// <param name="baseObject">基底オブジェクト。</param>
		/// <returns>プラグインオブジェクトプロキシ。</returns>
		public static PObjectPlugin Create(ICreator creator, TypeModel.PTypePlugin pType, IProduireClass baseObject)
		{
			if (pType.HasExtention)
			{
				PObjectPlugin result;

				// The cache lookup needs a creator; with no creator, a new composite is always
				// built.
				if (creator == null || !((IIreServiceContainer)creator).GetSerivce<PluginCache>().TryGet(baseObject, pType, out result))
				{
					result = null;
				}

				if (result == null)
				{
					result = new PObjectPluginEx(creator, pType, baseObject);
				}

				return result;
			}
			else
			{
				// A type without extensions gets a plain proxy, and for a wrapper type the
				// driver's base object is cleared.
				var proxy= new PObjectPlugin(pType, baseObject);

				if (pType.IsWarpperType)
				{
					(baseObject as IPDriverType).SetBaseObject(null);
				}

				return proxy;
			}
		}
	}
}
