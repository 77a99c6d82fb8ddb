/*
 * Exception whose constructors build the message by appending, after a newline, one of three
 * things: a plugin name, a type's namespace-qualified name, or a member's declaring type plus
 * member name.
 */
using System;
using System.Reflection;

namespace Torbetix
{
    /// <summary>
    /// プラグインで発生した例外を表します。
    /// </summary>
    public class PluginException : Exception
    {
        internal PluginException(string message, string pluginName)
            : base(String.Concat(message, Environment.NewLine, "プラグイン名:", pluginName))
        {
        }

        internal PluginException(string message, Type type)
            : base(String.Concat(message, Environment.NewLine, "プラグイン名:",
                       Environment.NewLine, "クラス名:", type.Namespace, ".", type.Name))
        {
        }

        /// <summary>
        /// DeclaringType is dereferenced here, so a MemberInfo without a declaring type, such as a
        /// module-level method, raises NullReferenceException.
        /// </summary>
        internal PluginException(string message, MemberInfo memberInfo)
            : base(String.Concat(message, Environment.NewLine,
                        ":", memberInfo.DeclaringType.Namespace, ".", memberInfo.DeclaringType.Name, ".", memberInfo.Name))
        {
        }
    }
}
