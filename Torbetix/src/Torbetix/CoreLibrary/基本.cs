/*
 * Exposes the language's core built-in verbs and properties to scripts: raising errors, prompts
 * and message output, launching processes and browser searches, variable assignment, referencing
 * other script files, evaluating script text, waiting, termination, and loop and procedure exits.
 * Output verbs pick a channel from the host services (prompt dialog, message printer or debugger
 * client) and fall back when a service is absent, though the order differs from verb to verb.
 * Static verbs receive the host or scope as a parameter. The instance verbs 改行せず報告, 待つ and 終了 read
 * currentHost instead, so SetHost must run before they are called. Control-flow verbs do not
 * unwind anything themselves; they set an execution-state priority on the ScopeBase passed in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web;
using Torbetix.TypeModel;
using Torbetix.Ast;
using App.Invocation;
using Bindings;
using Parsing;

namespace Torbetix.CoreLibrary
{
    [種類("基本", DocUrl = "/core/core.htm")]
    public class 基本 : IProduireGlobalClass, ISetHost
    {
        /// <summary>
        /// Shared by every instance and by every call of プロデる (and so of 命令 and プロデルへ命令); created
        /// on first use and reused afterwards.
        /// </summary>
        static ScriptParser cachedParser;
        /// <summary>
        /// Per-instance parser, created on first use by Calculate and kept separate from
        /// cachedParser.
        /// </summary>
        ScriptParser localParser;
        /// <summary>
        /// Set by SetHost; the instance verbs that take no host parameter depend on it having been
        /// set first.
        /// </summary>
        IreHost currentHost;

        [動詞]
        public static void 反復([助詞("について")] string[] 一覧, [として] PLiteral 変数一覧, [を] PDelegate pDelegate, IScope scope)
        {
            // For each string in the list, the variable named by 変数一覧 is declared again with the
            // string wrapped as 文字列, and then the delegate is invoked, so each run of the body
            // sees one element; an empty list never invokes the delegate.
            var f = scope as ScopeBase;
            foreach (string v in 一覧)
            {
                f.DeclareVariable(変数一覧.Value, new 文字列(v), false);
                pDelegate.Invoke<string>();
            }
        }

        /// <summary>
        /// エラーを無視するモードに設定します。
        /// </summary>
        [手順名("エラーを", "無視する")]
        public void エラーを無視する(IScope scope)
        {
            // Only a ScopeBase is marked as changed; any other IScope is left as it is.
            if (scope is ScopeBase)
            {
                (scope as ScopeBase).SetChanged(true);
            }
        }

        /// <summary>
        /// エラーを発生させます。
        /// </summary>
        [手順名("エラーを", "発生する")]
        public void エラーを発生する()
        {
            // Each overload raises a ProduireException and never returns; this one uses a fixed
            // generic message.
            throw new ProduireException("エラーが発生しました。");
        }

        /// <summary>
        /// エラーを発生させます。
        /// </summary>
        [手順名("エラーを", "発生する")]
        public void エラーを発生する([という] string 説明)
        {
            throw new ProduireException(説明);
        }

        /// <summary>
        /// エラーを発生させます。
        /// </summary>
        [手順名("エラーを", "発生する")]
        public void エラーを発生する([で] int コード)
        {
            // The message is empty, so only the numeric code identifies the error.
            throw new ProduireException("", コード);
        }

        /// <summary>
        /// 値を変数にみなして代入します。
        /// </summary>
        [手順("みなす", "見なす")]
        [特殊手順(SpecialMethods.Extract)]
        public void みなす([を] object[] 値一覧, [と] PVariableName[] 変数一覧)
        {
            // Values and names are paired by position up to the shorter array; e.g. three values
            // and two names assign only the first two values, and the third is ignored.
            for (int i = 0; i < 値一覧.Length && i < 変数一覧.Length; i++)
            {
                (変数一覧[i]).SetValue<object>(値一覧[i]);
            }
        }

        /// <summary>
        /// GUID値を生成する
        /// </summary>
        [手順名("GUID値を", "生成する")]
        public static string GUID値を生成する()
        {
            // Returns the GUID in its default hyphenated 36-character form.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 新しい配列値を生成する
        /// </summary>
        [設定項目]
        public 配列 空の配列 => new 配列();

        /// <summary>
        /// 新しい辞書値を生成する
        /// </summary>
        [設定項目]
        public 辞書 空の辞書 => new 辞書();

        /// <summary>
        /// 新しい文字列オブジェクトを生成する
        /// </summary>
        [設定項目]
        public 文字列 空の文字列 => new 文字列(string.Empty);
        #region 表示
        /// <summary>
        /// メッセージを表示します。
        /// </summary>
        [動詞("表示")]
        public static void 表示([をと] string メッセージ, IreHost host)
        {
            string title = GetTitle(host);
            IProduirePrompt prompt = host.GetSerivce<IProduirePrompt>();
            // A prompt dialog is preferred; without one, the title line and then the message are
            // written through IMessagePrinter.
            if (prompt is not null)
            {
                prompt.ShowMessage(new PromptInfo(メッセージ, title));
            }
            else
            {
                var pr = host.GetSerivce<IMessagePrinter>();
                pr.WriteLine(title);
                pr.WriteLine(メッセージ);
            }
        }
        static string GetTitle(IreHost host)
        {
            // Supplies the default caption for every prompt verb when no title is given.
            return host.GetSerivce<IPApplicationTitleService>().ProgramTitle;
        }
        /// <summary>
        /// メッセージを表示します。
        /// </summary>
        [動詞("表示")]
        public static void 表示([をと] string メッセージ, [として] string タイトル, IreHost host)
        {
            // Only null triggers the fallback to the program title; an empty title is kept as
            // given.
            if (タイトル is null) タイトル = GetTitle(host);
            IProduirePrompt prompt = host.GetSerivce<IProduirePrompt>();
            if (prompt is not null)
            {
            	prompt.ShowMessage(new PromptInfo(メッセージ, タイトル));
            }
            else
            {
                var pr = host.GetSerivce<IMessagePrinter>();
                pr.WriteLine(タイトル);
                pr.WriteLine(メッセージ);
            }
        }
        /// <summary>
        /// メッセージを表示します。
        /// </summary>
        [動詞("警告")]
        public void 警告([と] string メッセージ, [として] [省略] string タイトル, IreHost host)
        {
            if (タイトル is null) タイトル = GetTitle(host);
			IProduirePrompt prompt = host.GetSerivce<IProduirePrompt>();
            if (prompt is not null)
            {
                prompt.ShowWarning(new PromptInfo(メッセージ, タイトル));
            }
            else
            {
                var pr = host.GetSerivce<IMessagePrinter>();
                // Without a prompt, the warning is marked by prefixing 警告: to the title line.
                pr.WriteLine("警告:" + タイトル);
                pr.WriteLine(メッセージ);
            }
        }

        /// <summary>
        /// メッセージを表示し、ユーザーが確認ボタンを押すのを待ちます。
        /// </summary>
        [説明("質問メッセージを表示します")]
        [動詞("質問")]
        public bool 質問([をと] string メッセージ, [として] [省略] string タイトル, IreHost host)
        {
            if (タイトル is null) タイトル = GetTitle(host);
            // There is no printer fallback here, unlike 表示; the answer comes straight from Confirm
            // on the prompt service.
            return host.GetSerivce<IProduirePrompt>().Confirm(new PromptInfo(メッセージ, タイトル));
        }
        /// <summary>
        /// メッセージを表示して文字を入力します。
        /// </summary>
        [説明("入力メッセージを表示します")]
        [動詞("聞く")]
        public string を聞く([を] [省略] string メッセージ, [として] [省略] string タイトル, IreHost host)
        {
            if (タイトル is null) タイトル = GetTitle(host);
            IProduirePrompt p = host.GetSerivce<IProduirePrompt>();
            // Empty or missing text gives the generic request; otherwise the suffix turns a noun
            // into a request, e.g. 名前 becomes 名前を入力してください。
            if (string.IsNullOrEmpty(メッセージ))
            {
                メッセージ = "入力してください。";
            }
            else
            {
                メッセージ += "を入力してください。";
            }
            return p.Ask(new PromptInfo(メッセージ, タイトル));
        }
        /// <summary>
        /// メッセージを表示して文字を入力します。
        /// </summary>
        [説明("入力メッセージを表示します")]
        [動詞("聞く")]
        public string と聞く([と] string メッセージ, [として] [省略] string タイトル, IreHost host)
        {
            if (タイトル is null) タイトル = GetTitle(host);
            // Unlike を聞く, the message is passed through exactly as written, with no suffix added.
            return host.GetSerivce<IProduirePrompt>().Ask(new PromptInfo(メッセージ, タイトル));
        }

        /// <summary>
        /// メッセージを表示して文字を入力します。
        /// </summary>
        [手順名("整数を", "入力")]
        public static int 整数を入力([として] [省略] string メッセージ, IreHost host)
        {
            string s = host.GetSerivce<IProduirePrompt>().Ask(new PromptInfo(メッセージ, GetTitle(host)));
            int result;
            // A null answer gives -1. Text that int.TryParse rejects gives 0, because TryParse
            // sets its out value to 0 on failure; e.g. abc returns 0 and 12 returns 12.
            if (s is not null)
            {
                int.TryParse(s, out result);
            }
            else
            {
                result = -1;
            }
            return result;
        }
        /// <summary>
        /// メッセージを表示して文字を入力します。
        /// </summary>
        [手順名("入力")]
        public static string 入力([として] [省略] string メッセージ, IreHost host)
        {
            return host.GetSerivce<IProduirePrompt>().Ask(new PromptInfo(メッセージ, GetTitle(host)));
        }
        #endregion 表示

        #region プロセス実行
        /// <summary>
        /// 指定したファイルを起動し、プロセスを返します。
        /// </summary>
        [動詞("開く")]
        [要求動作(RequireActions.LaunchProgram)]
        public プロセス 開く
        (
            [を] string ファイル名,
            [で] [省略] ProcessWindowStyle モード,
            [として] [省略] string 動詞
        )
        {
            // The shell verb defaults to open. UseShellExecute lets the operating system choose
            // the handler, so documents and URLs open as well as executables.
            if (動詞 is null)
            {
                動詞 = "open";
            }

            // Missing-file and missing-folder errors become specific script errors that carry the
            // name; every other exception is wrapped as it is.
            try
            {
                // The started Process is wrapped as a プロセス value.
                return プロセス.Create(Process.Start(new ProcessStartInfo
                {
                    FileName = ファイル名,
                    Verb = 動詞,
                    WindowStyle = モード,
                    UseShellExecute = true,
                }));
            } catch (FileNotFoundException)
            {
                throw new ProduireException(PErrors.ファイルが見つからない, ファイル名);
            } catch (DirectoryNotFoundException)
            {
                throw new ProduireException(PErrors.フォルダが見つからない, ファイル名);
            } catch (Exception ex)
            {
                throw new ProduireException(ex);
            }
        }
        #endregion プロセス実行

        #region 報告・出力
        /// <summary>
        /// デバッグ用の内部コンソールに文字を送ります。
        /// </summary>
        [動詞("報告")]
        public static void 報告([をと] string 内容, IreHost host)
        {
            // Null text becomes empty before a channel is chosen. The channels are tried in order:
            // debugger client, message printer, then a prompt dialog with the program title, or an
            // empty caption when there is no title service. With none of them available, nothing
            // is shown.
            if (内容 is null) 内容 = "";
            DebuggerHostService dbgService = host.GetSerivce<DebuggerHostService>();
            if (dbgService is not null)
            {
                dbgService.Client.WriteLine(内容);
            }
            else
            {
                IMessagePrinter mp = host.GetSerivce<IMessagePrinter>();
                if (mp is not null) mp.WriteLine(内容);
                else
                {
                    IProduirePrompt prompt = host.GetSerivce<IProduirePrompt>();
                    if (prompt is not null)
                    {
                        var title = host.GetSerivce<IPApplicationTitleService>();
                        prompt.ShowMessage(new PromptInfo(内容, title is not null ? title.ProgramTitle : ""));
                    }
                }
            }
            
        }

        [手順名("改行せずに", "報告")]
        public void 改行せずに報告([をと] string 内容)
        {
            // Both spellings share one implementation.
            改行せず報告(内容);
        }

        [手順名("改行せず", "報告")]
        public void 改行せず報告([をと] string 内容)
        {
            // Uses the same channel order as 報告 but writes no line break, and reads currentHost,
            // so SetHost must have been called. Null text is replaced with an empty string only on
            // the debugger path.
            DebuggerHostService dbgService = currentHost.GetSerivce<DebuggerHostService>();
            if (dbgService is not null)
            {
                if (内容 is null) 内容 = "";
                dbgService.Client.Write(内容);
            }
            else
            {
                IMessagePrinter mp = currentHost.GetSerivce<IMessagePrinter>();
                if (mp is not null) mp.Write(内容);
                else
                {
                    IProduirePrompt prompt = currentHost.GetSerivce<IProduirePrompt>();
                    if (prompt is not null)
                    {
                        var title = currentHost.GetSerivce<IPApplicationTitleService>();
                        prompt.ShowMessage(new PromptInfo(内容, title is not null ? title.ProgramTitle : ""));
                    }
                }
            }
        }

        /// <summary>
        /// 文字列を表示させます。
        /// </summary>
        [動詞("出力")]
        public static void 出力([をと] string 内容, IreHost host)
        {
            // Console mode bypasses the host services and writes straight to standard output.
            if (ScriptEngine.IsConsole)
            {
                Console.Write(内容);
            }
            else
            {
                IMessagePrinter mp = host.GetSerivce<IMessagePrinter>();
                bool written = false;
                if (mp != null)
                {
                    // Write reports whether the printer handled the text. A false result, or a
                    // missing printer, falls through to the debugger client; with neither
                    // available, the text is dropped.
                    written = mp.Write(内容);
                }
                if (!written)
                {
                    DebuggerHostService dbg = host.GetSerivce<DebuggerHostService>();
                    if (dbg != null)
                    {
                        if (内容 is null) 内容 = "";
                        dbg.Client.Write(内容);
                    }
                }
            }
        }

        /// <summary>
        /// 文字列を出力し、最後に改行を行います
        /// </summary>
        [動詞("出力して改行")]
        public static void 出力して改行([をと] string 内容, IreHost host)
        {
            if (ScriptEngine.IsConsole)
            {
                Console.WriteLine(内容);
            }
            else
            {
                IMessagePrinter mp = host.GetSerivce<IMessagePrinter>();
                bool written = false;
                if (mp != null)
                {
                    // A false result from WriteLine, or no printer at all, sends the line to the
                    // debugger client instead.
                    written = mp.WriteLine(内容);
                }
                if (!written)
                {
                    DebuggerHostService dbg = host.GetSerivce<DebuggerHostService>();
                    if (dbg != null)
                    {
                        if (内容 is null) 内容 = "";
                        dbg.Client.WriteLine(内容);
                    }
                }
            }
        }

        [動詞("改行する", 固定 = true)]
        public static void 改行する(IreHost host)
        {
            // The debugger client takes priority here, unlike 出力, which tries the printer first;
            // without a debugger, the printer is sent a null line.
            DebuggerHostService dbg = host.GetSerivce<DebuggerHostService>();
            if (dbg != null)
            {
                dbg.Client.WriteLine("");
            }
            else
            {
                host.GetSerivce<IMessagePrinter>().WriteLine(null);
            }
        }
        #endregion 標準入出力

        #region 変数代入
        /// <summary>
        /// 値を変数値（オブジェクト値）に代入します。
        /// </summary>
        [動詞("代入")]
        [特殊手順(SpecialMethods.Assign)]
        public static void 代入([を] IProduireValue 値, [へ] PVariableName 変数名)
        {
            変数名.SetValue<IProduireValue>(値);
        }

        /// <summary>
        /// 値を変数値（つまり、オブジェクト値）に代入します。
        /// </summary>
        [動詞("入れる")]
        [特殊手順(SpecialMethods.Assign)]
        public static void 入れる([を] object 値, [へ] out object 変数)
        {
            変数 = 値;
        }
        /// <summary>
        /// 二つの変数の値を入れ替えます。
        /// </summary>
        [動詞("交換")]
        public static void 交換([と] ref object 変数1, [を] ref object 変数2)
        {
            // A swap through a temporary; both arguments are by reference, so the caller's two
            // variables exchange values.
            object temp = 変数1;
            変数1 = 変数2;
            変数2 = temp;
        }
        #endregion 変数代入

        #region 命令
        /// <summary>
        /// プロデルファイルを参照します。
        /// </summary>
        [動詞("参照")]
        public static void 参照([を] string ファイル名, IreHost host)
        {
            // The file is resolved in this order: the name as given, then relative to the primary
            // script's folder, then relative to PluginsPath, then relative to the current
            // directory. The first existing file wins, and filePath stays null if none exists.
            var appService = host.GetSerivce<IPApplicationService>();
            string filePath = null;
            
            // 1. 絶対パスの場合はそのまま使用
            if (File.Exists(ファイル名))
            {
                filePath = ファイル名;
            }
            else
            {
                // 2. 相対パスの場合、参照元ファイルからの相対パスを試す
                string sourceFile = appService.PrimaryProduireFile.FullPath;
                // Without a primary file path, the name is tried as it is; e.g. a primary file in
                // folder app with the name lib\a.rdr resolves to app\lib\a.rdr as a full path.
                string resolvedPath = string.IsNullOrEmpty(sourceFile)
                    ? ファイル名
                    : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile)!, ファイル名));
                
                if (File.Exists(resolvedPath))
                {
                    filePath = resolvedPath;
                }
                else
                {
                    // 3. PluginsPathからの相対パスを試す
                    if (!string.IsNullOrEmpty(PluginManager.PluginsPath))
                    {
                        resolvedPath = Path.GetFullPath(Path.Combine(PluginManager.PluginsPath, ファイル名));
                        if (File.Exists(resolvedPath))
                        {
                            filePath = resolvedPath;
                        }
                    }
                    
                    // 4. カレントディレクトリからの相対パスを試す
                    if (filePath is null)
                    {
                        resolvedPath = Path.GetFullPath(ファイル名);
                        if (File.Exists(resolvedPath))
                        {
                            filePath = resolvedPath;
                        }
                    }
                }
            }
            
            // The index name is the key for finding this file among the primary file's references;
            // when a match is found, the file is not loaded again.
            var referPath = ProduireFile.GetIndexName(appService.PrimaryProduireFile.GetAbstrutePath(filePath));
            ProduireFile pFile = null;
            foreach (var ns in appService.PrimaryProduireFile.References.Namespaces.Values)
            {
                if (ns is ProduireFile)
                {
                    var f = ns as ProduireFile;
                    // Matching ignores case. It compares IndexName, or FullName when IndexName is
                    // null, and otherwise compares Location with the resolved path.
                    if ((f.IndexName is not null ? f.IndexName : f.FullName).Equals(referPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pFile = f;
                        break;
                    }
                    else if (f.Location.Equals(filePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pFile = f;
                        break;
                    }
                }
            }
            // Only an unmatched file is loaded from disk, and it is tagged with the index name so
            // that later references to it match.
            if (pFile is null)
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException(filePath + "が見つかりません。", filePath);
                }
                pFile = ProduireFile.Load(filePath);
                pFile.IndexName = referPath;
            }
            if (pFile is not null)
            {
                // Refer gives the construct for the file, and its entry statements run in that
                // construct's executor. When CheckCallDepth fails, they are skipped without
                // raising an error.
                PObjectConstruct refer = (host as ScriptEngine).Refer(pFile, true);
                var proc = refer.GetExecutor();
                if (!proc.CheckCallDepth()) return;
                proc.ExecuteStatements(refer.BaseConstruct.EntryCode.Statements);
            }
        }
        

        /// <summary>
        /// プロデルインスタンスでプログラムを実行します。
        /// </summary>
        [動詞("プロデる")]
        public static IProduireValue プロデる
        (
            [を] string プログラム,
            IScope scope
        )
        {
            var f = scope as ScopeBase;
            // The parser is static, so every evaluation of script text through this method reuses
            // one instance.
            if (cachedParser is null)
            {
                cachedParser = new ScriptParser();
            }
            
            var engine = f.Host as ScriptEngine;
            ブロック句 block = cachedParser.ParseBlock(プログラム, f);

            // When the parser returns no block, null is returned and nothing runs.
            if (block is null)
            {
                return null;
            }
            //Subでアクセスできるように、現在のスクリプト実行状態を含むインスタンスを作成する。
            var s2rs = new ScriptRunner(engine);
            // The block runs inside the caller's scope f with a fresh ScriptRunner, and its final
            // value is returned through CurrentValue.
            BlockScope _construct = new BlockScope(engine, f, f, block);
            _construct.RunBlock(s2rs);
            return _construct.CurrentValue();
        }

        /// <summary>
        /// 文字列をプログラムとして、プロデルインスタンスで命令を実行します。 #プロデルへ「プログラム」命令
        /// </summary>
        [手順名("プロデルへ", "命令")]
        internal static IProduireValue EvaluateScript([を] string 命令文, ScopeBase c)
        {
            return プロデる(命令文, c);
        }

        /// <summary>
        /// 文字列をプログラムとして、プロデルインスタンスで命令を実行します。 #「プログラム」を命令
        /// </summary>
        [動詞("命令")]
        internal static IProduireValue RunCommand([を] string 命令文, ScopeBase c)
        {
            return プロデる(命令文, c);
        }

        /// <summary>
        /// 指定したファイルを実行します。
        /// </summary>
        [動詞("実行")]
        internal static void RunFile([を] string ファイル名, ScopeBase c)
        {
            // Unlike 参照, the name is used exactly as given with no search path, and the loaded
            // file's entry statements run directly in the calling scope c.
            if (!File.Exists(ファイル名))
            {
                throw new ProduireException(PErrors.ファイルが見つからない, ファイル名);
            }
            var p = ProduireFile.Load(ファイル名);
            //ブロックのステートメントで実行
            c.ExecuteStatements(p.Global.EntryCode.Statements);
        }
        #endregion

        #region ブラウザー移動
        /// <summary>
        /// 指定したキーワードをグーグル検索します。
        /// </summary>
        [動詞("ググる")]
        public static void ググる([を] string キーワード, IreHost host)
        {
            try
            {
                // The keyword is UTF-8 encoded and percent-escaped before it is appended to the
                // query; any failure to launch the browser is ignored.
                string encoded = HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(キーワード));
                Process.Start(new ProcessStartInfo("https://www.google.co.jp/search?q=" + encoded) { UseShellExecute = true });
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 指定したキーワードをYAHOOで検索します。
        /// </summary>
        [動詞("ヤフーする")]
        public static void ヤフーする([を] string キーワード, IreHost host)
        {
            try
            {
                // The query bytes are EUC-JP here rather than UTF-8; failures are ignored as in
                // ググる.
                string encoded = HttpUtility.UrlEncode(System.Text.Encoding.GetEncoding("euc-jp").GetBytes(キーワード));
                Process.Start(new ProcessStartInfo("https://search.yahoo.co.jp/search?p=" + encoded) { UseShellExecute = true });
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 指定したキーワードをビングで検索します。
        /// </summary>
        [動詞("Bingする")]
        public static void Bingする([を] string キーワード, IreHost host)
        {
            try
            {
                string encoded = HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(キーワード));
                Process.Start(new ProcessStartInfo("https://www.bing.com/search?q=" + encoded) { UseShellExecute = true });
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region System.Environment
        /// <summary>
        /// 指定した名前の環境変数を取得します
        /// </summary>
        [名詞手順]
        public static string 環境変数([既定] string 変数名)
        {
            // Returns null when the variable is not defined.
            return Environment.GetEnvironmentVariable(変数名);
        }

        #endregion
        #region オブジェクトの作成
        /// <summary>
        /// 種類名の新しい変数名という名前のオブジェクト値を生成します。
        /// </summary>
        [動詞("使う", よみ = "つかう")]
        public static void 使う
        (
            [という] [省略] PVariableName 名前,
            [を] PTypeName 種類名
        )
        {
            // The optional name may be null and is passed to CreateObject as it is.
            種類名.CreateObject<IProduireValue>(名前);
        }
        #endregion

        #region 状態制御
        [動詞("変える", よみ = "かえる")]
        internal static void ChangeSetting([を] IPhrase 対象, [へ] IPhrase 内容, ScopeBase c)
        {
            // Both phrases are required. A missing one raises an error naming what to specify,
            // before AssignTo is attempted.
            if (対象 is null)
            {
                throw new ProduireException(PErrors.指定してください, "オブジェクトと設定項目");
            }
            if (内容 is null)
            {
                throw new ProduireException(PErrors.指定してください, "設定する内容");
            }
            c.AssignTo(対象, 内容);
        }

        /// <summary>
        /// 次のタスク依頼的な制御までストップします。
        /// </summary>
        /// <param name="host"></param>
        [動詞("待機")]
        public static void 待機(IreHost host)
        {
            // A ScriptEngine host ends its program through EndProgram; any other host hands
            // control to the app environment's Run.
            ScriptEngine engine = host as ScriptEngine;
            if (engine is null)
            {
                //エンジンでなければ、Appが実装されたことが前提。
                host.GetSerivce<IAppEnvironment>().Run();
                return;
            }
            engine.EndProgram();
        }

        /// <summary>
        /// 待つ
        /// </summary>
        [動詞("待つ")]
        public void だけ待つ([助詞("秒だけ")] double 秒数)
        {
            待つ(秒数);
        }

        /// <summary>
        /// 待つ
        /// </summary>
        [動詞("待つ")]
        public void 待つ([助詞("秒")] double 秒数)
        {
            // 既存の Environment.TickCount は Int32 
            var startTick = (Environment.TickCount & int.MaxValue) + ((int)(秒数 * 1000)) & int.MaxValue;
            // startTick is the deadline in masked milliseconds; because + binds tighter than &,
            // the sum itself is masked. E.g. a tick of 1000 and 1.5 seconds give 2500, and the
            // loop runs until the masked tick reaches 2500 or the engine reports that it has
            // stopped.
            var engineService = currentHost.GetSerivce<IEngineStatusService>();
            IAppEnvironment app = currentHost.GetSerivce<IAppEnvironment>();
            // The body always runs at least once, so even 0 seconds sleeps briefly and processes
            // one round of app events. Sleep(0) gives up the rest of the time slice, and Sleep(1)
            // waits about a millisecond.
            do
            {
                //プロデルは一つのスレッドで動くため、スレッドを休めます
                Thread.Sleep(0);
                Thread.Sleep(1);
                //アプリケーション側のメッセージループ1回分を処理します。
                app.DoEvents();
            }
            while
            (// Environment.TickCount & int.MaxValue は、オーバーフローしたときに負にならないように付け加えています。
                ((Environment.TickCount & int.MaxValue) < startTick)
                && (!engineService.IsStoped)
            );
        }

        /// <summary>
        /// 終了する
        /// </summary>
        [動詞("終了")]
        public void で終了([で] int コード)
        {
            // Ends the process at once with the given exit code; the engine is not stopped first.
            Environment.Exit(コード);
        }

        /// <summary>
        /// 終了する
        /// </summary>
        [動詞("終了")]
        public void 終了()
        {
            // A ScriptEngine host is stopped. Otherwise the app environment exits, and then the
            // process ends with code 0.
            ScriptEngine engine = currentHost as ScriptEngine;
            if (engine is null)
            {
                currentHost.GetSerivce<IAppEnvironment>().Exit();
                Environment.Exit(0);
                return;
            }
            engine.Stop();
        }

        /// <summary>
        /// 繰り返しを抜ける
        /// </summary>
        [手順名("繰り返しを", "抜ける")]
        internal void ExitRepeat(ScopeBase c)
        {
            // Both loop-exit spellings go through ExitByKeyword with the keyword 繰り返せ.
            ExitByKeyword(null, new PLiteral("繰り返せ"), null, c);
        }

        /// <summary>
        /// 繰り返しを抜ける
        /// </summary>
        [手順名("繰り返せを", "抜ける")]
        internal void ExitRepeatLoop(ScopeBase c)
        {
            ExitByKeyword(null, new PLiteral("繰り返せ"), null, c);
        }

        /// <summary>
        /// 指定した所までを抜ける
        /// </summary>
        [動詞("抜ける")]
        internal void ExitWithTarget([で] IPhrase target, ScopeBase c)
        {
            // Acts only when the target evaluates as an ordinal; otherwise nothing happens.
            if (c.TryEvaluateOrdinal(target, out var result))
            {
                ExitProcedure(result, c);
            }
        }

        /// <summary>
        /// 指定した所までを抜ける
        /// </summary>
        [動詞("抜ける")]
        internal void ExitByKeyword
        (
            [を] [省略] IPhrase target1,
            [から] [省略] PLiteral target2,
            [助詞("にして")] [省略] PLiteral target3,
            ScopeBase c
        )
        {
            // target1's text takes precedence over target2's value, and target3 is never read.
            string targetName;
            if (target1 is not null)
            {
                targetName = target1.Text;
            }
            else if (target2 is not null)
            {
                targetName = target2.Value;
            }
            else
            {
                targetName = "";
            }
            
            // The loop keywords set Low and もし sets Normal, and both return at once. 手順 and any
            // other name fall through to evaluating target1 as an ordinal, and the procedure is
            // exited only when that succeeds.
            switch (targetName)
            {
                case "繰り返し":
                case "繰り返せ":
                    c.SetExecutionState(TokenPriority.Low);
                    return;
                case "もし":
                    c.SetExecutionState(TokenPriority.Normal);
                    return;
                case "手順":
                    //手順からでは、手順を抜けられないので、気をつけます。
                    break;
            }
            if (c.TryEvaluateOrdinal(target1, out var result))
            {
                ExitProcedure(result, c);
            }
        }
        /// <summary>
        /// 手順を抜ける
        /// </summary>
        [手順名("手順から", "抜ける")]
        internal void ExitWithResult([で] [省略] IProduireValue result, [助詞("にして")] [省略] PLiteral mode, ScopeBase c)
        {
            // Both spellings pass the optional result straight to ExitProcedure; mode is not read.
            ExitProcedure(result, c);
        }
        /// <summary>
        /// 手順を抜ける
        /// </summary>
        [手順名("手順を", "抜ける")]
        internal void ExitWithResultAlt([で] [省略] IProduireValue result, [助詞("にして")] [省略] PLiteral mode, ScopeBase c)
        {
            ExitProcedure(result, c);
        }

        /// <summary>
        /// High is set only when GetEngineState returns 0, so any other state is left in place. A
        /// non-null result is handed to the scope through RejectReturn.
        /// </summary>
        void ExitProcedure(IProduireValue result, ScopeBase c)
        {
            if (c.GetEngineState() == 0)
            {
                c.SetExecutionState(TokenPriority.High);
            }
            if (result is not null)
            {
                c.RejectReturn(result);
            }
        }

        /// <summary>
        /// 繰り返しを続ける
        /// </summary>
        [手順名("繰り返しを", "続ける")]
        internal void ContinueLoop(ScopeBase c)
        {
            // Continue uses Medium, which is distinct from Low for a loop exit, Normal for leaving
            // もし and High for leaving a procedure.
            c.SetExecutionState(TokenPriority.Medium);
        }

        /// <summary>
        /// 繰り返しを続ける
        /// </summary>
        [手順名("繰り返せを", "続ける")]
        internal void ContinueLoopAlt(ScopeBase c)
        {
            c.SetExecutionState(TokenPriority.Medium);
        }
        #endregion

        /// <summary>
        /// 指定した式を計算し、結果を数値で返します。
        /// </summary>
        [動詞("計算")]
        internal double Calculate([を] string 式, ScopeBase c)
        {
            // The parser is created on first use. Only a binary-operator expression is evaluated;
            // any other phrase type raises the not-an-expression error.
            if (localParser is null)
            {
                localParser = new ScriptParser();
            }
            IPhrase p = localParser.ParseExpressionText(式, c);
            if (p is 二項演算式)
            {
                c.TryEvaluateAs<double>(p, out var db);
                return db;
            }
            throw new ProduireException("『" + 式 + "』は、式ではありません");
        }

        /// <summary>
        /// 指定した条件式を判別します。
        /// </summary>
        [動詞("判別")]
        internal bool EvaluateCondition([を] IPhrase 式, ScopeBase c)
        {
            c.TryGetBool(式, out bool ok);
            return ok;
        }

        /// <summary>
        /// 指定したオブジェクトの型名を返します。
        /// </summary>
        [名詞手順]
        public string 種類名([既定] IProduireValue オブジェクト)
        {
            return オブジェクト.ProduireType.Name;
        }
        /// <summary>
        /// 指定したオブジェクトの型情報を返します。
        /// </summary>
        [手順名("型情報を", "取得")]
        public PType 型情報を取得([から] IProduireValue オブジェクト)
        {
            var tp = オブジェクト.ProduireType;
            if (tp is null)
            {
                // A value without type information raises an error instead of returning null.
                throw new ProduireException("このオブジェクトの型情報は取得できません。");
            }
            return tp;
        }
        /// <summary>
        /// 指定したオブジェクトの型情報を返します。
        /// </summary>
        [手順名("型情報を", "取得")]
        public PType 型情報を取得([という] string 型名, IScope scope)
        {
            // The name is looked up through PluginManager; the scope is not used.
            return PluginManager.FindTypeByName(型名);
        }
        /// <summary>
        /// 指定したオブジェクトをマネージドリソースとして解放します。
        /// </summary>
        [動詞]
        public void 解放([を] IDisposable オブジェクト, IScope scope)
        {
            // Null is rejected. After Dispose, the object is removed from the global scope's
            // Disposables collection.
            if (オブジェクト is null) throw new ProduireException("オブジェクトが無か、解放に対応していない種類です。");
            オブジェクト.Dispose();
            ((scope as ScopeBase).Engine.GlobalScope as GlobalScope2).Disposables.Remove(オブジェクト);
        }
        /// <summary>
        /// システム起動からの時間を取得します。
        /// </summary>
        [設定項目("起動時間")]
        public int 起動時間 => Environment.TickCount;

        public void SetHost(IreHost host)
        {
            // Stores the host for the instance verbs that take no host parameter.
            currentHost = host;
        }
    }
}
