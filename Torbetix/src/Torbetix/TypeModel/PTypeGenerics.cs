/*
 * A plugin generic type closed over script element types. Its script name is built from the
 * argument names and the definition name, and it is marked temporary. The static helpers let
 * PNamespacePlugin.CreateGenericType find the definition and map each argument to a managed type.
 */
using System;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// ジェネリックのプラグイン型(スタック&lt;T&gt;など)を、要素の型で閉じた型情報。「整数のスタック」などを表します。
	/// </summary>
	public class PTypeGenerics : PTypePlugin
	{
		private readonly PType[] typeArguments;

		internal PTypeGenerics(Type managedType, PNamespacePlugin parent, PType[] typeArguments)
			: base(managedType, parent, true)
		{
			this.typeArguments = typeArguments;
			GetTypeConverter();
			string[] names = new string[typeArguments.Length];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = typeArguments[i] == null ? "" : typeArguments[i].Name;
			}
			// The backtick arity suffix is dropped. Example: Stack`1 over 整数 gives "整数のStack", and
			// two arguments A and B give "AとBのDictionary".
			string templateName = managedType.GetGenericTypeDefinition().Name;
			int index = templateName.IndexOf('`');
			if (index != -1)
			{
				templateName = templateName.Substring(0, index);
			}
			this.name = string.Join("と", names) + "の" + templateName;
		}

		/// <summary>
		/// 要素の型の一覧です。
		/// </summary>
		public PType[] TypeArguments => typeArguments;

		/// <summary>
		/// ジェネリック型定義です。
		/// </summary>
		public Type GenericsTemplate => ManagedType.GetGenericTypeDefinition();

		/// <summary>
		/// 閉じたジェネリック型は、名前では登録されない一時的な型です。
		/// </summary>
		public override bool IsTemporary => true;

		/// <summary>
		/// 要素の型に対応するマネージ型を返します。要素の型を問わないときは IProduireValue です。
		/// </summary>
		internal static Type GetArgumentType(PType typeArgument)
		{
			return typeArgument == null || PType.IsVariant(typeArgument) ? WKTypes.IProduireValue : typeArgument.ManagedType;
		}

		/// <summary>
		/// 型またはその基底型のうち、指定した数の型引数を持つジェネリック型の定義を返します。なければnullを返します。
		/// </summary>
		internal static Type GetGenericDefinition(Type type, int count)
		{
			// Returns the first level of the base chain with count generic arguments, either the
			// definition itself or the definition behind a closed type. Example: a class derived
			// from Stack<int>, with count 1, yields Stack<>.
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (t.IsGenericTypeDefinition && t.GetGenericArguments().Length == count)
					return t;
				if (t.IsGenericType && t.GetGenericArguments().Length == count)
					return t.GetGenericTypeDefinition();
			}
			return null;
		}
	}
}
