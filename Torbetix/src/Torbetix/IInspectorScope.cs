/*
 * Contract for inspecting a program under a debugger: the current statement, the last result,
 * evaluating an expression to text, the call stack, and listing and reading variables.
 */
using System.Collections.Generic;
using Torbetix.Ast;

#nullable enable
namespace Torbetix
{
    /// <summary>
    /// デバッグ中のソースコード環境のデータを取得したりコードを実行できるプロパティ群を定義します。
    /// </summary>
    public interface IInspectorScope
    {
        IStatement CurrentElement { get; }

        IInspectData? LastResultValue { get; }

        string Eval(string expression);

        List<InspectorCalleeInfo> GetCallStack();

        IEnumerable<PVariable> GetVariableList();

        IInspectData GetVariableValue(PVariable variable);
    }
}
