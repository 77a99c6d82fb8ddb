namespace Torbetix.Ast
{
	/// <summary>
	/// カンマ（コンマ）記号を表す字句クラス。
	/// </summary>
	public sealed class カンマ字句 : 一文字記号字句
	{
		internal カンマ字句( int index ) : base( index )
		{ }

		/// <summary>
		/// カンマ（、=0, ，=1, ,=2）を表すインデクサ。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				// Index outside 0–2 throws IndexOutOfRangeException.
				return "、，,"[index];
			}
		}

		/// <summary>
		/// カンマ字句の <see cref="PhraseType"/> を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.カンマ字句; }
		}
	}

	/// <summary>
	/// アンパサンド記号を表す字句クラス。
	/// </summary>
	public class アンパサンド字句 : 一文字記号字句
	{
		internal アンパサンド字句( int index ) : base( index )
		{ }

		/// <summary>
		/// アンパサンド字句の PhraseType を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.アンパサンド字句; }
		}

		/// <summary>
		/// アンパサンド（＆=0, ampersand=1）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "＆&"[index];
			}
		}
	}
}
