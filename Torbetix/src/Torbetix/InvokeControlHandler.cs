/*
 * Parameterless delegate returning an object, passed to InvokeUI and InvokeUIThread.
 */
namespace Torbetix
{
    public delegate object InvokeControlHandler();
}
