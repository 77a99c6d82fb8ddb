/*
 * Wraps another interpreter object and forwards identity, child lookup, debug names, type
 * selection, managed conversion and removal state to it. ProduireType is the only member answered
 * locally, from the runtime type of this wrapper, so a subclass reports its own interpreter type.
 * Dispose passes through only when the wrapped object is disposable.
 */
using System;
using Torbetix.CoreLibrary;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix
{
    [非表示]
    public class RuntimePObject : IProduireClass, IPObject, IDisposable
    {
        protected IPObject obj;

        public IPObject BasePObject
        {
            get
            {
                return obj;
            }
        }
        /// <summary>
        /// PObjectが除去され、リソースが解放されているかどうかを取得します。
        /// </summary>
        public bool IsRemoved
        {
            get
            {
                return obj.IsRemoved;
            }
        }

        public PType ProduireType
        {
            // Uses GetType(), so the lookup reflects the most derived subclass rather than the
            // wrapped object's type.
            get { return PluginManager.GetProduireType(GetType()); }
        }

        #region IProduireValue メンバ


        public object ManagedObject 
        { 
            get 
            {
                return obj.ManagedObject;
            }
        }

        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
            // Wrapped objects that are not IDisposable are left alone.
            if (obj is IDisposable)
                (obj as IDisposable).Dispose();
        }

        #endregion

        #region IPObject メンバ

        public bool EqualReference(IPObject pobject)
        {
            return obj.EqualReference(pobject);
        }

        public IPObject GetChild(IPhrase phrase, bool recursive, IScope scope)
        {
            return obj.GetChild(phrase, recursive, scope);
        }
        public string GetDebugName()
        {
            return obj.GetDebugName();
        }

        public bool SelectPObject(Torbetix.TypeModel.PType searchType, out IPObject result)
        {
            return obj.SelectPObject(searchType, out result);
        }

        public bool ToManagedValue(Type managedType, out object result)
        {
            return obj.ToManagedValue(managedType, out result);
        }

        #endregion
    }
}
