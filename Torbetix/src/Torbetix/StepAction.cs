/*
 * Stepping modes: none, step, step out and step over.
 */
namespace Torbetix
{
    public enum StepAction
    {
        None,
        Step,
        StepOut,
        StepOver
    }
}
