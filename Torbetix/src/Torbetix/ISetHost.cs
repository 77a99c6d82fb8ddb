/*
 * Lets an object receive the IreHost it works with.
 */
namespace Torbetix
{
    public interface ISetHost
    {
        void SetHost(IreHost host);
    }
}
