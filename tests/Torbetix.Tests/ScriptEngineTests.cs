/*
 * Runs whole scripts end to end. Each test writes its source to a fresh temp directory and parses
 * it with ScriptParser. Only when parsing reports nothing is the script run on a ScriptEngine
 * whose MessagePrinter output is routed into a captured Console.Out. Run gathers the output, the
 * parse reasons and the runtime errors with their break points into a Result, and AssertRuns
 * requires both error lists to be empty and the output to equal the expected lines. Console.Out is
 * swapped for the whole process, so the class belongs to a collection with parallelization
 * disabled.
 */
using System.Text;
using Torbetix;
using Xunit;

namespace Torbetix.Tests;

/// <summary>
/// Console を差し替えるテストは並べて走らせない。
/// </summary>
[CollectionDefinition("ScriptEngineConsole", DisableParallelization = true)]
public class ScriptEngineConsoleCollection { }

/// <summary>
/// 例 (examples/RunScript) と同じつなぎ方: スクリプトファイルを ScriptParser で解析し、ScriptEngine で実行する。
/// </summary>
[Collection("ScriptEngineConsole")]
public class ScriptEngineTests
{
    /// <summary>
    /// RuntimeErrors pairs each message with its BreakPoint, so tests can check the reported line
    /// number.
    /// </summary>
    sealed record Result(string Output, List<string> ParseErrors, List<(string Message, BreakPoint Point)> RuntimeErrors);

