/*
 * Provides a generic wrapper holding one underlying object that is stored once and read through
 * two properties, and two IPName value types: one with a single name and one with an array of
 * names.
 */
namespace Torbetix
{
	//汎用ライブラリ
	//これに別のやつが依存するかもしれないから、他の依存パッケージを作らないこと。

	using System;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Xml.Serialization;

    //オブジェクトラッパー.継承したやつのフィールドにBaseObject変数を保つ。
    //コンバートするのに使う。
    [種類(ClassLoadMode.Public)]
    [非表示]
    public class ClassWarpper<T> : IProduireClass,IPDriverType
	{
		protected T baseObject;

		[設定項目]
		public T 元実体 { get { return baseObject; } }

		public T BaseObject { get { return baseObject; } }

		[非表示]
		public virtual void SetBaseObject(object baseObject)
		{
			// Once a non-null object is stored, later calls leave it unchanged; an argument that
			// isn't a T makes the cast throw InvalidCastException.
			if (this.baseObject != null) return;
			this.baseObject = (T)baseObject;
		}
	}


	//名前保持に名前クラスの配列使うと、ヒープアクセスが多くなるだけ。
	public struct PName : IPName
	{
		string Name;
		public PName(string name) { this.Name = name; }
		public bool Contains(string value) { return value == Name; }
		public int Length { get { return 1; } }
		public string Text { get { return Name; } }
		/// <summary>
		/// The index is ignored, so any index returns the single name, consistent with Length being
		/// 1.
		/// </summary>
		public string this[int index] { get { return Name; } }
		public override string ToString() { return Name; }
	}

	public struct PMultiName : IPName
	{
		string[] names;
		public PMultiName(params string[] names) { this.names = names; }
		/// <summary>
		/// Matching is exact and case-sensitive, so names {"a","b"} contains "b" but not "B".
		/// </summary>
		public bool Contains(string value) { return Array.IndexOf(names, value) == -1 ? false : true; }
		public int Length { get { return names.Length; } }
		public string Text { get { return names.Length == 0 ? "" : names[0]; } }
		public string[] Names { get { return names; } }
		public string this[int index] { get { return names[index]; } }
		public override string ToString() { return string.Join(",", names); }
	}
}
