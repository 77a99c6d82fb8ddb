/*
 * Console host service for clearing, reading a line and writing values with or without a newline.
 */
namespace Torbetix
{
    /// <summary>
    /// CUI用
    /// </summary>
    public interface IConsolePrompt : IIreHostService
    {
        void Clear();

        string ReadLine();

        void Write(object 内容);

        void WriteLine(object 内容);
    }
}
