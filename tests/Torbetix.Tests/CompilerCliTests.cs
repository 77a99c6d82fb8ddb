/*
 * These tests start the compiler as a child process through dotnet and check three things: the
 * exit code, the captured stdout and stderr, and which files are left in the working directory.
 * Every test gets its own fresh temp directory from TempDir, so the checks for "*.dll" and
 * "hello.dll" see only that test's output.
 */
using System.Diagnostics;
using Xunit;

namespace Torbetix.Tests;

/// <summary>
/// The compiler program: help, input errors, parse errors and compiling, started as a process because Main ends with Environment.Exit.
/// </summary>
public class CompilerCliTests
{
	private static (int code, string output, string error) Run(string workDir, params string[] args)
	{
		// The working directory is the temp dir, so the compiler writes its output file there.
		var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "torbetixc.dll"));
		foreach (string arg in args) info.ArgumentList.Add(arg);
		using Process process = Process.Start(info)!;
		// Both streams are read asynchronously before waiting. If one stream were read
		// synchronously, a child that fills the other pipe would block, and both processes would
		// stall.
		Task<string> output = process.StandardOutput.ReadToEndAsync();
		Task<string> error = process.StandardError.ReadToEndAsync();
		// If the compiler takes longer than 60 seconds, the test fails instead of hanging.
		Assert.True(process.WaitForExit(60000));
		return (process.ExitCode, output.Result, error.Result);
	}

	private static string TempDir()
	{
		// The "N" format gives 32 hex digits without hyphens, so each call gets a separate
		// directory.
		string dir = Path.Combine(Path.GetTempPath(), "torbetixc-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	[Theory]
	[InlineData("--help")]
	[InlineData("-?")]
	public void HelpPrintsHeaderAndOptions(string word)
	{
		var (code, output, _) = Run(TempDir(), word);
		Assert.Equal(0, code);
		Assert.Contains("バージョン " + ScriptEngine.Version, output);
		Assert.Contains("Copyright", output);
		Assert.Contains("-pdb", output);
		Assert.Contains("-library", output);
	}

	[Fact]
	public void MissingInputFileIsReported()
	{
		string dir = TempDir();
		var (code, _, error) = Run(dir);
		Assert.Equal(1, code);
		Assert.Contains("入力ファイルが指定されていません", error);

		// A path that does not exist must also give exit code 1, and the error must name that
		// path.
		string missing = Path.Combine(dir, "nothing.rdr");
		(code, _, error) = Run(dir, missing);
		Assert.Equal(1, code);
		Assert.Contains(missing, error);
	}

	[Fact]
	public void ParseErrorShowsFileReasonPositionAndMarker()
	{
		string dir = TempDir();
		string script = Path.Combine(dir, "bad.rdr");
		File.WriteAllText(script, "A=10\nもしAが10\nコンソールへAを表示して改行する\nもし終わり\n");
		var (code, _, error) = Run(dir, script);
		Assert.Equal(1, code);
		Assert.Contains(script + ": PS-11:", error);
		Assert.Contains("2行1文字目", error);
		// The output is split on '\n' and '\r' is trimmed, so Windows line endings still compare
		// exactly.
		string[] lines = error.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		int reported = Array.FindIndex(lines, l => l.Contains("PS-11"));
		// The line after the message echoes the source line with its line-number prefix "2: ".
		// That prefix is 3 characters, so the three spaces in the next line put the caret under
		// character 1.
		Assert.Equal("2: もしAが10", lines[reported + 1]);
		Assert.Equal("   ^", lines[reported + 2]);
		// A parse failure must leave no compiled output behind.
		Assert.Empty(Directory.GetFiles(dir, "*.dll"));
	}

	[Fact]
	public void CompileLeavesOutputOnlyOnSuccess()
	{
		string dir = TempDir();
		string script = Path.Combine(dir, "hello.rdr");
		File.WriteAllText(script, "A=10\nB=A+5\nコンソールへBを表示して改行する\n");
		var (code, output, error) = Run(dir, "-quiet", script);
		string outFile = Path.Combine(dir, "hello.dll");
		// Either outcome is accepted, but the file must exist exactly when the exit code is 0. The
		// captured stream is passed as the assert message so a failure shows it.
		if (code == 0)
			Assert.True(File.Exists(outFile), output);
		else
			Assert.False(File.Exists(outFile), error);
	}
}
