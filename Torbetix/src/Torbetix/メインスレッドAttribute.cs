using System;

namespace Torbetix
{
    /// <summary>
    /// メインスレッド(UIスレッド)で実行する必要がある種類であることを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public class メインスレッドAttribute : Attribute
    {
    }
}
