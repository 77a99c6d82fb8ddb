/*
 * Host service holding settable startup arguments and the primary ProduireFile.
 */
namespace Torbetix
{
    public interface IPApplicationService : IIreHostService
    {
        string[] StartupArguments { get; set; }

        ProduireFile PrimaryProduireFile { get; }
    }
}
