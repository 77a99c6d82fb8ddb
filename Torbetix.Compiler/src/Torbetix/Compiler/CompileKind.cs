/*
 * Lists four compile kinds; Executable is the zero default.
 */
namespace Torbetix.Compiler;

public enum CompileKind
{
    Executable, Library, Console, Test
}
