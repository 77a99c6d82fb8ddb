/*
 * Host service returning a static object of a type T implementing IProduireClass.
 */
namespace Torbetix
{
    public interface IStaticPObjectService : IIreHostService
    {
        T GetStaticObject<T>() where T : IProduireClass;
    }
}
