/*
 * Holds the fixed texts of the command-line front end as compile-time constants. These are the
 * option prefixes and option names that arguments are matched against, the project and icon
 * extensions, the annotation words a script may carry, the help lines, and the progress and error
 * messages. Nothing here has behaviour. Because every member is const, lines such as H21 are
 * joined at compile time. Any renamed option must also be changed in the matching help line, so
 * that the text shown by -h still lists the names that are accepted.
 */
namespace App.Cli {
    /// <summary>
    /// コンパイラーのコマンド、拡張子、メッセージ
    /// </summary>
    static class Res {
        #region オプションの書き方

        /// <summary>
        /// 長い形式のオプションの前置き (2 文字)
        /// </summary>
        internal const string CommandOption = "--";
        /// <summary>
        /// 短い形式のオプションの前置き (1 文字)
        /// </summary>
        internal const string CommandShortOption = "-";
        /// <summary>
        /// 短い形式のオプションの前置き (1 文字)。
        /// 全角のスラッシュとする (半角の / は Linux などで絶対パスの始まりになるため)
        /// </summary>
        internal const string CommandShortOption2 = "／";

        #endregion

        #region オプション

        /// <summary>
        /// Three spellings for help, all shown together in H24, so adding or removing one here
        /// means editing that line too.
        /// </summary>
        internal const string CommandHelp1 = "h";
        internal const string CommandHelp2 = "?";
        internal const string CommandHelp3 = "help";
        /// <summary>
        /// Both spellings select a window program (H28); console output is the default according to
        /// H27, so a console build needs neither.
        /// </summary>
        internal const string CommandExecutable1 = "exe";
        internal const string CommandExecutable2 = "winexe";
        /// <summary>
        /// Both spellings select library output, as listed in H29.
        /// </summary>
        internal const string CommandLibrary = "library";
        internal const string CommandLibrary2 = "dll";
        internal const string CommandConsole = "console";
        internal const string CommandConsole2 = "cui";
        /// <summary>
        /// Shares its NTDN suffix with AttrNTDN; both spell the no-plugin choice, which help line
        /// H32 describes.
        /// </summary>
        internal const string CommandNTDN = "noplugin";
        /// <summary>
        /// x86 and anycpu are opposites: anycpu sets the platform back to AnyCPU, per H2A and H2B.
        /// </summary>
        internal const string CommandCompat = "x86";
        internal const string CommandNoCompat = "anycpu";
        internal const string CommandAll = "all";
        internal const string CommandWin = "nowinforms";
        internal const string CommandPdb = "pdb";
        /// <summary>
        /// icon, keyfile and keycontainer each take a value after the option name (H2C to H2E).
        /// </summary>
        internal const string CommandIcon = "icon";
        internal const string CommandKeyFile = "keyfile";
        internal const string CommandKeyContainer = "keycontainer";
        internal const string CommandProductVersion = "version";
        internal const string CommandProductVersion2 = "ver";
        internal const string CommandQuiet = "quiet";
        internal const string CommandDebugMode = "debug";
        internal const string CommandWaitDebugger = "waitdebugger";

        #endregion

        #region 拡張子・名前

        /// <summary>
        /// プロジェクトファイルの拡張子 (小文字)
        /// </summary>
        internal const string ProjectFile = ".qualetroproj";
        /// <summary>
        /// Second accepted project extension, kept in lower case like ProjectFile; both appear in
        /// H21.
        /// </summary>
        internal const string ProjectFile2 = ".qproj";
        internal const string IconFileExtension = ".ico";
        /// <summary>
        /// Holds the same text as BuildStrings.DllExtension, but the two are separate constants, so
        /// changing one does not change the other.
        /// </summary>
        internal const string AssemblyExtensionW32 = ".dll";
        /// <summary>
        /// 出力アセンブリ名を入れるバージョン情報の項目
        /// </summary>
        internal const string VersionInfoKey = "ProductName";
        /// <summary>
        /// 使用中の出力ファイルを避けるときの名前の既定値
        /// </summary>
        internal const string OutNameDefault = "out";
        /// <summary>
        /// 使用中の出力ファイルを避けるときに名前と番号の間に置く区切り
        /// </summary>
        internal const string DuplicateLastIndex = "_";

        #endregion

        #region アノテーション

        /// <summary>
        /// Annotation words recognised in scripts; several name the same choices as the options
        /// above, such as AttrConsole with console and AttrLibrary with library.
        /// </summary>
        internal const string AttrSuperUser = "管理者実行";
        internal const string AttrNTDN = "プラグインなし";
        internal const string AttrConsole = "コンソール";
        internal const string AttrLibrary = "ライブラリ";
        internal const string AttrWinForms = "ウィンドウ";
        internal const string AttrWPF = "WPF";

