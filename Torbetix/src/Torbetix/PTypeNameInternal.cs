/*
 * Turns a type-name phrase from a script into a new instance and returns it as the requested type
 * T. CreateObject picks a creation call on the ScopeBase by the phrase's shape. For plugin
 * objects, it registers disposable managed objects and binds the given variable name. It then
 * stores the value as the scope's result and returns the value itself, its managed object, or a
 * converted value, in that order of preference.
 */
using System;
using Torbetix.Ast;
using App.Invocation;

namespace Torbetix
{	
	/// <summary>
	/// 型名句を表現するクラス。
	/// </summary>
	public sealed class PTypeNameInternal :PTypeName
	{
		/// <summary>
		/// 基底となる<see cref="ScopeBase"/>オブジェクト。
		/// </summary>
		private readonly ScopeBase engine;

		/// <summary>
		/// 型名を表す構文要素。
		/// </summary>
		private readonly IPhrase phrase;

		internal PTypeNameInternal(ScopeBase engine,IPhrase phrase)
		{
			this.engine = engine;
			this.phrase = phrase;
		}

		/// <summary>
		/// 型にマップされた<see cref="IProduireValue"/>インターフェイスを実装するオブジェクトを作成します。
		/// </summary>
		/// <typeparam name="T">生成するオブジェクトの型。値型を指定した場合、<see cref="IProduireValue"/>を別の値型と変換します。</typeparam>
		/// <param name="名前">オブジェクトに紐付ける変数。</param>
		public override T CreateObject<T>(PVariableName 名前)
		{
			IProduireValue produire_value;

			// The parameter part can be a list of attribute initialisers, comma-separated
			// arguments, nothing, or any other single phrase, which is passed as a one-element
			// argument list.
			if (phrase is ParameteredTypePhrase)
			{
				var parametered = phrase as ParameteredTypePhrase;

				if (parametered.ParameterPhrase is 初期属性値列挙句)
				{
					produire_value = engine.CreateInstanceWithAttributes(parametered.ProduireType, false, parametered.ParameterPhrase as 初期属性値列挙句);
				}
				else if (parametered.ParameterPhrase is カンマ列挙句)
				{
					produire_value = engine.CreateInstanceWithArgs(parametered.ProduireType, false,(parametered.ParameterPhrase as カンマ列挙句).GetElements());
				}
				else if (parametered.ParameterPhrase == null)
				{
					produire_value = engine.CreateInstanceWithArgs(parametered.ProduireType, false,Array.Empty<IPhrase>());
				}
				else
				{
					produire_value = engine.CreateInstanceWithArgs(parametered.ProduireType, false,new IPhrase[] { parametered.ParameterPhrase });
				}
			}
			else if(phrase is AttributedTypeNamePhrase)
			{
				var attributed = phrase as AttributedTypeNamePhrase;
				produire_value = engine.CreateInstanceWithAttributes(attributed.ProduireType, false, attributed.Assigns);
			}
			else if (phrase is FunctionStyleBasePhrase)
			{
				var func = phrase as FunctionStyleBasePhrase;
				var ph = func.GetElements();

				// A function-style name creates an instance by the function name's text with its
				// elements as arguments; any other phrase shape is created with no arguments.
				produire_value = engine.CreateInstanceByName(func.FunctionName.Text,ph);
			}
			else
			{
				produire_value = engine.CreateInstanceOf(phrase, Array.Empty<IPhrase>());
			}
			
			if (produire_value == null)
			{
				// A failed creation returns default(T) before anything is registered, bound or
				// stored.
				return default(T);
			}

			object result = null;

			if (produire_value is IPObject)
			{
				var p_object = produire_value as IPObject;

				result = p_object.ManagedObject;

				// A managed object that implements IDisposable is registered with the scope
				// through RegisterDisposable.
				if (result is IDisposable)
				{
					engine.RegisterDisposable(result as IDisposable);
				}

				// A named plugin object gets the name on its managed object and in the scope's
				// bindings; any other value is written into the variable directly.
				if (名前 != null)
				{
					ScriptEngine.EngineEnvironment.SetName(result, 名前);
					engine.BindName(名前, p_object);
				}
			}
			else if (名前 != null)
			{
				名前.SetValue(produire_value);
			}

			engine.StoreResult(produire_value);

			// Example: with T as IProduireValue, the created value is returned as is; with T as
			// the managed class, the managed object is returned; with T as int, the value is
			// converted by PConverter.
			if (produire_value is T)
			{
				return (T)produire_value;
			}
			else
			{
				if (result is T)
				{
					return (T)result;
				}

				return PConverter.ConvertTo<T>(produire_value);
			}
		}

		/// <summary>
		/// 現在の<see cref="PTypeName"/>オブジェクトを表す文字列表現を取得します。
		/// </summary>
		/// <returns><see cref="PTypeName"/>オブジェクトを表す文字列表現。</returns>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// 型名句をソースコードの文字列として取得します。
		/// </summary>
		public override string Name
		{
			get
			{
				return phrase.ActualText;
			}
		}
	}
}
