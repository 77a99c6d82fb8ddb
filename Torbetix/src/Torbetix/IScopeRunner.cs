/*
 * Scope that can advance by Step, reporting a bool, and be closed.
 */
namespace Torbetix
{
    /// <summary>
    /// デバッグを行う単位を用いて、プログラムを走らせたり、デバッグ監視を行えるクラス
    /// </summary>
    public interface IScopeRunner : IScope
    {
        bool Step();

        void Close();
    }
}
