/*
 * Runs Produire code interactively against the engine's global scope. Begin first runs the entry
 * statements of the primary file. Each later Execute or Evaluate call works on a fresh executor
 * from the same root construct, so variables set by one line stay visible to the next. Execute
 * parses through a ScriptParser kept across calls and drives a ScriptRunner until it has no
 * pending statements.
 */
using Bindings;
using Torbetix.Ast;

namespace Torbetix
{
    /// <summary>
    /// プログラムを対話的に実行します。一行ずつ、同じスコープに対して文を実行したり式を評価したりできます。
    /// </summary>
    public class PInteractive
    {
        private readonly ScriptEngine engine;
        /// <summary>
        /// Created on the first Execute call and reused for every later line.
        /// </summary>
        private ScriptParser parser;

        internal PInteractive(ScriptEngine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// 対話に使うスコープを返します。
        /// </summary>
        public IScope Scope
        {
            get { return engine.GlobalScope; }
        }

        /// <summary>
        /// 最初のプロデルファイルに書かれた文を実行します。
        /// </summary>
        public void Begin()
        {
            // Pulls statements one at a time from the runner until it reports nothing left, so
            // nested blocks queued by the entry code also run before Begin returns.
            ConstructScope2 scope = engine.rootConstruct.GetExecutor();
            ScriptRunner runner = new ScriptRunner(engine);
            runner.Start(scope, engine.PrimaryProduireFile.Global.EntryCode.Statements);
            while (runner.HasNext)
            {
                runner.ExecuteNext();
            }
        }

        /// <summary>
        /// 一行の文を実行し、最後に評価した値を返します。
        /// </summary>
        /// <param name="line">実行する文</param>
        public IProduireValue Execute(string line)
        {
            ConstructScope2 scope = engine.rootConstruct.GetExecutor();
            if (parser == null)
                parser = new ScriptParser();
            IStatement statement = parser.ParseStatementText(line, scope);
            ScriptRunner runner = new ScriptRunner(engine);
            // 文の中で積まれた文の並び（繰り返しなど）も終わるまで実行します。
            if (scope.ExecuteStatement(statement, runner))
            {
                while (runner.HasNext)
                {
                    runner.ExecuteNext();
                }
            }
            // 見逃したエラーはその行限りです。実行器が文を終えるときと同じく元に戻します。
            if (engine.EngineStatus == EngineState.ErrorOneSkip)
                engine.engineState = EngineState.Running;
            // The value is read from the scope after running, so a line whose statement did not
            // run still yields whatever the scope reports as its current value.
            return scope.CurrentValue();
        }

        /// <summary>
        /// 式を評価して、結果を文字列で返します。
        /// </summary>
        /// <param name="expression">評価する式</param>
        public string Evaluate(string expression)
        {
            // Skips the parser field and the runner. The expression is parsed and evaluated in one
            // call on a fresh executor, and the result is converted to a string.
            return engine.rootConstruct.GetExecutor().ParseAndEvaluate<string>(expression);
        }
    }
}
