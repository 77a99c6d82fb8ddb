namespace Torbetix.Compiler.Properties;

/// <summary>
/// Fixed strings of the compiler.
/// </summary>
internal static class Resources
{
    /// <summary>
    /// Name of the ConstructScopeIL method that compiled programs call for a dynamic procedure call.
    /// </summary>
    internal const string Invoke = "Invoke";

    /// <summary>
    /// Four version parts joined by dots, for example 1.0.0.0.
    /// </summary>
    internal const string ProductVersionFormat = "{0}.{1}.{2}.{3}";
}
