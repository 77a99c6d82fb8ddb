/*
 * Wraps an arbitrary .NET object together with the PType that describes it, so script code can
 * hold, compare, convert and inspect it. The public constructor derives the type from the object's
 * runtime type, and identity, conversion and inspection all work from the wrapped object. A static
 * helper builds inspection data for any value by reading its plugin properties.
 */
using System;
using System.Collections.Generic;
using Torbetix.TypeModel;
using Torbetix.Ast;
using PType = Torbetix.TypeModel.PType;

namespace Torbetix
{
	/// <summary>
	/// マネージドの値を表すオブジェクト。
	/// </summary>
	[種類("ドットネット物")]
	public class PObjectManaged : Torbetix.IPObject, IProduireValue, Torbetix.IPConvertable, IPManagedValue, IInspectable
	{
		protected PType produireType;
		protected object baseObject;

		internal PObjectManaged(PType c, object d)
		{
			this.produireType = c;
			this.baseObject = d;
		}
		public PObjectManaged( object baseObject )
		{
			this.baseObject = baseObject;
			// A null object makes GetType throw NullReferenceException.
			this.produireType = PTypeManaged.GetInstanceManaged( baseObject.GetType() );
		}

		public bool EqualReference( IPObject pobject )
		{
			// Two wrappers are equal references only when they wrap the very same object.
			return pobject is PObjectManaged &&
					( pobject as PObjectManaged ).baseObject == this.baseObject;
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
			get
			{
				return this.baseObject;
			}
		}
		public bool IsRemoved
		{
			get
			{
				return false;
			}
		}

		public bool SelectPObject( PType searchType, out IPObject result )
		{
			if( searchType == this.produireType )
			{
				result = this;
				return true;
			}
			result = null;
			return false;
		}

		public string GetDebugName()
		{
			IPField strprop = null;
			if( this.produireType.TryGetField( "内容", out strprop ) )
			{
				return PConverter.ToString( this.produireType.GetFieldValue( this, strprop ) as IPConvertable );
			}
			return this.produireType.Name;
		}
		public object this[int index, string measureWord]
		{
			get { return null; }
		}
		public IPObject GetChild( Torbetix.Ast.IPhrase phrase, bool recursive, IScope scope )
		{
			return null;
		}

		public bool ToManagedValue( Type managedType, out object result )
		{
			// Checked in order. A null type returns the raw object, and a script value type
			// returns the wrapper. A type the object already is, or a control type, returns the
			// raw object; an IPObject type returns the wrapper. String and Type use ToString and
			// GetType, and anything else tries Convert.ChangeType.
			if( managedType == null )
			{
				result = this.baseObject;
			}
			else if( WKTypes.IProduireValue.IsAssignableFrom( managedType ) )
			{
				result = this;
			}
			else if( managedType.IsAssignableFrom( this.baseObject.GetType() ) )
			{
				result = this.baseObject;
			}
			else if( ScriptEngine.EngineEnvironment.IsControl( managedType ) )
			{
				result = this.baseObject;
			}
			else if( WKTypes.IPObject.IsAssignableFrom( managedType ) )
			{
				result = this;
			}
			else if( managedType == WKTypes.String )
			{
				result = this.baseObject.ToString();
			}
			else if( managedType == WKTypes.Type )
			{
				result = this.baseObject.GetType();
			}
			else
			{
				try
				{
					result = Convert.ChangeType( this.baseObject, managedType );
				}
				catch( InvalidCastException )
				{
					result = null;
					return false;
				}
			}
			return true;
		}
		public IInspectData GetInspectData()
		{
			// IConvertible values show their text; other objects show only their runtime type
			// name.
			if( this.baseObject is IConvertible )
			{
				return new StringInspectData( ( this.baseObject as IConvertible ).ToString() );
			}
			return new StringInspectData( this.ManagedObject.GetType().Name );
		}

		static public IInspectData GetInspectData( IProduireValue structValue )
		{
			PType st = structValue.ProduireType;
			List<IInspectData> strDatas = new List<IInspectData>();
			foreach( IPPropertyInfo item in st.GetAllProperties() )
			{
				PPropertyInfoPlugin prop = item as PPropertyInfoPlugin;
				// Only readable plugin properties are listed; a read that throws is shown as
				// 'name=無'.
				if( prop != null && prop.CanRead )
				{
					IProduireValue strMember;

					try
					{
						strMember = st.GetPropertyValueOn( structValue, item, null );
					}
					catch( Exception )
					{
						strMember = null;
					}
					// A plugin object that is not a value type becomes a nested entry to expand
					// later, while inspectable values are inlined with the property name prefixed.
					if( strMember is PObjectPlugin && ( !( strMember is IPValueType ) ) )
					{
						strDatas.Add( new VirtualInspectData( "", item.Name, strMember as IInspectable ) );
					}
					else if( strMember is IInspectable )
					{
						IInspectData insdata = ( strMember as IInspectable ).GetInspectData();
						if( insdata is ListInspectData )
						{
							ListInspectData list_data = insdata as ListInspectData;

							list_data.Name = item.Name + " ：" + list_data.Name;
						}
						else
						{
							StringInspectData edata = insdata as StringInspectData;

							insdata = new StringInspectData( item.Name + "=" + edata.Data );
						}
						strDatas.Add( insdata );
					}
					else if( strMember != null )
					{
						strDatas.Add( new StringInspectData(
														item.Name + "=" +
														PConverter.ToString( strMember ) ) );
					}
					else
					{
						strDatas.Add( new StringInspectData( item.Name + "=" + "無" ) );
					}
				}
			}
			return new ListInspectData( st.Name, strDatas );
		}
	}
}
