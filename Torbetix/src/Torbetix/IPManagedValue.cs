/*
 * Exposes a single object through the read-only ManagedObject property.
 */
namespace Torbetix
{
    public interface IPManagedValue
    {
        object ManagedObject { get; }
    }
}
