/*
 * Reads command-line arguments into a CompileOptions object and a compile kind, then parses either
 * a project document or a single script with ScriptParser. Project settings or script annotations
 * can then adjust the options before ScriptFullCompiler writes the output assembly. Parser and
 * compiler errors arrive through event handlers that print to standard error and increment a
 * shared static error counter, and a nonzero count before compiling ends the process with exit
 * code 1. The static quiet flag set during argument parsing silences every later ExitMessage and
 * ExitCRLF call, but not ErrorMessage. On success a debug run launches the output; on failure the
 * output file is deleted and the exit code is 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Torbetix;
using Torbetix.Ast;
using Torbetix.Compiler;

namespace App.Cli {
    /// <summary>
    /// スクリプトコンパイラーのメインプログラム
    /// </summary>
    class CommandLine {
        /// <summary>
        /// コンソールメッセージを表示しない
        /// </summary>
        private static bool _startupOption = false;
        /// <summary>
        /// 実行前のエラー数。実行開始の記憶用
        /// </summary>
        private static int _preErrorCount = 0;
        
        /// <summary>
        /// 引数で指定したスクリプトファイルをコンパイルします
        /// </summary>
        /// <remarks>
        /// ヘルプオプションの指定があればヘッダーとヘルプを表示します。
        /// </remarks>
        static void Main(string[] args) {
            // コンパイルのオプション
            CompileOptions options = new CompileOptions();
            // Windows 以外の環境では診断表示を有効にする
            options.ShowDiagnostics = Path.DirectorySeparatorChar != '\\';

            // 追加オプションの解析
            bool debug = false;
            // The first positional argument becomes the input path and the second the output path;
            // outpfext stays null unless the library option sets it, and is resolved after the
            // loop.
            string inpath = null;
            string outpath = null;
            string outpfext = null;
            CompileKind compileKind = CompileKind.Console;
            for (int i = 0; i < args.Length; i++) {
                // オプション切り分け
                string option = args[i];
                // length is the number of prefix characters stripped from the argument; later code
                // only checks whether it is nonzero, and zero marks a positional argument.
                int length;
                string opt;
                if (option.StartsWith(Res.CommandOption)) {
                    opt = option.Substring(2);
                    length = 2;
                }
                else if (option.StartsWith(Res.CommandShortOption) || option.StartsWith(Res.CommandShortOption2)) {
                    opt = option.Substring(1);
                    length = 1;
                }
                else {
                    opt = null;
                    length = 0;
                }
                
                // オプション判定
                if (length > 0) {
                    // An option that matches no case falls out of the switch and is ignored, and
                    // the loop moves on to the next argument.
                    switch (opt) {
                        case Res.CommandHelp1:
                        case Res.CommandHelp2:
                        case Res.CommandHelp3: {
                            // ヘルプを表示して終了
                            ExitHelp();
                            // Main returns without calling Environment.Exit, so nothing is
                            // compiled and the process ends with exit code 0.
                            return;
                        }
                        case Res.CommandExecutable1:
                        case Res.CommandExecutable2: {
                            // コンパイル結果を実行可能アセンブリ (exe) とする
                            compileKind = CompileKind.Executable;
                            continue;
                        }
                        case Res.CommandLibrary:
                        case Res.CommandLibrary2: {
                            // コンパイル結果をライブラリ (dll) とする
                            compileKind = CompileKind.Library;
                            // Only the library option fixes the extension here; the other kinds
                            // leave it null so the platform-dependent default below applies.
                            outpfext = Res.AssemblyExtensionW32;
                            continue;
                        }
                        case Res.CommandConsole:
                        case Res.CommandConsole2: {
                            // コンパイル結果を実行可能アセンブリ (exe) かつコンソール形式とする
                            compileKind = CompileKind.Console;
                            continue;
                        }
                        case Res.CommandNTDN: {
                            // これを指定するとpluginを含まない実行可能アセンブリを生成する
                            options.Packaging = PluginPackaging.None;
                            continue;
                        }
                        case Res.CommandCompat: {
                            // コンパイル結果を実行可能アセンブリ (AnyCPUをオフにする) とする
                            options.X86ModeOnly = true;
                            continue;
                        }
                        case Res.CommandNoCompat: {
                            // 実行可能アセンブリ、プラットフォームターゲットを AnyCPU に戻す
                            options.X86ModeOnly = false;
                            continue;
                        }
                        case Res.CommandAll: {
                            // すべてのpluginを含める
                            options.Packaging = PluginPackaging.All;
                            continue;
                        }
                        case Res.CommandWin: {
                            // WindowsFormsのアセンブリを参照しない
                            options.WinForms = false;
                            continue;
                        }
                        case Res.CommandPdb: {
                            // Program Database を出力
                            options.OutputPdb = true;
                            continue;
                        }
                        case Res.CommandIcon: {
                            // オプションの後に続けてアイコンファイルの指定
                            string val = GetOptionNext(opt, args, ++i);
                            if (val == null) {
                                continue;
                            }
                            options.IconFile = val;
                            continue;
                        }
                        case Res.CommandKeyFile: {
                            // オプションの後に続けてキーファイルの指定
                            string val = GetOptionNext(opt, args, ++i);
                            if (val == null) {
                                continue;
                            }
                            options.KeyFile = val;
                            continue;
                        }
                        case Res.CommandKeyContainer: {
                            // オプションの後に続けてキーコンテナの指定
                            string val = GetOptionNext(opt, args, ++i);
                            if (val == null) {
                                continue;
                            }
                            options.KeyContainer = val;
                            continue;
                        }
                        case Res.CommandProductVersion:
                        case Res.CommandProductVersion2: {
                            string val = GetOptionNext(opt, args, ++i);
                            if (val == null) {
                                continue;
                            }
                            // Up to four dot-separated parts are written into the array from
                            // options.ProjectVersion, and extra parts are ignored. For example,
                            // "3.1" sets slots 0 and 1 to 3 and 1 and leaves slots 2 and 3 as they
                            // were. A part that fails TryParse writes 0 into its slot.
                            string[] dec = val.Split('.');
                            int[] projver = options.ProjectVersion;
                            int len = dec.Length;
                            _ = Int32.TryParse(dec[0], out projver[0]);
                            if (len > 1) {
                                _ = Int32.TryParse(dec[1], out projver[1]);
                            }
                            if (len > 2) {
                                _ = Int32.TryParse(dec[2], out projver[2]);
                            }
                            if (len > 3) {
                                _ = Int32.TryParse(dec[3], out projver[3]);
                            }
                            continue;
                        }
                        case Res.CommandQuiet: {
                            // コンソールメッセージを表示しない
                            _startupOption = true;
                            continue;
                        }
                        case Res.CommandDebugMode: {
                            // コンパイル結果をそのまま実行
                            debug = true;
                            continue;
                        }
                        case Res.CommandWaitDebugger: {
                            // リモートデバッグを前提としたモード
                            options.OutputPdb = true;
                            options.HasRemoteDebugger = true;
                            continue;
                        }
                    }
                }
                // オプションではなく、引数である場合は入出力ファイルの設定の判定
                else {
                    // Any positional argument after the second is ignored.
                    if (String.IsNullOrEmpty(inpath)) {
                        // 入力
                        inpath = args[i];
                    }
                    else if (String.IsNullOrEmpty(outpath)) {
                        // 出力
                        outpath = args[i];
                    }
                }
            }

            // The header is printed only after every argument is read, so a quiet option anywhere
            // on the line suppresses it.
            if (!_startupOption) {
                ExitInfo();
            }

            // 入力のファイルが存在しなければエラーを表示して終了
            if (String.IsNullOrEmpty(inpath)) {
                // Environment.Exit ends the process here, so the return after it only satisfies
                // the compiler's flow analysis.
                ErrorMessage(Res.E10);
                Environment.Exit(1);
                return;
            }
            if (!File.Exists(inpath)) {
                ErrorMessage(Res.E11 + inpath);
                Environment.Exit(1);
                return;
            }

            // 出力の拡張子が決まっていなければ既定の拡張子とする
            if (String.IsNullOrEmpty(outpfext)) {
                // ShowDiagnostics is true when the directory separator is not a backslash. In that
                // case the default extension is the W32 assembly extension; otherwise it is
                // ".exe".
                outpfext = options.ShowDiagnostics ? Res.AssemblyExtensionW32 : ".exe";
            }

            // 拡張子が記述されていなかった場合のファイルの置き換え
            if (String.IsNullOrEmpty(outpath)) {
                // With no output path, the output goes next to the input under the same base name.
                // For example, input "src/hello.x" with ".exe" gives "<full path of
                // src>/hello.exe".
                outpath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(inpath)), Path.GetFileNameWithoutExtension(inpath)) + outpfext;
            }
            else if (String.IsNullOrEmpty(Path.GetExtension(outpath))) {
                // An output path without an extension gets outpfext, while an explicit extension
                // is kept unchanged.
                outpath = Path.ChangeExtension(outpath, outpfext);
            }

            // スクリプトファイルの取得
            List<ProduireFile> list = new List<ProduireFile>();

            // コンパイル開始
            ExitMessage(Res.P2);
            ExitMessage(Res.ProjectPath + Path.GetFileName(inpath));

            ExitCRLF();

            ExitMessage(Res.P3);

            // The extension is lowercased before it is compared with the project file extensions.
            string ext = Path.GetExtension(inpath).ToLower();
            _preErrorCount = 0;

            ScriptParser parser = new ScriptParser();
            // The handler is attached before any parsing, so every syntax error reported during
            // Load or ParseFrom increments _preErrorCount.
            parser.ScriptError += ParserError;
            if (ext == Res.ProjectFile || ext == Res.ProjectFile2) {
                // プロジェクトファイルなら
                // スクリプトの解析
                ProjectDocument profile = ProjectDocument.Load(inpath, parser);
                // 拡張アイコンファイル名の設定
                if (!String.IsNullOrEmpty(profile.StartupName)) {
                    // A project's StartupName replaces any icon file given on the command line.
                    options.IconFile = profile.StartupName;
                }
                // バージョンファイル情報の設定
                options.ProjectVersion = profile.Version;
                options.SetVersionInfo(profile.Properties);

                // スクリプトリストを作成
                foreach (SourceUnit.SourcePair unit in profile.MainSource.List) {
                    list.Add(unit.ProduireFile);
                }
                
                // 出力の最終結果を強制する
                switch (profile.Runtime) {
                    case RuntimeKind.Executable:
                    case RuntimeKind.CompliedExecutable:
                        compileKind = CompileKind.Executable;
                        break;
                    case RuntimeKind.Console:
                    case RuntimeKind.CompliedConsole:
                        compileKind = CompileKind.Console;
                        break;
                    case RuntimeKind.Library:
                    case RuntimeKind.CompliedLibrary:
                        compileKind = CompileKind.Library;
                        break;
                }
                ExitOptionSettings(options, profile, outpath);
            }
            else {
                try {
                    // スクリプトの解析
                    ProduireFile source = parser.ParseFrom(inpath);
                    list.Add(source);
                    // The command-line kind is stored first so that the console or library
                    // annotations in ExitOptionSettings can override it, and the result is then
                    // read back.
                    options.Kind = compileKind;
                    ExitOptionSettings(options, source, outpath);
                    compileKind = options.Kind;
                }
                catch (Exception ex) {
                    // A parse exception is counted like a reported error, so the check below stops
                    // before compiling.
                    ErrorMessage(Res.R10);
                    ErrorMessage(ex.Message);
                    ErrorMessage(ex.StackTrace);
                    _preErrorCount++;
                }
            }

            // 実行前のエラー数のカウント
            if (_preErrorCount > 0) {
                // Errors counted by ParserError or by the catch above end the process with exit
                // code 1 before any output is written.
                ErrorMessage(Res.T11);
                Environment.Exit(1);
            }

            // コンパイルオプションの出力形式の最終結果をここに設定する
            // いかなる変更命令であってもここからは不変とします
            options.Kind = compileKind;
            // デバッグが要請されたら強制的にデバッグモードとして出力する
            if (debug) {
                options.OutputPdb = true;
            }

            // コンパイル
            bool ret;
            try {
                // An exception thrown by the compiler is reported and treated as a failed compile,
                // so the cleanup branch below runs.
                ret = Compile(options, outpath, list);
            }
            catch (Exception ex) {
                ErrorMessage(Res.C11);
                ErrorMessage(ex.Message);
                ErrorMessage(ex.StackTrace);
                ret = false;
            }

            ExitCRLF();

            // コンパイル後の出力ファイルが使用中なら別にある他のファイルにリネームしてから上書き処理する
            // ただし、Linuxなど別環境ではこれを無効とする
            if (ret && !options.ShowDiagnostics) {
                bool duplicate = false;
                try {
                    File.OpenRead(outpath).Close();
                }
                catch (IOException ex) {
                    duplicate = ex.HResult == -2147024671;
                }
                if (duplicate) {
                    string outname = Res.OutNameDefault;
                    string pname;
                    // The loop tries suffix numbers starting at 2 until it finds a name that does
                    // not exist. For example, "app.exe" becomes "app" + DuplicateLastIndex + "2" +
                    // ".exe", then the same with "3", and so on.
                    for (int p = 2; ; p++) {
                        outname = Path.GetFileNameWithoutExtension(outpath) + Res.DuplicateLastIndex + p.ToString() + Path.GetExtension(outpath);
                        pname = Path.Combine(Path.GetDirectoryName(outpath), outname);
                        if (File.Exists(pname)) {
                            continue;
                        }
                        break;
                    }
                    // The same option set and source list are compiled again into the free name,
                    // and a successful build is then moved onto the intended output path.
                    ret = Compile(options, pname, list);
                    if (ret) {
                        // コンパイルできたら実行可能アセンブリファイルを目的の名前にリネーム
                        try {
                            File.Move(pname, outpath);
                        }
                        catch (Exception) {
                            // If the move throws, the run counts as failed, and the message names
                            // the alternate file that was written.
                            ret = false;
                            ExitMessage(Res.FErrorTarget, outname);
                        }
                    }
                }
            }

            if (ret) {
                ExitMessage(Res.CProjectOK, outpath);
                // Library outputs are neither launched nor described as the file to open.
                if (compileKind != CompileKind.Library) {
                    // The built program is started with its own folder as the working directory,
                    // and Process.Start does not wait for it to finish.
                    if (debug) {
                        // コンパイル成功で一転、デバッグモードはそのままプログラムを実行してテストを開始
                        Process.Start(new ProcessStartInfo() {
                            FileName = outpath,
                            WorkingDirectory = Path.GetDirectoryName(outpath),
                        });
                    }
                    else if (options.ShowDiagnostics) {
                        // 開くための実行可能ファイルがどれかを案内する
                        ExitCRLF();
                        ExitMessage(Res.C12);
                        ExitMessage(Res.C13 + Path.GetFileName(outpath));
                    }
                }
            }
            else {
                // NOTE: コンパイルエラーだった時は後始末を行って終了
                // コンパイルに失敗した出力ファイルは削除
                try {
                    // Any output left by the failed compile is removed, and errors during deletion
                    // are swallowed so the failure message and exit code still follow.
                    if (File.Exists(outpath)) {
                        File.Delete(outpath);
                    }
                }
                catch (Exception) { }
                ErrorMessage(Res.T11);
                // 終了コードを返す
                Environment.Exit(1);
            }

            // This is reached only on success, because the failure branch exits with 1 first.
            Environment.Exit(0);
        }

        /// <summary>
        /// ヘッダーを出力
        /// </summary>
        static void ExitInfo() {
            ExitMessage(Res.H10 + ScriptEngine.Version + Res.H11);
            ExitMessage(Res.H12 + GetCopyrightText());
            ExitCRLF();
        }

        /// <summary>
        /// オプションに続く値を取得
        /// </summary>
        private static string GetOptionNext(string opt, string[] args, int next) {
            // The caller has already advanced its index, so returning null reports the error and
            // leaves the option's previous value unchanged. A missing value and a following
            // argument that starts with an option prefix are both rejected.
            if (next >= args.Length) {
                ErrorMessage(Res.PI10 + opt + Res.PI11);
                return null;
            }
            
            string val = args[next];
            if (val.StartsWith(Res.CommandOption) || val.StartsWith(Res.CommandShortOption) || val.StartsWith(Res.CommandShortOption2)) {
                ErrorMessage(Res.PI10 + opt + Res.PI11);
                return null;
            }
            return val;
        }

        /// <summary>
        /// コンパイルオプションを検査・調整してからコンパイルを実行
        /// </summary>
        private static bool Compile(CompileOptions options, string outpath, List<ProduireFile> list) {
            bool ret;
            // RunAsAdmin requires a non-empty DreamerPhrase; without one the compile fails at once
            // and the compiler is never created.
            if (options.RunAsAdmin && String.IsNullOrEmpty(options.DreamerPhrase)) {
                // 管理者として実行する要請があるのに合い言葉がないとコンパイルできない
                ErrorMessage(Res.C10);
                ret = false;
            }
            else {
                ExitMessage(Res.C14);

                // コンパイルを開始する
                ScriptFullCompiler compiler = new ScriptFullCompiler() { Options = options };
                // A new compiler is created on every call, including the retry under an alternate
                // name, and each one reports through CompileError, which adds to the shared
                // counter.
                compiler.CompileError += CompileError;
                ret = compiler.Compile(list, outpath);
            }
            return ret;
        }

        /// <summary>
        /// RunAsAdmin is always overwritten from the script's annotation. Packaging and kind change
        /// only when their annotations are present, and the console annotation wins if both console
        /// and library are present. The WinForms and WPF annotations can only switch references on,
        /// so the annotation outweighs the command-line option that disables WinForms.
        /// </summary>
        private static void ExitOptionSettings(CompileOptions options, ProduireFile source, string outname) {
            // 管理者として実行する
            options.RunAsAdmin = source.Global.ContainsAnnotation(Res.AttrSuperUser);
            // 出力アセンブリ名の設定
            options.VersionInfo[Res.VersionInfoKey] = Path.GetFileNameWithoutExtension(source.FullPath);
            // packagingをオフにする
            if (source.Global.ContainsAnnotation(Res.AttrNTDN)) {
                options.Packaging = PluginPackaging.None;
            }
            // 出力結果をコンソール属性にする
            if (source.Global.ContainsAnnotation(Res.AttrConsole)) {
                options.Kind = CompileKind.Console;
            }
            // 出力結果をライブラリ属性にする
            else if (source.Global.ContainsAnnotation(Res.AttrLibrary)) {
                options.Kind = CompileKind.Library;
            }

            // WindowsFormsのアセンブリを参照
            bool winOpen = source.Global.ContainsAnnotation(Res.AttrWinForms);
            if (winOpen) {
                options.WinForms = winOpen;
            }
            // WPFのアセンブリを参照
            bool wpfOpen = source.Global.ContainsAnnotation(Res.AttrWPF);
            if (wpfOpen) {
                options.Wpf = wpfOpen;
            }

            // スクリプトのアイコンはデフォルトで同じ絶対パスディレクトリと同じファイル名を参照 (ない場合は出力先を参照)
            string iconfile = options.IconFile;
            if (String.IsNullOrEmpty(iconfile)) {
                // An icon given on the command line or by a project is kept. Otherwise the file
                // beside the script is tried first, and then the output path with the icon
                // extension is used even if no such file exists. For example, script "/a/b.x" and
                // output "/o/b.exe" try "/a/b" and then "/o/b", each with the icon extension.
                iconfile = Path.ChangeExtension(source.FullPath, Res.IconFileExtension);
                if (!File.Exists(iconfile)) {
                    iconfile = Path.ChangeExtension(outname, Res.IconFileExtension);
                }
            }
            options.IconFile = iconfile;
        }

        /// <summary>
        /// Project properties overwrite the command-line settings. Title becomes the version-info
        /// entry, Optimize sets X86ModeOnly, Debuggable sets RunAsAdmin, and ShowConsole picks
        /// IncludeRequiredOnly packaging or none.
        /// </summary>
        private static void ExitOptionSettings(CompileOptions options, ProjectDocument profile, string outname) {
            // アセンブリのバージョン定義
            options.VersionInfo[Res.VersionInfoKey] = profile.Title;
            options.ProjectVersion = profile.Version;
            options.SetVersionInfo(profile.Properties);

            // 32ビットしか受けつけられないコードか
            options.X86ModeOnly = profile.Optimize;
            // 管理者として実行するか
            options.RunAsAdmin = profile.Debuggable;

            //  plugin情報の記述か
            if (profile.ShowConsole) {
                options.Packaging = PluginPackaging.IncludeRequiredOnly;
            }
            else {
                options.Packaging = PluginPackaging.None;
            }

            // アイコンファイルが未指定なら既定の場所を探す
            string iconfile = options.IconFile;
            if (String.IsNullOrEmpty(iconfile)) {
                // The icon is named after the output file, not the project. It is looked for in
                // the project's folder first and then in the output folder. For example, output
                // "/o/app.exe" with project "/p/x.proj" tries "/p/app" and then "/o/app", each
                // with the icon extension.
                string icf = Path.GetFileNameWithoutExtension(outname) + Res.IconFileExtension;
                iconfile = Path.Combine(Path.GetDirectoryName(profile.FilePath), icf);
                if (!File.Exists(iconfile)) {
                    iconfile = Path.Combine(Path.GetDirectoryName(outname), icf);
                }
            }
            options.IconFile = iconfile;
        }

        private static void ExitHelp() {
            // コマンドリストを書く
            ExitInfo();
            // The first help line differs between backslash-separator systems and others. The
            // remaining lines go straight to Console, so unlike the header they print even when
            // the quiet option came earlier.
            if (Path.DirectorySeparatorChar == '\\') {
                Console.WriteLine(Res.H20);
            }
            else {
                Console.WriteLine(Res.H20Other);
            }
            Console.WriteLine(Res.H21);
            Console.WriteLine(Res.H22);
            Console.WriteLine(Res.H23);
            Console.WriteLine(Res.H24);
            Console.WriteLine();
            Console.WriteLine(Res.H25);
            Console.WriteLine(Res.H26);
            Console.WriteLine();
            Console.WriteLine(Res.H27);
            Console.WriteLine(Res.H28);
            Console.WriteLine(Res.H29);
            Console.WriteLine();
            Console.WriteLine(Res.H2A);
            Console.WriteLine(Res.H2B);
            Console.WriteLine();
            Console.WriteLine(Res.H2C);
            Console.WriteLine(Res.H2D);
            Console.WriteLine(Res.H2E);
            Console.WriteLine(Res.H2F);
            Console.WriteLine();
            Console.WriteLine(Res.H30);
            Console.WriteLine();
            Console.WriteLine(Res.H31);
            Console.WriteLine(Res.H32);
            Console.WriteLine(Res.H33);
            Console.WriteLine();
            Console.WriteLine(Res.H34);
        }

        /// <summary>
        /// エラーハンドルイベント
        /// </summary>
        static bool ParserError(string code, string reason, BreakPoint range) {
            // The location line is printed first. When source text is available, the numbered line
            // and a marker line below it are also written to standard error. Tabs and full-width
            // spaces become single spaces so that the padding from GenIndicate lines up with the
            // printed text.
            ErrorMessage(Res.R11 + range.FullPath + Res.R14 + reason + Res.R15 + range.Range.ToString());
            if (!String.IsNullOrEmpty(range.LineText)) {
                var stderr = RuntimeHelper.GetStandardError();
                string s = range.LineNo.ToString() + Res.R12;
                string t = range.LineText.Replace('\t', ' ').Replace('　', ' ');
                stderr.WriteLine(s + t);
                stderr.WriteLine(new string(' ', s.Length) + GenIndicate(t, range.Row) + Res.R13);
            }
            // Every parser error adds to the count checked in Main before compiling, and the
            // handler always returns false.
            _preErrorCount++;
            return false;
        }

        /// <summary>
        /// コンパイラのエラーハンドルイベント
        /// </summary>
        static bool CompileError(string reason, BreakRange range) {
            // The reason and range go to standard error, and the count rises; after compiling
            // starts, success is decided by the compiler's return value.
            ErrorMessage(Res.CE10 + reason + Res.R15 + range.ToString());
            _preErrorCount++;
            return false;
        }

        /// <summary>
        /// エラー位置を示すための空白を生成する
        /// </summary>
        private static string GenIndicate(string text, int row) {
            // Each character before the error column adds one half-width space if its code is
            // below 256, and one full-width space otherwise. This keeps the marker under the right
            // character when the line holds wide characters. For example, "ab漢c" with row 3 gives
            // two spaces followed by one full-width space, and the loop stops at the text's end if
            // row is larger.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length && i < row; i++) {
                sb.Append(text[i] < 256 ? ' ' : '　');
            }
            return sb.ToString();
        }

        public static string GetCopyrightText() {
            object[] o = typeof(ScriptEngine).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            string copy;
            if (o.Length > 0) {
                copy = ((AssemblyCopyrightAttribute)o[0]).Copyright;
            }
            else {
                copy = Res.H13;
            }
            copy += Res.H14;
            return copy;
        }

        private static void ExitCRLF() {
            // The quiet flag suppresses blank lines on standard output.
            if (_startupOption) {
                return;
            }
            Console.WriteLine();
        }

        private static void ExitMessage(string message) {
            if (_startupOption) {
                return;
            }
            Console.WriteLine(message);
        }

        /// <summary>
        /// The target path line is printed only when a target is given, and only when not quiet.
        /// </summary>
        private static void ExitMessage(string message, string target) {
            if (_startupOption) {
                return;
            }
            Console.WriteLine(message);
            if (!String.IsNullOrEmpty(target)) {
                Console.WriteLine(Res.FTargetPath + target);
            }
        }

        private static void ErrorMessage(string message) {
            // Errors ignore the quiet flag and always go to the standard error writer obtained
            // from RuntimeHelper.
            RuntimeHelper.GetStandardError().WriteLine(message);
        }
    }
}
