/*
 * Host service for showing an error message, returning a bool result.
 */
namespace Torbetix
{
    public interface IMessageNotifier : IIreHostService
    {
        bool ShowError(string メッセージ);
    }
}
