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
		/// Every comparison succeeds, so any two static-type values count as the same reference.
		/// </summary>
		public bool EqualReference( IPObject pobject )
		{
			return true;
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
		/// Answers every type search with itself, whatever type is asked for.
		/// </summary>
		public bool SelectPObject( PType searchType, out IPObject result )
		{
			result = this;
			return true;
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
