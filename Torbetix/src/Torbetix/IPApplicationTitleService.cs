/*
 * Host service with a readable and writable program title string.
 */
namespace Torbetix
{
    public interface IPApplicationTitleService : IIreHostService
    {
        string ProgramTitle { get; set; }
    }
}
