/*
 * Invokes with a scope and parameters, returning a result typed as T.
 */
namespace Torbetix
{
    public interface IProduireDelegate
    {
        T Invoke<T>(IScope scope, params object[] parameters);
    }
}
