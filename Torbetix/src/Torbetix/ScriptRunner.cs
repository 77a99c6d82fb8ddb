/*
 * Steps through statements one at a time, using a current StatementPointer and a stack of
 * suspended ones. Start or Push makes a new list current and parks the previous one. ExecuteNext
 * runs one statement from the current list, and AdvancePointer pops back to outer lists when the
 * current one is used up. When a list ends, EndPointer lets a frame that is an IScopeRunner either
 * begin another pass, which takes the ended pointer's place, or close. After each statement, the
 * engine state decides whether stepping continues, pauses for the debugger or stops.
 */
using System.Collections.Generic;
using App.Invocation;


namespace Torbetix
{
    public class ScriptRunner
    {
        private ScriptEngine engine;
        private Stack<StatementPointer> pointerStack = [];
        /// <summary>
        /// Null until the first Push. It is never on pointerStack while it is current.
        /// </summary>
        private StatementPointer currentPointer;
        /// <summary>
        /// The frame's currentStatement from before ExecuteNext ran, restored once the list runs
        /// out.
        /// </summary>
        private Ast.IStatement savedStatement;

        private DebuggerHostService debugService;

        public ScriptRunner(ScriptEngine engine)
        {
            this.engine = engine;
            this.debugService = engine.GetSerivce<DebuggerHostService>();
        }

        internal void Start(ScopeBase scope, Ast.StatementCollection statements)
        {
            this.Push(new StatementPointer(scope, statements));
        }

        public void Push(StatementPointer pointer)
        {
            // A null current pointer is not stacked, so the first Push leaves the stack empty.
            if (this.currentPointer is not null)
            {
                this.pointerStack.Push(this.currentPointer);
            }
            this.currentPointer = pointer;
        }

        internal bool AdvancePointer()
        {
            // Loops because a popped pointer may itself be finished, or may be finished by the
            // propagation below. Once the stack is empty, Terminate notifies the engine and false
            // is returned.
            while (this.currentPointer == null || this.currentPointer.IsEnd)
            {
                if (this.pointerStack.Count == 0)
                {
                    this.Terminate();
                    return false;
                }
                this.currentPointer = this.pointerStack.Pop();
                // 内側から抜ける・続ける・返すが伝わった並びは、残りを飛ばして終えます。
                if (this.currentPointer.Frame.ExecutionState() != default) this.currentPointer.End();
                if (this.currentPointer.IsEnd) this.EndPointer();
            }
            return true;
        }

        /// <summary>
        /// 終わった並びの有効範囲を進めます。繰り返しは次の回を始めて終わった並びと入れ替え、
        /// それ以外は閉じて状態を外側へ伝えます。
        /// </summary>
        private void EndPointer()
        {
            StatementPointer ended = this.currentPointer;
            if (ended.Frame is IScopeRunner runner)
            {
                runner.Step();
                // When Step has made another pointer current, the ended one is popped off the
                // stack, where Push placed it, so it is never resumed.
                if (this.currentPointer != ended)
                {
                    this.pointerStack.Pop();
                    return;
                }
                // Reached only when Step began no new pass.
                runner.Close();
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the expression reads as (current pointer present
        /// and not at its end) or (anything stacked).
        /// </summary>
        public bool HasNext => this.currentPointer is not null && !this.currentPointer.IsEnd || this.pointerStack.Count > 0;

        internal void SetRunning()
        {
            var currentScope = this.currentPointer.Frame;
            // Stop is sticky: a stopped engine is never switched back to Running here.
            if (this.engine.engineState != EngineState.Stop)
            {
                this.engine.engineState = EngineState.Running;
            }
        }

        internal bool ExecuteNext()
        {
            bool flag = false;
            if (this.currentPointer == null || this.currentPointer.IsEnd)
            {
                if (!this.AdvancePointer())
                {
                    return false;
                }
            }
            var scope = this.currentPointer.Frame;
            this.savedStatement = scope.currentStatement;
            Ast.IStatement n = null;
            // Takes the statement at the pointer and advances past it, repeating while that
            // statement is whitespace or a newline and more remain. For [blank, blank, A], A runs.
            // For [blank] alone, the blank statement itself is passed on.
            do
            {
                n = this.currentPointer.Statement;
            } while (this.currentPointer.MoveNext() && Ast.PPhrase.IsWhiteSpaceNewLine(n));

            // The statement may Push a nested list, so afterwards currentPointer can belong to
            // another frame. That is why the check below compares Frame with scope.
            scope.ExecuteStatement(n, this);

            switch (this.engine.EngineStatus)
            {
                case EngineState.Running:
                    // While running, a non-default execution state ends this list early.
                    if (scope.ExecutionState() != default)
                    {
                        flag = true;
                    }
                    break;
                case EngineState.Pause:
                    if (this.debugService is not null && !this.currentPointer.IsEnd)
                    {
                        // Reports the statement the pointer now sits on, that is the next one to
                        // run, to the debugger; past the list's end there is none to report.
                        this.debugService.OnStatement(scope, this.currentPointer.Statement);
                    }

                    break;
                // Clears the skip state so stepping carries on with the next statement.
                case EngineState.ErrorOneSkip:
                    this.engine.engineState = EngineState.Running;
                    break;
                // Any other engine state, such as a stop, ends stepping.
                default:
                    flag = true;
                    break;
            }

            if (flag)
            {
                // The list is cut short and closed only while still Running and still on the same
                // frame. In other states the pointer is left untouched and false is returned.
                if (this.engine.EngineStatus == EngineState.Running && this.currentPointer.Frame == scope)
                {
                    this.currentPointer.End();
                    this.EndPointer();
                }
                return false;
            }
            // This list has just been used up: the ended frame is advanced or closed, and its
            // currentStatement is put back.
            if (this.currentPointer.IsEnd)
            {
                this.EndPointer();
                scope.currentStatement = this.savedStatement;
                return false;
            }
            return true;
        }

        internal void Terminate()
        {
            this.engine.NotifyStopped();
        }
    }

    public class StatementPointer
    {
        internal ScopeBase Frame;
        internal Ast.StatementCollection Statements;
        private int position;

        internal StatementPointer(ScopeBase scope, Ast.StatementCollection statements)
        {
            this.Frame = scope;
            this.Statements = statements;
        }

        /// <summary>
        /// Valid only while not IsEnd; at the end this would index one past the last statement.
        /// </summary>
        public Ast.IStatement Statement => this.Statements[this.position];

        /// <summary>
        /// position runs from 0 to Count, so an empty collection is at its end from the start.
        /// </summary>
        public bool IsEnd => this.position == this.Statements.Count;

        internal void End()
        {
            // Jumps straight to Count, so the rest of the list is skipped.
            this.position = this.Statements.Count;
        }

        internal bool MoveNext()
        {
            // Advances even when it returns false, so after the last statement position equals
            // Count and IsEnd holds.
            this.position++;
            return this.position < this.Statements.Count;
        }
    }
}
