/*
 * Event delegate whose sender and event argument are both PObjectConstruct values.
 */
namespace Torbetix
{
    public delegate void ConstructEventHandler(PObjectConstruct sender, PObjectConstruct e);
}
