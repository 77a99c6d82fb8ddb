/*
 * Wraps a plugin object so the interpreter can treat it as a Produire value of a given PType.
 * Derived classes that are themselves the plugin object point baseObject at this, while the public
 * constructor and CreateFrom wrap a separate object. Identity comparison, type selection and
 * conversion to managed values all work through the wrapped baseObject and produireType, so two
 * wrappers around the same object count as the same reference.
 */
using System;
using Torbetix.TypeModel;
using Torbetix.Ast;

namespace Torbetix
{
	/// <summary>
	/// プラグインの種類のオブジェクトを処理系の値として包むオブジェクト。
	/// </summary>
	public class PObjectPlugin : Torbetix.IPObject, IProduireValue, Torbetix.IPConvertable, IPManagedValue, IInspectable, IProduireClass
	{
		/// <summary>
		/// Null when a derived class uses the parameterless constructor and never sets it;
		/// SelectPObject then matches no type.
		/// </summary>
		protected PType produireType;
		/// <summary>
		/// The wrapped object; equal to this for derived classes built with the protected
		/// constructors.
		/// </summary>
		protected IProduireClass baseObject;

		/// <summary>
		/// 種類を派生クラスが設定します。派生クラス(辞書、表配列など)は自身が基底オブジェクトです。
		/// </summary>
		protected PObjectPlugin()
		{
			this.baseObject = this;
		}

		/// <summary>
		/// 派生クラスは自身が基底オブジェクトです。
		/// </summary>
		protected PObjectPlugin( PTypePlugin produireType )
		{
			this.produireType = produireType;
			this.baseObject = this;
		}

		public PObjectPlugin( PTypePlugin produireType, IProduireClass baseObject )
		{
			this.produireType = produireType;
			this.baseObject = baseObject;
		}

		/// <summary>
		/// プラグインのオブジェクトを包んだオブジェクトを作成します。
		/// </summary>
		public static PObjectPlugin CreateFrom( IProduireClass baseObject )
		{
			return CreateFrom( null, baseObject );
		}

		/// <summary>
		/// プラグインのオブジェクトを包んだオブジェクトを作成します。
		/// </summary>
		public static PObjectPlugin CreateFrom( ICreator creator, IProduireClass baseObject )
		{
			// A plugin object that already is one is handed back as it is.
			if( baseObject is PObjectPlugin plugin )
				return plugin;

			// Any other object gets a new wrapper from PObjectPluginEx.Create, with creator passed
			// through as given; the one-argument overload passes null.
			return PObjectPluginEx.Create( creator, baseObject );
		}

		public PType ProduireType
		{
			get { return this.produireType; }
		}

		public object ManagedObject
		{
			get { return this.baseObject; }
		}

		public bool IsRemoved
		{
			get { return false; }
		}

		/// <summary>
		/// Identity is that of the wrapped plugin object, not of the wrapper.
		/// </summary>
		public virtual bool EqualReference( IPObject pobject )
		{
			// Compares wrapped objects, not wrappers, so two PObjectPlugin instances built around
			// the same baseObject are equal references. Any other IPObject matches only if it is
			// this very wrapper.
			if( pobject is PObjectPlugin )
				return ( pobject as PObjectPlugin ).baseObject == this.baseObject;

			return pobject == this;
		}

		/// <summary>
		/// Matches this type and its bases.
		/// </summary>
		public virtual bool SelectPObject( PType searchType, out IPObject result )
		{
			// Matches when searchType is exactly this type or one it inherits from. The object
			// returned is always this wrapper, never baseObject.
			if( this.produireType != null && ( searchType == this.produireType || this.produireType.IsInherit( searchType ) ) )
			{
				result = this;
				return true;
			}
			result = null;
			return false;
		}

		/// <summary>
		/// コアレスされているプラグインオブジェクトを取得します。単独のプラグインには、ありません。
		/// </summary>
		internal virtual PObjectPlugin[] GetChildPlugins()
		{
			return null;
		}

		public string GetDebugName()
		{
			IPField strprop;
			// Uses the string value of a field named 内容 when the type has one; otherwise it falls
			// back to the type name.
			if( this.produireType.TryGetField( "内容", out strprop ) )
			{
				return PConverter.ToString( this.produireType.GetFieldValue( this, strprop ) as IPConvertable );
			}
			return this.produireType.Name;
		}

		public IPObject GetChild( IPhrase phrase, bool recursive, IScope scope )
		{
			return null;
		}

		/// <summary>
		/// このオブジェクトを処理系の周囲の値へ変換します。
		/// </summary>
		public virtual bool ToManagedValue( Type managedType, out object result )
		{
			// The checks run in order and the first that fits wins. Null asks for the raw wrapped
			// object. Next comes a Produire value type that the wrapper satisfies, then the
			// wrapped object, then the wrapper, and finally a string request, which gets the debug
			// name. For example, asking for object while baseObject is set returns baseObject,
			// because that check comes before the wrapper check.
			if( managedType == null )
			{
				result = this.baseObject;
			}
			else if( WKTypes.IProduireValue.IsAssignableFrom( managedType ) && managedType.IsAssignableFrom( this.GetType() ) )
			{
				result = this;
			}
			else if( this.baseObject != null && managedType.IsAssignableFrom( this.baseObject.GetType() ) )
			{
				result = this.baseObject;
			}
			else if( managedType.IsAssignableFrom( this.GetType() ) )
			{
				result = this;
			}
			else if( managedType == WKTypes.String )
			{
				result = GetDebugName();
			}
			else if( this.baseObject is IPConvertable convertable && !ReferenceEquals( convertable, this ) )
			{
				// As a last resort the conversion is handed to the wrapped object when it is
				// convertible itself. The ReferenceEquals test keeps a self-wrapping derived class
				// from calling back into this method forever.
				return convertable.ToManagedValue( managedType, out result );
			}
			else
			{
				result = null;
				return false;
			}
			return true;
		}

		public virtual IInspectData GetInspectData()
		{
			return PObjectManaged.GetInspectData( this );
		}
	}
}