        #endregion

        #region ヘッダーとヘルプ

        /// <summary>
        /// Ends with a space, so text appended after it is separated from the label.
        /// </summary>
        internal const string H10 = "Torbetix スクリプトコンパイラー バージョン ";
        internal const string H11 = "";
        internal const string H12 = "";
        internal const string H13 = "Copyright (C) Torbetix";
        internal const string H14 = "";
        /// <summary>
        /// Two variants of the usage line: one for the direct command and one for running the dll
        /// through dotnet.
        /// </summary>
        internal const string H20 = "使い方: torbetixc [オプション] 入力ファイル [出力ファイル]";
        internal const string H20Other = "使い方: dotnet torbetixc.dll [オプション] 入力ファイル [出力ファイル]";
        /// <summary>
        /// Built by constant concatenation from ProjectFile and ProjectFile2, so this line follows
        /// any change to those extensions.
        /// </summary>
        internal const string H21 = "  入力ファイル          スクリプト、またはプロジェクトファイル (" + ProjectFile + ", " + ProjectFile2 + ")";
        internal const string H22 = "  出力ファイル          出力するアセンブリ (省略すると入力ファイルと同じ場所・同じ名前)";
        /// <summary>
        /// Names the three prefixes CommandOption, CommandShortOption and CommandShortOption2 in
        /// words; keep it in step with them.
        /// </summary>
        internal const string H23 = "  オプションは -名前、--名前、／名前 のどれでも書けます。";
        internal const string H24 = "  -h, -?, --help        このヘルプを表示します";
        internal const string H25 = "  -quiet                メッセージを表示しません (エラーは表示します)";
        internal const string H26 = "  -debug                コンパイルに成功したらそのまま実行します";
        internal const string H27 = "  -console, -cui        コンソールプログラムとして出力します (既定)";
        internal const string H28 = "  -exe, -winexe         ウィンドウプログラムとして出力します";
        internal const string H29 = "  -library, -dll        ライブラリとして出力します";
        internal const string H2A = "  -x86                  32 ビット専用として出力します";
        internal const string H2B = "  -anycpu               プラットフォームを AnyCPU に戻します";
        internal const string H2C = "  -icon ファイル         アイコンファイルを指定します";
        internal const string H2D = "  -keyfile ファイル      キーファイルを指定します";
        internal const string H2E = "  -keycontainer 名前     キーコンテナーを指定します";
        internal const string H2F = "  -version, -ver 1.2.3.4  バージョンを指定します";
        internal const string H30 = "  -pdb                  デバッグ情報 (pdb) を出力します";
        internal const string H31 = "  -all                  すべてのプラグインを含めます";
        internal const string H32 = "  -noplugin             プラグインを含めません";
        internal const string H33 = "  -nowinforms           WindowsForms を参照しません";
        internal const string H34 = "  -waitdebugger         リモートデバッガーを待つ形で出力します";

        #endregion

        #region メッセージ

        internal const string E10 = "入力ファイルが指定されていません。";
        internal const string E11 = "入力ファイルが見つかりません: ";
        internal const string P2 = "コンパイルを開始します。";
        internal const string ProjectPath = "入力: ";
        internal const string P3 = "スクリプトを解析しています...";
        /// <summary>
        /// PI10 and PI11 surround an option name to form one message, for example オプション icon
        /// の後に値を指定してください。
        /// </summary>
        internal const string PI10 = "オプション ";
        internal const string PI11 = " の後に値を指定してください。";
        internal const string R10 = "スクリプトの解析中に例外が発生しました。";
        /// <summary>
        /// R11 to R15 are labels and separators for pieces of an error line; R13 is a single caret,
        /// and R12 and R14 hold the same text.
        /// </summary>
        internal const string R11 = "エラー: ";
        internal const string R12 = ": ";
        internal const string R13 = "^";
        internal const string R14 = ": ";
        internal const string R15 = " 位置: ";
        internal const string T11 = "エラーがあるため、コンパイルを中止しました。";
        internal const string C10 = "管理者として実行するには合い言葉が必要です。";
        internal const string C11 = "コンパイル中に例外が発生しました。";
        internal const string C12 = "実行するには次のコマンドを使います。";
        /// <summary>
        /// Indented prefix of the dotnet command printed after C12.
        /// </summary>
        internal const string C13 = "  dotnet ";
        internal const string C14 = "アセンブリを生成しています...";
        internal const string CE10 = "コンパイルエラー: ";
        internal const string CProjectOK = "コンパイルに成功しました。";
        internal const string FErrorTarget = "出力ファイルの名前を変更できませんでした。";
        internal const string FTargetPath = "ファイル: ";

        #endregion
    }
}
