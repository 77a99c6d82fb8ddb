/*
 * Prompt service for messages, warnings, questions answered with text and bool confirmations, each
 * driven by a PromptInfo.
 */
namespace Torbetix
{
    /// <summary>
    /// フォーム用
    /// </summary>
    public interface IProduirePrompt : IIreHostService
    {
        void ShowMessage(PromptInfo message);
        
        void ShowWarning(PromptInfo message);

        string Ask(PromptInfo message);

        bool Confirm(PromptInfo message);
    }
}
