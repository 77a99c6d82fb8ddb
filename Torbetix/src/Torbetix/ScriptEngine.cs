/*
 * Runs parsed script code by sending each statement or expression node to a handler chosen by its
 * phrase type. The constructor fills two lookup tables, one of statement actions and one of value
 * handlers, and scopes call back into them through TryGetStatementHandler and GetValueHandler.
 * Every entry point (Start, Run and the interactive starters) goes through Initialize, which
 * rebuilds the root scope and root object and registers the referenced namespaces before a
 * ScriptRunner executes the entry statements. Control signals travel through the shared
 * engineState field and through each scope's TokenPriority execution state, which the code below
 * sets to Higher on error, Low for break, Medium for continue, Lowest to clear and Highest at
 * program end. HandleError decides whether to stop or continue after a runtime error, and
 * NotifyStopped releases created objects once the program ends.
 */
using App.Invocation;
using Bindings;
using Fragments;
using Parsing;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;

namespace Torbetix
{
    /// <summary>
    /// プロデル用スクリプトエンジンクラスです。
    /// </summary>
    public sealed class ScriptEngine : IreHost, ICreator, IIreServiceContainer, ICreatorService, IIreHostService, IStaticPObjectService, IPSecurityService, IPApplicationTitleService
    {
        /// <summary>
        /// Title used by Initialize when the primary file has no path, and the starting value of
        /// programTitle.
        /// </summary>
        internal const string DefaultTitle = "プロデル";
        public const string PluginInterfaceVersion = "1.0";

        #region メンバ変数

        private string[] applicationArguments = null;

        /// <summary>
        /// Root object built in Initialize from the primary file's global construct. Its executor,
        /// from GetExecutor, acts as the global scope, receives start-up error reports and
        /// registered disposables, and holds the execution state that marks program end (Highest).
        /// It is null until Initialize has run, so most members here need an entry point to have
        /// started first.
        /// </summary>
        internal PObjectConstruct rootConstruct;
        /// <summary>
        /// Public flag stored on the engine; nothing in this class reads it.
        /// </summary>
        public bool IsDesign = false;
        /// <summary>
        /// Invoked last by NotifyStopped when it is non-null, after disposal and debugger reset.
        /// </summary>
        private readonly Action<ScriptEngine> stoppedCallback;

        /// <summary>
        /// Plugin loader used by import statements and ReferAssembly. Start(primary) and
        /// Start(SourceUnit) always replace it, while Initialize, CreateInteractive and the
        /// handler-based Start create one only when none is set.
        /// </summary>
        private PluginManager pluginManager;

        /// <summary>
        /// Maps a statement's PhraseTypes value to the action that executes it. It is filled once
        /// by RegisterStatementActions, and several phrase types share one action.
        /// </summary>
        private readonly DelegateList<StatementAction> statementActions = new DelegateList<StatementAction>();
        /// <summary>
        /// Maps an expression's PhraseTypes value to the matcher that evaluates it into an
        /// IProduireValue. It is filled once by RegisterValueHandlers and read through
        /// GetValueHandler.
        /// </summary>
        private readonly DelegateList<PhraseValueMatcher> valueHandlers = new DelegateList<PhraseValueMatcher>();
        /// <summary>
        /// Shared run state checked by the run loop, condition and string evaluators and
        /// TryAccessObject. It starts as Stop, Initialize sets Running, and HandleError may set
        /// Pause or ErrorOneSkip.
        /// </summary>
        internal EngineState engineState = EngineState.Stop;

        /// <summary>
        /// Type converter created in the constructor and given this engine as its creator.
        /// Initialize resets its namespaces for each program, and it turns managed objects back
        /// into script values after reflection calls.
        /// </summary>
        private readonly PConverter converter;
        /// <summary>
        /// Replaced by a new RootScope on every Initialize. It holds the per-program TypeInstances,
        /// GlobalInstances and Constructs collections used for name resolution and disposal.
        /// </summary>
        private RootScope rootScope;

        /// <summary>
        /// Static notifier shared by every engine in the process. SetMessageNotifier and
        /// SetMessageNotifierName assign it, and Initialize registers it as a service, creating a
        /// DefaultMessageNotifier when none exists.
        /// </summary>
        internal static IMessageNotifier messageNotifier;
        /// <summary>
        /// Backing delegate for the RuntimeError event. When it is non-null, HandleError asks it
        /// first, ahead of the debugger and the message notifier.
        /// </summary>
        RuntimeErrorHandler runtimeError;

        /// <summary>
        /// Null unless SetDebugHost was called. IsDebugging tests it, and every debugger hook in
        /// the handlers is guarded by that test.
        /// </summary>
        DebuggerHostService debuggerHost;

        // UIThreadInvokerのキャッシュ
        private IUIThreadInvoker uiThreadInvoker;

        /// <summary>
        /// Fixed permission set returned by SecureMode; it is readonly and never changed after
        /// construction.
        /// </summary>
        private readonly RequireActions secureMode = RequireActions.LaunchProgram;

        /// <summary>
        /// Replaced by Initialize with the primary file's name without its extension, or with
        /// DefaultTitle when that file has no path.
        /// </summary>
        private string programTitle = ScriptEngine.DefaultTitle;

        /// <summary>
        /// ScriptEngineのグローバルシンボルテーブルをIScopeで返します。
        /// </summary>
        public IScope GlobalScope
        {
            // Returns the root object's executor, so it needs Initialize to have run first.
            get { return rootConstruct.GetExecutor(); }
        }

        /// <summary>
        /// プログラムタイトルを返します。
        /// </summary>
        public string ProgramTitle
        {
            get { return programTitle; }
            set { programTitle = value; }
        }
        /// <summary>
        /// ScriptEngineがロードしている最初のプロデルファイルを返します。
        /// </summary>
        public ProduireFile PrimaryProduireFile
        {
            // Reaches the primary file through the root object's base construct, so it is only
            // valid after Initialize.
            get { return rootConstruct.BaseConstruct.ProduireFile; }
        }

        /// <summary>
        /// プロデルファイルをルートとして下層のスコープを表すIScope
        /// </summary>
        public RootScope RootScope
        {
            get { return rootScope; }
        }
        /// <summary>
        /// 現在のスクリプトの実行時に要求される権限を返します。
        /// </summary>
        public RequireActions SecureMode
        {
            get { return secureMode; }
        }

