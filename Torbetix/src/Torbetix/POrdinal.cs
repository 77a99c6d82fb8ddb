/*
 * Represents an ordinal reference in a script as an index value plus a measure word, and turns it
 * into a value on demand. A plain POrdinal only forwards conversion to its index. POrdinalReceiver
 * adds the receiver that the ordinal applies to: ResolveValue resolves chained receivers first,
 * checks that the receiver's type accepts the measure word, fetches the element through that
 * type's ordinal property and caches it. Its ToManagedValue uses that path for runtime-bound
 * receivers, and otherwise formats a description or returns itself.
 */
using System;

namespace Torbetix
{
	/// <summary>
	/// 序数を表す<see cref="IProduireClass"/>を実装するクラス
	/// </summary>
	[種類(ClassLoadMode.Explicit)]
	[非表示]
	public class POrdinal:IProduireClass,IProduireValue,IPConvertable
	{
		/// <summary>
		/// 序数を表す評価オブジェクト。
		/// </summary>
		public readonly IProduireValue Indexer;

		/// <summary>
		/// 序数詞。
		/// </summary>
		public readonly string MeasureWord;

		/// <summary>
		/// <see cref="POrdinal"/>オブジェクトを作成します。
		/// </summary>
		/// <param name="indexer">序数を表す評価オブジェクト。</param>
		/// <param name="measureWord">序数詞。</param>
		public POrdinal(IProduireValue indexer,string measureWord)
		{
			Indexer = indexer;
			MeasureWord = measureWord;
		}

		/// <summary>
		/// 序数オブジェクトを指定された型にキャストして、序数を表す値を取得します。
		/// </summary>
		/// <typeparam name="T">変換する型。</typeparam>
		/// <returns>序数を表す値。</returns>
		public T GetIndex<T>()
		{
			// Conversion goes through PConverter; for example, GetIndex<int> yields the number
			// used for lookups, and GetIndex<string> yields its text for display.
			return PConverter.ConvertTo<T>(Indexer);
		}

		/// <summary>
		/// <see cref="POrdinal"/>オブジェクトを、指定された型に変換します。
		/// </summary>
		/// <param name="managedType">変換先の型。</param>
		/// <param name="result">変換した結果の値。</param>
		public virtual bool ToManagedValue(Type managedType, out object result)
		{
			return Indexer.ToManagedValue(managedType,out result);
		}

		public TypeModel.PType ProduireType
		{
			get
			{
				// The lookup uses the runtime type, so a POrdinalReceiver reports its own type,
				// not that of POrdinal.
				return TypeModel.PluginManager.GetProduireType(GetType());
			}
		}
	}

	/// <summary>
	/// <see cref="POrdinal"/>の派生クラスで、指定されたオブジェクトを序数で指定するインデクサを表現します。
	/// </summary>
	[非表示]
	public sealed class POrdinalReceiver:POrdinal
	{
		/// <summary>
		/// 序数を紐付けられたオブジェクト。
		/// </summary>
		public readonly IProduireValue Receiver;

		/// <summary>
		/// <see cref="POrdinalReceiver"/>オブジェクトを作成します。
		/// </summary>
		/// <param name="receiver">レシーバオブジェクト。</param>
		/// <param name="indexer">インデクサ。</param>
		/// <param name="measureWord">序数詞。</param>
		public POrdinalReceiver(IProduireValue receiver,IProduireValue indexer,string measureWord):base(indexer,measureWord)
		{
			Receiver = receiver;
		}
		/// <summary>
		/// cached is set only after a non-null receiver value resolves, so a null value is retried
		/// on every call and returns null.
		/// </summary>
		private object value_cache = null;
		private bool cached = false;

		/// <summary>
		/// レシーバから序数に対応する値を取得します。
		/// </summary>
		/// <returns>取得した値。</returns>
		[除外]
		internal object ResolveValue()
		{
			if(!cached)
			{
				IProduireValue value;

				// A receiver that is itself an ordinal is resolved first. A result that is not an
				// IProduireValue becomes null, and the call then returns null without caching.
				if (Receiver is POrdinalReceiver)
				{
					value = ((Receiver as POrdinalReceiver)).ResolveValue() as IProduireValue;
				}
				else
				{
					value = Receiver;
				}

				if (value != null)
				{
					// Both checks throw ProduireException naming the type before any element is
					// fetched.
					if (!value.ProduireType.HasRuntimeBoundBase())
					{
						throw new ProduireException(value.ProduireType.Name + "には序数詞が指定できません。");
					}

					if (!value.ProduireType.IsMemberNameInBase(MeasureWord))
					{
						throw new ProduireException(value.ProduireType.Name + "には" + MeasureWord + "という序数詞が指定できません。");
					}

					value_cache = InvokeOrdinal(value, value.ProduireType, this.GetIndex<int>(), MeasureWord);
					
					cached = true;
				}
			}
			

			return value_cache;
		}

		/// <summary>
		/// 序数オブジェクトを指定された型に変換します。
		/// </summary>
		/// <param name="managedType">変換先の型。</param>
		/// <param name="result">変換した結果の値。</param>
		[除外]
		public override bool ToManagedValue(Type managedType, out object result)
		{
			// The test is made on Receiver's own type, not on the resolved value's type.
			if (Receiver.ProduireType.HasRuntimeBoundBase())
			{
				result = ResolveValue();

				if (result is IProduireValue)
				{
					result = PConverter.ConvertTo(result as IProduireValue, managedType);
				}
			}
			else
			{
				if(managedType == WKTypes.String)
				{
					string type_name = "";

					if (Receiver != null)
					{
						type_name = PConverter.ToString(Receiver);
					}

					// Example: receiver text 表, index 3 and measure word 行 give "表の3行目".
					result = string.Format("{0}の{1}{2}目", type_name, this.GetIndex<string>(), this.MeasureWord);
				}
				else
				{
					// Any other target type gets this ordinal back unconverted; the method reports
					// success in every branch.
					result = this;
				}
			}

			return true;
		}

		/// <summary>
		/// 序数オブジェクトから値を取得します。
		/// </summary>
		/// <param name="self">取得元オブジェクト。</param>
		/// <param name="type">取得元型。</param>
		/// <param name="index">インデックス。</param>
		/// <param name="word">序数詞。</param>
		/// <returns>取得した値。</returns>
		internal static object InvokeOrdinal(IProduireValue self,TypeModel.PType type, int index, string word)
		{
			var indexer = type.GetOrdinalProperty(word);
			
			// For a type marked AsUIThread whose value is a control, the lookup is passed through
			// InvokeUI; otherwise it runs on the calling thread.
			if(type.AsUIThread && ScriptEngine.EngineEnvironment.IsControl(self))
			{
				return ScriptEngine.EngineEnvironment.InvokeUI(self, () => indexer.GetOrdinalValue(self, index, word));
			}

			return indexer.GetOrdinalValue(self, index, word);
		}
	}
}
