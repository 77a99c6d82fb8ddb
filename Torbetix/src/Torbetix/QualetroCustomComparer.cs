/*
 * Adapts a script delegate to IComparer<T>. Each Compare call invokes the wrapped PDelegate in the
 * stored scope with the two values and returns its int result, so sort order follows the sign that
 * the script returns.
 */
using System.Collections.Generic;

namespace Torbetix
{
    /// <summary>
    /// 手順を使って値を比較します。
    /// </summary>
    public class QualetroCustomComparer<T> : IComparer<T>
    {
        private readonly PDelegate comparer;
        private readonly IScope scope;

        public QualetroCustomComparer(PDelegate action, IScope scope)
        {
            this.comparer = action;
            this.scope = scope;
        }

        public int Compare(T x, T y)
        {
            return comparer.pDelegate.Invoke<int>(this.scope, new object[] { x, y });
        }
    }
}
