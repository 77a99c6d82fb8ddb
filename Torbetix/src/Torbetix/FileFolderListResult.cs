/*
 * Chooses between name-only and full-path listing results; NameOnly is the default.
 */
namespace Torbetix
{
    public enum FileFolderListResult
    {
        NameOnly,
        FullPath
    }
}
