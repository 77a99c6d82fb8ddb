/*
 * Host service type whose only content is a settable progress host field.
 */
using Torbetix;

namespace Parsing
{
    internal class HostServiceAdapter : IIreHostService
    {
        internal IProgressHost ProgressHost;
    }
}
