/*
 * Four plugin packaging modes; None is the zero default.
 */
namespace Torbetix.Compiler;

public enum PluginPackaging
{
    None,
    All,
    IncludeRequiredOnly,
    CopyFileRequiredOnly
}
