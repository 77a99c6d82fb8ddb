/*
 * Drives one loop statement as a scope that owns the loop's inner variables. A runner calls Step
 * repeatedly until it returns false. Each Step first reads the state left by the previous pass
 * through GetCurrentValue, then advances a counter, enumerator or condition, tests for the end and
 * starts the body with exec. Items, LoopVariable, LoopTarget, StepSize and the indexes are read by
 * Step, so they have to be set before the first call.
 */
using System.Collections.Generic;
using Torbetix;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using App.Invocation;
using Parsing;

namespace Bindings
{
    #region 繰り返し変数
    /// <summary>
    /// 繰り返し文の変数管理スコープロジック
    /// </summary>
    internal sealed class LoopScope : ForwardingScope, IScopeRunner
    {
        #region 繰り返し文列挙用プロパティ
        /// <summary>
        /// 指定した要素を順に繰り返すための列挙対象。
        /// </summary>
        internal IEnumerable<IProduireValue> Items;
        /// <summary>
        /// Each assigns every element to this variable. The counted and While/Until forms read and
        /// step their counter through it.
        /// </summary>
        internal PVariable LoopVariable;
        /// <summary>
        /// When LoopVariable is null, the counter is read from this phrase by ordinal evaluation.
        /// It is always written back through AssignValue.
        /// </summary>
        internal IPhrase LoopTarget;
        /// <summary>
        /// 指定した回数などの変数に足す数値
        /// </summary>
        /// <remarks>減らす場合はマイナスの値を指定する</remarks>
        internal int StepSize;
        internal long StartIndex, EndIndex, CurrentIndex;

        /// <summary>
        /// Null until the first Each step, so a null value also marks the first pass.
        /// </summary>
        private IEnumerator<IProduireValue> enumCashHost;

        /// <summary>
        /// 最初の回を始めたあとは true。以後の Step は前の回が終わってから呼ばれます。
        /// </summary>
        private bool started;
        #endregion

        #region Private properties
        private ScriptRunner exec;
        private 繰り返し文 loop;
        #endregion

        internal LoopScope(ScriptEngine EngineController, ScopeBase parentScope, VariableList VarList,
            ScriptRunner exctr, 繰り返し文 l)
            : base(EngineController, parentScope, VarList)
        {
            // The body runs with this scope, so a break, continue or return inside it sets this
            // scope's executionState.
            this.exec = exctr;
            this.loop = l;
        }

