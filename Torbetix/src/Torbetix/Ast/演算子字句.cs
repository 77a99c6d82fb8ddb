using System;
using Bindings;
using Torbetix;

namespace Torbetix.Ast
{
	/// <summary>
	/// バツを表す字句クラス。
	/// </summary>
	public class バツ字句 : 演算子字句, IMultiDivideRemainOperator, IMultiDivideOperator
	{
		internal バツ字句( int index ) : base( index )
		{ }

        /// <summary>
        /// This returns the Boolean type although the token is a multiplication-like operator;
        /// callers of GetPType depend on it.
        /// </summary>
        public override Torbetix.TypeModel.PType GetPType() => Torbetix.TypeModel.PluginManager.ConvertType( WKTypes.Boolean );

        /// <summary>
        /// バツ記号を表す索引子。
        /// </summary>
        public override char this[int index]
		{
			// Only index 0 is valid, unlike 乗算演算子 where × is index 2.
			get{ return "×"[index]; }
		}

		/// <summary>
		/// 字句の PhraseType を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.バツ字句; }
		}
	}
}

namespace Fragments
{
	/// <summary>
	/// 点記号（ピリオド）を表す字句クラス。
	/// </summary>
	internal class PeriodToken : Torbetix.一文字記号字句
	{
		internal PeriodToken( int idx ) : base( idx )
		{ }

		/// <summary>
		/// 点記号を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return ".．"[index];
			}
		}

		/// <summary>
		/// 字句の分類識別子。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.ピリオド字句; }
		}
	}
}

namespace Torbetix.Ast
{
	/// <summary>
	/// 句点を表す字句。
	/// </summary>
	public class 句点字句 : 一文字記号字句
	{
		internal 句点字句( int index ) : base( index )
		{ }

		/// <summary>
		/// 句点を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get{ return "。"[index]; }
		}

		/// <summary>
		/// 句点字句の PhraseType を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.句点字句; }
		}
	}
}

namespace Fragments
{
	/// <summary>
	/// アットマーク記号を表す字句クラス。
	/// </summary>
	internal class AtToken : Torbetix.一文字記号字句
	{
		internal AtToken( int idx ) : base( idx )
		{ }

		/// <summary>
		/// アットマーク記号を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "＠@"[index];
			}
		}

		/// <summary>
		/// 字句の分類識別子。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.アット字句; }
		}
	}
}

namespace Torbetix.Ast
{
	/// <summary>
	/// 演算子字句の基本クラス。
	/// </summary>
	public abstract class 演算子字句 : 一文字記号字句, IOperator
	{
		protected 演算子字句( int index ) : base( index )
		{ }
	}

    /// <summary>
	/// 加減演算子の基本クラス。
	/// </summary>
	public abstract class 加減演算子字句 : 演算子字句, AccessMarker
    {
        protected 加減演算子字句( int index ) : base( index ) { }
    }


	/// <summary>
	/// 加算演算子を表す字句クラス。
	/// </summary>
	public class 加算演算子 : 加減演算子字句
	{
		internal 加算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 加算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.加算演算子; }
		}

		/// <summary>
		/// 加算記号（＋=0, plus sign=1）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "＋+"[index];
			}
		}
	}

	/// <summary>
	/// 減算演算子を表す字句クラス。
	/// </summary>
	public class 減算演算子 : 加減演算子字句
	{
		internal 減算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 減算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.減算演算子; }
		}

		/// <summary>
		/// 減算記号（－=0, -=1, −=2, –=3, —=4）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				// Indices 0–4 cover full-width, ASCII and three Unicode dash forms; the parser's
				// index must match this order.
				return "－-−–—"[index];
			}
		}
	}

	/// <summary>
	/// 乗算演算子を表す字句クラス。
	/// </summary>
	public class 乗算演算子 : 演算子字句, IMultiDivideRemainOperator, IMultiDivideOperator
	{
		internal 乗算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 乗算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.乗算演算子; }
		}

		/// <summary>
		/// 乗算記号（＊=0, アスタリスク(*)=1, multiplication_X(×)=2）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "＊*×"[index];
			}
		}
	}

	/// <summary>
	/// 除算演算子を表す字句クラス。
	/// </summary>
	public class 除算演算子 : 演算子字句, IMultiDivideRemainOperator, IMultiDivideOperator
	{
		internal 除算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 除算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.除算演算子; }
		}

		/// <summary>
		/// 除算記号（／=0, スラッシュ(/)=1, ÷=2）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "／/÷"[index];
			}
		}
	}

	/// <summary>
	/// 除余算演算子を表す字句クラス。
	/// </summary>
	public class 除余算演算子 : 演算子字句, IMultiDivideRemainOperator, IMultiDivideOperator
	{
		internal 除余算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 除余算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.除余算演算子; }
		}

		/// <summary>
		/// 除余算記号（￥=0, バックスラッシュ(\)=1）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				// Full-width yen at 0, ASCII backslash at 1.
				return "￥\\"[index];
			}
		}
	}

	/// <summary>
	/// 冪乗算演算子を表す字句クラス。
	/// </summary>
	public class 冪乗算演算子 : 演算子字句, IRemainPowerOperator
	{
		internal 冪乗算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 冪乗算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.冪乗算演算子; }
		}

		/// <summary>
		/// 冪乗記号（＾=0, ^=1）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "＾^"[index];
			}
		}
	}

	/// <summary>
	/// 剰余算演算子を表す字句クラス。
	/// </summary>
	public class 剰余算演算子 : 演算子字句, IRemainPowerOperator, IMultiDivideRemainOperator, IMultiDivideOperator
	{
		/// <summary>
		/// Listed under both the remainder/power and the multiply/divide operator groups, so it
		/// matches either set of rules.
		/// </summary>
		internal 剰余算演算子( int index ) : base( index )
		{ }

		/// <summary>
		/// 剰余算演算子の PhraseType。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.剰余算演算子; }
		}

		/// <summary>
		/// 剰余算記号（％=0, パーセント(%)=1）を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "％%"[index];
			}
		}
	}

	/// <summary>
	/// 否定論理演算子字句。
	/// </summary>
	public class 否定論理演算子 : 演算子字句
	{
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.否定論理演算子; }
		}
		public override char this[int index]
		{
			get { return "￢"[index]; }
		}

		internal 否定論理演算子( int index ) : base( index )
		{ }
	}

	/// <summary>
	/// 論理積演算子字句。
	/// </summary>
	public class 論理積演算子 : 演算子字句
	{
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.論理積演算子; }
		}
		public override char this[int index]
		{
			get { return "∧"[index]; }
		}

		internal 論理積演算子( int index ) : base( index )
		{ }
	}

	/// <summary>
	/// 論理和演算子字句。
	/// </summary>
	public class 論理和演算子 : 演算子字句
	{
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.論理和演算子; }
		}
		public override char this[int index]
		{
			// Two forms accepted: index 0 and index 1.
			get { return "∨∥"[index]; }
		}

		internal 論理和演算子( int index ) : base( index )
		{ }
	}

	/// <summary>
	/// 排他的論理和演算子字句。
	/// </summary>
	public class 排他的論理和演算子 : 演算子字句
	{
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.排他的論理和演算子; }
		}
		public override char this[int index]
		{
			// Two forms accepted: index 0 and index 1.
			get { return "⊕⊻"[index]; }
		}

		internal 排他的論理和演算子( int index ) : base( index )
		{ }
	}

	public abstract class シフト演算子字句 : 演算子字句
	{
		internal シフト演算子字句( int index ) : base( index )
		{ }
	}

}