    static Result Run(string script)
    {
        // Each run gets its own directory, deleted with its contents in finally even if parsing or
        // running throws.
        string dir = Path.Combine(Path.GetTempPath(), "torbetix-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, "script.rdr");
        // The encoding is written out explicitly because the scripts are Japanese text.
        File.WriteAllText(path, script, Encoding.UTF8);

        var parseErrors = new List<string>();
        var runtimeErrors = new List<(string, BreakPoint)>();
        var output = new StringWriter();
        TextWriter saved = Console.Out;
        // Restored in finally, so later tests see the real console even if the engine throws.
        Console.SetOut(output);
        try
        {
            var parser = new ScriptParser();
            parser.ScriptError += (file, reason, range) => { parseErrors.Add(reason); return true; };
            ProduireFile file = parser.ParseFrom(path);
            // If parsing reported anything the engine never starts, and Output stays empty.
            if (parseErrors.Count == 0)
            {
                var engine = new ScriptEngine();
                var printer = new MessagePrinter();
                // Both printer events go to the swapped Console, so whatever the script prints
                // lands in the StringWriter.
                printer.Output += (s, e) => Console.Write(e.Output);
                printer.LineOutput += (s, e) => Console.WriteLine(e.Output);
                engine.AddService(printer);
                // Returning false ends the run at the first runtime error. That is why the error
                // test sees 前 but not 後.
                engine.RuntimeError += (message, point, scope) => { runtimeErrors.Add((message, point)); return false; };
                engine.Start(file);
            }
        }
        finally
        {
            Console.SetOut(saved);
            Directory.Delete(dir, true);
        }
        // CRLF is normalized, so the expected strings hold on every platform.
        return new Result(output.ToString().Replace("\r\n", "\n"), parseErrors, runtimeErrors);
    }

    /// <summary>
    /// Lines("a","b") gives "a\nb\n", one line per report including the last.
    /// </summary>
    static string Lines(params string[] lines) => string.Join("\n", lines) + "\n";

    static void AssertRuns(Result r, params string[] expectedLines)
    {
        Assert.Empty(r.ParseErrors);
        Assert.Empty(r.RuntimeErrors);
        Assert.Equal(Lines(expectedLines), r.Output);
    }

    [Fact]
    public void ScriptFile_RunsOutputVariablesConditionLoopProcedureAndArray()
    {
        // Trace: B=10+5=15 is reported, and 15>10 gives 大きい. The loop prints くり twice and X has 3
        // elements. 3+4=7 comes from a procedure declared after the main code.
        var r = Run(Lines(
            "コンソールへ「こんにちは」を表示して改行する",
            "A=10",
            "B=A+5",
            "Bを報告する",
            "もしBが10より大きいなら",
            "  「大きい」を報告する",
            "他なら",
            "  「小さい」を報告する",
            "もし終わり",
            "2回繰り返す",
            "  「くり」を報告する",
            "繰り返し終わり",
            "X={1,2,3}",
            "Xの個数を報告する",
            "3と4を足し算する",
            "それを報告する",
            "【値1】と【値2】を足し算する手順",
            "  値1+値2を返す",
            "終わり"));

        AssertRuns(r, "こんにちは", "15", "大きい", "くり", "くり", "3", "7");
    }

    [Fact]
    public void Procedure_WithParticles_IsCalledByItsVerb()
    {
        // 7>5 returns 大 and 2 returns 小. The bracketed call is used as an expression whose value
        // goes into C.
        var r = Run(Lines(
            "「太郎」に「こんにちは」を挨拶する",
            "7を判定する",
            "それを報告する",
            "C=[2を判定する]",
            "Cを報告する",
            "【人】に【言葉】を挨拶する手順",
            "  人＆「さん、」＆言葉を報告する",
            "終わり",
            "【数】を判定する手順",
            "  もし数>5なら",
            "    「大」を返す",
            "  もし終わり",
            "  「小」を返す",
            "終わり"));

        AssertRuns(r, "太郎さん、こんにちは", "大", "小");
    }

    [Fact]
    public void UserType_WithFieldsSettingAndProcedures()
    {
        // Setting 呼び名 to タロ runs the setter, which stores it in 名前. The getter then appends さん,
        // giving タロさん.
        var r = Run(Lines(
            "人間を太郎として作る",
            "太郎の名前を「太郎」にする",
            "太郎の年齢＝20",
            "太郎を紹介する",
            "太郎が「花子」に挨拶する",
            "太郎の呼び名を「タロ」にする",
            "太郎の呼び名を報告する",
            "人間とは",
            "  名前＝「」",
            "  年齢＝0",
            "  呼び名を取得する手順",
            "    名前＆「さん」を返す",
            "  終わり",
            "  呼び名を設定する手順",
            "    名前＝設定値",
            "  終わり",
            "  自分を紹介する手順",
            "    名前＆「、」＆年齢＆「歳」を報告する",
            "  終わり",
            "  自分が【相手】に挨拶する手順",
            "    相手＆「さん、」＆名前＆「です」を報告する",
            "  終わり",
            "終わり"));

        AssertRuns(r, "太郎、20歳", "花子さん、太郎です", "タロさん");
    }

    [Fact]
    public void UserType_NameDirectlyBeforeとは()
    {
        // 「とは」の「と」が助詞として読まれないこと: 「ネコとは」も種類の宣言になる
        var r = Run(Lines(
            "ネコをタマとして作る",
            "タマを鳴く",
            "ネコとは",
            "  自分を鳴く手順",
            "    「ニャー」を報告する",
            "  終わり",
            "終わり"));

        AssertRuns(r, "ニャー");
    }

    [Fact]
    public void Array_ReachesStringAndObjectParameters()
    {
        // 配列は文字列の引数(内容)にも、object の引数にも渡せる
        var r = Run(Lines(
            "X={1,2,3}",
            "Xを報告する",
            "コンソールへXを表示して改行する"));

        Assert.Empty(r.ParseErrors);
        Assert.Empty(r.RuntimeErrors);
        // Only the first line is compared, and what 表示して改行する writes is left unchecked.
        Assert.StartsWith("1,2,3\n", r.Output);
    }

    [Fact]
    public void ArrayLiteral_ReachesMethodsOfItsGenericArrayType()
    {
        // 配列句の型(配列`1)で決めた手順が、実行時の値(配列)でも呼べること
        var r = Run(Lines(
            "X={3,1,2}",
            "Xを小さい順に並べ替える",
            "Xを報告する"));

        AssertRuns(r, "1,2,3");
    }

    [Fact]
    public void ConditionsAndLoops()
    {
        // Trace: the counted loop prints 1, 二, 3. The open loop prints J=1, skips J=2 through 続ける,
        // prints J=3 and leaves at J=4. The element loop prints 10 and 20.
        var r = Run(Lines(
            "Iを1から3まで増やしながら繰り返す",
            "  もしIが2と等しいなら",
            "    「二」を報告する",
            "  他なら",
            "    Iを報告する",
            "  もし終わり",
            "繰り返し終わり",
            "J=0",
            "繰り返す",
            "  J=J+1",
            "  もしJ>3なら繰り返しを抜ける",
            "  もしJ=2なら繰り返しを続ける",
            "  Jを報告する",
            "繰り返し終わり",
            "X={10,20}",
            "Xを要素へそれぞれ繰り返す",
            "  要素を報告する",
            "繰り返し終わり"));

        AssertRuns(r, "1", "二", "3", "1", "3", "10", "20");
    }

    [Fact]
    public void RuntimeError_ReachesRuntimeErrorWithMessageAndLine()
    {
        var r = Run(Lines(
            "「前」を報告する",
            "A=1/0",
            "「後」を報告する"));

        Assert.Empty(r.ParseErrors);
        Assert.Equal("前\n", r.Output);
        var (message, point) = Assert.Single(r.RuntimeErrors);
        Assert.Contains("0で割ることはできません。", message);
        Assert.Contains("2行目", message);
        Assert.Equal(2, point.LineNo);

        // 手順が合わないとき: MessageResource の Error118 の文
        r = Run(Lines(
            "A=5",
            "Aへ1を積む"));
        (message, point) = Assert.Single(r.RuntimeErrors);
        // The resource text holds the fixed suffix, while the message fills in the call with the
        // argument type shown as [整数].
        Assert.Contains("」に適した手順を一つに決められません。", MessageResource.Error118);
        Assert.Contains("へ[整数]を積む」に適した手順を一つに決められません。", message);
        Assert.Contains("[エラー番号118]", message);
        Assert.Equal(2, point.LineNo);

        // 無を返す式の要素への代入: Error119 (無か、オブジェクトではありません)
        r = Run(Lines(
            "[1を得る]#1=5",
            "【x】を得る手順",
            "  無を返す",
            "終わり"));
        (message, point) = Assert.Single(r.RuntimeErrors);
        Assert.Contains("無か、オブジェクトではありません。", message);
        Assert.Equal(1, point.LineNo);
    }

    [Fact]
    public void CoreLibrary_StringsNumbersArrayDictionaryDateAndFile()
    {
        // The text file is read back later with 一行読む and deleted in finally.
        string file = Path.Combine(Path.GetTempPath(), "torbetix-tests-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "一行目\n二行目\n", Encoding.UTF8);
        try
        {
            var r = Run(Lines(
                "S=「こんにちは」＆「世界」",
                "Sの文字数を報告する",
                "N=2.5*4",
                "Nを報告する",
                "X={「a」,「b」,「c」}",
                "Xの2番目を報告する",
                "辞書をDとして作る",
                "Dの「りんご」＝100",
                "Dの「りんご」を報告する",
                "H=今",
                "Hの年を報告する",
                "スタックをSTとして作る",
                "STへ1を積む",
                "STへ2を積む",
                "STから取り出したものを報告する",
                "ファイル読取器(「" + file + "」)をRとして作る",
                "L=Rから一行読む",
                "Lを報告する"));

            // こんにちは世界 has 7 characters, 2.5*4 is 10, the 2nd element is b, and popping the stack
            // gives 2, the last value pushed.
            AssertRuns(r, "7", "10", "b", "100", DateTime.Now.Year.ToString(), "2", "一行目");
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void SwitchStopsAtFirstMatchingCase_AndLoopHeaderMayCreateAnObject()
    {
        // A=2 matches the first case 1,2, so the later case 2 never runs.
        var r = Run(Lines(
            "A=2",
            "Aによって分岐する",
            "  1,2の場合",
            "    「一か二」を報告する",
            "  2の場合",
            "    「二」を報告する",
            "  その他の場合",
            "    「他」を報告する",
            "分岐終わり",
            "スタックをSTとして作って2回繰り返す",
            "  「くり」を報告する",
            "繰り返し終わり"));

        AssertRuns(r, "一か二", "くり", "くり");
    }

    [Fact]
    public void Parser_LongBinaryLiteralNamespaceBlocksAndUnreadableFile()
    {
        // 28 桁を超える 2 進数も、数字が終わったところで字句が終わる
        var r = Run(Lines("A=0b" + new string('1', 30), "「後」を報告する"));
        AssertRuns(r, "後");

        // 名前空間の中の解釈できない行は PE-12 になり、解析は先へ進む
        var parse = Task.Run(() => Run(Lines("テストという名前空間", "  Aを報告する", "終わり")));
        Assert.True(parse.Wait(TimeSpan.FromSeconds(30)), "parser hangs");
        Assert.NotEmpty(parse.Result.ParseErrors);

        // 名前空間の終わりの後の手順も解析される
        r = Run(Lines("1を倍にする", "それを報告する", "テストという名前空間", "終わり", "【x】を倍にする手順", "  x*2を返す", "終わり"));
        AssertRuns(r, "2");

        // 制御文字を含むファイルは読めず、ParseFrom は null を返す
        string binary = Path.Combine(Path.GetTempPath(), "torbetix-tests-" + Guid.NewGuid().ToString("N") + ".rdr");
        File.WriteAllBytes(binary, new byte[] { 0x41, 0x01, 0x42 });
        try { Assert.Null(new ScriptParser().ParseFrom(binary)); }
        finally { File.Delete(binary); }
    }

    [Fact]
    public void CoreLibrary_TextNumbersAndArrayOperations()
    {
        // Trace: removing 5 characters from the 4th of abcdef leaves abc, since only 3 remain.
        // 1215752191 is 99999999999 cut to 32 bits, so 違う shows the value is not truncated. "1.5"
        // padded to 5 characters is "  1.5". The insert builds Y as 1,9,2,3 and leaves X as 1,2,3.
        var r = Run(Lines(
            "S=「abcdef」",
            "Sの4文字目から5文字消す",
            "それを報告する",
            "日時形式(「2024/01/02 13:05:00」)をEとして作る",
            "Eの時刻を報告する",
            "G=「がぱ」",
            "Gの半角を報告する",
            "もし「99999999999」が1215752191と等しいなら",
            "  「等しい」を報告する",
            "他なら",
            "  「違う」を報告する",
            "もし終わり",
            "C=「123」の1文字目",
            "もしCが「1」と等しいなら",
            "  「同じ」を報告する",
            "もし終わり",
            "「1.5」を5桁に整える",
            "それを報告する",
            "X={1,2,3}",
            "Y=[Xの2番目へ9を挿入したもの]",
            "Xを報告する",
            "Yを報告する",
            "日時形式(「2024/01/15 00:00:00」)をKとして作る",
            "Kの旧暦の年を報告する"));

        // 2024/01/15 は旧暦では 2023 年 12 月 5 日
        AssertRuns(r, "abc", "13:05", "ｶﾞﾊﾟ", "違う", "同じ", "  1.5", "1,2,3", "1,9,2,3", "2023");
        // 短整数の比較は範囲外の整数を切り詰めない (70000 は 4464 ではない)
        Assert.False(new Torbetix.CoreLibrary.短整数(4464).Compare(new Torbetix.CoreLibrary.整数(70000), OperatorTypes.Equal));
    }
}
