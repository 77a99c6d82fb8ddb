/*
 * Six runtime kinds; Executable is the zero default value.
 */
namespace Torbetix.Compiler;

public enum RuntimeKind
{
    Executable, Console, Library,
    CompliedExecutable, CompliedConsole, CompliedLibrary
}
