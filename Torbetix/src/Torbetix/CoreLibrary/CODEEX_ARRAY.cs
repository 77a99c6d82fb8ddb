/*
 * Global script verbs for creating objects: creation by name from a type name, array creation from
 * either a function-style phrase or an element type name, a plain empty array, and cloning through
 * ICloneable.
 */
using Parsing;
using App.Invocation;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類("基本文法", DocUrl = "/core/core.htm")]
	public class 基本文法 : IProduireGlobalClass
	{
		[動詞("作る"), 部品生成, 特殊手順(SpecialMethods.Create)]
		internal IProduireValue CreateNamed([という][省略] PVariableName 名前, [を] PTypeName 種類名)
		{
			return 種類名.CreateObject<IProduireValue>(名前);
		}


		/// <summary>
		/// Same as CreateNamed but phrased with the として particle, so both phrasings reach one
		/// creation path.
		/// </summary>
		[動詞("作る"), 部品生成, 特殊手順(SpecialMethods.Create)]
		public IProduireValue 作る2([として] PVariableName 名前, [を] PTypeName 種類名)
		{
			return CreateNamed(名前, 種類名);
		}

		[手順名("配列を", "作る")]
		internal IProduireValue CreateArray([助詞("型の")] Torbetix.Ast.IPhrase 種類名, ScopeBase context)
		{
			IProduireValue result;

			// A phrase like Name(a, b) is created by that name with its elements as arguments; any
			// other phrase is read as an element type name for a flexible array.
			if (種類名 is Torbetix.Ast.MathFunctionStylePhrase)
			{
				var pName = 種類名 as Torbetix.Ast.MathFunctionStylePhrase;

				var args = pName.GetElements();

				result = context.CreateInstanceByName(pName.FunctionName.ActualText, args);
			}
			else
			{
				var base_ = context.References().GetProduireType(種類名.ActualText);

				var model = Torbetix.TypeModel.PTypeArray.GetInstance(base_, Torbetix.TypeModel.PTypeArray.ArrayKind.Flex);
				result = context.CreateInstanceWithArgs(model, false);
			}

			// A non-null result is stored in the calling scope as well as returned.
			if (result != null)
			{
				context.StoreResult(result);
			}

			return result;
		}

		[手順名("配列を", "作る")]
		public IProduireValue 配列を作る()
		{
			return new 配列();
		}

		[手順名("クローンを", "作る")]
		public object クローンを作る([から] System.ICloneable 対象)
		{
			return 対象.Clone();
		}
	}
}
