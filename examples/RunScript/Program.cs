/*
 * Parses the script named by the first argument and runs it on a ScriptEngine, returning 2 without
 * an argument, 1 after any parse or runtime error, else 0.
 */
using System;
using Torbetix;

// ライブラリの短い例: スクリプトファイルを解析して ScriptEngine で実行します。
// 使い方: dotnet run --project examples/RunScript -- FILE
class Program {
    static int Main(string[] args) {
        if (args.Length == 0) {
            Console.Error.WriteLine("usage: RunScript FILE");
            return 2;
        }
        int errors = 0;
        ScriptParser parser = new ScriptParser();
        parser.ScriptError += (file, reason, range) => {
            Console.Error.WriteLine(file + ": " + reason + " " + range);
            // Each parse error is printed and counted so that Main can refuse to run the file.
            errors++;
            return true;
        };
        ProduireFile file = parser.ParseFrom(args[0]);
        if (errors > 0 || file == null)
            return 1;
        ScriptEngine engine = new ScriptEngine();
        // 「表示」「出力」「報告」などの書き出し先: 標準出力
        MessagePrinter printer = new MessagePrinter();
        printer.Output += (sender, e) => Console.Write(e.Output);
        printer.LineOutput += (sender, e) => Console.WriteLine(e.Output);
        engine.AddService(printer);
        engine.RuntimeError += (message, breakPoint, scope) => {
            Console.Error.WriteLine(message + " " + breakPoint);
            // Runtime errors are counted as well, so the exit code returned after Start reflects
            // them.
            errors++;
            return false;
        };
        engine.Start(file);
        return errors > 0 ? 1 : 0;
    }
}
