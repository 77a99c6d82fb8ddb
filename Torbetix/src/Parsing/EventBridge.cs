/*
 * Adapts a stored delegate to an event that expects a different handler type. The constructor
 * records the event's handler type and the target delegate's own type. CreateHandler returns a
 * delegate of the event's type bound to this object's Invoke method, and Invoke forwards each call
 * to the stored delegate according to that delegate's type.
 */
using System;

namespace Parsing
{
    class EventBridge
    {
        System.Type type1;
        System.Type type2;
        Torbetix.IPObject myObject;
        Delegate handler;

        internal EventBridge(Type handlerType, Torbetix.IPObject owner, Delegate target)
        {
            this.type1 = handlerType;
            this.type2 = target.GetType();
            myObject = owner;
            handler = target;
        }

        public Torbetix.IPObject Owner
        {
            get { return myObject; }
            set { myObject = value; }
        }

        internal Delegate CreateHandler()
        {
            if (type1 == Torbetix.WKTypes.ProduireEventHandler)
            {
                return CreateProduireEventHandler();
            }
            else if (type1 == Torbetix.WKTypes.EventHandler)
            {
                return CreateEventHandler();
            }
            else
            {
                return CreateEventHandler(type1);
            }
        }
        System.EventHandler CreateEventHandler()
        {
            return new System.EventHandler(this.Invoke);
        }
        Delegate CreateEventHandler(Type handlerType)
        {
            // Binds Invoke's MethodInfo to this instance under the requested delegate type;
            // CreateDelegate throws if that type's signature does not fit.
            return Delegate.CreateDelegate(handlerType, this, new System.EventHandler(this.Invoke).Method);
        }
        Torbetix.ProduireEventHandler CreateProduireEventHandler()
        {
            return new Torbetix.ProduireEventHandler(this.Invoke);
        }
        void Invoke(object sender, EventArgs e)
        {
            // The cast to ProduireEventArgs throws for other EventArgs, and a target of any third
            // type is never invoked.
            if (type2 == Torbetix.WKTypes.ProduireEventHandler)
                (handler as Torbetix.ProduireEventHandler).Invoke(sender, (Torbetix.ProduireEventArgs)e);
            else if (type2 == Torbetix.WKTypes.EventHandler)
                (handler as System.EventHandler).Invoke(sender, e);
        }
    }
}
