namespace Torbetix
{
    /// <summary>
    /// HTML UI用
    /// </summary>
    public interface IBrowserPrompt : IIreHostService
    {
        /// <summary>
        /// Takes the URL as a plain string.
        /// </summary>
        void OpenUrl(string url);
    }
}