        /// <summary>
        /// 継続状態を更新し、その際に必要な伝播を行って、
        /// 繰り返しを抜ける必要があるかどうかを知らせます。
        /// </summary>
        /// <returns>繰り返しを抜ける必要があるとき true を返す。</returns>
        public bool GetCurrentValue()
        {
            // 中間で次へ処理が発生していたら実行中に戻す
            if (executionState == TokenPriority.Medium)
                SetExecutionState(TokenPriority.Lowest);
            else
            {
                // Low (break) ends the loop without being passed on. High (return) hands the
                // result outward. Any other non-Lowest state is copied to the parent.
                if (executionState != TokenPriority.Lowest)
                {
                    // 手順から返って来た場合は外側へ結果を伝える
                    if (executionState == TokenPriority.High)
                        PropagateResult(parentScope);

                    // 抜け出す場合以外の状態は外側へ伝播する
                    else if (executionState != TokenPriority.Low)
                        parentScope.SetExecutionState(executionState);

                    // True means the loop stops; false means the next pass may run.
                    return true;
                }
                // Stops the loop as well when the engine has left the running state.
                if (Engine.engineState != EngineState.Running)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 二回目からは、前の回が終わってから固定された変数を増分だけ増やし、状態を調べます。
        /// </summary>
        /// <returns>繰り返しを終えるとき trueを返す。</returns>
        private bool StepFixedCounter()
        {
            IProduireValue value;
            if (this.started)
            {
                // The counter moves only when the variable is found. For example, a value of 1
                // with StepSize 2 becomes 3.
                if (loop.IsCounterFixed && this.TryGetVariableValue(LoopVariable, out value))
                {
                    // 変数の値を増分だけ増やす
                    var innerValue = (数値)value;
                    innerValue = innerValue.Add(this.StepSize);
                    this.AssignTypedVariable(LoopVariable, innerValue);
                }

                if (GetCurrentValue()) return true;
            }
            this.started = true;
            return false;
        }

        /// <summary>
        /// 繰り返し文の手順内容を実行します。
        /// </summary>
        /// <returns>繰り返しを継続するとき trueを返す。</returns>
        public bool Step()
        {
            IProduireValue value;
            bool until;
            bool condition;

            // Returns false once the loop is finished or was exited early.
            switch (loop.ForLoopType)
            {
                case 繰り返し文.ForTypes.Count:
                case 繰り返し文.ForTypes.ToNumber:
                    // 二回目からは、前の回が終わってから状態を調べ、変数を増減します。
                    if (this.started)
                    {
                        // The previous pass's state is checked before the counter moves, so a
                        // break leaves the counter at the value of its last pass.
                        if (this.GetCurrentValue()) return false;

                        // 変数指定時だけ変数の増減数を調べる
                        if (loop.IsCounterFixed && LoopTarget != null)
                        {
                            IProduireValue val;
                            bool found;
                            if (LoopVariable != null)
                                found = this.TryGetVariableValue(LoopVariable, out val);
                            else
                                found = this.TryEvaluateOrdinal(LoopTarget, out val);

                            // When the counter can't be read, Step returns true without running
                            // the body.
                            if (!found)
                                break;

                            // A value that is not numeric leaves CurrentIndex unchanged.
                            if (val is 数値)
                            {
                                // 取得した値に処理用数値を加算した値を再格納する
                                数値 v = (数値)val;
                                v = v.Add(this.StepSize);
                                this.AssignValue(LoopTarget, v);
                                // CurrentIndex follows the variable, so a change made by the body
                                // counts in the end check. For example, if the body sets it to 4,
                                // with step 1 the check sees 5.
                                CurrentIndex = v.ToLong();
                            }
                        }
                        // 単純に繰り返す回数を加減する場合は、こっち。
                        else
                            CurrentIndex += StepSize;
                    }
                    this.started = true;
                    if (loop.ForLoopType == 繰り返し文.ForTypes.ToNumber)
                    {
                        // ToNumber includes the end value: start 1, end 3, step 1 runs 1, 2, 3.
                        // Count excludes it: 0 to 3 runs 0, 1, 2.
                        if (StepSize > 0 && this.CurrentIndex > this.EndIndex)
                            return false;

                        // With a negative step, ToNumber from 0 to -2 runs 0, -1 and -2. With
                        // StepSize 0 neither check fires, so the count never ends the loop.
                        if (StepSize < 0 && this.CurrentIndex < this.EndIndex)
                            return false;
                    }
                    else
                    {
                        // With a negative step, Count from 3 to 0 runs 3, 2 and 1.
                        if (StepSize > 0 && this.CurrentIndex >= this.EndIndex)
                            return false;

                        if (StepSize < 0 && this.CurrentIndex <= this.EndIndex)
                            return false;
                    }

                    // 実行
                    exec.Start(this, loop.Statements);
                    break;
                case 繰り返し文.ForTypes.Each:
                    // 列挙子は最初の回に作り、回ごとに次の要素へ進めます。
                    if (this.enumCashHost == null) this.enumCashHost = Items.GetEnumerator();
                    else if (GetCurrentValue()) return false;
                    // An empty sequence fails on the first MoveNext, so the body never runs.
                    if (!this.enumCashHost.MoveNext()) return false;
                    value = enumCashHost.Current;

                    // コピー：キャッシュの値が変数に入る
                    this.AssignTypedVariable(LoopVariable, value);

                    exec.Start(this, loop.Statements);
                    break;
                case 繰り返し文.ForTypes.While:
                case 繰り返し文.ForTypes.Until:
                    until = loop.ForLoopType == 繰り返し文.ForTypes.Until;

                    // The counter is stepped after each pass, before the exit check, so it
                    // advances even on a pass that ends with break or return.
                    if (this.StepFixedCounter()) return false;
                    // While runs while the condition is true, Until while it is false; a condition
                    // that can't be read as a bool leaves the loop running without running the
                    // body.
                    if (this.TryGetBool(loop.Condition, out condition))
                    {
                        if (condition != until)
                        {
                            exec.Start(this, loop.Statements);
                        }
                        else
                            return false;
                    }
                    break;
                case 繰り返し文.ForTypes.Infinity:
                    // Without a condition, the loop ends only through a state the body sets or the
                    // engine leaving the running state.
                    if (this.StepFixedCounter()) return false;
                    exec.Start(this, loop.Statements);
                    break;
                // An unknown loop type returns true without running anything.
                default:
                    break;
            }

            // True asks the runner to call Step again.
            return true;
        }

        public void Close()
        {

        }

    }
    #endregion

}
