/*
 * Wraps the live scope for the inspector. The scope field is left out of serialization, so a
 * deserialized copy holds no scope and both list methods return empty results.
 */
using System;
using System.Collections.Generic;
using Torbetix.Ast;
using App.Invocation;

namespace Torbetix;

/// <summary>
/// インスペクタで保存する現在のスコープです。
/// </summary>
[Serializable]
public class InspectorScope
{
	[NonSerialized]
	ScopeBase _scope;
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public InspectorScope()
	{
	}
	internal InspectorScope(ScopeBase scope)
	{
		_scope = scope;
	}

	public IEnumerable<PVariable> GetVariableList()
	{
		if (_scope == null) return new PVariable[0];

		var list = new List<PVariable>();
		// Variables are gathered into the list through the scope's CollectCallees.
		_scope.CollectCallees(list);
		return list;
	}

	/// <summary>
	/// 式を評価します
	/// </summary>
	/// <param name="expression"></param>
	/// <returns></returns>
	public string Eval(string expression)
	{
		// Parses and evaluates the text within the live scope and returns the result as a string.
		return _scope.ParseAndEvaluate<string>(expression);
	}
	/// <summary>
	/// 変数の値を参照します
	/// </summary>
	/// <param name="variable"></param>
	/// <returns></returns>
	public IProduireValue GetVariableValue(PVariable variable)
	{
		IProduireValue variableValue;
		// Records IsFixed, calls SetChanged(true) for the lookup, and then restores the recorded
		// value.
		var b = _scope.IsFixed();
		_scope.SetChanged(true);
		_scope.TryGetVariableValue(variable, out variableValue);
		_scope.SetChanged(b);
		return variableValue;
	}

	public List<InspectorCalleeInfo> GetCallStack()
	{
		var list = new List<InspectorCalleeInfo>();
		if (_scope != null)
		{
			_scope.CollectCallees(list);
		}
		return list;
	}

	public IStatement CurrentElement => _scope.currentStatement;
	public IProduireValue LastResultValue => _scope.CurrentValue();
}
