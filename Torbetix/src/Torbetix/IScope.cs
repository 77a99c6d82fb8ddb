/*
 * Service container that also exposes its IreHost.
 */
namespace Torbetix
{
    public interface IScope : IIreServiceContainer
    {
        IreHost Host { get; }
    }
}
