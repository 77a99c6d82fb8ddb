/*
 * Exposes a reflected event of a plugin type through IPEvent. Name, handler type and handler
 * registration pass straight to the wrapped EventInfo, while reading and access are fixed values.
 */
using System;
using System.Reflection;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// プラグイン型が公開するイベントの情報
    /// </summary>
    public class PEventInfoPlugin : IPEvent
    {
        public readonly EventInfo EventInfo;
        private PTypePlugin declaringType;

        public PEventInfoPlugin(EventInfo eventInfo, PTypePlugin declaringType)
        {
            this.EventInfo = eventInfo;
            this.declaringType = declaringType;
        }

        /// <summary>
        /// 指定したオブジェクトのイベントにハンドラを登録します。
        /// </summary>
        public void AddEventHandler(object target, Delegate handler)
        {
            // Registration goes straight through reflection, so target must be an instance of the
            // event's managed type, or null for a static event.
            EventInfo.AddEventHandler(target, handler);
        }

        #region IPEvent メンバ

        public Type EventHandlerType
        {
            get { return EventInfo.EventHandlerType; }
        }

        public string Name
        {
            get { return EventInfo.Name; }
        }

        public string Yomigana
        {
            // Plugin events supply no reading, so callers always get null here.
            get { return null; }
        }

        public Torbetix.Ast.AccessModifiers Modifier
        {
            // Always reported as public, whatever the reflected event's own accessibility is.
            get { return Torbetix.Ast.AccessModifiers.Public; }
        }

        public PType DeclaringType
        {
            get { return declaringType; }
        }

        #endregion
    }
}