        /// <summary>
        /// ScriptEngineバージョン番号を返します。
        /// </summary>
        public static string Version
        {
            // Builds a short version string from the assembly file version. A four-part version
            // drops its third part, and any other shape is used unchanged. If several attributes
            // exist the last one wins, and with none the result is an empty string.
            get
            {
                IEnumerable<Attribute> attributes = typeof(ScriptEngine).GetTypeInfo().Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute));
                string version = "";
                foreach (AssemblyFileVersionAttribute attribute in attributes)
                {
                    string[] parts = attribute.Version.Split('.');
                    // Example: a file version of "3.1.0.2567" splits into four parts and becomes
                    // "3.1.2567".
                    if (parts.Length == 4)
                    {
                        version = parts[0] + "." + parts[1] + "." + parts[3];
                    }
                    else
                    {
                        version = attribute.Version;
                    }
                }
                return version;
            }
        }
        /// <summary>
        /// ScriptEngineインタプリタのリビジョン番号を返します。
        /// </summary>
        public static int IreRevision
        {
            // Returns the third part of Version, which is the fourth part of the file version. For
            // "3.1.2567" the result is 2567. With fewer than three parts, or a non-numeric part,
            // TryParse leaves it at 0.
            get
            {
                int revision = 0;
                string[] parts = ScriptEngine.Version.Split('.');
                if (parts.Length > 2)
                {
                    int.TryParse(parts[2], out revision);
                }
                return revision;
            }
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 引数なしコンストラクタ
        /// </summary>
        public ScriptEngine()
        {
            // Fills both dispatch tables first; every later lookup by phrase type depends on them,
            // and nothing in this class changes them afterwards.
            RegisterStatementActions();
            RegisterValueHandlers();

            // Registers the engine itself, so service lookups for any interface it implements can
            // return this instance.
            AddService(this);

            //既定のサービスを追加
            AddService(new ResourceService());
            AddService(new PluginCache());
            AddService(new HostServiceAdapter());
            AddService(new EngineService(this));
            AddService(new DynamicModuleHost());

            // Reads the static EngineEnvironment at construction time, so SetEngineEnvironmentName
            // has to be called before an engine is created if its environment is to be registered
            // here.
            AddService(EngineEnvironment);

            // The converter is created last and told about the engine through SetCreator, so
            // conversions can create objects through ICreator; it is then added as a service.
            converter = new PConverter();
            converter.SetCreator(this);
            AddService(converter);
        }

        /// <summary>
        /// 文を実行するアクションの登録を行います。
        /// </summary>
        void RegisterStatementActions()
        {
            // Plain sentences go through ProcedureCallResolver. ExecuteMetaStatement and
            // ExecuteAssignVerb also fall back to the same action.
            statementActions.Add(PhraseTypes.Sentence, ExecuteSentence);
            statementActions.Add(PhraseTypes.StaticCallExpression, ExecuteStaticCall);
            statementActions.Add(PhraseTypes.DynamicCallExpression, ExecuteDynamicCall);
            statementActions.Add(PhraseTypes.ParticalCallExpression, ExecuteParticalCall);
            // A comparison call used as a statement shares the particle-call action. Its dedicated
            // comparison logic only runs when it is evaluated as a value, in EvaluateCompareCall.
            statementActions.Add(PhraseTypes.CompareCallExpression, ExecuteParticalCall);
            statementActions.Add(PhraseTypes.NoArgsProcedureCallExpression, ExecuteNoArgsProcedureCall);
            statementActions.Add(PhraseTypes.CreateObjectExpression, ExecuteCreateObject);
            // A block used as a statement runs at once, while the same phrase used as a value
            // becomes an anonymous procedure in EvaluateBlock.
            statementActions.Add(PhraseTypes.ブロック句, ExecuteBlock);
            statementActions.Add(PhraseTypes.参照する文, ExecuteMetaStatement);
            statementActions.Add(PhraseTypes.繰り返し文, ExecuteLoop);
            statementActions.Add(PhraseTypes.もし文, ExecuteIf);
            statementActions.Add(PhraseTypes.分岐文, ExecuteSwitch);
            statementActions.Add(PhraseTypes.代入文, ExecuteAssign);
            statementActions.Add(PhraseTypes.AssignEventStatement, ExecuteAssignEvent);
            statementActions.Add(PhraseTypes.ProcessAndAssignStatement, ExecuteProcessAndAssign);
            statementActions.Add(PhraseTypes.DeclareFieldStatement, ExecuteDeclareField);
            statementActions.Add(PhraseTypes.変数宣言句, ExecuteDeclareVariable);
            statementActions.Add(PhraseTypes.対象限定文, ExecuteTargetStatement);
            statementActions.Add(PhraseTypes.TryCatchStatement, ExecuteTryCatch);
            statementActions.Add(PhraseTypes.返す文, ExecuteReturn);
            statementActions.Add(PhraseTypes.抜け出す文, ExecuteBreak);
            statementActions.Add(PhraseTypes.続ける文, ExecuteContinue);
            statementActions.Add(PhraseTypes.RaiseEventStatement, ExecuteRaiseEvent);
            statementActions.Add(PhraseTypes.変える文, ExecuteChange);
            statementActions.Add(PhraseTypes.使う文, ExecuteUse);
            statementActions.Add(PhraseTypes.AssignVerbStatement, ExecuteAssignVerb);
            // Annotations, assembly-import statements and enum definitions have no effect at run
            // time, so they map to the empty IgnoreStatement.
            statementActions.Add(PhraseTypes.アノテーション文, IgnoreStatement);
            // Wraps another statement; ExecuteIncomplete unwraps it and dispatches again.
            statementActions.Add(PhraseTypes.GenerateIncomplete, ExecuteIncomplete);
            // Statements that failed to parse are only reported when they are reached at run time,
            // with message PSE-03.
            statementActions.Add(PhraseTypes.ParseErrorStatements, ReportParseError);
            statementActions.Add(PhraseTypes.ImportStatement, ExecuteImport);
            statementActions.Add(PhraseTypes.ImportAssemblyStatement, IgnoreStatement);
            statementActions.Add(PhraseTypes.複文句, ExecuteCompoundStatement);
            statementActions.Add(PhraseTypes.列挙体定義文, IgnoreStatement);
        }

        /// <summary>
        /// 式を評価するアクションの登録を行います。
        /// </summary>
        void RegisterValueHandlers()
        {
            // Numeric literal tokens map to handlers that wrap the parsed number in the script
            // type of the same width (int, long, float, double, decimal).
            valueHandlers.Add(PhraseTypes.NumberTokenInt, EvaluateInt);
            valueHandlers.Add(PhraseTypes.NumberTokenLong, EvaluateLong);
            valueHandlers.Add(PhraseTypes.NumberTokenFloat, EvaluateFloat);
            valueHandlers.Add(PhraseTypes.NumberTokenDouble, EvaluateDouble);
            valueHandlers.Add(PhraseTypes.NumberTokenDecimal, EvaluateDecimal);
            valueHandlers.Add(PhraseTypes.真値字句, EvaluateTrue);
            valueHandlers.Add(PhraseTypes.偽値字句, EvaluateFalse);
            // When used as a value on its own, this token evaluates to false. In operator position
            // the TryComputeBinary overloads treat the same phrase type as multiplication.
            valueHandlers.Add(PhraseTypes.バツ字句, EvaluateFalse);
            valueHandlers.Add(PhraseTypes.列挙体名字句, EvaluateEnumName);
            valueHandlers.Add(PhraseTypes.定数値名字句, EvaluateConstName);
            valueHandlers.Add(PhraseTypes.定型句, EvaluateIdiom);
            valueHandlers.Add(PhraseTypes.助詞字句, EvaluateParticle);
            // Property, field and member name tokens share EvaluateMemberName, which tries the
            // scope, then properties of global instances, then TryResolveToken.
            valueHandlers.Add(PhraseTypes.設定項目名字句, EvaluateMemberName);
            valueHandlers.Add(PhraseTypes.フィールド名字句, EvaluateMemberName);
            valueHandlers.Add(PhraseTypes.メンバ名字句, EvaluateMemberName);
            valueHandlers.Add(PhraseTypes.種類字句, EvaluateTypeToken);
            valueHandlers.Add(PhraseTypes.無字句, EvaluateNothing);
            valueHandlers.Add(PhraseTypes.変数字句, EvaluateVariable);
            // The plain pronoun tokens and their context variants map to the same handlers, which
            // read the scope's current value or its this object.
            valueHandlers.Add(PhraseTypes.それ代名詞字句, EvaluateItPronoun);
            valueHandlers.Add(PhraseTypes.ItPronounContextToken, EvaluateItPronoun);
            valueHandlers.Add(PhraseTypes.これ代名詞字句, EvaluateThisPronoun);
            valueHandlers.Add(PhraseTypes.ThisPronounContextToken, EvaluateThisPronoun);
            valueHandlers.Add(PhraseTypes.自分代名詞字句, EvaluateThisPronoun);
            valueHandlers.Add(PhraseTypes.継承元代名詞字句, EvaluateBasePronoun);
            valueHandlers.Add(PhraseTypes.特別変数字句, EvaluateSpecialVariable);
            valueHandlers.Add(PhraseTypes.コメント字句, EvaluateComment);
            valueHandlers.Add(PhraseTypes.動詞字句, EvaluateVerb);
            valueHandlers.Add(PhraseTypes.動詞名詞化, EvaluateVerb);
            valueHandlers.Add(PhraseTypes.名詞手順名, EvaluateVerb);
            valueHandlers.Add(PhraseTypes.未知語字句, EvaluateUnknownWord);
            valueHandlers.Add(PhraseTypes.ひらがな字句, EvaluateUnknownWord);
            valueHandlers.Add(PhraseTypes.反復後置句, EvaluateIterationPostfix);
            valueHandlers.Add(PhraseTypes.反復句, EvaluateIteration);
            valueHandlers.Add(PhraseTypes.範囲句, EvaluateRange);
            // Call expressions also have value handlers. Unlike the statement actions, these
            // return the produced result instead of discarding it.
            valueHandlers.Add(PhraseTypes.Sentence, EvaluateSentence);
            valueHandlers.Add(PhraseTypes.StaticCallExpression, EvaluateStaticCall);
            valueHandlers.Add(PhraseTypes.DynamicCallExpression, EvaluateDynamicCall);
            valueHandlers.Add(PhraseTypes.ParticalCallExpression, EvaluateParticalCall);
            valueHandlers.Add(PhraseTypes.CompareCallExpression, EvaluateCompareCall);
            valueHandlers.Add(PhraseTypes.NoArgsProcedureCallExpression, EvaluateNoArgsProcedureCall);
            valueHandlers.Add(PhraseTypes.ComplementContainer, EvaluateComplementContainer);
            valueHandlers.Add(PhraseTypes.文字列字句片, EvaluateStringFragment);
            valueHandlers.Add(PhraseTypes.配列句, EvaluateArray);
            valueHandlers.Add(PhraseTypes.ObjectAccess, EvaluateObjectAccess);
            valueHandlers.Add(PhraseTypes.BaseNoun, EvaluateBaseNoun);
            valueHandlers.Add(PhraseTypes.ComplementBaseNoun, EvaluateComplementBaseNoun);
            valueHandlers.Add(PhraseTypes.OrdinalVerb, EvaluateOrdinalVerb);
            valueHandlers.Add(PhraseTypes.設定項目アクセス句, EvaluatePropertyAccess);
            valueHandlers.Add(PhraseTypes.フィールドアクセス句, EvaluateFieldAccess);
            valueHandlers.Add(PhraseTypes.インデクサアクセス句, EvaluateIndexerAccess);
            valueHandlers.Add(PhraseTypes.零インデクサアクセス句, EvaluateZeroIndexerAccess);
            valueHandlers.Add(PhraseTypes.過去後置アクセス句, EvaluatePastPostfixAccess);
            valueHandlers.Add(PhraseTypes.MathFunctionStyle, EvaluateMathFunction);
            // Parameterised type phrases are evaluated by the same routine as function-style
            // calls.
            valueHandlers.Add(PhraseTypes.ParameteredType, EvaluateMathFunction);
            valueHandlers.Add(PhraseTypes.TypicalFunctionStyle, EvaluateTypicalFunction);
            valueHandlers.Add(PhraseTypes.TypicalReceiverFunctionStyle, EvaluateTypicalReceiverFunction);
            valueHandlers.Add(PhraseTypes.DotNetClassicStyle, EvaluateDotNetClassic);
            valueHandlers.Add(PhraseTypes.MathIndexerAccessPhrase, EvaluateMathIndexer);
            valueHandlers.Add(PhraseTypes.序数詞句, EvaluateOrdinal);
            valueHandlers.Add(PhraseTypes.主序数詞句, EvaluateOrdinalReceiver);
            valueHandlers.Add(PhraseTypes.辞書定数句, EvaluateDictionary);
            valueHandlers.Add(PhraseTypes.ブロック句, EvaluateBlock);
            valueHandlers.Add(PhraseTypes.ParameteredBlock, EvaluateParameteredBlock);
            valueHandlers.Add(PhraseTypes.連結文字列句, EvaluateConnectedString);
            valueHandlers.Add(PhraseTypes.文字列定数句, EvaluateStringConstant);
            // Quoted, round-bracketed and square-bracketed phrases all unwrap to their inner
            // phrase through EvaluateEnclosure.
            valueHandlers.Add(PhraseTypes.DoubleQuoted, EvaluateEnclosure);
            valueHandlers.Add(PhraseTypes.丸囲い句, EvaluateEnclosure);
            valueHandlers.Add(PhraseTypes.四角囲い句, EvaluateEnclosure);
            valueHandlers.Add(PhraseTypes.カンマ列挙句, EvaluateCommaList);
            valueHandlers.Add(PhraseTypes.静的変数式, EvaluateStaticVariable);
            valueHandlers.Add(PhraseTypes.二項演算式, EvaluateBinaryExpression);
            valueHandlers.Add(PhraseTypes.符号付き句, EvaluateSigned);
            valueHandlers.Add(PhraseTypes.判断冒頭句, EvaluateJudgeHead);
            valueHandlers.Add(PhraseTypes.否定条件句, EvaluateNegation);
            valueHandlers.Add(PhraseTypes.日本語条件句, EvaluateJapaneseCondition);
            valueHandlers.Add(PhraseTypes.末尾付き日本語条件句, EvaluateJapaneseCondition);
            valueHandlers.Add(PhraseTypes.TypeOfCondition, EvaluateTypeOf);
            valueHandlers.Add(PhraseTypes.複文条件句, EvaluateCompoundCondition);
            valueHandlers.Add(PhraseTypes.CreateObjectExpression, EvaluateCreateObject);
            valueHandlers.Add(PhraseTypes.実補語句, EvaluateActualComplement);
            valueHandlers.Add(PhraseTypes.形式補語字句, EvaluateFormalComplement);
            valueHandlers.Add(PhraseTypes.変数宣言句, EvaluateVariableDeclaration);
            valueHandlers.Add(PhraseTypes.キャスト句, EvaluateCast);
            valueHandlers.Add(PhraseTypes.AttributedTypeName, EvaluateAttributedTypeName);
            valueHandlers.Add(PhraseTypes.ネット型名句, EvaluateNetTypeName);
            // Parse-error and incomplete phrases evaluate to a reported message and a failed
            // result rather than throwing.
            valueHandlers.Add(PhraseTypes.ParseError, EvaluateParseError);
            valueHandlers.Add(PhraseTypes.IncompleteStatement, EvaluateParseError);
            valueHandlers.Add(PhraseTypes.GenerateIncomplete, EvaluateParseError);
            valueHandlers.Add(PhraseTypes.複文句, EvaluateCompoundStatement);
            valueHandlers.Add(PhraseTypes.MultipleParticleDummy, EvaluateMultipleParticle);
        }
        #endregion

        #region 実行系メソッド

        /// <summary>
        /// プログラムを開始します。
        /// </summary>
        public void Start(ProduireFile primary)
        {
            // This overload always creates a fresh PluginManager, discarding any manager assigned
            // through the PluginManager property.
            pluginManager = new PluginManager();
            ScriptRunner runner = new ScriptRunner(this);
            RunProgram(primary, runner);
        }

        /// <summary>
        /// プログラムを開始します。PluginManagerを指定するバージョンです。
        /// </summary>
        /// <param name="primary">最初に実行するプロデルプログラムファイル</param>
        /// <param name="pluginManager">プラグインマネージャ</param>
        public void Start(ProduireFile primary, PluginManager pluginManager)
        {
            // Uses the caller's manager as given, including null; Initialize then creates one if
            // it is null.
            this.pluginManager = pluginManager;
            ScriptRunner runner = new ScriptRunner(this);
            RunProgram(primary, runner);
        }

        /// <summary>
        /// プログラムを開始します。
        ///SourceUnitを指定するバージョンです。
        /// </summary>
        /// <param name="unit">SourceUnitインスタンス</param>
        public void Start(SourceUnit unit)
        {
            // Creates a fresh manager and delegates to the two-argument overload.
            pluginManager = new PluginManager();
            this.Start(unit, pluginManager);
        }

        /// <summary>
        /// プログラムを開始します。
        /// </summary>
        /// <param name="unit">ソースユニット</param>
        /// <param name="pluginManager">プラグインマネージャ</param>
        public void Start(SourceUnit unit, PluginManager pluginManager)
        {
            // The first source pair is the primary file; every later pair becomes a reference of
            // it, so their namespaces are registered by Initialize.
            ProduireFile primary = unit.Primary.ProduireFile;
            this.pluginManager = pluginManager;

            List<SourceUnit.SourcePair> sprList = unit.List;
            // Example: with three source pairs, pairs 1 and 2 are added as references and pair 0
            // is the primary itself.
            for (int i = 1; i < sprList.Count; i++)
            {// プライマリを除外するため1から
                primary.References.Add(sprList[i].ProduireFile);
            }
            ScriptRunner runner = new ScriptRunner(this);
            RunProgram(primary, runner);
        }

        /// <summary>
        /// プログラムを開始します。
        /// </summary>
        /// <param name="primary"></param>
        /// <param name="runner"></param>
        void RunProgram(ProduireFile primary, ScriptRunner runner)
        {
            // Initialize has to come first, because runner.Start needs the root executor and the
            // entry code's global construct.
            Initialize(primary);
            try
            {
                // An exception thrown while starting the entry statements is reported as error 901
                // on the root executor instead of escaping, and the loop below still runs.
                runner.Start(this.rootConstruct.GetExecutor(), primary.Global.EntryCode.Statements);
            }
            catch (Exception exception)
            {
                ReportStartException(exception);
            }
            // The do-while calls ExecuteNext at least once, then repeats while the runner has work
            // and the engine is not stopped. A Pause state does not end this loop here.
            do
            {
                runner.ExecuteNext();
            }
            while (runner.HasNext && this.engineState != EngineState.Stop);

            // A root state of Highest means EndProgram ran. That case is skipped here, and Stop
            // calls NotifyStopped instead, so the stop notification comes from one place or the
            // other.
            if (this.rootConstruct.GetExecutor().ExecutionState() != TokenPriority.Highest)
            {
                this.NotifyStopped();
            }
        }

        /// <summary>
        /// プログラムを開始します。
        /// </summary>
        /// <param name="primary"></param>
        /// <param name="runner"></param>
        /// <param name="handler"></param>
        public void Start(ProduireFile primary, ScriptRunner runner, RunCodeHandler handler)
        {
            // Unlike Start(primary), this overload keeps an existing manager and only creates one
            // when none is set.
            if (this.pluginManager == null)
            {
                this.pluginManager = new PluginManager();
            }

            this.Initialize(primary);
            // The handler runs after Initialize and decides whether the entry code starts. When it
            // returns false, no statements run but the stop check below still executes.
            if (handler.Invoke(this))
            {
                try
                {
                    runner.Start(this.rootConstruct.GetExecutor(), primary.Global.EntryCode.Statements);
                }
                catch (Exception exception)
                {
                    ReportStartException(exception);
                }
            }
            if (this.rootConstruct.GetExecutor().ExecutionState() != TokenPriority.Highest)
            {
                this.NotifyStopped();
            }
        }

        /// <summary>
        /// Reports a start-up failure as error 901. A missing assembly whose name starts with the
        /// interop prefix tested here gets a fixed installation hint; every other exception is
        /// reported through its ToString text.
        /// </summary>
        void ReportStartException(Exception exception)
        {
            if (exception is FileNotFoundException)
            {
                // The FileName check only applies to FileNotFoundException; other exception types
                // go straight to the generic report below.
                if ((exception as FileNotFoundException).FileName.StartsWith("Microsoft.Office.Interop."))
                {
                    rootConstruct.GetExecutor().ReportErrorNumber(901, new object[] { "Office製品と連携するには、Officeの「.NETプログラミングサポート」をインストールしてください。\nhttps://docs.example/news/officeplugin.html" });
                    return;
                }
            }
            {
                // Reached only when the special case above did not return.
                this.rootConstruct.GetExecutor().ReportErrorNumber(901, new object[] { exception.ToString() });
            }
        }

        /// <summary>
        /// プログラムをインタラクティブモードで開始します。
        /// </summary>
        /// <returns>PInteractiveクラス</returns>
        public PInteractive StartInteractive()
        {
            // Interactive sessions start from an empty file whose references are filled with the
            // standard plugin namespaces.
            ProduireFile file = new ProduireFile();
            ReferenceCollection references = file.References;
            // LoadStandards runs before GetStandards, so the enumeration sees the loaded
            // namespaces.
            PluginManager.LoadStandards();
            foreach (IPNamespace ns in PluginManager.GetStandards())
            {
                references.Add(ns);
            }
            return this.StartInteractive(file);
        }

        /// <summary>
        /// プログラムをインタラクティブモードで開始します。
        /// </summary>
        /// <param name="primary">最初に実行するProduireFile</param>
        /// <returns>PInteractiveクラス</returns>
        public PInteractive StartInteractive(ProduireFile primary)
        {
            PInteractive interactive = this.CreateInteractive(primary);
            // Begin is called before the session is returned, so the caller receives a session
            // that has already started.
            interactive.Begin();
            return interactive;
        }

        /// <summary>
        /// プログラムをインタラクティブモードで作成します。
        /// </summary>
        /// <param name="primary">PInteractiveで実行するProduireFileクラス</param>
        /// <returns>PInteractiveクラス</returns>
        public PInteractive CreateInteractive(ProduireFile primary)
        {
            // Clears isModified before initialising. Several evaluators (EvaluateVariable,
            // EvaluateUnknownWord, TryResolveToken) only report unresolved names or fail when the
            // current file has this flag set.
            primary.isModified = false;
            if (this.pluginManager == null)
            {
                this.pluginManager = new PluginManager();
            }
            // Initialize runs here without executing any entry statements; the PInteractive object
            // drives execution afterwards.
            this.Initialize(primary);
            return new PInteractive(this);
        }

        /// <summary>
        /// プログラムを直接実行 (デバッグ系) します。
        /// このメソッドはScriptEngineがデバッグ時に使用します。
        /// </summary>
        /// <param name="primary">実行するProduireFile</param>
        /// <param name="runner">プロデルソースをインタープリタするためのScriptRunner</param>
        /// <param name="pluginManager">プラグインマネージャ</param>
        public void Run(ProduireFile primary, ScriptRunner runner, PluginManager pluginManager)
        {
            // With no manager given, plugins are searched in the empty path and in the primary
            // file's directory.
            if (pluginManager == null)
            {
                pluginManager = new PluginManager();
                pluginManager.AddPluginPath(new string[] { "", Path.GetDirectoryName(primary.FullPath) });
            }
            this.pluginManager = pluginManager;
            // RunProgram returns once its loop ends, and only then does the environment's Run take
            // over.
            RunProgram(primary, runner);
            EngineEnvironment.Run(this);
        }

        public void Run(SourceUnit unit, PluginManager pluginManager)
        {
            // Start here replaces the engine's manager with the given one, which may be null;
            // Initialize then creates one.
            Start(unit, pluginManager);
            EngineEnvironment.Run(this);
        }

        /// <summary>
        /// プログラムの終了処理を行います。
        /// </summary>
        internal void NotifyStopped()
        {
            // DisposeProgram runs through InvokeOnUIThread, so it is marshalled when an
            // IUIThreadInvoker service exists and runs inline otherwise. The state becomes Stop
            // only after disposal returns.
            InvokeOnUIThread(new InvokeControlHandler(DisposeProgram));
            engineState = EngineState.Stop;

            // The debugger is reset only when a debug host was attached, and through the same
            // UI-thread path as disposal.
            if (debuggerHost != null)
            {
                InvokeOnUIThread(new InvokeControlHandler(ResetDebugger));
            }
            if (stoppedCallback != null)
            {
                stoppedCallback(this);
            }
        }

        /// <summary>
        /// プログラムを開始する前に初期化処理を行います。
        /// </summary>
        /// <param name="primary">最初に実行するプロデルプログラム</param>
        internal void Initialize(ProduireFile primary)
        {
            // A new RootScope per Initialize discards the type instances and constructs of any
            // earlier run of this engine.
            rootScope = new RootScope(this);
            if (pluginManager == null)
            {
                pluginManager = new PluginManager();
            }
            // When no notifier service is registered, the static notifier is registered, and a
            // default one is created first if needed. When a different notifier is registered and
            // the static one exists, the static one is added as well.
            IMessageNotifier notifier = GetSerivce<IMessageNotifier>();
            if (notifier == null)
            {
                if (ScriptEngine.messageNotifier == null)
                {
                    ScriptEngine.messageNotifier = new DefaultMessageNotifier(this);
                }
                AddService(ScriptEngine.messageNotifier);
            }
            else if (notifier != ScriptEngine.messageNotifier && ScriptEngine.messageNotifier != null)
            {
                AddService(ScriptEngine.messageNotifier);
            }

            //型変換器に関連名前空間を設定
            converter.SetNamespace(primary.References.Namespaces);

            // Running is set before the root object is built; TryAccessObject and
            // EvaluatePastPostfixAccess treat any other state as failure.
            engineState = EngineState.Running;
            rootConstruct = null;
            rootConstruct = new PObjectConstruct(this, primary.Global);

            // Each referenced namespace is registered: static global plugin types get placeholder
            // instances, and referenced script files get their own construct objects.
            foreach (IPNamespace ns in primary.References.Namespaces.Values)
            {
                RegisterNamespace(ns);
            }
            rootConstruct.GetExecutor();
            // Example: a primary path ending in "game.txt" gives the title "game"; a null or empty
            // path gives DefaultTitle.
            if (string.IsNullOrEmpty(primary.FullPath))
            {
                ProgramTitle = ScriptEngine.DefaultTitle;
                return;
            }
            ProgramTitle = Path.GetFileNameWithoutExtension(primary.FullPath);
        }
        /// <summary>
        /// プログラムの停止を要求します。
        /// </summary>
        public void Stop()
        {
            // Requests a stop by state only; the run loop and the evaluators that check
            // engineState react to it.
            this.engineState = EngineState.Stop;
            // If the program already reached its end state (Highest), RunProgram skipped the
            // notification, so it is sent here.
            if (this.rootConstruct.GetExecutor().ExecutionState() == TokenPriority.Highest)
            {
                this.NotifyStopped();
            }
        }

        /// <summary>
        /// プログラムの実行を一時停止を要求します
        /// </summary>
        public void Pause()
        {
            // Only changes the state; RunProgram's loop keeps running while the state is not Stop.
            this.engineState = EngineState.Pause;
        }

        /// <summary>
        /// プログラムの実行の一時停止を解除します。
        /// </summary>
        public void Resume()
        {
            engineState = EngineState.Running;
        }

        /// <summary>
        /// ScriptEngineの動作状態を取得します。
        /// </summary>
        public EngineState EngineStatus
        {
            // Reflects engineState as set by Start, Stop, Pause, Resume and error handling.
            get { return engineState; }
        }

        /// <summary>
        /// ScriptEngineの動作状態が停止中を検出します。
        /// </summary>
        public bool IsStoped
        {
            get { return engineState == EngineState.Stop; }
        }

        /// <summary>
        /// ScriptEngineに渡された命令行引数を取得、設定します。
        /// </summary>
        public string[] ApplicationArguments
        {
            get { return applicationArguments; }
            set { applicationArguments = value; }
        }
        #endregion

        #region アクション取得系メソッド
        #region 文トークンからアクション取得

        /// <summary>
        /// 文句オブジェクトから実行プロセスを取得します。
        /// </summary>
        internal bool TryGetStatementHandler(IStatement statement, out StatementAction action)
        {
            // Finds the action for a statement's phrase type. A registered type returns true.
            if (statementActions.TryGetValue(statement.PhraseType, out action))
            {
                return true;
            }
            // A phrase without a statement action returns false without throwing.
            if (statement is IPhrase)
            {
                return false;
            }
            // Resource imports and block-end markers also return false.
            if (IsSkippedPhraseType(statement.PhraseType))
                return false;
            // Any other unregistered statement type is treated as an internal error, and the
            // message names its CLR type.
            throw new InvalidOperationException("実行すべき処理方法が不明です。\n" + statement.GetType().ToString());
        }

        /// <summary>
        /// 変換を除外するトークン種類
        /// </summary>
        /// <param name="type">トークン種類</param>
        /// <returns>除外が必要な場合はtrue</returns>
        internal static bool IsSkippedPhraseType(PhraseTypes type)
        {
            // Only these two phrase types are excluded from dispatch.
            return type == PhraseTypes.ImportResourceStatement || type == PhraseTypes.ブロック終了文;
        }

        /// <summary>
        /// プロトタイプ文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteSentence(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Executes a plain sentence. A null resolver means resolution failed and nothing runs.
            Sentence sentence = statement as Sentence;
            ProcedureCallResolver pr = ProcedureCallResolver.Create(sentence, scope);
            if (pr == null)
            {
                return;
            }
            bool flag;
            // When the sentence has a leading clause, that clause is evaluated first and stored
            // with StoreResult before the procedure executes; the evaluation result is not
            // checked, so a null value is stored on failure.
            if (sentence.Former != null)
            {
                IProduireValue value;
                scope.TryEvaluateInner(sentence.Former.Expression, out value);
                scope.StoreResult(value);
                flag = pr.TryExecute();
            }
            else
            {
                // Without a leading clause, the overload is chosen and invoked directly, with true
                // passed to InvokeOverload.
                flag = pr.InvokeOverload(true);
            }

            // TryProduceResult with false finishes the call. The produced value is discarded,
            // because a statement has no result slot.
            if (flag)
            {
                IProduireValue value1;
                pr.TryProduceResult(false, out value1);
            }
        }

        /// <summary>
        /// 静的変数式を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteStaticCall(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Executes a static call statement, making it the scope's current statement for the
            // duration.
            StaticCallExpression expression = statement as StaticCallExpression;
            // The previous current statement is restored in finally, so nested calls leave it
            // unchanged even when the call throws.
            IStatement previous = scope.currentStatement;
            scope.currentStatement = expression;
            try
            {
                IProduireValue value1;
                expression.Execute(scope, false, out value1);
            }
            catch (Exception exception)
            {
                // Exceptions become reports on the statement rather than propagating to the
                // runner.
                scope.ReportExceptionStatement(expression, exception);
            }
            finally
            {
                scope.currentStatement = previous;
            }
        }

        /// <summary>
        /// 動的変数式を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteDynamicCall(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Executes a dynamic call: it builds a resolver, runs it with or without a leading
            // clause like ExecuteSentence, and then finishes the call.
            IPrototypeExpression expressionPhrase = (statement as DynamicCallExpression).Expression;
            if (expressionPhrase is レシーバ呼出句 && (expressionPhrase as レシーバ呼出句).Receiver == null)
            {
                IScope globalScope = GlobalScope;
            }
            bool flag;
            Sentence baseSentece = expressionPhrase.BaseSentence;
            ProcedureCallResolver resolver = ProcedureCallResolver.Create(expressionPhrase, scope);
            if (resolver == null)
            {
                return;
            }
            // A base sentence with a leading clause stores that clause's value before TryExecute;
            // otherwise InvokeOverload(true) picks the overload.
            if ((baseSentece != null) && (baseSentece.Former != null))
            {
                IProduireValue value;
                scope.TryEvaluateInner(baseSentece.Former.Expression, out value);
                scope.StoreResult(value);
                flag = resolver.TryExecute();
            }
            else
            {
                flag = resolver.InvokeOverload(true);
            }
            if (flag)
            {
                IProduireValue value1;
                // When the receiver's type is a managed type, the call is completed by reflection
                // using the verb's text and the element phrases, instead of TryProduceResult.
                if (resolver.ReceiverType is PTypeManaged)
                {
                    InvokeManagedMethod(resolver.GetReceiver(), resolver.動詞字句, resolver.GetElementPhrases(), scope, out value1);
                    return;
                }
                resolver.TryProduceResult(false, out value1);
            }
        }

        /// <summary>
        /// 助詞付きの呼出式を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteParticalCall(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Executes a call written with particles. It needs a leading phrase; without one,
            // error 129 lists the verb and its overloads.
            ParticalCallExpression call = statement as ParticalCallExpression;
            ScopeBase target;
            if (call.GetFormerPhrase() == null)
            {
                動詞字句 verb = call.Expression.動詞字句;
                string overload = call.Overloads.GetDisplayText();
                scope.ReportErrorNumberAt(call, 129, new object[] { verb.ActualText, overload });
                return;
            }
            target = scope;
            // A receiver call with no receiver is resolved against the global scope instead of the
            // current one.
            if (call.Expression is レシーバ呼出句 && (call.Expression as レシーバ呼出句).Receiver == null)
            {
                target = GlobalScope as ScopeBase;
            }
            ProcedureCallResolver resolver = ProcedureCallResolver.Create(call.Expression, target);
            if (resolver == null)
            {
                return;
            }
            // A successful TryExecute finishes the call and discards the value. Failure falls
            // through to the reports below.
            if (resolver.TryExecute())
            {
                IProduireValue value1;
                resolver.TryProduceResult(false, out value1);
                return;
            }
            動詞字句 metaVerb = call.Expression.動詞字句;
            // With no overloads, the error names only the verb. Otherwise the message lists the
            // overloads taken from the verb's own overload set.
            if (call.Overloads.Count == 0)
            {
                scope.ReportErrorCode(call, PErrors.適した手順が見つからないX, new object[]
                {
                    metaVerb.ActualText
                });
                return;
            }
            string overloads = metaVerb.Verb.Overloads.GetDisplayText();
            scope.ReportErrorCode(call, PErrors.適した手順が見つからない, new object[]
            {
                metaVerb.ActualText,
                overloads
            });
        }

        /// <summary>
        /// 引数を伴わない手順呼出句を処理します。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteNoArgsProcedureCall(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Calls an argument-less procedure in a new ProcedureScope. Its parent is the root
            // executor when the procedure belongs to another construct, the derived scope when
            // called from inside a procedure, and the current scope otherwise.
            Procedure procedure = (statement as NoArgsProcedureCallExpression).Procedure;
            ConstructScope2 parent;
            if (procedure.Construct != scope.Construct())
            {
                parent = rootConstruct.GetExecutor();
            }
            else if (scope is ProcedureScope)
            {
                parent = scope.GetDerivedScope();
            }
            else
            {
                parent = scope as ConstructScope2;
            }
            ProcedureScope procedureScope = new ProcedureScope(procedure, parent, scope);
            // When the call-depth check fails, the call is skipped.
            if (!procedureScope.CheckCallDepth())
            {
                return;
            }
            // Runs the procedure with an empty argument array on the caller's runner.
            IProduireValue value = procedureScope.RunProcedure(runner, Array.Empty<IProduireValue>());
            // Procedures without a return value leave the stored result untouched.
            if (procedure.HasReturnValue)
            {
                scope.StoreResult(value);
            }
        }
        /// <summary>
        /// 参照する文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteMetaStatement(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Unwraps a meta statement and dispatches on the concrete call expression type.
            // Static, dynamic and particle calls go to their own actions; anything else runs as a
            // plain sentence.
            MetaStatement metaSentence = statement as MetaStatement;

            ProcedureCallExpression pc = metaSentence.Sentence.CallExpression;
            if (pc is StaticCallExpression)
            {
                ExecuteStaticCall(pc, runner, scope);
                return;
            }
            else if (pc is DynamicCallExpression)
            {
                ExecuteDynamicCall(pc, runner, scope);
                return;
            }
            else if (pc is ParticalCallExpression)
            {
                ExecuteParticalCall(pc, runner, scope);
                return;
            }

            ExecuteSentence(metaSentence.Sentence, runner, scope);
        }

        /// <summary>
        /// ブロック句を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteBlock(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Runs the block immediately, in the current scope and with no arguments; the returned
            // value is dropped.
            ブロック句 ブロック句 = statement as ブロック句;
            new CodeBlockDelegate(ブロック句, scope).Invoke<IProduireValue>(scope, Array.Empty<object>());
        }

        /// <summary>
        /// 繰り返し文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteLoop(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Sets up a loop scope from the loop statement and starts it with Step. A failed
            // evaluation of the initial value, step, end value, count or collection ends the
            // statement without looping.
            繰り返し文 繰り返し文 = statement as 繰り返し文;
            long initValue;
            // Without an explicit initial value, the counter starts at 1.
            if (繰り返し文.InitValue != null)
            {
                if (!scope.TryEvaluateAs<long>(繰り返し文.InitValue, out initValue))
                {
                    return;
                }
            }
            else
            {
                initValue = 1L;
            }
            int steps;
            // The step defaults to 1. A step of 0 is rejected with PSE-01, because a counter that
            // never moves would not reach its end.
            if (繰り返し文.Steps != null)
            {
                if (!scope.TryGetInt(繰り返し文.Steps, out steps))
                {
                    return;
                }
                if (steps == 0)
                {
                    scope.ReportMessageAt(繰り返し文.Steps, "PSE-01", "繰り返しの増減数は、0でない整数を指定して下さい。");
                    return;
                }
            }
            else
            {
                steps = 1;
            }
            // stepSize is steps multiplied by CountBound when CountBound is non-zero. Example:
            // steps 2 and CountBound 3 give a stepSize of 6; with CountBound 0 it stays 2.
            int stepSize = steps;
            if (繰り返し文.CountBound != 0)
            {
                stepSize *= 繰り返し文.CountBound;
            }
            // The loop scope owns the loop's inner variables and the runner, and receives the
            // stepSize it advances by.
            LoopScope loopScope = new LoopScope(this, scope, 繰り返し文.InnerVariables, runner, 繰り返し文);
            loopScope.StepSize = stepSize;
            IPhrase value;
            // A for-each loop requires an output variable. It is reported as missing if absent,
            // and otherwise assigned null before the first item.
            if (繰り返し文.ForLoopType == 繰り返し文.ForTypes.Each)
            {
                if (繰り返し文.CountVariable == null)
                {
                    loopScope.ReportErrorCode(繰り返し文, PErrors.指定してください, new object[]
                    {
                        "出力先の変数"
                    });
                    return;
                }
                value = 繰り返し文.CountVariable;
                ((ScopeBase)loopScope).AssignValue(value, null);
            }
            else if (繰り返し文.IsCounterFixed)
            {
                長整数 item = new 長整数(initValue);
                value = 繰り返し文.CountVariable;
                loopScope.AssignValue(value, item);
            }
            else
            {
                // Other loop types have no loop target.
                value = null;
            }
            // LoopVariable is only set when the target is a variable token; other targets leave it
            // null.
            loopScope.LoopTarget = value;
            IVariableToken variableToken = value as IVariableToken;
            loopScope.LoopVariable = (variableToken == null) ? null : variableToken.Variable;
            switch (繰り返し文.ForLoopType)
            {
                case 繰り返し文.ForTypes.Count:
                case 繰り返し文.ForTypes.ToNumber:
                    {
                        // Count and ToNumber loops share their set-up. ToNumber evaluates the
                        // explicit end value, and Count derives the end from the count.
                        bool toNumber = 繰り返し文.ForLoopType == 繰り返し文.ForTypes.ToNumber;
                        loopScope.StartIndex = initValue;
                        if (toNumber)
                        {
                            if (!scope.TryEvaluateAs<long>(繰り返し文.EndValue, out loopScope.EndIndex))
                            {
                                return;
                            }
                        }
                        else
                        {
                            long count;
                            if (!scope.TryEvaluateAs<long>(繰り返し文.LoopCount, out count))
                            {
                                return;
                            }
                            // Example: StartIndex 1, count 5 and stepSize 1 give EndIndex 6; with
                            // stepSize 2 the EndIndex is 11.
                            loopScope.EndIndex = loopScope.StartIndex + count * stepSize;
                        }
                        loopScope.CurrentIndex = loopScope.StartIndex;
                        break;
                    }
                case 繰り返し文.ForTypes.Each:
                    {
                        // The debugger gets a chance to stop on the collection expression before
                        // it is evaluated; a true result cancels the loop.
                        if (IsDebugging && debuggerHost.OnStatement(scope, 繰り返し文.IterateArray))
                        {
                            return;
                        }
                        IProduireValue value2;
                        if (!scope.TryEvaluateInner(繰り返し文.IterateArray, out value2))
                        {
                            return;
                        }
                        // ToEnumerable returns null for unsupported values. The checks below then
                        // report a missing phrase, a null value (PSE-02), or a value that is not
                        // an array.
                        loopScope.Items = ToEnumerable(scope, value2);
                        if (loopScope.Items == null)
                        {
                            if (繰り返し文.IterateArray == null)
                            {
                                scope.ReportErrorCode(繰り返し文.IterateArray, PErrors.指定してください, new object[]
                                {
                                    "反復型"
                                });
                                return;
                            }
                            if (value2 == null)
                            {
                                scope.ReportMessageAt(繰り返し文.IterateArray, "PSE-02", 繰り返し文.IterateArray.ActualText + "が無です。");
                                return;
                            }
                            scope.ReportErrorCode(繰り返し文.IterateArray, PErrors.指定してください, new object[]
                            {
                                繰り返し文.IterateArray.ActualText + "は、配列ではありません。\n配列"
                            });
                            return;
                        }
                        break;
                    }
            }
            // Step runs the first iteration; the loop scope then drives the following ones.
            loopScope.Step();
        }

        /// <summary>
        /// Turns a script value into a sequence of script values. Existing script sequences are
        /// returned as is, and other enumerables are copied element by element through the
        /// converter. Strings use SplitToArray, and a dictionary uses its 一覧 converted to an array.
        /// Plugin and managed objects wrapping an enumerable are converted too; anything else,
        /// including null, yields null.
        /// </summary>
        IEnumerable<IProduireValue> ToEnumerable(ScopeBase scope, IProduireValue value)
        {
            IEnumerable<IProduireValue> result;
            if (value is IEnumerable<IProduireValue>)
            {
                // Values that already enumerate IProduireValue are returned as the same object, so
                // the loop walks the live collection.
                result = value as IEnumerable<IProduireValue>;
            }
            else if (value is IEnumerable)
            {
                // Other enumerables are read completely into a new list before iteration begins.
                IEnumerable items = value as IEnumerable;
                List<IProduireValue> list = new List<IProduireValue>();
                foreach (object item in items)
                {
                    list.Add(converter._ToProduireValue(item));
                }
                result = list;
            }
            else if (value is 文字列)
            {
                result = ((文字列)value).SplitToArray();
            }
            else if (value is 辞書)
            {
                辞書 dic = value as 辞書;
                // A dictionary is iterated through its 一覧 member, converted into a script array.
                result = converter._ToProduireValue((object)dic.一覧) as 配列;
            }
            else if (value is PObjectPlugin && (value as PObjectPlugin).ManagedObject is IEnumerable)
            {
                IEnumerable items = (value as PObjectPlugin).ManagedObject as IEnumerable;
                List<IProduireValue> list = new List<IProduireValue>();
                foreach (object item in items)
                {
                    list.Add(converter._ToProduireValue(item));
                }
                result = list;
            }
            else if (value is PObjectManaged && (value as PObjectManaged).ManagedObject is IEnumerable)
            {
                IEnumerable items = (value as PObjectManaged).ManagedObject as IEnumerable;
                // Managed lists are copied into a list sized from their Count; other managed
                // enumerables go through _ConvertItems.
                if (items is IList)
                {
                    IList il = items as IList;
                    List<IProduireValue> list = new List<IProduireValue>(il.Count);
                    foreach (object item in items)
                    {
                        list.Add(converter._ToProduireValue(item));
                    }
                    result = list;
                }
                else
                {
                    result = converter._ConvertItems(items);
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// もし文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteIf(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Tests each case in order and runs the first whose condition holds. Conditions after
            // the first match are not evaluated.
            もし文 もし文 = statement as もし文;
            foreach (CaseIf caseIf in もし文.CaseList)
            {
                IPhrase condition = caseIf.Condition;
                // Under a debugger, each condition phrase becomes the current statement and may be
                // stopped on; a stop ends the whole if statement.
                if (IsDebugging && condition is IConditionPhrase)
                {
                    scope.currentStatement = condition;
                    if (debuggerHost.OnStatement(scope, condition))
                    {
                        return;
                    }
                }
                bool matched;
                // A condition that fails to evaluate ends the statement without running the else
                // branch.
                if (!scope.TryGetBool(condition, out matched))
                {
                    return;
                }
                // NotCondition inverts the result, so a case can run when its condition is false.
                if (caseIf.NotCondition)
                {
                    matched = !matched;
                }
                // Checked after the condition, so a stop requested while the condition was
                // evaluated skips every branch.
                if (this.engineState == EngineState.Stop)
                {
                    return;
                }
                if (matched)
                {
                    scope.currentStatement = statement;
                    // The chosen branch runs in a new ChildScope that uses the statement's
                    // variable list, so variables declared there belong to that scope.
                    ChildScope childScope = new ChildScope(this, scope, もし文.variableList);
                    runner.Start(childScope, caseIf.Statements);
                    return;
                }
            }
            // Reached only when no case matched, because a match returns above. The else branch
            // gets its own child scope as well.
            if (もし文.ElseCase != null)
            {
                ChildScope childScope = new ChildScope(this, scope, もし文.variableList);
                runner.Start(childScope, もし文.ElseCase.Statements);
            }
        }

        /// <summary>
        /// 分岐文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteSwitch(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Evaluates the switch target once and compares it with each case using that case's
            // compareOperator. The first match runs, with no fall-through.
            分岐文 switchStatement = statement as 分岐文;
            IProduireValue target;
            if (!scope.TryEvaluateOrdinal(switchStatement.Expression, out target))
            {
                return;
            }
            bool flag = false;
            foreach (IStatement statement2 in switchStatement.Statements)
            {
                // Only SwitchCase children are considered; other statements in the list are
                // skipped.
                if (statement2 is SwitchCase)
                {
                    SwitchCase sw = statement2 as SwitchCase;
                    IPhrase casePhrase = sw.CasePhrase;
                    カンマ列挙句 comma;
                    // For a comma list, each non-comma element is evaluated and compared in turn.
                    // A failed evaluation stops that list, and the search moves on to the next
                    // case.
                    if ((comma = casePhrase as カンマ列挙句) != null)
                    {
                        foreach (IPhrase phrase in comma.Phrases)
                        {
                            if (phrase.PhraseType != PhraseTypes.カンマ字句)
                            {
                                IProduireValue value2;
                                if (!scope.TryEvaluateOrdinal(phrase, out value2))
                                {
                                    break;
                                }
                                if (PConverter.Compare(target, value2, sw.compareOperator))
                                {
                                    // A matched case runs in the current scope rather than a child
                                    // scope, so its variables are shared with the surrounding
                                    // code.
                                    runner.Start(scope, sw.Statements);
                                    flag = true;
                                    break;
                                }
                                if (flag)
                                {
                                    break;
                                }
                            }
                        }
                        if (flag)
                        {
                            break;
                        }
                    }
                    else
                    {
                        IProduireValue value;
                        // For a single case phrase, a failed evaluation leaves the case loop with
                        // flag still false, so the else block, if any, runs next.
                        if (!scope.TryEvaluateOrdinal(casePhrase, out value))
                        {
                            break;
                        }
                        scope.currentStatement = casePhrase;
                        if (PConverter.Compare(target, value, sw.compareOperator))
                        {
                            runner.Start(scope, sw.Statements);
                            flag = true;
                            break;
                        }
                    }
                }
            }
            // The else block runs whenever no case set flag.
            if (!flag && switchStatement.ElseCase != null)
            {
                runner.Start(scope, switchStatement.ElseCase.Statements);
            }
        }

        /// <summary>
        /// 対象限定文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteTargetStatement(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Evaluates the target expression and runs the body in an ObjectConstructScope bound
            // to that value, with the statement's inner variables.
            対象限定文 taisyo = statement as 対象限定文;
            IProduireValue value;
            if (!scope.TryEvaluateOrdinal(taisyo.GetTargetExpression(), out value))
            {
                return;
            }
            ObjectConstructScope cl = new ObjectConstructScope(this, scope, taisyo.innerVariables);
            cl.BoundValue = value;
            runner.Start(cl, taisyo.Statements);
        }
        /// <summary>
        /// 克服する文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteTryCatch(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Runs the try statements immediately with a fresh error-information object installed
            // on the scope, then runs the catch statements on the runner if an error was reported.
            TryCatchStatement tryCatchStatement = statement as TryCatchStatement;

            // The enclosing error information is saved, because the scope's single errorInfo slot
            // is replaced for the duration of the try block.
            エラー情報 previousError = scope.errorInfo;
            IPObject ipObject = scope.CreateInstanceOfType<エラー情報>(Array.Empty<IPhrase>()) as IPObject;
            // Errors raised inside the try block are recorded into this new object, which is the
            // one later bound to the error variable.
            scope.errorInfo = ipObject.ManagedObject as エラー情報;
            scope.ExecuteStatements(tryCatchStatement.TryStatements);   // runs the try block now, so its error state can be read below
            // Higher after the try block means an error was reported inside it.
            if (scope.ExecutionState() == TokenPriority.Higher)
            {
                PVariable errVariable = tryCatchStatement.ErrorVariable;
                if (errVariable != null)
                {
                    // When the catch declares a variable, it receives the wrapper object whose
                    // managed value is the installed error information.
                    scope.AssignTypedVariable(errVariable, ipObject);
                }
                // Setting Lowest clears the error state, so execution continues. The previous
                // error information is restored before the catch statements start, so errors
                // inside the catch go to the outer handler.
                scope.SetExecutionState(TokenPriority.Lowest);
                scope.errorInfo = previousError;
                runner.Start(scope, tryCatchStatement.CatchStatements);
            }
            else
            {
                // Without an error, only the previous error information is restored, and the catch
                // statements do not run.
                scope.errorInfo = previousError;
            }
        }

        /// <summary>
        /// 実行時に何もしない文を処理するアクション
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void IgnoreStatement(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
        }

        /// <summary>
        /// インポートを処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteImport(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Loads a plugin named by an import statement and checks that it is usable. Load
            // failures become errors 4 or 5, and the statement does not stop the program by
            // itself.
            ImportStatement imStatement = statement as ImportStatement;

            // An import carrying the formal complement tested here does nothing at this point.
            if (imStatement.Sentence.ContainsFormal("ネット型として"))
            {
                return;
            }

            IPNamespace pns;
            try
            {
                // A FileLoadException is reported with the inner exception's message when there is
                // one, since that usually names the underlying cause; a missing file is reported
                // as error 5 with the file name.
                pns = pluginManager.Load(imStatement.FileName, true);
            }
            catch (FileLoadException fne)
            {
                string message;
                if (fne.InnerException != null)
                {
                    message = fne.InnerException.Message;
                }
                else
                {
                    message = fne.Message;
                }

                scope.ReportErrorNumber(4, new object[] { imStatement.FileName, message });
                return;
            }
            catch (FileNotFoundException)
            {
                scope.ReportErrorNumber(5, new object[] { imStatement.FileName });
                return;
            }
            // A null namespace from Load ends the statement without any report.
            if (pns == null)
            {
                return;
            }
            PNamespacePlugin pnp = pns as PNamespacePlugin;
            try
            {
                // Type loading errors are reported as error 4, and the method then continues to
                // the plugin-info check below.
                pnp.LoadTypes(true);
            }
            catch (ReflectionTypeLoadException typEx)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("依存するプログラムを読み込めませんでした。");
                // Each loader exception adds a blank line, the type name when the Types entry at
                // the same index is non-null, and the exception's message and stack trace.
                for (int i = 0; i < typEx.LoaderExceptions.Length; i++)
                {
                    sb.AppendLine("");
                    if (typEx.Types[i] != null)
                        sb.AppendLine("読み込めなかった種類:" + typEx.Types[i].Name);
                    sb.AppendLine("原因:");
                    sb.AppendLine(typEx.LoaderExceptions[i].Message);
                    sb.AppendLine(typEx.LoaderExceptions[i].StackTrace);
                }
                scope.ReportErrorNumber(4, new object[] { imStatement.FileName, sb.ToString() });
            }
            catch (MissingMemberException me)
            {
                // A missing member during type loading is reported with a note that the plugin may
                // not match this engine's version.
                scope.ReportErrorNumber(4, new object[] { imStatement.FileName, "プラグインがプロデルのバージョンと対応していない可能性があります。\n" + me.ToString() });
            }

            // When plugin information cannot be read from the assembly, error 4 is reported with
            // the status text from PluginInfo.
            PluginInfo pli = PluginInfo.GetPluginInfo(pnp.Assembly, pnp.Location);
            if (pli == PluginInfo.Empty)
            {
                scope.ReportErrorNumber(4, new object[] { imStatement.FileName, "プラグインが利用できないか、プロデルプラグインではありません。\n" + pli.Status });
            }
        }
        /// <summary>
        /// 返す文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteReturn(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Evaluates the return expression and hands the value to RejectReturn, which signals
            // the return to the enclosing procedure.
            返す文 返す文 = statement as 返す文;
            IProduireValue value;
            if (!scope.TryEvaluateOrdinal(返す文.ReturnPhrase, out value))
            {
                return;
            }
            // A return whose expression raised an error leaves the state at Higher and does not
            // overwrite it with a return.
            if (scope.ExecutionState() == TokenPriority.Higher)
            {
                return;
            }
            scope.RejectReturn(value);
        }
        /// <summary>
        /// 抜け出す文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteBreak(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Low is the break signal that the enclosing loop reads.
            scope.SetExecutionState(TokenPriority.Low);
        }
        /// <summary>
        /// 続ける文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteContinue(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Medium is the continue signal that the enclosing loop reads.
            scope.SetExecutionState(TokenPriority.Medium);
        }
        /// <summary>
        /// イベントを発生する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteRaiseEvent(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Raises a construct event on the derived scope. The optional argument must be a
            // PObjectConstruct; any other value becomes null through the as cast.
            RaiseEventStatement raiseStatement = statement as RaiseEventStatement;
            IProduireValue argument;
            if (raiseStatement.EventArg != null)
            {
                if (!scope.TryEvaluateOrdinal(raiseStatement.EventArg, out argument))
                {
                    return;
                }
            }
            else
            {
                argument = null;
            }

            scope.GetDerivedScope().RaiseEvent(raiseStatement.ConstructEvent, argument as PObjectConstruct);
        }
        /// <summary>
        /// 変える文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteChange(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            変える文 changeStatement = statement as 変える文;
            // Assignment of the content to the target is left entirely to the scope.
            scope.AssignTo(changeStatement.対象, changeStatement.内容);
        }
        /// <summary>
        /// 使う文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteUse(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Evaluates the target and stores it as the current result, so later statements can
            // read it; nothing is stored on failure.
            使う文 useStatement = statement as 使う文;
            IProduireValue value;
            if (scope.TryEvaluateInner(useStatement.対象, out value))
            {
                scope.StoreResult(value);
            }
        }

        /// <summary>
        /// 手順文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteAssignVerb(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            AssignVerbStatement st = statement as AssignVerbStatement;
            // Delegates to the plain sentence action with the wrapped sentence.
            ExecuteSentence(st.Sentence, runner, scope);
        }

        void ReportParseError(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // The message includes the statement's source text so the report shows what failed to
            // parse.
            scope.ReportMessageAt(statement, "PSE-03", "構文が解釈できませんでした。\n" + statement.Text);
        }

        void ExecuteIncomplete(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Unwraps the incomplete statement and dispatches it like any other. Parse-error
            // phrases are evaluated for their report, and anything else is reported as unparsable.
            IStatement st = (statement as GenerateIncompleteStatement).Statement;
            StatementAction action;

            if (TryGetStatementHandler(st, out action))
            {
                action(st, runner, scope);
                return;
            }
            if (st is ParseErrorPhrase)
            {
                IProduireValue value;
                EvaluateParseError(st as ParseErrorPhrase, out value, false, scope);
                return;
            }
            ReportParseError(st, runner, scope);
        }

        /// <summary>
        /// 加工代入文を処理するアクション
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteProcessAndAssign(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Under a debugger, the expression may be stopped on first, which cancels the
            // assignment.
            ProcessAndAssignStatement astm = statement as ProcessAndAssignStatement;
            if (IsDebugging && debuggerHost.OnStatement(scope, astm.ExprPhrase))
            {
                return;
            }
            // Passes true as the third argument, where ExecuteAssign passes false for an ordinary
            // assignment.
            scope.AssignPhrase(astm.VariablePhrase, astm.ExprPhrase, true);
        }

        /// <summary>
        /// 複文句を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteCompoundStatement(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            複文句 複文句 = statement as 複文句;
            IProduireValue value;
            // Evaluates the compound expression and stores the value as the current result only on
            // success.
            if (scope.TryEvaluateInner(複文句.Expression, out value))
            {
                scope.StoreResult(value);
            }
        }

        /// <summary>
        /// フィールド変数宣言句を処理します。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteDeclareField(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Declares a field, with its initial value when one is given. The handler is called
            // directly with false as its stupid argument, and its success flag is not checked, so
            // whatever it wrote to arg is assigned.
            DeclareFieldStatement mStatement = statement as DeclareFieldStatement;
            IProduireValue arg;
            IPhrase valPhrase = mStatement.ValuePhrase;
            if (valPhrase != null)
            {
                GetValueHandler(valPhrase)(valPhrase, out arg, false, scope);
            }
            else
            {
                arg = null;
            }

            // Without a value phrase, the field is assigned null.
            scope.AssignTypedVariable(mStatement.Variable, arg);
        }

        /// <summary>
        /// 変数宣言句を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteDeclareVariable(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            PVariable variable = (statement as 変数宣言句).Variable;
            // A declaration that is already present in the local scope keeps its value; otherwise
            // the variable is created as null.
            if (!scope.LocalScope().ContainsVariable(variable))
            {
                scope.AssignTypedVariable(variable, null);
            }
        }

        /// <summary>
        /// 代入文を処理する既定のアクションです。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteAssign(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Delegates to AssignPhrase with false as the third argument, in contrast to
            // ExecuteProcessAndAssign.
            代入文 ass = statement as 代入文;
            scope.AssignPhrase(ass.Left, ass.Right, false);
        }

        /// <summary>
        /// イベント代入文を処理します。
        /// </summary>
        /// <param name="statement">Statement</param>
        /// <param name="runner">ScriptRunner</param>
        /// <param name="scope">スコープ</param>
        void ExecuteAssignEvent(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            // Binds an event on a target object to a block or a procedure. The target must
            // evaluate to an IPObject, and without one the scope's this object is used.
            AssignEventStatement ass = statement as AssignEventStatement;

            IPObject p;
            IPEvent ev;
            if (ass.Target != null)
            {
                IProduireValue value;
                if (!scope.TryEvaluate(ass.Target, out value))
                {
                    return;
                }
                // A null or non-object target is reported as error 119 with the target's text.
                if (value == null || !(value is IPObject))
                {
                    scope.ReportErrorNumber(119, new object[]{
                        ass.Target.ActualText
                    });
                    return;
                }
                p = value as IPObject;
            }
            else
            {
                p = scope.ThisObject();
            }
            ev = ass.EventInfo;
            // A precomputed EventInfo is used as is; otherwise the event is looked up by name on
            // the object's type, and error 306 is reported if it is missing.
            if (ev == null && !p.ProduireType.TryGetEvent(ass.EventName, out ev))
            {
                scope.ReportErrorNumber(306, new object[]{
                    p.ProduireType.Name,
                    ass.EventName
                });
                return;
            }

            // A block action is bound through the object's type, which receives the current scope;
            // a refused binding reports error 306.
            if (ass.ActionPhrase is ブロック句)
            {
                if (!p.ProduireType.BindEventHandler(p, ev, ass.ActionPhrase as ブロック句, scope))
                {
                    scope.ReportErrorNumber(306, new object[]{
                        p.ProduireType.Name,
                        ass.EventName
                    });
                    return;
                }
            }
            else
            {
                Procedure proc = ass.AssignProcedure;
                // A non-block action needs a procedure; without one, error 105 names the action
                // text.
                if (proc == null)
                {
                    scope.ReportErrorNumber(105, new object[]{
                        ass.ActionPhrase.ActualText
                    });
                    return;
                }

                ConstructScope2 constructScope;
                // Procedures bind through the derived construct scope when one exists, otherwise
                // through the current scope as a construct scope.
                if (scope.GetDerivedScope() == null)
                    constructScope = scope as ConstructScope2;
                else
                    constructScope = scope.GetDerivedScope();

                if (!constructScope.BindEvent(p, ev, proc))
                {
                    scope.ReportErrorNumber(306, new object[]{
                        p.ProduireType.Name,
                        ass.EventName
                    });
                }
            }
        }
        #endregion
        #region 式評価系メソッド

        /// <summary>
        /// 式句から型に合わせたデリゲートを返します。
        /// </summary>
        /// <param name="phrase">式句</param>
        /// <returns>型の評価に使うデリゲート</returns>
        internal PhraseValueMatcher GetValueHandler(IPhrase phrase)
        {
            // A null phrase is treated as the false literal, so its handler yields 真偽値.False
            // instead of failing.
            PhraseTypes type = phrase?.PhraseType ?? PhraseTypes.偽値字句;

            PhraseValueMatcher output;
            if (valueHandlers.TryGetValue(type, out output))
            {
                return output;
            }

            // An unregistered phrase type throws, and the message includes the phrase's text.
            throw new InvalidOperationException("式『" + phrase.Text + "』を値評価できませんでした。");
        }

        /// <summary>
        /// Resolves a bare token to a value by trying, in order: a variable, a type instance with
        /// the same name, a child of a runtime-bound this object, a member of the root object, a
        /// member of a global instance, and a member of this object. Names that still do not
        /// resolve fall back to named objects, enum names and const tables.
        /// </summary>
        bool TryResolveToken(Token token, out IProduireValue output, ScopeBase scope)
        {
            // Without a scope, nothing can be resolved and the result is null.
            if (scope == null)
            {
                output = null;
                return false;
            }
            string actualText = token.ActualText;
            PVariable variable;
            // Variables are looked up from the root scope with the token's actual text; when one
            // is found, its value lookup decides the result.
            if (this.rootScope.TryFindVariable(actualText, out variable, scope))
            {
                return scope.TryGetVariableValue(variable, out output);
            }
            IProduireValue primitiveExpression;
            IPMemberInfo info;
            // Type instances are matched on the token's Text, not ActualText, and the first match
            // is created or fetched.
            foreach (PType p in rootScope.TypeInstances.Keys)
            {
                if (p.Name == token.Text)
                {
                    output = rootScope.GetOrCreateInstance(p);
                    return true;
                }
            }

            // For a runtime-bound construct, the this object is asked for a child named by the
            // token; a null child falls through to the other lookups.
            if (scope.Construct().IsRuntimeBound())
            {
                output = scope.ThisObject().GetChild(token, false, scope);
                if (output != null)
                {
                    return true;
                }
            }
            // The root object is tried first. A global instance whose type has the member comes
            // next, and the this object is the last choice.
            primitiveExpression = rootConstruct;
            if (!primitiveExpression.ProduireType.TryGetMemberInfo(actualText, out info))
            {
                foreach (PType type1 in this.rootScope.GlobalInstances().Keys)
                {
                    if (type1.TryGetMemberInfo(actualText, out info))
                    {
                        primitiveExpression = rootScope.GetOrCreateInstance(type1);
                        break;
                    }
                }
                if (info == null)
                {
                    primitiveExpression = scope.ThisObject();
                    primitiveExpression.ProduireType.TryGetMemberInfo(actualText, out info);
                }
            }
            // A property is read from whichever object supplied the member info; a
            // ProduireException is reported and leaves a null result.
            if (info is IPPropertyInfo)
            {
                try
                {
                    output = primitiveExpression.ProduireType.GetPropertyValueOn(primitiveExpression, info as IPPropertyInfo, scope);
                }
                catch (ProduireException exception)
                {
                    output = null;
                    scope.ReportError(exception);
                }
            }
            else if (info is 手順定義)
            {
                // A procedure used as a value must return something; otherwise error 109 is
                // reported and resolution fails.
                手順定義 definition1 = info as 手順定義;
                if (!definition1.HasReturnValue)
                {
                    scope.ReportErrorNumber(109, new object[]
                    {
                        actualText
                    });
                    output = null;
                    return false;
                }
                動詞字句 bVerb;
                // The verb token is the token itself when it already is one, or is built from a
                // verb resolved by name, or is null when no verb matches.
                if (token is 動詞字句)
                {
                    bVerb = token as 動詞字句;
                }
                else
                {
                    動詞語 verb;
                    if (scope.TryResolveVerb(actualText, out verb))
                    {
                        bVerb = new 動詞字句(token, verb);
                    }
                    else
                    {
                        bVerb = null;
                    }
                }
                // The procedure is called as an argument-less prototype through VariableResolver.
                ProcedureCallResolver runner = VariableResolver.ResolveVariable(new NoArgsPrototypePhrase(bVerb, scope.Construct()), scope, true);

                if (runner == null)
                {
                    output = null;
                }
                else if (runner.動詞字句.ActualText == definition1.Verb && definition1.CanMatchWith(runner, true, scope) &&
                    runner.GetReceiver() != null)
                {
                    // The result is produced only when the resolved verb text matches the
                    // definition exactly, the definition accepts the call and a receiver exists.
                    runner.TryProduceResult(true, out output);
                }
                else if (!definition1.IsNounForm && KanaHelper.MatchesKana(runner.動詞字句.ActualText, definition1.Verb) && definition1.CanMatchWith(runner, true, scope))
                {
                    // Non-noun procedures also accept a match when the kana of the written verb
                    // matches the definition's verb.
                    runner.TryProduceResult(true, out output);
                }
                else
                {
                    output = null;
                }
            }
            else if ((info is フィールド変数定義) && (primitiveExpression is PObjectConstruct))
            {
                // Fields are read only from a construct object; a field found on another kind of
                // object falls to the final branch.
                PObjectConstruct inner = primitiveExpression as PObjectConstruct;
                output = inner.ProduireType.GetFieldValue(inner, info as フィールド変数定義);
            }
            else
            {
                // The final branch tries a named object first. For enum and const name tokens, and
                // for member tokens with a const enum, the token text itself becomes a string
                // value.
                output = scope.GetNamedObject(token.Text);
                if (output == null)
                {
                    if (token is 列挙体名字句 || token is 定数値名字句)
                    {
                        output = new 文字列(token.Text);
                    }
                    else if (token is メンバ名字句 && (token as メンバ名字句).HasConstEnum)
                    {
                        output = new 文字列(token.Text);
                    }
                    else
                    {
                        // Otherwise the text is searched among the names of every enum type known
                        // to the plugin manager, and a match becomes a string value.
                        foreach (Type type2 in PluginManager.EnumTable.Values)
                        {
                            if (Array.IndexOf<string>(Enum.GetNames(type2), token.Text) != -1)
                            {
                                output = new 文字列(token.Text);
                                break;
                            }
                        }
                        if (output == null)
                        {
                            // Const tables are searched last. A TypeInitializationException from
                            // any table ends the search, keeping whatever was found so far.
                            try
                            {
                                foreach (IPConstTable table in scope.References().ConstTables)
                                {
                                    if (Array.IndexOf<string>(table.GetNames(), token.ActualText) != -1)
                                    {
                                        output = new 文字列(token.Text);
                                    }
                                }
                            }
                            catch (TypeInitializationException)
                            {
                            }
                        }
                    }
                }
                // Failure of the fallback branch is reported as false only when the current file
                // has isModified set; otherwise this branch returns true even with a null result.
                if (scope.CurrentFile().isModified)
                {
                    return output != null;
                }
            }
            // Every other path that reaches here returns true, including a property read that
            // reported an error.
            return true;
        }

        /// <summary>
        /// 文字列字句片を値に変換します。
        /// </summary>
        bool EvaluateStringFragment(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // A string fragment becomes a string value built from the phrase itself.
            result = new 文字列(phrase);
            return true;
        }

        bool EvaluateInt(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // Numeric literal handlers cast to the matching generic number token and wrap its
            // value; the cast assumes the registered phrase type matches the token's width.
            数値字句<int> num = phrase as 数値字句<int>;
            result = new 整数(num.NumberValue);
            return true;
        }

        bool EvaluateLong(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            数値字句<long> num = phrase as 数値字句<long>;
            result = new 長整数(num.NumberValue);
            return true;
        }

        bool EvaluateFloat(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            数値字句<float> num = phrase as 数値字句<float>;
            result = new 浮動小数(num.NumberValue);
            return true;
        }

        bool EvaluateDouble(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            数値字句<double> num = phrase as 数値字句<double>;
            result = new 倍浮動小数(num.NumberValue);
            return true;
        }

        bool EvaluateDecimal(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            数値字句<decimal> num = phrase as 数値字句<decimal>;
            result = new 固定小数(num.NumberValue);
            return true;
        }

        bool EvaluateNothing(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // The nothing literal succeeds with a null value, which differs from a failed
            // evaluation.
            result = null;
            return true;
        }

        bool EvaluateEnumName(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            列挙体名字句 pe = phrase as 列挙体名字句;
            // An enum name is converted from its written text using the enum type recorded on the
            // token.
            result = PConverter._EnumFromString(pe.enumType, phrase.ActualText);
            return true;
        }

        bool EvaluateConstName(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            定数値名字句 token = phrase as 定数値名字句;
            // Const names are resolved like any bare token, through TryResolveToken.
            return TryResolveToken(token, out result, scope);
        }

        bool EvaluateIdiom(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            定型句 phrase2 = phrase as 定型句;
            // An idiom evaluates to its linked phrase, using that phrase's own handler.
            return GetValueHandler(phrase2.LinkedPhrase)(phrase2.LinkedPhrase, out result, stupid, scope);
        }

        bool EvaluateParticle(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            助詞字句 phrase2 = phrase as 助詞字句;
            // A particle token is resolved like any bare token.
            return TryResolveToken(phrase2, out result, scope);
        }

        /// <summary>
        /// Evaluates a member name. The scope's own evaluation is tried first; then a property of
        /// the same name on a global instance; then general token resolution.
        /// </summary>
        bool EvaluateMemberName(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            Token token = phrase as Token;
            if (scope.TryEvaluateAs(phrase, out result))
            {
                return true;
            }

            IProduireValue obj2 = null;
            IPPropertyInfo info = null;

            foreach (PType type in this.rootScope.GlobalInstances().Keys)
            {
                // The first global instance type with a matching property supplies the object, and
                // the loop stops at the first match.
                if (type.TryGetPropertyInfo(token.Text, out info))
                {
                    obj2 = this.rootScope.GetOrCreateInstance(type);
                    break;
                }
            }

            if (info == null)
            {
                return this.TryResolveToken(token, out result, scope);
            }
            try
            {
                // A ProduireException while reading the property is reported and fails the
                // evaluation.
                result = obj2.ProduireType.GetPropertyValueOn(obj2, info, scope);
                return true;
            }
            catch (ProduireException exception)
            {
                result = null;
                scope.ReportError(exception);
                return false;
            }
        }

        bool EvaluateTypeToken(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            IPTypeToken dnc = phrase as IPTypeToken;
            // A type token evaluates to the root object for that type, or, when none exists, to a
            // new plugin object wrapping the type's class.
            result = scope.GetRootObject(dnc.ProduireType);
            if (result == null)
            {
                result = new PObjectPlugin(scope.References().GetProduireType(dnc.ProduireType.GetType()) as PTypePlugin, (IProduireClass)dnc.ProduireType);
            }
            return true;
        }

        bool EvaluateTrue(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            result = 真偽値.True;
            return true;
        }

        bool EvaluateFalse(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            result = 真偽値.False;
            return true;
        }

        bool EvaluateArray(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            IPhrase[] phrases = (phrase as 配列句).ActualPhrases;
            IProduireValue[] fs = new IProduireValue[phrases.Length];
            int jf;
            for (jf = 0; jf < phrases.Length; jf++)
            {
                // Elements are evaluated in order, and the first failure fails the whole array;
                // later elements are not evaluated.
                if (!scope.TryEvaluateOrdinal(phrases[jf], out fs[jf]))
                {
                    result = null;
                    return false;
                }
            }
            // The script values are passed as an object array to the 配列 constructor.
            object[] managedParams = fs;
            result = new 配列(managedParams);
            return true;
        }

        bool EvaluateDictionary(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // A dictionary literal is built by the dictionary type from the phrase and the scope.
            result = 辞書<IProduireValue>.FromConstant(scope, phrase as 辞書定数句);
            return true;
        }

        bool EvaluateCommaList(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // A comma list is wrapped as a string built from the phrase, without evaluating its
            // elements.
            result = new 文字列(phrase);
            return true;
        }

        bool EvaluateStaticVariable(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // A static variable expression naming a type gives a static wrapper for managed types
            // and the singleton instance for other types. Any other name is looked up as a named
            // object and fails when absent.
            静的変数式 variablePhrase = phrase as 静的変数式;
            if (variablePhrase.Inner is IPTypeToken)
            {
                IPTypeToken pToken = variablePhrase.Inner as IPTypeToken;
                if (pToken.ProduireType is PTypeManaged)
                {
                    result = new PManagedStaticType(pToken.ProduireType);
                }
                else
                {
                    result = rootScope.GetOrCreateInstance(pToken.ProduireType);
                }
                return true;
            }
            result = scope.GetNamedObject(variablePhrase.Inner.ActualText);
            if (result != null)
            {
                return true;
            }
            result = null;
            return false;
        }

        bool EvaluateRange(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            範囲句 phrase2 = phrase as 範囲句;
            int lower, upper;
            // Both bounds must evaluate to integers. Example: bounds 1 and 10 give 範囲型(1, 10); a
            // failure on either bound gives no range.
            if (!scope.TryGetInt(phrase2.Begin, out lower) || !scope.TryGetInt(phrase2.End, out upper))
            {
                result = null;
                return false;
            }
            result = new 範囲型(lower, upper);
            return true;
        }

        bool EvaluateBlock(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            ブロック句 token = phrase as ブロック句;
            // A block used as a value is not run. It is wrapped as an anonymous procedure that
            // captures the current scope for later invocation.
            result = PConverter.CreateValue(new 匿名手順(scope, new CodeBlockDelegate(token, scope)));
            return true;
        }

        bool EvaluateParameteredBlock(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            ParameteredBlockPhrase phrase2 = phrase as ParameteredBlockPhrase;
            // The parameters are not read here; only the inner block phrase is wrapped into the
            // anonymous procedure.
            result = PConverter.CreateValue(new 匿名手順(scope, new CodeBlockDelegate(phrase2.BlockPhrase, scope)));
            return true;
        }

        /// <summary>
        /// Concatenates the parts of a connected string. Operators, brackets, whitespace or new
        /// lines and ampersands are skipped, literal fragments are appended as written, and other
        /// parts are evaluated as strings. Example: a fragment "A", a variable holding 1 and a
        /// fragment "B" give "A1B".
        /// </summary>
        bool EvaluateConnectedString(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            連結文字列句 phrase2 = phrase as 連結文字列句;
            StringBuilder str = new StringBuilder();

            foreach (IPhrase part in phrase2.Phrases)
            {
                if (!(part is 演算子字句) && !(part is 括弧字句) && !PPhrase.IsWhiteSpaceNewLine(part) && !(part is アンパサンド字句))
                {
                    if (part is 文字列字句片)
                    {
                        str.Append(part.ActualText);
                    }
                    else
                    {
                        string text;
                        // A part that fails to evaluate, or a stop request, ends the loop. The
                        // text built so far is still returned, and the result counts as success.
                        if (!scope.TryEvaluateAs<string>(part, out text) || this.engineState == EngineState.Stop)
                        {
                            break;
                        }
                        str.Append(text);
                        // After each evaluated part, the whole phrase becomes the current
                        // statement again, so later reports point at it.
                        scope.currentStatement = phrase;
                    }
                }
            }
            result = new 文字列(str.ToString());
            return true;
        }

        bool EvaluateStringConstant(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            result = new 文字列(phrase);
            return true;
        }

        /// <summary>
        /// Enclosures evaluate to their inner phrase with the caller's stupid flag.
        /// </summary>
        bool EvaluateEnclosure(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            囲い句 phrase2 = phrase as 囲い句;
            return GetValueHandler(phrase2.ActualPhrase)(phrase2.ActualPhrase, out result, stupid, scope);
        }

        bool EvaluateJudgeHead(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            判断冒頭句 phrase2 = phrase as 判断冒頭句;
            // A judge head evaluates its inner phrase with the stupid argument forced to true,
            // whatever the caller passed.
            return GetValueHandler(phrase2.ActualPhrase)(phrase2.ActualPhrase, out result, true, scope);
        }

        bool EvaluateOrdinal(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            序数詞句 ordinalPhrase = phrase as 序数詞句;
            IProduireValue index;
            if (!scope.TryEvaluateOrdinal(ordinalPhrase.Index, out index))
            {
                result = null;
                return false;
            }
            // An ordinal keeps the evaluated index and its measure word together for whatever
            // consumes it.
            result = new POrdinal(index, ordinalPhrase.MeasureWord);
            return true;
        }

        bool EvaluateOrdinalReceiver(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            主序数詞句 phrase2 = phrase as 主序数詞句;
            IProduireValue receiver;
            if (!scope.TryEvaluateOrdinal(phrase2.ReceiverPhrase, out receiver))
            {
                result = null;
                return false;
            }
            // The receiver must not be null; otherwise error 119 names it before the index is
            // evaluated.
            if (receiver == null)
            {
                result = null;
                scope.ReportErrorNumber(119, new object[]{
                    phrase2.ReceiverPhrase.ActualText
                });
                return false;
            }
            IProduireValue index;
            if (!scope.TryEvaluateOrdinal(phrase2.Index, out index))
            {
                result = null;
                return false;
            }
            result = new POrdinalReceiver(receiver, index, phrase2.MeasureWord);
            return true;
        }

        bool EvaluateVariableDeclaration(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // A variable declaration has no value, so evaluating one always fails.
            result = null;
            return false;
        }

        bool EvaluateCast(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            キャスト句 phrase2 = phrase as キャスト句;
            IProduireValue item;
            if (!scope.TryEvaluateOrdinal(phrase2.Expression, out item))
            {
                result = null;
                return false;
            }
            // The cast's outcome is whatever _ConvertTo reports for the target type.
            return PConverter._ConvertTo(phrase2.CastPType, item, out result);
        }

        bool EvaluateAttributedTypeName(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            AttributedTypeNamePhrase phrase2 = phrase as AttributedTypeNamePhrase;
            // Creates an instance of the attributed type and applies the phrase's assignments to
            // it.
            result = scope.CreateInstanceWithAttributes(phrase2.ProduireType, false, phrase2.Assigns);
            return true;
        }

        bool EvaluateNetTypeName(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            ネット型名句 phrase2 = phrase as ネット型名句;
            // A .NET type name evaluates to a plugin object for the type, or to null when the type
            // is unknown; both count as success.
            if (phrase2.ProduireType != null)
            {
                result = PObjectPlugin.CreateFrom(this, (IProduireClass)phrase2.ProduireType);
            }
            else
            {
                result = null;
            }
            return true;
        }

        /// <summary>
        /// 設定項目アクセス句を実行します。
        /// </summary>
        bool EvaluatePropertyAccess(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // Reads a property through its precomputed PropertyInfo. A null receiver reports error
            // 119.
            設定項目アクセス句 phrase2 = phrase as 設定項目アクセス句;
            IProduireValue item;
            if (!scope.TryEvaluateOrdinal(phrase2.ReceiverPhrase, out item))
            {
                result = null;
                return false;
            }
            if (item == null)
            {
                scope.ReportErrorNumber(119, new object[]{
                    phrase2.ReceiverPhrase.Text
                });
                result = null;
                return false;
            }
            IPPropertyInfo pInfo = phrase2.PropertyInfo;
            // When the receiver's runtime type does not match the property's declaring type, the
            // phrase is evaluated as a general object access instead.
            if (!pInfo.DeclaringType.IsAssignable(item.ProduireType))
            {
                return EvaluateObjectAccess(phrase, out result, stupid, scope);
            }
            // A failed access check gives a null value while still reporting success.
            if (!scope.CheckAccess(pInfo))
            {
                result = null;
                return true;
            }
            result = item.ProduireType.GetPropertyValueOn(item, pInfo, scope);
            return true;
        }

        bool EvaluateFieldAccess(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            // Reads a field through its precomputed definition, following the same rules as
            // EvaluatePropertyAccess: null receiver error, object-access fallback on a type
            // mismatch, and a null success on a failed access check.
            フィールドアクセス句 token = phrase as フィールドアクセス句;
            IPObject p;
            if (!scope.TryEvaluateAs<IPObject>(token.ReceiverPhrase, out p))
            {
                result = null;
                return false;
            }
            if (p == null)
            {
                scope.ReportErrorNumber(119, new object[]{
                    token.ReceiverPhrase.Text
                });
                result = null;
                return false;
            }
            フィールド変数定義 fieldVariable = token.FieldVariable;
            if (!fieldVariable.DeclaringType.IsAssignable(p.ProduireType))
            {
                return EvaluateObjectAccess(phrase, out result, stupid, scope);
            }
            if (!scope.CheckAccess(fieldVariable))
            {
                result = null;
                return true;
            }
            result = p.ProduireType.GetFieldValue(p, fieldVariable);
            return true;
        }

        /// <summary>
        /// オブジェクトアクセス句を実行します。
        /// </summary>
        /// <param name="phrase">所与オブジェクトアクセス句</param>
        /// <param name="result">PValue</param>
        /// <param name="stupid">実行が必要か</param>
        /// <param name="scope">スコープ</param>
        /// <returns></returns>
        bool EvaluateObjectAccess(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            ObjectAccessPhrase objectAccessPhrase = phrase as ObjectAccessPhrase;
            // Object access through this handler reports unknown members, because err is true.
            return this.TryAccessObject(objectAccessPhrase, out result, scope, true);
        }

        /// <summary>
        /// Resolves receiver-member access. The receiver's type gets the first chance through
        /// EvaluatePhrase; then a dictionary key, an array index, a runtime-bound child or a
        /// managed member are tried, depending on the receiver. With err false, an unknown member
        /// fails silently, so the caller can try a call instead.
        /// </summary>
        bool TryAccessObject(ObjectAccessPhrase phrase, out IProduireValue arg, ScopeBase engine, bool err)
        {
            IProduireValue item;
            // A receiver that fails to evaluate is reported as error 110; a null receiver is
            // reported as error 119 at the receiver phrase.
            if (!engine.TryEvaluate(phrase.ReceiverPhrase, out item))
            {
                engine.ReportErrorNumber(110, new object[]{
                    "オブジェクト", phrase.Text
                });
                arg = null;
                return false;
            }
            if (item == null)
            {
                engine.ReportErrorNumberAt(phrase.ReceiverPhrase, 119, new object[]{
                    phrase.ReceiverPhrase.ActualText
                });
                arg = null;
                return false;
            }
            bool flag = item.ProduireType.EvaluatePhrase(item, phrase.MemberPhrase, out arg, engine);

            // A stop or pause requested during member evaluation discards the value and fails.
            if (engineState != EngineState.Running)
            {
                arg = null;
                return false;
            }
            if (flag)
            {
                return true;
            }
            // For a dictionary, the member phrase is evaluated as a key. A missing key or a null
            // key is reported as error 101.
            if (item is 辞書)
            {
                辞書 dictionary2 = item as 辞書;
                IProduireValue item2;
                if (!engine.TryEvaluateOrdinal(phrase.MemberPhrase, out item2))
                {
                    return false;
                }
                if (item2 != null)
                {
                    IProduireValue key = item2;
                    if (dictionary2.存在するか(key))
                    {
                        arg = dictionary2[key];
                    }
                    else
                    {
                        engine.ReportErrorNumber(101, new object[]{
                            key
                        });
                        arg = null;
                        return false;
                    }
                }
                else if (item2 == null)
                {
                    engine.ReportErrorNumber(101, new object[]{
                        phrase.MemberPhrase.Text
                    });
                    arg = null;
                    return false;
                }
                else
                {
                    engine.ReportErrorNumber(110, new object[]{
                        "オブジェクト",
                        phrase.MemberPhrase.Text
                    });
                    arg = null;
                    return false;
                }
            }
            else if (item is 配列形)
            {
                // For an array, a numeric member is converted to an int index. A null index
                // reports error 101, and any other value reports error 110.
                配列形 p = item as 配列形;
                IProduireValue pp;
                if (!engine.TryEvaluateOrdinal(phrase.MemberPhrase, out pp))
                {
                    return false;
                }
                if (pp is 数値)
                {
                    int index = (int)PConverter.ToManagedValue(pp, WKTypes.Int);
                    arg = p.GetPItem(index);
                }
                else if (pp == null)
                {
                    engine.ReportErrorNumber(101, new object[]{
                        phrase.MemberPhrase.Text
                    });
                    arg = null;
                }
                else
                {
                    engine.ReportErrorNumber(110, new object[]{
                        "配列の添字にオブジェクト", phrase.MemberPhrase.Text
                    });
                    arg = null;
                }
            }
            else if (item.ProduireType.IsRuntimeBound() && item is IPObject)
            {
                // Runtime-bound objects are asked for a child named by the member phrase; the
                // result may be null.
                IPObject obj2 = item as IPObject;
                arg = obj2.GetChild(phrase.MemberPhrase, false, engine);
            }
            else if (item.ProduireType is PTypeManaged)
            {
                // Managed types look the member up by its written text, and failure returns false
                // without a report.
                PTypeManaged managed = item.ProduireType as PTypeManaged;
                if (!managed.TryGetMemberValue(item, phrase.MemberPhrase.ActualText, out arg))
                {
                    arg = null;
                    return false;
                }
            }
            else
            {
                // Reached for any other receiver type; error 302 is only reported when err is set.
                if (err)
                {
                    engine.ReportErrorNumberAt(phrase, 302, new object[]{
                        item.ProduireType.Name,
                        phrase.MemberPhrase.Text
                    });
                }
                arg = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// インデクサアクセス句を実行します。
        /// </summary>
        /// <param name="phrase">IPhrase</param>
        /// <param name="target">PValue</param>
        /// <param name="stupid">是非実行</param>
        /// <param name="engine">スコープ</param>
        /// <returns></returns>
        bool EvaluateIndexerAccess(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // Evaluates the receiver, then asks the scope for the indexed member with false as the
            // flag. Failure reports error 124 at the member phrase.
            インデクサアクセス句 phrase2 = phrase as インデクサアクセス句;
            IProduireValue item;
            if (!engine.TryEvaluate(phrase2.ReceiverPhrase, out item))
            {
                engine.ReportErrorNumberAt(phrase, 110, new object[]{
                    "オブジェクト",
                    phrase.ActualText
                });
                target = null;
                return false;
            }
            bool flag = engine.TryGetMember(item, phrase2, false, out target);
            if (!flag)
            {
                engine.ReportErrorNumberAt(phrase2.MemberPhrase, 124, new object[]{
                    phrase2.MemberPhrase.ActualText
                });
            }
            return flag;
        }
        bool EvaluateZeroIndexerAccess(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            零インデクサアクセス句 phrase2 = phrase as 零インデクサアクセス句;
            IProduireValue item;
            // The evaluation result is not checked; a null receiver, whether from failure or a
            // null value, reports error 119.
            engine.TryEvaluate(phrase2.ReceiverPhrase, out item);
            if (item == null)
            {
                engine.ReportErrorNumberAt(phrase2.ReceiverPhrase, 119, new object[]{
                    phrase2.ReceiverPhrase.ActualText
                });
                target = null;
                return false;
            }

            // The zero-index form passes true as the flag, where EvaluateIndexerAccess passes
            // false.
            bool flag = engine.TryGetMember(item, phrase2, true, out target);
            if (!flag)
            {
                engine.ReportErrorNumberAt(phrase2.ReceiverPhrase, 124, new object[]{
                    phrase2.ReceiverPhrase.ActualText
                });
            }
            return flag;
        }

        bool EvaluateOrdinalVerb(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            OrdinalVerbPhrase verb = phrase as OrdinalVerbPhrase;
            // An ordinal verb phrase is evaluated as a call with true as the last argument.
            return engine.EvaluateCall(verb, out target, true);
        }

        /// <summary>
        /// 手引き句を実行します。
        /// </summary>
        /// <param name="phrase">手引き句</param>
        /// <param name="target">PValue</param>
        /// <param name="stupid">bool</param>
        /// <param name="engine">スコープ</param>
        /// <returns></returns>
        bool EvaluateBaseNoun(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            BaseNounPhrase baseNounPhrase = phrase as BaseNounPhrase;
            // A base noun is tried first as silent object access; only when that fails is it
            // evaluated as a call, after a possible debugger stop.
            if (this.TryAccessObject(baseNounPhrase, out target, engine, false))
            {
                return true;
            }

            if (IsDebugging && debuggerHost.OnStatement(engine, phrase))
            {
                target = null;
                return false;
            }
            return engine.EvaluateCall(baseNounPhrase, out target, true);
        }

        /// <summary>
        /// 為格句句を実行します。
        /// </summary>
        /// <param name="phrase">ComplementBaseNounPhrase</param>
        /// <param name="target">PValue</param>
        /// <param name="stupid">bool</param>
        /// <param name="engine">スコープ</param>
        /// <returns></returns>
        bool EvaluateComplementBaseNoun(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            ComplementBaseNounPhrase cbs = phrase as ComplementBaseNounPhrase;

            // A complement base noun is tried as a call first, then as object access over its
            // actual phrases; the debugger check comes only after a value was found.
            if (!engine.EvaluateCall(cbs, out target, false) && !EvaluateObjectAccess(new ObjectAccessPhrase(cbs.ActualPhrases), out target, stupid, engine))
            {
                return false;
            }

            if (IsDebugging && debuggerHost.OnStatement(engine, phrase))
            {
                target = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 数学的呼出表現
        /// </summary>
        /// <param name="phrase">IPhrase</param>
        /// <param name="ir">IProduireValue</param>
        /// <param name="can">bool</param>
        /// <param name="engine">スコープ</param>
        bool EvaluateMathFunction(IPhrase phrase, out IProduireValue ir, bool can, ScopeBase engine)
        {
            // Evaluates a function-style phrase such as A(1). The name is first resolved to a
            // value; a value with an indexer is indexed with the arguments, and any other non-null
            // value is an error. When the name yields no value, it is resolved as a verb and
            // called as a procedure.
            MathFunctionStylePhrase al = phrase as MathFunctionStylePhrase;
            IPhrase functionName = al.FunctionName;
            IProduireValue value;
            動詞語 kteNewVerbProto;

            if (functionName is BaseNounPhrase)
            {
                // A(123) -> A()
                MathFunctionCall nt = new MathFunctionCall(al);
                // A base-noun name is wrapped as a math function call and invoked directly.
                return InvokeMathFunction(out ir, engine, al, nt);
            }
            else if (functionName is ObjectAccessPhrase)
            {   // B.C(123) or A(B,C)
                ObjectAccessPhrase mae = functionName as ObjectAccessPhrase;
                // For a receiver-member name, the receiver must evaluate and must not be null;
                // both failures report error 119.
                if (!engine.TryEvaluate(mae.ReceiverPhrase, out value))
                {
                    engine.ReportErrorNumberAt(mae.ReceiverPhrase, 119, new object[]{
                        mae.ReceiverPhrase.ActualText
                    });
                    ir = null;
                    return false;
                }
                if (value == null)
                {
                    engine.ReportErrorNumberAt(mae.ReceiverPhrase, 119, new object[]{
                        mae.ReceiverPhrase.ActualText
                    });
                    ir = null;
                    return false;
                }

                // For a managed receiver, the member is read as a property through reflection,
                // with the evaluated arguments as indexes. Example: B.C(123) reads property C of B
                // with index 123.
                if (value is PObjectManaged)
                {
                    object jj = PType.GetManagedValue(value);
                    Type to = jj.GetType();

                    IPhrase[] opm = al.GetElements();
                    int lop = opm != null ? opm.Length : 0;
                    object[] jgp = new object[lop];
                    object hjk;
                    for (int fx = 0; fx < lop; fx++)
                    {
                        IProduireValue kt;
                        if (!engine.TryEvaluateOrdinal(opm[fx], out kt))
                        {
                            ir = null;
                            return false;
                        }
                        // Each argument is converted to its managed form, and no target type is
                        // given.
                        jgp[fx] = PConverter.ToManagedValue(kt, null);
                    }
                    hjk = to.InvokeMember(mae.MemberPhrase.ActualText, BindingFlags.GetProperty, null, jj, jgp);
                    ir = PConverter.CreateValue(hjk);
                    return true;
                }
                // A non-managed receiver evaluates the member phrase; a member that cannot be
                // evaluated leaves a null value and so is treated as a verb below.
                if (mae.MemberPhrase != null)
                {
                    if (value.ProduireType.EvaluatePhrase(value, mae.MemberPhrase, out ir, engine))
                    {
                        value = ir;
                    }
                    else
                    {
                        value = null;
                    }
                }
            }
            else if (functionName is IExpressionPhrase)
            {
                IProduireValue temp;
                // An expression name is evaluated with its own handler; the success flag is
                // ignored and only the value is used.
                GetValueHandler(functionName)(functionName, out temp, can, engine);
                value = temp;
            }
            else
            {
                PVariable newVariable;
                // Any other name is looked up as a variable; an unknown name leaves a null value.
                if (rootScope.TryFindVariable(functionName.ActualText, out newVariable, engine))
                {
                    engine.TryGetVariableValue(newVariable, out value);
                }
                else
                {
                    value = null;
                }
            }

            // A value whose type has an indexer is indexed by the evaluated arguments. A missing
            // argument list fails silently, while a null result array reports error 130.
            if (value != null && value.ProduireType.HasIndexer)
            {
                IPhrase[] elements = al.GetElements();
                if (elements == null)
                {
                    ir = null;
                    return false;
                }
                IProduireValue[] oPVs;
                if (!engine.TryEvaluateAll(elements, out oPVs))
                {
                    ir = null;
                    return false;
                }
                if (oPVs == null)
                {
                    engine.ReportErrorNumberAt(al.FunctionName, 130, Array.Empty<object>());
                    ir = null;
                    return false;
                }

                PType[] oPV = PType.GetProduireTypes(oPVs);
                IPIndexerInfo pind;

                // The indexer is chosen by the argument types. Without a match, only arrays fall
                // back to a plain index computed by PTypeArray.GetIndex, and anything else reports
                // error 130.
                if (value.ProduireType.TryGetIndexerInfo(oPV, out pind))
                {
                    ir = PType.GetIndexedValue(value, pind, oPVs, true);
                }
                else
                {
                    if (!(value is 配列形))
                    {
                        engine.ReportErrorNumberAt(al.FunctionName, 130, Array.Empty<object>());
                        ir = null;
                        return false;
                    }
                    ir = (value as 配列形).GetPItem(PTypeArray.GetIndex(oPVs, false));
                }
                return true;
            }
            // A non-null value without an indexer cannot be applied to arguments, so error 124 is
            // reported.
            if (value != null)
            {
                engine.ReportErrorAt(al.FunctionName, new ProduireException(124, Array.Empty<object>()));
                ir = null;
                return false;
            }
            // With no value, the name must resolve to a verb; otherwise error 119 is reported.
            if (!engine.TryResolveVerb(functionName.ActualText, out kteNewVerbProto))
            {
                engine.ReportErrorAt(functionName, new ProduireException(119, new object[]{
                    functionName.ActualText
                }));
                ir = null;
                return false;
            }
            動詞字句 kteNewVerb = new 動詞字句(functionName, kteNewVerbProto);
            IPhrase gbn = al.ParameterPhrase;
            IPrototypeExpression mdnjk;
            // The prototype depends on the parameter phrase: none gives an argument-less call, and
            // a complement container gives a complement base-noun call.
            if (gbn == null)
            {
                mdnjk = new NoArgsPrototypePhrase(kteNewVerb, engine.Construct());
            }
            else if (gbn is ComplementContainer)
            {
                ComplementContainer dnf = gbn as ComplementContainer;
                mdnjk = new ComplementBaseNounPhrase(dnf, null, kteNewVerb, dnf.Phrases, engine.Construct());
            }
            else
            {
                // Plain comma arguments are refused for a conjugated verb, which needs particles
                // on its arguments, and the error says so.
                if (kteNewVerbProto is 活用動詞語)
                {
                    engine.ReportErrorAt(al, new ProduireException("「" + kteNewVerbProto.Name + "」は、名詞手順ではないため、引数に助詞を付ける必要があります。"));
                    ir = null;
                    return false;
                }
                // Plain arguments are wrapped into a complement container for the verb, and a
                // function call phrase is built from them.
                ComplementContainer dbn = new ComplementContainer(al.GetElements(), kteNewVerbProto);
                mdnjk = new FunctionCallPhrase(kteNewVerb, dbn, al.Phrases, engine.Construct());
            }
            return InvokeMathFunction(out ir, engine, al, mdnjk);
        }

        /// <summary>
        /// Resolves the prototype and calls it on the resolver's receiver. Complement arguments go
        /// through the type's sentence evaluation, and plain arguments are evaluated and passed to
        /// InvokeMethod.
        /// </summary>
        bool InvokeMathFunction(out IProduireValue output, ScopeBase engine, MathFunctionStylePhrase ta, IPrototypeExpression pro)
        {
            IPhrase func = ta.FunctionName;
            ProcedureCallResolver pr = VariableResolver.ResolveVariable(pro, engine, false);
            if (pr != null)
            {
                IProduireValue prValue = pr.GetReceiver();
                // A resolver without a receiver throws error 116 instead of reporting it, so the
                // exception reaches the caller.
                if (prValue == null)
                {
                    throw new ProduireException(116, new object[]
                    {
                        func.Text
                    });
                }
                if (ta.ParameterPhrase is ComplementContainer)
                {
                    output = prValue.ProduireType.EvaluateSentence(prValue, pr);
                    return true;
                }

                IProduireValue[] ppv;
                if (!engine.TryEvaluateAll(ta.GetElements(), out ppv))
                {
                    output = null;
                    return false;
                }
                // A null argument array falls through to the failed result at the end, without a
                // report.
                if (ppv != null)
                {
                    output = prValue.ProduireType.InvokeMethod(prValue, pr.GetCurrentProcedure(), engine, ppv);
                    return true;
                }
            }
            else
            {
                // When no resolver is found, error 118 lists the function name and the verb's
                // overloads.
                string olj = pro.PVerb.Overloads.GetDisplayText();
                engine.ReportErrorAt(func, new ProduireException(118, new object[]{
                    func.ActualText,
                    olj
                }));
            }
            output = null;
            return false;
        }

        /// <summary>
        /// Calls a typical function written as f(a, b). The overload is chosen from the verb's
        /// overloads by the evaluated argument values, then invoked on the root object of its
        /// declaring type; a missing root object fails without a report.
        /// </summary>
        bool EvaluateTypicalFunction(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            TypicalFunctionStylePhrase chp = phrase as TypicalFunctionStylePhrase;
            動詞字句 fna = chp.FunctionName as 動詞字句;
            IProduireValue[] os;
            if (!engine.TryEvaluateAll(chp.Parameters, out os))
            {
                target = null;
                return false;
            }
            手順定義 di;

            if (OverloadCollection.TryFindByProduceValues(fna.Verb.Overloads, os, false, out di))
            {
                PType pt = di.DeclaringType;
                IProduireValue hg = engine.GetRootObject(pt);

                if (hg != null)
                {
                    target = pt.InvokeMethod(hg, di, engine, os);
                    return true;
                }
            }
            target = null;
            return false;
        }

        /// <summary>
        /// Calls a function on a receiver. The receiver must evaluate and must not be null. The
        /// type's phrase overloads are tried first, with static-only matching when the receiver is
        /// a static wrapper; when the type has none, the call goes to reflection.
        /// </summary>
        bool EvaluateTypicalReceiverFunction(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            TypicalReceiverFunctionStylePhrase fphrase = phrase as TypicalReceiverFunctionStylePhrase;
            IProduireValue receiver;
            if (!engine.TryEvaluateOrdinal(fphrase.Receiver, out receiver))
            {
                target = null;
                return false;
            }
            if (receiver == null)
            {
                engine.ReportErrorNumberAt(fphrase.Receiver, 119, new object[]{
                    fphrase.Receiver.ActualText
                });
                target = null;
                return false;
            }
            PType fromPType = receiver.ProduireType;

            bool receiverIsStatic = receiver is PManagedStaticType;

            手順定義[] pms;
            if (fromPType.TryGetPhraseOverloads(fphrase.FunctionName, out pms))
            {
                IProduireValue[] ol;
                if (!engine.TryEvaluateAll(fphrase.Parameters, out ol))
                {
                    target = null;
                    return false;
                }
                手順定義 pi;

                // A type with overloads but no match for these values reports PSE-05 instead of
                // trying reflection.
                if (OverloadCollection.TryFindByProduceValues(pms, ol, receiverIsStatic, out pi))
                {
                    target = fromPType.InvokeMethod(receiver, pi, engine, ol);
                    return true;
                }
                else
                {
                    engine.ReportMessageAt(fphrase, "PSE-05", "引数が適切なメソッドが決められませんでした。" + fphrase.FunctionName.ActualText);
                    target = null;
                    return false;
                }
            }
            else
            {
                return InvokeManagedMethod(receiver, fphrase.FunctionName, fphrase.Parameters, engine, out target);
            }
        }

        /// <summary>
        /// Calls a method written in .NET style. The receiver phrase's static type is preferred
        /// over the runtime type. A preselected procedure is invoked directly; otherwise overloads
        /// are matched, and reflection is the last choice.
        /// </summary>
        bool EvaluateDotNetClassic(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            DotNetClassicStylePhrase csp = phrase as DotNetClassicStylePhrase;
            IProduireValue toAnswer;
            if (!engine.TryEvaluateOrdinal(csp.Receiver, out toAnswer))
            {
                target = null;
                return false;
            }
            if (toAnswer == null)
            {
                engine.ReportErrorNumberAt(csp.Receiver, 119, new object[]{
                    csp.Receiver.ActualText
                });
                target = null;
                return false;
            }
            PType fromPType = csp.Receiver.GetPType();
            if (fromPType == null)
            {
                fromPType = toAnswer.ProduireType;
            }

            // A static wrapper receiver restricts overload matching to static procedures.
            bool receiverIsStatic = toAnswer is PManagedStaticType;
            手順定義[] vm;

            if (csp.Selected != null)
            {
                //詳細な手順が定義されている場合。
                IProduireValue[] op;
                if (!engine.TryEvaluateAll(csp.Parameters, out op))
                {
                    target = null;
                    return false;
                }
                target = fromPType.InvokeMethod(toAnswer, csp.Selected, engine, op);
                return true;
            }
            else if (fromPType.TryGetPhraseOverloads(csp.FunctionName, out vm))
            {
                IProduireValue[] op;
                if (!engine.TryEvaluateAll(csp.Parameters, out op))
                {
                    target = null;
                    return false;
                }
                手順定義 sd;
                if (OverloadCollection.TryFindByProduceValues(vm, op, receiverIsStatic, out sd))
                {
                    target = fromPType.InvokeMethod(toAnswer, sd, engine, op);
                    return true;
                }
                else
                {
                    engine.ReportMessageAt(csp, "PSE-06", "引数が適切なメソッドが決められませんでした。" + csp.FunctionName.ActualText);
                    target = null;
                    return false;
                }
            }
            // Reached only when the type exposes no phrase overloads for the name.
            return InvokeManagedMethod(toAnswer, csp.FunctionName, csp.Parameters, engine, out target);
        }

        /// <summary>
        /// Invokes a managed method by name through reflection. Arguments and receiver are
        /// converted to managed values, and the result is converted back to a script value.
        /// </summary>
        bool InvokeManagedMethod(IProduireValue receiver, IPhrase methPhrase, IPhrase[] melements, ScopeBase engine, out IProduireValue target)
        {
            PType fromPType = receiver.ProduireType;
            int length = (melements != null) ? melements.Length : 0;
            object[] mparams = new object[length];
            for (int i = 0; i < length; i++)
            {
                IProduireValue value;
                if (!engine.TryEvaluateOrdinal(melements[i], out value))
                {
                    target = null;
                    return false;
                }
                mparams[i] = PConverter.ToManagedValue(value, null);
            }
            object managedObject = PConverter.ToManagedValue(receiver, null);
            try
            {
                // The method is found by the phrase's written text with BindingFlags.InvokeMethod;
                // overload choice is left to the default binder.
                object l = fromPType.ManagedType.InvokeMember(methPhrase.ActualText, BindingFlags.InvokeMethod, null, managedObject, mparams);
                target = converter._ToProduireValue(l);
                return true;
            }
            catch (TargetInvocationException ex)
            {
                // A TargetInvocationException is unwrapped, so the report shows the method's own
                // exception rather than the reflection wrapper.
                engine.ReportError(new ProduireException(ex.InnerException));
                target = null;
                return false;
            }
            catch (Exception exception2)
            {
                engine.ReportError(new ProduireException(exception2));
                target = null;
                return false;
            }
        }

        /// <summary>
        /// Indexes the value named by the function name with bracketed arguments. A null base value
        /// reports error 119 but returns true with a null result. A null argument array reports
        /// error 130, and a failed index reports error 124.
        /// </summary>
        bool EvaluateMathIndexer(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase scope)
        {
            MathIndexerAccessPhrase bx = phrase as MathIndexerAccessPhrase;
            IProduireValue jfd;
            if (!GetValueHandler(bx.FunctionName)(bx.FunctionName, out jfd, stupid, scope))
            {
                target = null;
                return false;
            }
            if (jfd == null)
            {
                scope.ReportErrorNumberAt(bx.FunctionName, 119, new object[]{
                    bx.FunctionName.ActualText
                });
                target = null;
                return true;
            }
            IPhrase[] test = bx.GetElements();
            IProduireValue[] ok;
            if (!scope.TryEvaluateAll(test, out ok))
            {
                target = null;
                return false;
            }
            if (ok == null)
            {
                scope.ReportErrorNumberAt(bx.FunctionName, 130, Array.Empty<object>());
                target = null;
                return false;
            }
            bool flag = scope.TryGetIndexed(jfd, bx.FunctionName, ok, false, out target);
            if (!flag)
            {
                scope.ReportErrorNumberAt(bx.FunctionName, 124, new object[]{
                    bx.FunctionName.ActualText
                });
                return false;
            }
            return flag;
        }

        /// <summary>
        /// 過去後置アクセス句を評価します。
        /// </summary>
        /// <param name="phrase">式句</param>
        /// <param name="target">PValue</param>
        /// <param name="stupid">stupid状態</param>
        /// <param name="engine">スコープ</param>
        bool EvaluatePastPostfixAccess(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // Evaluates a past-tense postfix access. The two member words tested below return the
            // receiver itself; any other member is evaluated on the receiver's type.
            過去後置アクセス句 phrase2 = phrase as 過去後置アクセス句;
            IProduireValue item;
            if (!engine.TryEvaluate(phrase2.ReceiverPhrase, out item))
            {
                engine.ReportErrorNumber(110, new object[]{
                    "オブジェクト", phrase.Text
                });
                target = null;
                return false;
            }

            string memberText = phrase2.MemberPhrase.Text;
            // For these member words the receiver is returned unchanged, even when it is null.
            if (memberText == "物" || memberText == "結果")
            {
                target = item;
            }
            else
            {
                if (item == null)
                {
                    engine.ReportErrorNumberAt(phrase2.ReceiverPhrase, 119, new object[]{
                        phrase2.ReceiverPhrase.ActualText
                    });
                    target = null;
                    return false;
                }
                // A stop or pause during evaluation discards the value and fails.
                bool flag = item.ProduireType.EvaluatePhrase(item, phrase2.MemberPhrase, out target, engine);
                if (engineState != EngineState.Running)
                {
                    target = null;
                    return false;
                }
                // An unknown member reports error 302 and leaves a null value, but the method
                // still returns true.
                if (!flag)
                {
                    engine.ReportErrorNumberAt(phrase, 302, new object[]{
                        item.ProduireType.Name,
                        phrase2.MemberPhrase.Text
                    });
                    target = null;
                }
            }
            return true;
        }


        /// <summary>
        /// 二項演算子を含む式を評価します。
        /// </summary>
        /// <param name="phrase">IPhrase</param>
        /// <param name="target">IProduireValue</param>
        /// <param name="stupid">bool</param>
        /// <param name="engine">スコープ</param>
        bool EvaluateBinaryExpression(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // Evaluates a binary expression. Comparison operators produce a boolean. Arithmetic is
            // computed in the primitive type the phrase reports, and object or struct operands use
            // operator procedures.
            二項演算式 phrase2 = phrase as 二項演算式;

            if (phrase2.OperatorPhrase is ICompareOperator)
            {
                target = 真偽値.Create(EvaluateBinaryCondition(engine, phrase2));
            }
            else
            {
                // Example: a phrase typed as 整数 computes 7 + 2 with the int overloads and gives
                // 整数(9); 数値 and 倍浮動小数 both compute in double.
                switch (phrase2.GetPrimitiveType())
                {
                    case PPrimitiveType.整数:
                        int ik;
                        if (!TryComputeBinary(engine, phrase2, out ik))
                        {
                            target = null;
                            return false;
                        }
                        target = new 整数(ik);
                        break;
                    case PPrimitiveType.長整数:
                        long p;
                        if (!TryComputeBinary(engine, phrase2, out p))
                        {
                            target = null;
                            return false;
                        }
                        target = new 長整数(p);
                        break;
                    case PPrimitiveType.浮動小数:
                        float op;
                        if (!TryComputeBinary(engine, phrase2, out op))
                        {
                            target = null;
                            return false;
                        }
                        target = new 浮動小数(op);
                        break;
                    case PPrimitiveType.倍浮動小数:
                    case PPrimitiveType.数値:
                        double op2;
                        if (!TryComputeBinary(engine, phrase2, out op2))
                        {
                            target = null;
                            return false;
                        }
                        target = new 倍浮動小数(op2);
                        break;
                    case PPrimitiveType.固定小数:
                        decimal mine;
                        if (!TryComputeBinary(engine, phrase2, out mine))
                        {
                            target = null;
                            return false;
                        }
                        target = new 固定小数(mine);
                        break;
                    case PPrimitiveType.物:
                    case PPrimitiveType.Struct:
                        // Object and struct operands use an operator procedure defined on the left
                        // operand's type; only plus and minus are looked up.
                        target = EvaluateOperatorObject(engine, phrase2);
                        break;
                    // Any other primitive type gives no value and fails.
                    default:
                        target = null;
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Evaluates a prefixed expression. Plus and minus multiply by 1 or -1 in the phrase's
        /// primitive type, a tilde gives the bitwise complement, and the logical not negates
        /// booleans.
        /// </summary>
        bool EvaluateSigned(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            符号付き句 phrase2 = phrase as 符号付き句;
            PType pType = phrase2.GetPType();
            PhraseTypes type = phrase2.Prefix.PhraseType;
            IPhrase location = phrase2.Expr;
            PPrimitiveType pPrimitiveType;
            // Without a known type, the phrase is treated as an object, which takes the default
            // double branch below.
            if (pType == null)
            {
                pPrimitiveType = PPrimitiveType.物;
            }
            else
            {
                pPrimitiveType = pType.PrimitiveType;
            }
            bool flag = true;
            target = null;
            if ((type == PhraseTypes.加算演算子) || (type == PhraseTypes.減算演算子))
            {
                // Example: a minus sign before 3 typed as 整数 computes 3 * -1 and gives 整数(-3).
                int rhs = (type == PhraseTypes.減算演算子) ? -1 : 1;
                switch (pPrimitiveType)
                {
                    case PPrimitiveType.整数:
                        {
                            int num4;
                            flag = this.TryComputeNumber(engine, location, out num4);
                            if (flag)
                            {
                                target = new 整数(num4 * rhs);
                            }
                            break;
                        }
                    case PPrimitiveType.長整数:
                        {
                            long num;
                            flag = this.TryComputeNumber(engine, location, out num);
                            if (flag)
                            {
                                target = new 長整数(num * rhs);
                            }
                            break;
                        }
                    case PPrimitiveType.浮動小数:
                        {
                            float num3;
                            flag = this.TryComputeNumber(engine, location, out num3);
                            if (flag)
                            {
                                target = new 浮動小数(num3 * rhs);
                            }
                            break;
                        }
                    case PPrimitiveType.固定小数:
                        {
                            decimal num5;
                            flag = this.TryComputeNumber(engine, location, out num5);
                            if (flag)
                            {
                                target = new 固定小数(num5 * rhs);
                            }
                            break;
                        }
                    // Any type not listed, including objects, is computed in double and wrapped as
                    // 倍浮動小数.
                    default:
                        {
                            double num2;
                            flag = this.TryComputeNumber(engine, location, out num2);
                            if (flag)
                            {
                                target = new 倍浮動小数(num2 * rhs);
                            }
                            break;
                        }
                }
            }
            else
            {
                switch (type)
                {
                    case PhraseTypes.波字句:
                        int num;
                        // The complement is always computed from an int operand; the result is
                        // wrapped as 整数 only when the phrase is typed 整数, and as 長整数 otherwise.
                        flag = this.TryComputeNumber(engine, location, out num);
                        if (flag)
                        {
                            if (pPrimitiveType == PPrimitiveType.整数)
                            {
                                target = new 整数(~num);
                            }
                            else
                            {
                                target = new 長整数(~num);
                            }
                        }
                        break;
                    case PhraseTypes.否定論理演算子:
                        // Logical not only applies to boolean-typed phrases; any other type leaves
                        // a null value while still reporting success.
                        if (pPrimitiveType == PPrimitiveType.真偽値)
                        {
                            target = new 真偽値(!this.EvaluateCondition(engine, location));
                        }
                        break;
                }
            }
            if (!flag)
            {
                target = null;
            }
            return flag;
        }

        bool EvaluateVariable(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            変数字句 variable = phrase as 変数字句;
            // Reads a variable's value. A failed lookup is reported as error 111 and fails only
            // when the current file has isModified set; otherwise the result is whatever the
            // lookup wrote.
            bool flag = scope.TryGetVariableValue(variable.Variable, out result);
            if (scope.CurrentFile().isModified && !flag)
            {
                scope.ReportErrorNumber(111, new object[]
                {
                    variable.Variable.Name
                });
                return false;
            }
            return true;
        }
        bool EvaluateItPronoun(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // The it pronoun evaluates to the scope's current value, which StoreResult and the
            // loop scopes maintain.
            target = engine.CurrentValue();
            return true;
        }

        bool EvaluateThisPronoun(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // This pronouns give the scope's this object.
            target = engine.ThisObject();
            return true;
        }

        /// <summary>
        /// Finds the parent part of the current object. The loop walks up the inheritance chain
        /// until it reaches the type that declares the current procedure, then returns that part's
        /// parent. Example: for an object of C derived from B derived from A, inside a procedure
        /// declared in B, the walk stops at the B part and returns its A part.
        /// </summary>
        bool EvaluateBasePronoun(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            IPObject value = engine.ThisObject();

            while (value.ProduireType != engine.CurrentProcedure().DeclaringType)
            {
                // A non-construct object ends the walk, because only construct objects carry an
                // Inheritance link.
                if (!(value is PObjectConstruct))
                {
                    break;
                }
                value = (value as PObjectConstruct).Inheritance;
            }

            if (value is PObjectConstruct)
            {
                target = (value as PObjectConstruct).Inheritance;
            }
            else
            {
                target = value;
            }
            return true;
        }

        bool EvaluateIterationPostfix(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // An iteration postfix evaluates to the current value, like the it pronoun.
            target = engine.CurrentValue();
            return true;
        }

        /// <summary>
        /// Maps an inner expression over a collection. Each item is stored as the current value,
        /// the inner phrase is evaluated, and the results are gathered into a new array in item
        /// order.
        /// </summary>
        bool EvaluateIteration(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            反復句 iteration = phrase as 反復句;
            IProduireValue arrayValue;
            if (!engine.TryEvaluateOrdinal(iteration.IteratorPhrase.ArrayPhrase, out arrayValue))
            {
                target = null;
                return false;
            }
            // A null collection is reported twice, as message PSE-07 and as an error, and fails.
            if (arrayValue == null)
            {
                engine.ReportMessageAt(phrase, "PSE-07", "評価値が無であるため、反復演算ができません。");
                engine.ReportErrorAt(phrase, new ProduireException("評価値が無であるため、反復演算ができません。"));
                target = null;
                return false;
            }
            // Collections are enumerated with the same rules as for-each loops; unsupported values
            // fail without a report.
            IEnumerable<IProduireValue> items = ToEnumerable(engine, arrayValue);
            if (items == null)
            {
                target = null;
                return false;
            }
            List<IProduireValue> results = new List<IProduireValue>();
            foreach (IProduireValue item in items)
            {
                engine.StoreResult(item);
                // Inner call expressions are evaluated through EvaluateProcedureCall, and their
                // value is added even when the call failed.
                if (iteration.Inner is ProcedureCallExpression)
                {
                    ProcedureCallExpression call = iteration.Inner as ProcedureCallExpression;
                    IProduireValue callResult;
                    EvaluateProcedureCall(call, out callResult, engine, false);
                    results.Add(callResult);
                }
                else
                {
                    IProduireValue innerResult;
                    // A failed inner evaluation ends the mapping with a null result while still
                    // returning true.
                    if (!engine.TryEvaluateOrdinal(iteration.Inner, out innerResult))
                    {
                        target = null;
                        return true;
                    }
                    results.Add(innerResult);
                }
            }
            target = new 配列(results);
            return true;
        }

        bool EvaluateSpecialVariable(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase scope)
        {
            特別変数字句 variable = phrase as 特別変数字句;
            // Special variables are looked up on the current procedure by their text, with false
            // as the second argument.
            PArgVariable av = scope.CurrentProcedure().GetSpecialVariable(variable.Text, false);
            return scope.TryGetVariableValue(av, out result);
        }

        bool EvaluateComment(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase scope)
        {
            // Comments have no value and always succeed with null.
            target = null;
            return true;
        }

        /// <summary>
        /// 動詞字句を実行します。
        /// </summary>
        /// <param name="phrase">IPhrase</param>
        /// <param name="target">IProduireValue</param>
        /// <param name="stupid">bool</param>
        /// <param name="engine">スコープ</param>
        bool EvaluateVerb(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // Evaluates a lone verb. It is first tried as an argument-less procedure call, then as
            // a bare token, and otherwise reported as error 119.
            動詞字句 analyVerbPhrase = phrase as 動詞字句;

            ProcedureCallResolver runner = VariableResolver.ResolveVariable(new NoArgsPrototypePhrase(analyVerbPhrase, engine.Construct()), engine, false);
            if (runner != null)
            {
                return runner.TryProduceResult(false, out target);
            }

            if (this.TryResolveToken(analyVerbPhrase, out target, engine))
            {
                return true;
            }
            engine.ReportErrorAt(analyVerbPhrase, new ProduireException(119, new object[]{
                analyVerbPhrase.ActualText
            }));
            target = null;
            return false;
        }

        /// <summary>
        /// Evaluates an unknown word. When the parser linked it to an actual phrase, that phrase is
        /// evaluated instead; otherwise it is resolved as a token, and error 111 is raised only
        /// when the current file has isModified set.
        /// </summary>
        bool EvaluateUnknownWord(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            未知語字句 un = phrase as 未知語字句;
            if (un.ActualPhrase == null)
            {
                if (!this.TryResolveToken(un, out target, engine) && engine.CurrentFile().isModified)
                {
                    engine.ReportErrorNumber(111, new object[]{
                        phrase.ActualText
                    });
                    return false;
                }
                return true;
            }
            return GetValueHandler(un.ActualPhrase)(un.ActualPhrase, out target, stupid, engine);
        }

        bool EvaluateNegation(IPhrase phrase, out IProduireValue arg, bool stupid, ScopeBase engine)
        {
            否定条件句 kgj = phrase as 否定条件句;
            bool fg;
            // A negated condition must evaluate to a boolean, and the result is its inverse.
            if (!engine.TryGetBool(kgj.式句, out fg))
            {
                arg = null;
                return false;
            }
            arg = 真偽値.Create(!fg);
            return true;
        }

        /// <summary>
        /// Tests whether a value's type inherits the named type. A null value is never of any type,
        /// so the result is false without looking the type up.
        /// </summary>
        bool EvaluateTypeOf(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase scope)
        {
            TypeOfCondition type = phrase as TypeOfCondition;
            IProduireValue left;

            if (!scope.TryEvaluateOrdinal(type.LeftPhrase, out left))
            {
                target = null;
                return false;
            }

            // Missing types are reported as PSE-08 or PSE-09 before the inheritance check runs.
            if (left != null)
            {
                PType objType = left.ProduireType;
                if (objType == null)
                {
                    scope.ReportMessageAt(type.LeftPhrase, "PSE-08", left.ToString() + "型が見つかりません");
                }

                PType checkType = scope.ResolveType(type.RightPhrase);
                if (checkType == null)
                {
                    scope.ReportMessageAt(type.RightPhrase, "PSE-09", type.RightPhrase.Text + "型が見つかりません");
                }

                target = 真偽値.Create(objType.IsInherit(checkType));
            }
            else
            {
                target = 真偽値.False;
            }
            return true;
        }

        bool EvaluateCompoundCondition(IPhrase phrase, out IProduireValue arg, bool stupid, ScopeBase engine)
        {
            複文条件句 phrase2 = phrase as 複文条件句;
            IProduireValue value;
            IProduireValue value2;
            if (!engine.TryEvaluateOrdinal(phrase2.Former, out value) || !engine.TryEvaluateOrdinal(phrase2.RightPhrase, out value2))
            {
                arg = null;
                return false;
            }
            // The two sides are compared with the phrase's own comparison type.
            bool value3 = PConverter.Compare(value, value2, phrase2.CompareType);
            arg = new 真偽値(value3);
            return true;
        }

        /// <summary>
        /// 日本語条件句を実行します。
        /// </summary>
        /// <param name="phrase">IPhrase</param>
        /// <param name="target">IProduireValue</param>
        /// <param name="stupid">bool</param>
        /// <param name="er">スコープ</param>
        /// <returns></returns>
        bool EvaluateJapaneseCondition(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase er)
        {
            // Compares the two sides of a Japanese-style condition. A trailing form supplies the
            // comparison type, and the plain form tests equality. A comparison that throws is
            // reported and counts as false.
            日本語条件句 jc = phrase as 日本語条件句;
            IProduireValue p, q;
            if (!er.TryEvaluateOrdinal(jc.左辺, out p) || !er.TryEvaluateOrdinal(jc.右辺, out q))
            {
                target = null;
                return false;
            }
            OperatorTypes types;

            if (jc is 末尾付き日本語条件句)
            {
                types = (jc as 末尾付き日本語条件句).末尾.CompareType;
            }
            else
            {
                types = OperatorTypes.Equal;
            }
            bool flag;
            try
            {
                flag = PConverter.Compare(p, q, types);
            }
            catch (ProduireException e)
            {
                er.ReportErrorAt(jc, e);
                flag = false;
            }
            target = 真偽値.Create(flag);
            return true;
        }

        /// <summary>
        /// Evaluates a sentence as a value. The debugger may stop it first, and it is the current
        /// statement while it is resolved and produces its result.
        /// </summary>
        bool EvaluateSentence(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            Sentence sentencePhrase = phrase as Sentence;

            if (IsDebugging && debuggerHost.OnStatement(engine, phrase))
            {
                target = null;
                return false;
            }

            IStatement statement = engine.currentStatement;
            engine.currentStatement = sentencePhrase;

            // Resolution may itself report errors and stop the engine; any state other than
            // Running then fails the evaluation.
            ProcedureCallResolver runner = VariableResolver.ResolveVariable(sentencePhrase, engine, true);
            if (engine.GetEngineState() != EngineState.Running)
            {
                target = null;
                return false;
            }
            if (runner != null)
            {
                runner.TryProduceResult(true, out target);
            }
            else
            {
                // An unresolved sentence reports error 1 with the verb and the sentence text,
                // yields null and still returns true.
                engine.ReportErrorAt(sentencePhrase, new ProduireException(1, new object[] { sentencePhrase.VerbPhrase.ActualText, sentencePhrase.Text }));
                target = null;
            }
            engine.currentStatement = statement;
            return true;
        }

        /// <summary>
        /// 静的変数式を実行します。
        /// </summary>
        /// <param name="phrase">静的変数式句</param>
        /// <param name="target">返値の参照</param>
        /// <param name="stupid">注釈</param>
        /// <param name="engine">スコープ</param>
        /// <returns></returns>
        bool EvaluateStaticCall(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            // Evaluates a static call as a value. The current statement is saved and restored in
            // finally. ProduireException and other exceptions are reported separately, and the
            // method always returns true.
            StaticCallExpression staticCallExression = phrase as StaticCallExpression;

            if (IsDebugging && debuggerHost.OnStatement(engine, phrase))
            {
                target = null;
                return false;
            }

            IStatement statement = engine.currentStatement;
            engine.currentStatement = staticCallExression;
            try
            {
                staticCallExression.Execute(engine, true, out target);
            }
            catch (ProduireException o2)
            {
                engine.ReportExceptionAt(o2, phrase);
                target = null;
            }
            catch (Exception o)
            {
                engine.ReportExceptionStatement(phrase, o);
                target = null;
            }
            finally
            {
                engine.currentStatement = statement;
            }

            return true;
        }

        /// <summary>
        /// Evaluates a dynamic call as a value, running the call like ExecuteDynamicCall but
        /// returning the produced value and the success flag.
        /// </summary>
        bool EvaluateDynamicCall(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            DynamicCallExpression testExpression = phrase as DynamicCallExpression;

            if (IsDebugging && debuggerHost.OnStatement(engine, phrase))
            {
                target = null;
                return false;
            }

            IStatement statement = engine.currentStatement;
            engine.currentStatement = testExpression;

            IPrototypeExpression expressionPhrase = testExpression.Expression;
            Sentence baseSentece = expressionPhrase.BaseSentence;
            ProcedureCallResolver runner = ProcedureCallResolver.Create(expressionPhrase, engine);
            if (runner == null)
            {
                target = null;
                return false;
            }
            bool flag;
            // A leading clause is stored as the current value before TryExecute; otherwise
            // InvokeOverload(true) chooses the overload.
            if (baseSentece != null && baseSentece.Former != null)
            {
                IProduireValue value;
                engine.TryEvaluateInner(baseSentece.Former.Expression, out value);
                engine.StoreResult(value);
                flag = runner.TryExecute();
            }
            else
            {
                flag = runner.InvokeOverload(true);
            }
            if (flag)
            {
                // Managed receivers return early through reflection.
                if (runner.ReceiverType is PTypeManaged)
                {
                    return InvokeManagedMethod(runner.GetReceiver(), runner.動詞字句, runner.GetElementPhrases(), engine, out target);
                }
                try
                {
                    flag = runner.TryProduceResult(true, out target);
                }
                catch (ProduireException o2)
                {
                    engine.ReportExceptionAt(o2, phrase);
                    target = null;
                    flag = false;
                }
                catch (Exception o)
                {
                    engine.ReportExceptionStatement(phrase, o);
                    target = null;
                    flag = false;
                }
            }
            else
            {
                target = null;
                flag = false;
            }
            engine.currentStatement = statement;
            return flag;
        }

        /// <summary>
        /// Evaluates a particle call as a value. It needs a leading phrase, else error 129 is
        /// reported; it fails with error 117 and the overload list when no overload executes.
        /// </summary>
        bool EvaluateParticalCall(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            ParticalCallExpression particalCallExression = phrase as ParticalCallExpression;

            if (IsDebugging && debuggerHost.OnStatement(engine, phrase))
            {
                target = null;
                return false;
            }
            if (particalCallExression.GetFormerPhrase() == null)
            {
                動詞字句 metaVerb = particalCallExression.Expression.動詞字句;
                string overload = particalCallExression.Overloads.GetDisplayText();
                engine.ReportErrorNumberAt(particalCallExression, 129, new object[]
                {
                    metaVerb.ActualText,
                    overload
                });
                target = null;
                return false;
            }
            IStatement statement = engine.currentStatement;
            engine.currentStatement = particalCallExression;

            ProcedureCallResolver runner = ProcedureCallResolver.Create(particalCallExression.Expression, engine);
            // Create has already reported error 119 when it returns null.
            if (runner == null)
            {
                engine.currentStatement = statement;
                target = null;
                return false;
            }

            bool flag;
            // Exceptions while producing the result are reported, and the value becomes null.
            if (runner.TryExecute())
            {
                try
                {
                    flag = runner.TryProduceResult(true, out target);
                }
                catch (ProduireException o2)
                {
                    engine.ReportExceptionAt(o2, phrase);
                    target = null;
                    flag = false;
                }
                catch (Exception o)
                {
                    engine.ReportExceptionStatement(phrase, o);
                    target = null;
                    flag = false;
                }
            }
            else
            {
                string overload = particalCallExression.Overloads.GetDisplayText();
                engine.ReportErrorAt(particalCallExression, new ProduireException(117, new object[]{
                    particalCallExression.Expression.動詞字句.ActualText,
                    overload
                }));
                target = null;
                flag = false;
            }
            engine.currentStatement = statement;
            return flag;
        }

        /// <summary>
        /// Evaluates a comparison verb such as 小さい between two sides. If either side phrase is
        /// missing, the phrase is handled as an ordinary dynamic call.
        /// </summary>
        bool EvaluateCompareCall(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            CompareCallExpression coTest = phrase as CompareCallExpression;

            if (coTest.LeftPhrase == null || coTest.RightPhrase == null)
            {
                return EvaluateDynamicCall(phrase, out target, stupid, engine);
            }

            IProduireValue left, right;

            if (!engine.TryEvaluateOrdinal(coTest.LeftPhrase, out left) || !engine.TryEvaluateOrdinal(coTest.RightPhrase, out right))
            {
                target = null;
                return false;
            }

            ReservedVerbs types = coTest.VerbType;

            bool flag;
            // Verb mapping: 等しい to Equal, 小さい and 若い to SmallerThan, 大きい and 超える to LargerThan,
            // 満たす to LargerEqual. Any other verb fails.
            switch (types)
            {
                case ReservedVerbs.等しい:
                    flag = PConverter.Compare(left, right, OperatorTypes.Equal);
                    break;
                case ReservedVerbs.小さい:
                case ReservedVerbs.若い:
                    flag = PConverter.Compare(left, right, OperatorTypes.SmallerThan);
                    break;
                case ReservedVerbs.大きい:
                case ReservedVerbs.超える:
                    flag = PConverter.Compare(left, right, OperatorTypes.LargerThan);
                    break;
                case ReservedVerbs.満たす:
                    flag = PConverter.Compare(left, right, OperatorTypes.LargerEqual);
                    break;
                default:
                    target = null;
                    return false;
            }

            // A negative verb form inverts the result. Example: left 3, right 5 with 小さい gives
            // true, and its negative form gives false.
            if (coTest.動詞字句.IsNegative)
            {
                flag = !flag;
            }
            target = 真偽値.Create(flag);
            return true;
        }

        /// <summary>
        /// Evaluates an argument-less procedure call as a value. The parent scope is chosen as in
        /// ExecuteNoArgsProcedureCall, but a new ScriptRunner executes the body and the returned
        /// value is always passed back.
        /// </summary>
        bool EvaluateNoArgsProcedureCall(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            Procedure item = (phrase as NoArgsProcedureCallExpression).Procedure;
            ConstructScope2 scope;
            if (item.Construct != engine.Construct())
            {
                scope = rootConstruct.GetExecutor();
            }
            else if (engine is ProcedureScope)
            {
                scope = engine.GetDerivedScope();
            }
            else
            {
                scope = engine as ConstructScope2;
            }

            ProcedureScope processStarter = new ProcedureScope(item, scope, engine);
            if (!processStarter.CheckCallDepth())
            {
                target = null;
                return false;
            }
            ScriptRunner runner = new ScriptRunner(this);
            target = processStarter.RunProcedure(runner, Array.Empty<IProduireValue>());
            return true;
        }

        bool EvaluateComplementContainer(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            ComplementContainer complementContainer = phrase as ComplementContainer;
            engine.ReportErrorAt(complementContainer, new ProduireException("動詞が足りません。"));
            target = null;
            return false;
        }

        #region 式評価用メソッド

        /// <summary>
        /// Runs object creation as a statement; the created value is discarded and stupid is false.
        /// </summary>
        void ExecuteCreateObject(IStatement statement, ScriptRunner runner, ScopeBase scope)
        {
            CreateObjectExpression std = statement as CreateObjectExpression;
            IProduireValue value;
            EvaluateProcedureCall(std.CallExpr, out value, scope, false);
        }

        bool EvaluateCreateObject(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase engine)
        {
            CreateObjectExpression creator = phrase as CreateObjectExpression;
            // As a value, creation passes true as the stupid argument to EvaluateProcedureCall.
            return EvaluateProcedureCall(creator.CallExpr, out result, engine, true);
        }

        /// <summary>
        /// Runs a static or dynamic procedure call and returns its value, with the call as the
        /// current statement. An unresolved dynamic call reports error 1 with the verb and the call
        /// text.
        /// </summary>
        bool EvaluateProcedureCall(ProcedureCallExpression pc, out IProduireValue outValue, ScopeBase engine, bool stupid)
        {
            IStatement memento = engine.currentStatement;
            engine.currentStatement = pc;
            bool flag;
            if (pc is StaticCallExpression)
            {
                flag = (pc as StaticCallExpression).Execute(engine, stupid, out outValue);
            }
            else
            {
                DynamicCallExpression dpCaller = pc as DynamicCallExpression;
                ProcedureCallResolver runner = VariableResolver.ResolveVariable(dpCaller.Expression, engine, false);
                if (runner != null)
                {
                    flag = runner.TryProduceResult(stupid, out outValue);
                }
                else
                {
                    engine.ReportErrorAt(dpCaller, new ProduireException(1, new object[] { dpCaller.Expression.動詞字句.ActualText, dpCaller.Text }));
                    outValue = null;
                    return false;
                }
            }
            engine.currentStatement = memento;
            return flag;
        }


        bool EvaluateCompoundStatement(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            複文句 phrase2 = phrase as 複文句;
            // A compound statement used as a value also becomes the current value, as in
            // ExecuteCompoundStatement.
            if (engine.TryEvaluateInner(phrase2.Expression, out target))
            {
                engine.StoreResult(target);
                return true;
            }
            target = null;
            return false;
        }

        /// <summary>
        /// 複式の助詞を含む式。
        /// </summary>
        bool EvaluateMultipleParticle(IPhrase phrase, out IProduireValue result, bool stupid, ScopeBase engine)
        {
            // Evaluates each element of a multiple-particle phrase in order into a script array;
            // the first failure fails the whole phrase.
            MultiplexParticleDummyPhrase dmy = phrase as MultiplexParticleDummyPhrase;

            List<IPhrase> phs = dmy.Elements;
            IProduireValue[] pvs = new IProduireValue[phs.Count];

            for (int i = 0; i < pvs.Length; i++)
            {
                if (!engine.TryEvaluateOrdinal(phs[i], out pvs[i]))
                {
                    result = null;
                    return false;
                }
            }

            配列<IProduireValue> ia = 配列<IProduireValue>.Create(pvs);
            result = ia;
            return true;
        }
        /// <summary>
        /// 実補語を値として評価しようとした場合のエラーを報告します。
        /// </summary>
        bool EvaluateActualComplement(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            engine.ReportMessageAt(phrase, "PSE-11", "プログラムに誤りがあります。\nここに実補語を指定できません。\n" + phrase.ActualText);
            target = null;
            return false;
        }
        /// <summary>
        /// 形式補語を値として評価しようとした場合のエラーを報告します。
        /// </summary>
        bool EvaluateFormalComplement(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            engine.ReportMessageAt(phrase, "PSE-12", "プログラムに誤りがあります。\nここに形式補語を指定できません。\n" + phrase.ActualText);
            target = null;
            return false;
        }
        /// <summary>
        /// Parse errors report their stored reason together with the phrase text, as message
        /// PSE-13.
        /// </summary>
        bool EvaluateParseError(IPhrase phrase, out IProduireValue target, bool stupid, ScopeBase engine)
        {
            ParseErrorPhrase el = phrase as ParseErrorPhrase;
            engine.ReportMessageAt(el, "PSE-13", el.Reason + "\n" + phrase.ActualText);
            target = null;
            return false;
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// プロデルファイルを参照に追加し、そのファイルのオブジェクトを返します。
        /// </summary>
        public PObjectConstruct Refer(ProduireFile qualetro, bool throws)
        {
            // Adds a script file to the primary file's references and registers it, then returns
            // the construct object created for it; null is returned when no construct matches.
            PrimaryProduireFile.References.Add(qualetro);
            RegisterNamespace(qualetro);
            PObjectConstruct found = null;
            foreach (PObjectConstruct construct in this.RootScope.Constructs)
            {
                if (construct.BaseConstruct.ProduireFile == qualetro)
                {
                    found = construct;
                    break;
                }
            }
            return found;
        }

        #region 依存プラグイン切り替え用プロパティ
        /// <summary>
        /// PluginManagerインスタンスをセットします。
        /// </summary>
        public PluginManager PluginManager
        {
            get { return pluginManager; }
            set { pluginManager = value; }
        }
        #endregion
        #region 実行するホストサービス
        public bool IsDebugging
        {
            // Debugging is on exactly when a debug host has been set.
            get { return debuggerHost != null; }
        }

        public void SetDebugHost(DebuggerHostService dhost)
        {
            this.debuggerHost = dhost;
            // The host is also added as a service, so lookups by its service type find it.
            AddService(dhost);
        }

        /// <summary>
        /// ScriptEngine上で実行されているプログラムにデバッグサービスを提供します。
        /// </summary>
        /// <param name="debugger">IProduireDebugger</param>
        public void SetDebugHost(IProduireDebugger debugger)
        {
            // A null debugger is ignored, leaving any existing host in place.
            if (debugger == null)
            {
                return;
            }
            SetDebugHost(new DebuggerHostService(this, debugger));
        }
        #endregion
        #region プログラムの途中で必要な処理

        /// <summary>
        /// プログラムを終了状態にします。
        /// </summary>
        internal void EndProgram()
        {
            // Highest marks the program as ended; Stop and RunProgram use it to decide which of
            // them sends the stop notification.
            rootConstruct.GetExecutor().SetExecutionState(TokenPriority.Highest);
        }

        /// <summary>
        /// プログラムのあとからアセンブリを参照するメソッドです。
        /// </summary>
        /// <param name="assembly">アセンブリ</param>
        /// <param name="nameSpace">nameSpace</param>
        internal void ReferAssembly(Assembly assembly, string nameSpace)
        {
            // Loads a namespace from an assembly while the program runs, then adds and registers
            // it like a reference declared at start.
            IPNamespace ns = pluginManager.Load(assembly, nameSpace, false);
            PrimaryProduireFile.References.Add(ns);
            RegisterNamespace(ns);
        }

        /// <summary>
        /// Registers a namespace's types with the root scope. Static plugin types implementing
        /// IProduireGlobalClass get null placeholders in both GlobalInstances and TypeInstances. A
        /// script file gets a construct object unless its global type already has an instance, and
        /// plugin load errors are shown through HandleError.
        /// </summary>
        void RegisterNamespace(IPNamespace ns)
        {
            Dictionary<PType, IProduireValue> typeInstances = rootScope.TypeInstances;
            foreach (PType type2 in ns.Types.GetList())
            {
                // Types already present in TypeInstances are skipped, so registering the same
                // namespace twice leaves existing instances alone.
                if (type2.IsStatic && !typeInstances.ContainsKey(type2))
                {
                    PTypePlugin item = type2 as PTypePlugin;
                    if (item != null && typeof(IProduireGlobalClass).IsAssignableFrom(item.ManagedType))
                    {
                        this.rootScope.GlobalInstances()[type2] = null;
                        typeInstances[type2] = null;
                    }
                }
            }
            if (ns is ProduireFile)
            {
                ProduireFile file = ns as ProduireFile;
                PObjectConstruct value;
                // A file whose global type already has an instance is not given a second construct
                // object.
                if (typeInstances.ContainsKey(file.Global))
                {
                    value = typeInstances[file.Global] as PObjectConstruct;
                }
                else
                {
                    value = new PObjectConstruct(this, file.Global);
                    this.rootScope.Constructs.Add(value);
                }
            }
            else if (ns is PNamespacePlugin)
            {
                PNamespacePlugin item = ns as PNamespacePlugin;
                if (item.LoadErrorList != null && item.LoadErrorList.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (Exception exception2 in item.LoadErrorList)
                    {
                        builder.AppendLine(exception2.Message);
                    }
                    // Plugin load errors are joined one message per line and passed to HandleError
                    // as number 999, with no statement or scope.
                    HandleError(new ErrorDebuggerInfo("プラグインの参照時にエラーが問題が発生しました。\n" + item.Location + "\n" + builder.ToString(), 999), null, null);
                }
            }
        }
        /// <summary>
        /// With no name, the object is created by the root executor; otherwise the name object
        /// creates it.
        /// </summary>
        public T CreateObject<T>(PVariableName 名前) where T : IProduireClass
        {
            if (名前 == null)
            {
                return rootConstruct.GetExecutor().CreatePluginObject<T>(null);
            }
            return 名前.CreateObject<T>();
        }

        /// <summary>
        /// Creates a managed instance for script code. A registered designer site creates
        /// IComponent types; types marked with the main-thread attribute, or that the environment
        /// says belong to the UI thread, are created on the UI thread; other types are created
        /// directly.
        /// </summary>
        public object CreateInstance(Type type, object[] args)
        {
            InstanceFactory factory = new InstanceFactory();
            factory.Type = type;
            factory.Arguments = args;
            object val;
            IPDesignerSite serivce = GetSerivce<IPDesignerSite>();
            if (serivce == null || !typeof(IComponent).IsAssignableFrom(factory.Type))
            {
                if (factory.Type.IsDefined(typeof(メインスレッドAttribute), true) || ScriptEngine.EngineEnvironment.IsUIThread(factory.Type))
                {
                    // The factory object lets the constructor arguments travel through the
                    // parameterless UI-thread handler.
                    val = InvokeOnUIThread(new InvokeControlHandler(factory.Create));
                }
                else
                {
                    val = Activator.CreateInstance(factory.Type, factory.Arguments);
                }
            }
            else
            {
                val = serivce.CreateComponent(factory.Type);
            }
            // Disposable instances are registered with the root executor, and ISetHost instances
            // receive this engine as their host.
            if (val is IDisposable)
            {
                rootConstruct.GetExecutor().RegisterDisposable(val as IDisposable);
            }
            ISetHost host = val as ISetHost;
            if (host != null)
            {
                host.SetHost(this);
            }
            return val;
        }

        /// <summary>
        /// プロデルプログラム内で生成された各インスタンスに対する最終処理を行います。
        /// </summary>
        void DisposeInstances()
        {
            // Releases what the program created. Watcher services are closed first. Plugin objects
            // are disposed through the environment when disposable, and otherwise released to the
            // plugin cache. Construct objects run their finally code, and the cache is closed
            // last.
            foreach (IIreHostService ins in services)
            {
                if (ins is IQualetroHostWatcherService)
                {
                    (ins as IQualetroHostWatcherService).Close();
                }
            }
            PluginCache cache = GetSerivce<PluginCache>();

            foreach (IProduireValue gf in rootScope.TypeInstances.Values)
            {
                // Type instances may still be null placeholders from RegisterNamespace; those are
                // skipped.
                if (gf != null)
                {
                    if (gf is PObjectPlugin)
                    {
                        PObjectPlugin io = gf as PObjectPlugin;
                        IDisposable sw = io.ManagedObject as IDisposable;
                        if (sw != null)
                        {
                            EngineEnvironment.DisposeObject(sw);
                        }
                        else
                        {
                            cache.Release(io);
                        }
                    }
                    else if (gf is PObjectConstruct)
                    {
                        (gf as PObjectConstruct).RunFinally();
                    }
                }
            }
            cache.Close();
        }
        /// <summary>
        /// IMessageNotifierをセットします。プラットフォーム依存のIMessageNotifierを使うメソッドです
        /// </summary>
        /// <param name="notifier">IMessageNotifier</param>
        public static void SetMessageNotifier(IMessageNotifier notifier)
        {
            // The notifier is static, so it applies to every engine; Initialize registers it with
            // each engine's services.
            messageNotifier = notifier;
        }

        /// <summary>
        /// IMessageNotifierをセットします。
        /// </summary>
        /// <param name="notifierName">IMessageNotifierの型名</param>
        public static void SetMessageNotifierName(string notifierName)
        {
            // The type name must resolve, since GetType is called with throwOnError, and the type
            // needs a parameterless constructor.
            SetMessageNotifier((IMessageNotifier)Activator.CreateInstance(Type.GetType(notifierName, true)));
        }

        /// <summary>
        /// IAppEnvironmentをセットします
        /// プラットフォーム依存のIAppEnvironmentを使うメソッドです。
        /// </summary>
        /// <param name="controlHandlerName">IAppEnvironmentの型名</param>
        public static void SetEngineEnvironmentName(string controlHandlerName)
        {
            // Only engines constructed after this call register the new environment as a service;
            // Run and CreateInstance read the static field directly.
            EngineEnvironment = (IAppEnvironment)Activator.CreateInstance(Type.GetType(controlHandlerName, true));
        }

        /// <summary>
        /// エラーメッセージを表示し、プログラムを一時停止します。
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="ex">例外インスタンス</param>
        internal void ShowFatalError(string message, Exception ex)
        {
            // The message gains the exception's type name and message, and the engine pauses
            // before the notifier shows it.
            message = message + "\n原因:" + ex.GetType().Name + "\n" + ex.Message;

            IMessageNotifier notifier = GetSerivce<IMessageNotifier>();
            engineState = EngineState.Pause;
            notifier.ShowError(message);
        }

        /// <summary>
        /// 指定した権限を要求します。
        /// </summary>
        /// <param name="action">セキュリティ権限</param>
        public void Demand(RequireActions action)
        {
        }

        /// <summary>
        /// 指定した絶対フルパスのファイルへのアクセス権を要求します。
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="access">ファイルアクセス権</param>
        public void Demand(string path, FileAccess access)
        {
        }
        #endregion

        #region IPEnvironment

        public bool IsOtherThread
        {
            get { return false; }
        }

        public static bool IsConsole
        {
            get { return false; }
        }
        #endregion

        #region UIスレッドでの呼び出し
        private object InvokeOnUIThread(InvokeControlHandler handler)
        {
            // The invoker is looked up once and cached; while no invoker is registered, the lookup
            // repeats on each call.
            if (uiThreadInvoker == null)
            {
                uiThreadInvoker = GetSerivce<IUIThreadInvoker>();
            }

            if (uiThreadInvoker != null)
            {
                return uiThreadInvoker.InvokeUIThread(handler);
            }
            // Without an invoker, the handler runs on the calling thread.
            return handler.Invoke();
        }
        #endregion

        #region 値の取り扱い
        /// <summary>
        /// 式句を整数として評価します。
        /// </summary>
        /// <param name="s">スコープ</param>
        /// <param name="proto">IPhrase</param>
        /// <param name="num">参照する整数</param>
        bool TryComputeNumber(ScopeBase s, IPhrase proto, out int num)
        {
            // Computes an int from a phrase: int literals are read directly, binary expressions
            // are computed recursively, and anything else is evaluated through the scope as an
            // int.
            PhraseTypes pt = proto.PhraseType;
            if (pt != PhraseTypes.NumberTokenInt)
            {
                if (pt == PhraseTypes.二項演算式)
                {
                    return TryComputeBinary(s, proto as 二項演算式, out num);
                }
            }
            else
            {
                num = (proto as 数値字句<int>).NumberValue;
                return true;
            }
            return s.TryEvaluateAs<int>(proto, out num);
        }

        /// <summary>
        /// Computes a binary int expression from left to right. The left side is evaluated first,
        /// the right side only when the operator is recognised, and an unknown operator fails with
        /// 0.
        /// </summary>
        bool TryComputeBinary(ScopeBase al, 二項演算式 am, out int an)
        {
            int value;
            if (!TryComputeNumber(al, am.LeftPhrase, out value))
            {
                an = 0;
                return false;
            }
            int value2;
            switch (am.OperatorPhrase.PhraseType)
            {
                case PhraseTypes.加算演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = value + value2;
                    break;
                case PhraseTypes.減算演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = value - value2;
                    break;
                case PhraseTypes.乗算演算子:
                case PhraseTypes.バツ字句:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = value * value2;
                    break;
                case PhraseTypes.除算演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    // Division by zero throws a ProduireException instead of reporting, so the
                    // error propagates to the caller.
                    if (value2 == 0)
                    {
                        throw new ProduireException("0で割ることはできません。");
                    }
                    an = value / value2;
                    break;
                case PhraseTypes.除余算演算子:
                    {
                        if (!TryComputeNumber(al, am.RightPhrase, out value2))
                        {
                            an = 0;
                            return false;
                        }
                        if (value2 == 0)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        int num2;
                        // Math.DivRem returns the quotient and discards the remainder. Example: 7
                        // and 2 give 3.
                        an = Math.DivRem(value, value2, out num2);
                        break;
                    }
                case PhraseTypes.冪乗算演算子:
                    {
                        double value3;
                        // The exponent is computed as a double and the power is truncated to int.
                        // Example: 2 and 10 give 1024; 2 and 0.5 give 1.
                        if (!TryComputeNumber(al, am.RightPhrase, out value3))
                        {
                            an = 0;
                            return false;
                        }
                        an = (int)Math.Pow(value, value3);
                        break;
                    }
                case PhraseTypes.剰余算演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    // The remainder operator keeps C# sign rules. Example: -7 and 2 give -1.
                    an = value % value2;
                    break;
                case PhraseTypes.左シフト演算子:
                case PhraseTypes.左シフト演算子句:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    // Shift counts are plain int values, so C# masks them to their low five bits
                    // for int.
                    an = value << value2;
                    break;
                case PhraseTypes.右シフト演算子:
                case PhraseTypes.右シフト演算子句:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = value >> value2;
                    break;
                case PhraseTypes.論理積演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = (value & value2);
                    break;
                case PhraseTypes.論理和演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = (value | value2);
                    break;
                case PhraseTypes.排他的論理和演算子:
                    if (!TryComputeNumber(al, am.RightPhrase, out value2))
                    {
                        an = 0;
                        return false;
                    }
                    an = (value ^ value2);
                    break;
                default:
                    an = 0;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The long version reads long literals directly, recurses on binary expressions, and
        /// evaluates anything else as a long.
        /// </summary>
        bool TryComputeNumber(ScopeBase al, IPhrase am, out long an)
        {
            PhraseTypes phraseTypes = am.PhraseType;
            if (phraseTypes != PhraseTypes.NumberTokenLong)
            {
                if (phraseTypes == PhraseTypes.二項演算式)
                {
                    return this.TryComputeBinary(al, am as 二項演算式, out an);
                }
            }
            else
            {
                an = (am as 数値字句<long>).NumberValue;
                return true;
            }
            return al.TryEvaluateAs<long>(am, out an);
        }

        /// <summary>
        /// Mirrors the int computation in 64 bits. Shift counts are cast to int, and the power is
        /// truncated from a double.
        /// </summary>
        bool TryComputeBinary(ScopeBase al, 二項演算式 am, out long an)
        {
            long num;
            if (!this.TryComputeNumber(al, am.LeftPhrase, out num))
            {
                an = 0L;
                return false;
            }
            switch (am.OperatorPhrase.PhraseType)
            {
                case PhraseTypes.加算演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = num + num2;
                        break;
                    }
                case PhraseTypes.減算演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = num - num2;
                        break;
                    }
                case PhraseTypes.乗算演算子:
                case PhraseTypes.バツ字句:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = num * num2;
                        break;
                    }
                case PhraseTypes.除算演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        if (num2 == 0L)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        an = num / num2;
                        break;
                    }
                case PhraseTypes.除余算演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        if (num2 == 0L)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        long num3;
                        an = Math.DivRem(num, num2, out num3);
                        break;
                    }
                case PhraseTypes.冪乗算演算子:
                    {
                        double num4;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num4))
                        {
                            an = 0L;
                            return false;
                        }
                        an = (long)Math.Pow((double)num, num4);
                        break;
                    }
                case PhraseTypes.剰余算演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = num % num2;
                        break;
                    }
                case PhraseTypes.左シフト演算子:
                case PhraseTypes.左シフト演算子句:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = num << (int)num2;
                        break;
                    }
                case PhraseTypes.右シフト演算子:
                case PhraseTypes.右シフト演算子句:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = num >> (int)num2;
                        break;
                    }
                case PhraseTypes.論理積演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = (num & num2);
                        break;
                    }
                case PhraseTypes.論理和演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = (num | num2);
                        break;
                    }
                case PhraseTypes.排他的論理和演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0L;
                            return false;
                        }
                        an = (num ^ num2);
                        break;
                    }
                default:
                    an = 0L;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The float version reads float literals directly, recurses on binary expressions, and
        /// evaluates anything else as a float.
        /// </summary>
        bool TryComputeNumber(ScopeBase al, IPhrase am, out float an)
        {
            PhraseTypes phraseTypes = am.PhraseType;
            if (phraseTypes != PhraseTypes.NumberTokenFloat)
            {
                if (phraseTypes == PhraseTypes.二項演算式)
                {
                    return this.TryComputeBinary(al, am as 二項演算式, out an);
                }
            }
            else
            {
                an = (am as 数値字句<float>).NumberValue;
                return true;
            }
            return al.TryEvaluateAs<float>(am, out an);
        }

        /// <summary>
        /// The result starts as the left value and is updated by the operator. Integer division
        /// truncates both sides to int; the power goes through double.
        /// </summary>
        bool TryComputeBinary(ScopeBase al, 二項演算式 am, out float an)
        {
            float num;
            if (!this.TryComputeNumber(al, am.LeftPhrase, out num))
            {
                an = 0f;
                return false;
            }
            an = num;
            switch (am.OperatorPhrase.PhraseType)
            {
                case PhraseTypes.加算演算子:
                    {
                        float num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0f;
                            return false;
                        }
                        an += num2;
                        break;
                    }
                case PhraseTypes.減算演算子:
                    {
                        float num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0f;
                            return false;
                        }
                        an -= num2;
                        break;
                    }
                case PhraseTypes.乗算演算子:
                case PhraseTypes.バツ字句:
                    {
                        float num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0f;
                            return false;
                        }
                        an *= num2;
                        break;
                    }
                case PhraseTypes.除算演算子:
                    {
                        float num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0f;
                            return false;
                        }
                        if (num2 == 0f)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        an /= num2;
                        break;
                    }
                case PhraseTypes.除余算演算子:
                    {
                        int num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0f;
                            return false;
                        }
                        if (num2 == 0)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        int num3;
                        // Example: 7.9 and 2 become 7 and 2, giving 3.
                        an = (float)Math.DivRem((int)num, num2, out num3);
                        break;
                    }
                case PhraseTypes.冪乗算演算子:
                    {
                        double num4;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num4))
                        {
                            an = 0f;
                            return false;
                        }
                        an = (float)Math.Pow((double)num, num4);
                        break;
                    }
                case PhraseTypes.剰余算演算子:
                    {
                        float num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0f;
                            return false;
                        }
                        an %= num2;
                        break;
                    }
                default:
                    an = 0f;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The double version reads double literals directly, recurses on binary expressions, and
        /// evaluates anything else as a double.
        /// </summary>
        bool TryComputeNumber(ScopeBase al, IPhrase am, out double an)
        {
            PhraseTypes phraseTypes = am.PhraseType;
            if (phraseTypes != PhraseTypes.NumberTokenDouble)
            {
                if (phraseTypes == PhraseTypes.二項演算式)
                {
                    return this.TryComputeBinary(al, am as 二項演算式, out an);
                }
            }
            else
            {
                an = (am as 数値字句<double>).NumberValue;
                return true;
            }
            return al.TryEvaluateAs<double>(am, out an);
        }

        /// <summary>
        /// Computes a binary double expression; the integer-division operator truncates both sides
        /// to long before dividing.
        /// </summary>
        bool TryComputeBinary(ScopeBase al, 二項演算式 am, out double an)
        {
            double num;
            if (!this.TryComputeNumber(al, am.LeftPhrase, out num))
            {
                an = 0.0;
                return false;
            }
            IPhrase operatorPhrase = am.OperatorPhrase;
            an = num;
            switch (operatorPhrase.PhraseType)
            {
                case PhraseTypes.加算演算子:
                    {
                        double num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0.0;
                            return false;
                        }
                        an += num2;
                        break;
                    }
                case PhraseTypes.減算演算子:
                    {
                        double num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0.0;
                            return false;
                        }
                        an -= num2;
                        break;
                    }
                case PhraseTypes.乗算演算子:
                case PhraseTypes.バツ字句:
                    {
                        double num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0.0;
                            return false;
                        }
                        an *= num2;
                        break;
                    }
                case PhraseTypes.除算演算子:
                    {
                        double num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0.0;
                            return false;
                        }
                        if (num2 == 0.0)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        an /= num2;
                        break;
                    }
                case PhraseTypes.除余算演算子:
                    {
                        long num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0.0;
                            return false;
                        }
                        if (num2 == 0L)
                        {
                            throw new ProduireException("0で割ることはできません。");
                        }
                        long num3;
                        // Example: 7.5 and 2 become 7 and 2, giving 3.0.
                        an = (double)Math.DivRem((long)num, num2, out num3);
                        break;
                    }
                case PhraseTypes.冪乗算演算子:
                    {
                        double num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            an = 0.0;
                            return false;
                        }
                        an = Math.Pow(num, num2);
                        break;
                    }
                case PhraseTypes.剰余算演算子:
                    {
                        double num2;
                        if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                        {
                            num2 = 0.0;
                            return false;
                        }
                        an %= num2;
                        break;
                    }
                default:
                    an = 0.0;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The decimal version reads decimal literals directly, recurses on binary expressions, and
        /// evaluates anything else as a decimal.
        /// </summary>
        bool TryComputeNumber(ScopeBase al, IPhrase am, out decimal an)
        {
            PhraseTypes phraseTypes = am.PhraseType;
            if (phraseTypes != PhraseTypes.NumberTokenDecimal)
            {
                if (phraseTypes == PhraseTypes.二項演算式)
                {
                    return this.TryComputeBinary(al, am as 二項演算式, out an);
                }
            }
            else
            {
                an = (am as 数値字句<decimal>).NumberValue;
                return true;
            }
            return al.TryEvaluateAs<decimal>(am, out an);
        }

        /// <summary>
        /// Computes a binary decimal expression with the result starting at the left value. Integer
        /// division truncates to long, and the power is computed through double.
        /// </summary>
        bool TryComputeBinary(ScopeBase al, 二項演算式 am, out decimal an)
        {
            decimal num;
            if (!this.TryComputeNumber(al, am.LeftPhrase, out num))
            {
                an = 0m;
                return false;
            }
            IPhrase operatorPhrase = am.OperatorPhrase;
            an = num;
            switch (operatorPhrase.PhraseType)
            {
                case PhraseTypes.加算演算子:
                {
                    decimal num2;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                    {
                        an = 0m;
                        return false;
                    }
                    an += num2;
                    break;
                }
                case PhraseTypes.減算演算子:
                {
                    decimal num2;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                    {
                        an = 0m;
                        return false;
                    }
                    an -= num2;
                    break;
                }
                case PhraseTypes.乗算演算子:
                case PhraseTypes.バツ字句:
                {
                    decimal num2;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                    {
                        an = 0m;
                        return false;
                    }
                    an *= num2;
                    break;
                }
                case PhraseTypes.除算演算子:
                {
                    decimal num2;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                    {
                        an = 0m;
                        return false;
                    }
                    if (num2 == 0m)
                    {
                        throw new ProduireException("0で割ることはできません。");
                    }
                    an /= num2;
                    break;
                }
                case PhraseTypes.除余算演算子:
                {
                    long num2;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                    {
                        an = 0m;
                        return false;
                    }
                    if (num2 == 0L)
                    {
                        throw new ProduireException("0で割ることはできません。");
                    }
                    long num3;
                    an = Math.DivRem((long)num, num2, out num3);
                    break;
                }
                case PhraseTypes.冪乗算演算子:
                {
                    double num4;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num4))
                    {
                        an = 0m;
                        return false;
                    }
                    // Example: 1.5 and 2 give 2.25, converted back from double.
                    an = (decimal)Math.Pow((double)num, num4);
                    break;
                }
                case PhraseTypes.剰余算演算子:
                {
                    decimal num2;
                    if (!this.TryComputeNumber(al, am.RightPhrase, out num2))
                    {
                        an = 0m;
                        return false;
                    }
                    an %= num2;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns a phrase into a bool: true and false literals are read directly, binary
        /// expressions go through EvaluateBinaryCondition, and anything else is evaluated as a
        /// bool, with false when that fails.
        /// </summary>
        bool EvaluateCondition(ScopeBase al, IPhrase am)
        {
            PhraseTypes phraseTypes = am.PhraseType;
            if (phraseTypes == PhraseTypes.真値字句)
            {
                return true;
            }
            if (phraseTypes != PhraseTypes.偽値字句)
            {
                if (phraseTypes == PhraseTypes.二項演算式)
                {
                    return this.EvaluateBinaryCondition(al, am as 二項演算式);
                }
            }
            else
            {
                return false;
            }
            bool result;
            al.TryEvaluateAs<bool>(am, out result);
            return result;
        }

        /// <summary>
        /// Evaluates a boolean binary expression. The left side is always evaluated first; or and
        /// and skip the right side when the left already decides the result, while exclusive or
        /// always evaluates both.
        /// </summary>
        bool EvaluateBinaryCondition(ScopeBase al, 二項演算式 am)
        {
            bool flag = EvaluateCondition(al, am.LeftPhrase);
            IPhrase operatorPhrase = am.OperatorPhrase;
            switch (operatorPhrase.PhraseType)
            {
                case PhraseTypes.論理和字句:
                case PhraseTypes.論理和演算子:
                    if (!flag)
                    {
                        flag = EvaluateCondition(al, am.RightPhrase);
                    }
                    break;
                case PhraseTypes.論理積字句:
                case PhraseTypes.論理積演算子:
                    if (flag && !EvaluateCondition(al, am.RightPhrase))
                    {
                        flag = false;
                    }
                    break;
                case PhraseTypes.排他的論理和演算子:
                    flag ^= EvaluateCondition(al, am.RightPhrase);
                    break;
                default:
                    {
                        // A comparison operator evaluates both sides as ordinary values and
                        // compares them. A ProduireException is reported and the comparison counts
                        // as false.
                        ICompareOperator aicompareOperator = operatorPhrase as ICompareOperator;
                        if (aicompareOperator != null)
                        {
                            IProduireValue leftPV, rightPV;
                            if (!al.TryEvaluateOrdinal(am.LeftPhrase, out leftPV) || !al.TryEvaluateOrdinal(am.RightPhrase, out rightPV))
                            {
                                return false;
                            }

                            try
                            {
                                flag = PConverter.Compare(leftPV, rightPV, aicompareOperator.CompareType);
                            }
                            catch (ProduireException e)
                            {
                                al.ReportErrorAt(am, e);
                                flag = false;
                            }
                        }
                        break;
                    }
            }
            return flag;
        }

        /// <summary>
        /// Evaluates both operands as ordinary values and applies an operator procedure. Only plus
        /// and minus are handled; any other operator returns the left value unchanged.
        /// </summary>
        IProduireValue EvaluateOperatorObject(ScopeBase al, 二項演算式 am)
        {
            IProduireValue value;
            if (!al.TryEvaluateOrdinal(am.LeftPhrase, out value))
            {
                return null;
            }
            IProduireValue value2;
            if (!al.TryEvaluateOrdinal(am.RightPhrase, out value2))
            {
                return null;
            }
            switch (am.OperatorPhrase.PhraseType)
            {
                case PhraseTypes.加算演算子:
                    value = InvokeOperator(al, OperatorTypes.Plus, value, value2);
                    break;
                case PhraseTypes.減算演算子:
                    value = InvokeOperator(al, OperatorTypes.Minus, value, value2);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Looks the operator up on the left operand's type by the right operand's type, and
        /// invokes it with no receiver, passing both operands as arguments. Null is returned when
        /// no operator matches.
        /// </summary>
        private IProduireValue InvokeOperator(ScopeBase f, OperatorTypes bihin, IProduireValue pv0, IProduireValue pv1)
        {
            PType lt = pv0.ProduireType;
            手順定義 di;
            if (lt.TryGetOperator(bihin, pv1.ProduireType, out di))
            {
                return lt.InvokeMethod(null, di, f, new IProduireValue[] { pv0, pv1 });
            }
            return null;
        }
        #endregion

        public T GetStaticObject<T>() where T : IProduireClass
        {
            // Returns the managed object of type T held by the root executor.
            return rootConstruct.GetExecutor().GetManagedObject<T>();
        }

        /// <summary>
        /// アプリケーションリソースを取り込みます
        /// </summary>
        /// <param name="resourcePath"></param>
        public void LoadAppResource(string resourcePath)
        {
            // Resources load only when the registered resource service is the built-in
            // ResourceService; any other implementation is left untouched.
            IQualetroResourceService rm = GetSerivce<IQualetroResourceService>();
            if (rm is ResourceService)
            {
                (rm as ResourceService).InitResource(resourcePath);
            }
        }

        #region IPEnvironment implement
        /// <summary>
        /// Static environment shared by all engines; the constructor registers the current value,
        /// and Run and CreateInstance read it directly.
        /// </summary>
        public static IAppEnvironment EngineEnvironment = new DefaultAppEnvironment();
        #endregion

        /// <summary>
        /// Disposes the root object, and disposes the program's instances only when no designer
        /// site is registered. Returns null to fit the UI-thread handler signature.
        /// </summary>
        private object DisposeProgram()
        {
            rootConstruct.Dispose();
            if (GetSerivce<IPDesignerSite>() == null)
            {
                DisposeInstances();
            }
            return null;
        }

        private object ResetDebugger()
        {
            // Returns null only to fit the handler signature used by InvokeOnUIThread.
            debuggerHost.Reset();
            return null;
        }

        /// <summary>
        /// Returns true to let the program continue after the error; HandleError then sets
        /// ErrorOneSkip instead of stopping.
        /// </summary>
        public delegate bool RuntimeErrorHandler(string message, BreakPoint breakPoint, InspectorScope iScope);

        #region RuntimeErrorHandler
        /// <summary>
        /// 実行時エラーが発生したときに呼び出される処理を登録します。
        /// </summary>
        public event RuntimeErrorHandler RuntimeError
        {
            // The add and remove accessors swap the delegate with a compare-exchange loop, so
            // concurrent subscriptions do not overwrite each other; the loop retries until the
            // field still held the value the combined delegate was built from.
            add
            {
                ScriptEngine.RuntimeErrorHandler handler2;
                ScriptEngine.RuntimeErrorHandler current = this.runtimeError;
                do
                {
                    handler2 = current;
                    ScriptEngine.RuntimeErrorHandler handler3 = (ScriptEngine.RuntimeErrorHandler)Delegate.Combine(handler2, value);
                    current = System.Threading.Interlocked.CompareExchange<ScriptEngine.RuntimeErrorHandler>(ref this.runtimeError, handler3, handler2);
                }
                while (current != handler2);
            }
            remove
            {
                ScriptEngine.RuntimeErrorHandler handler2;
                ScriptEngine.RuntimeErrorHandler current = this.runtimeError;
                do
                {
                    handler2 = current;
                    ScriptEngine.RuntimeErrorHandler handler3 = (ScriptEngine.RuntimeErrorHandler)Delegate.Remove(handler2, value);
                    current = System.Threading.Interlocked.CompareExchange<ScriptEngine.RuntimeErrorHandler>(ref this.runtimeError, handler3, handler2);
                }
                while (current != handler2);
            }
        }
        #endregion

        /// <summary>
        /// Formats error message number N from the resource named "Error" followed by N. Example:
        /// 119 reads the Error119 resource.
        /// </summary>
        internal static string FormatErrorMessage(int number, object[] args)
        {
            if (args == null)
            {
                args = new object[0];
            }

            // A single argument that is itself an object array is unwrapped, so callers can pass
            // either form.
            if (args.Length == 1 && args[0] is object[])
            {
                args = args[0] as object[];
            }

            string format = MessageResource.ResourceManager.GetString("Error" + number.ToString(), MessageResource.Culture);
            if (format == null)
            {
                // Unknown numbers use a generic format that expects the detail in its second
                // argument.
                format = number.ToString() + "番のエラーが発生しました。\n{1}";
            }
            // Escaped newline sequences stored in resources become real new lines.
            format = format.Replace("\\n", "\n");

            for (int i = 0; i < args.Length; i++)
            {
                // Phrase arguments are replaced by their text before formatting.
                if (args[i] is IPhrase)
                {
                    args[i] = (args[i] as IPhrase).Text;
                }
            }
            // When the arguments do not fit the format, such as too few for an index it uses, the
            // format is returned without substitution.
            try
            {
                format = string.Format(format, args);
            }
            catch (FormatException)
            {
            }
            return format;
        }

        /// <summary>
        /// エラーが発生しました。
        /// </summary>
        /// <param name="info">エラー情報</param>
        /// <param name="stat">エラーが発生した文</param>
        /// <param name="rc">スコープ</param>
        internal void HandleError(ErrorDebuggerInfo info, IStatement stat, ScopeBase rc)
        {
            // Handles a runtime error. A statement gives a breakpoint, and under a debugger the
            // engine pauses and breaks there first. Then one responder decides whether to
            // continue: the RuntimeError handlers, else the debugger, else the message notifier.
            BreakPoint breakPoint;
            if (stat != null)
            {
                breakPoint = new BreakPoint(rc, stat.Range);
                if (IsDebugging)
                {
                    engineState = EngineState.Pause;
                    IProduireDebugger mbr = debuggerHost.Client;
                    mbr.SetScope(new InspectorScope(rc));
                    mbr.Break(breakPoint);
                }
            }
            else
            {
                breakPoint = null;
            }

            BreakResult breakResult = BreakResult.Stop;
            string message = info.Message;
            // Carriage returns are removed and new lines converted to the platform form before any
            // responder sees the message.
            message = message.Replace("\r", "");
            message = message.Replace("\n", Environment.NewLine);
            info.Message = message;
            // Handlers take precedence over the debugger; they receive the breakpoint, which may
            // be null, and an inspector for the scope.
            if (runtimeError != null)
            {
                //プラグインなど
                if (runtimeError(info.Message, breakPoint, new InspectorScope(rc)))
                {
                    breakResult = BreakResult.Continue;
                }
            }
            else if (IsDebugging)
            {
                // Extended debuggers receive the whole error information; plain ones receive the
                // message and number.
                IProduireDebugger mbr = debuggerHost.Client;
                if (mbr is IProduireDebuggerEx)
                {
                    breakResult = (mbr as IProduireDebuggerEx).Error(info);
                }
                else
                {
                    breakResult = mbr.Error(info.Message, info.Number);
                }
            }
            else
            {
                // Without a notifier service the result stays Stop. With one, the engine pauses
                // while the error is shown, and a true answer continues.
                IMessageNotifier ams = GetSerivce<IMessageNotifier>();
                if (ams != null)
                {
                    engineState = EngineState.Pause;
                    if (ams.ShowError(info.Message))
                    {
                        breakResult = BreakResult.Continue;
                    }
                }
            }

            // Stop marks the scope Higher, which try blocks detect, and then requests a stop.
            if (breakResult == BreakResult.Stop)
            {
                // Stopping marks the scope Higher so enclosing try statements can detect the
                // error, then calls Stop, which also notifies when the program had already ended.
                if (rc != null)
                {
                    rc.SetExecutionState(TokenPriority.Higher);
                }
                Stop();
            }
            else
            {
                // Continuing sets ErrorOneSkip instead of Running, so the state tells the runner
                // that an error was skipped.
                engineState = EngineState.ErrorOneSkip;
            }
            // Under a debugger, the client's status is refreshed whether the program stopped or
            // continues.
            if (IsDebugging)
            {
                debuggerHost.Client.UpdateStatus();
            }
        }

        /// <summary>
        /// Holds a type and constructor arguments so creation can be passed as the parameterless
        /// handler that InvokeOnUIThread expects.
        /// </summary>
        private sealed class InstanceFactory
        {
            public Type Type;
            public object[] Arguments;
            internal object Create() { return Activator.CreateInstance(this.Type, this.Arguments); }
        }
    }
}
