/*
 * Host service with demand checks for a required action or for a file path and access mode.
 */
namespace Torbetix
{
    using System.IO;
    
    public interface IPSecurityService : IIreHostService
    {
        void Demand(RequireActions requireAction);
        void Demand(string path, FileAccess access);
    }
}
