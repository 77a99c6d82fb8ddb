/*
 * Lets an implementer be handed a base object through SetBaseObject.
 */
namespace Torbetix
{
    public interface IPDriverType
    {
        void SetBaseObject(object baseObject);
    }
}
