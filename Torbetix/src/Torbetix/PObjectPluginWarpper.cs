/*
 * Wraps a managed object in a plugin type: it creates a fresh instance of that type's managed
 * class and hands the object to it through IPDriverType.SetBaseObject.
 */
using System;
using Torbetix.TypeModel;
using Torbetix.Ast;

namespace Torbetix
{
	public sealed class PObjectPluginWarpper : PObjectPlugin
	{
		private readonly IPDriverType getData;
		private readonly object me;

		public PObjectPluginWarpper( PTypePlugin produireType, object managedObject )
			: base( produireType )
		{
			this.me = managedObject;
			try
			{
				this.baseObject = Activator.CreateInstance( produireType.ManagedType ) as IProduireClass;
			}
			catch( Exception e )
			{
				// Exceptions from Activator.CreateInstance are rethrown as ProduireException,
				// using the inner exception when present, such as the one a throwing constructor
				// raises.
				if( e.InnerException is null )
				{
					throw new ProduireException( e );
				}
				else
				{
					throw new ProduireException( e.InnerException );
				}
			}
			// The created instance must implement IPDriverType, or the SetBaseObject call fails.
			this.getData = this.baseObject as IPDriverType;
			this.getData.SetBaseObject( managedObject );
		}

		public override bool EqualReference( IPObject pobject )
		{
			if( pobject is PObjectPluginWarpper )
			{
				// Compares the created instances, or the created instance against the other
				// object's managed object.
				return ( pobject as PObjectPluginWarpper ).baseObject == this.baseObject;
			}
			else if( pobject is PObjectManaged )
			{
				return ( pobject as PObjectManaged ).ManagedObject == this.baseObject;
			}
			return false;
		}

		public IPDriverType WarpperObject { get => this.getData; }
	}
}
