using Torbetix.TypeModel;
using Torbetix.Ast;

namespace Torbetix
{
	/// <summary>
	/// マネージドな静的プロトタイプを表すオブジェクト。
	/// </summary>
	public class PManagedStaticType : Torbetix.IPObject, IProduireValue, Torbetix.IPConvertable, IPManagedValue, IInspectable
	{
		protected PType produireType;

		internal PManagedStaticType( PType c )
		{
			this.produireType = c;
		}

		public bool IsRemoved
		{
			get
			{
				return false;
			}
		}

		public PType ProduireType
		{
			get
			{
				return this.produireType;
			}
		}
		public object ManagedObject
		{
			get { return null; }
		}

		/// <summary>
		/// Two static-type values count as the same reference when they represent the same type.
		/// </summary>
		public bool EqualReference( IPObject pobject )
		{
			PManagedStaticType other = pobject as PManagedStaticType;
			return other != null && other.produireType == this.produireType;
		}

		public IPObject GetChild( IPhrase phrase, bool recursive, IScope scope )
		{
			return null;
		}

		public string GetDebugName()
		{
			return null;
		}

		public IInspectData GetInspectData()
		{
			return null;
		}
		/// <summary>
		/// Answers a type search with itself when the type asked for is the type it represents.
		/// </summary>
		public bool SelectPObject( PType searchType, out IPObject result )
		{
			if ( searchType == this.produireType )
			{
				result = this;
				return true;
			}
			result = null;
			return false;
		}

		/// <summary>
		/// A static type never converts to a managed value.
		/// </summary>
		public bool ToManagedValue( System.Type managedType, out object result )
		{
			result = null;
			return false;
		}
	}
}
