/*
 * Host service to clear output and write messages with or without a line break.
 */
namespace Torbetix
{
    public interface IMessagePrinter : IIreHostService
    {
        void Clear();

        bool Write(string メッセージ);

        bool WriteLine(string メッセージ);
    }
}
