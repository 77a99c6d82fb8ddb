/*
 * Defines single-character symbol tokens for the lexer. Each class keeps its accepted spellings in
 * one string literal, and its indexer returns the character at a given index, so where two forms
 * exist, index 0 is the full-width form and 1 the ASCII form. PhraseType gives the category the
 * parser matches on. ArrowToken also turns its index into a LookupMode.
 */
using Bindings;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace Fragments
{
	/// <summary>
	/// 番号記号（シャープ）を表す字句クラス。
	/// </summary>
	internal class SharpToken : Torbetix.一文字記号字句, AccessMarker
	{
		internal SharpToken( int idx ) : base( idx )
		{ }

		/// <summary>
		/// 番号記号を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
                // Index 0 yields '＃' and 1 yields '#'; any other index throws from the string
                // indexer.
                return "＃#"[index];
			}
		}

		/// <summary>
		/// 字句の分類識別子。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.シャープ字句; }
		}
	}

	/// <summary>
	/// 波記号（波線）を表す字句クラス。
	/// </summary>
	internal class TildeToken : Torbetix.一文字記号字句, AccessMarker
	{
		internal TildeToken( int idx ) : base( idx )
		{ }

		/// <summary>
		/// 波記号を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				// Same layout as the sharp token: 0 is '～', 1 is '~'.
				return "～~"[index];
			}
		}

		/// <summary>
		/// 字句の分類識別子。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.波字句; }
		}
	}

	/// <summary>
	/// コロン記号を表す字句クラス。
	/// </summary>
	internal class ColonToken : Torbetix.一文字記号字句
	{
		internal ColonToken( int idx ) : base( idx )
		{ }
		/// <summary>
		/// コロン記号を表す索引子。
		/// </summary>
		public override char this[int index]
		{
			get
			{
				return "：:"[index];
			}
		}

		/// <summary>
		/// 字句の分類識別子。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.コロン字句; }
		}
	}

	/// <summary>
	/// Reference-mark token; its spelling string has a single character, so only index 0 is valid.
	/// </summary>
	internal class ReferenceMarkToken : Torbetix.一文字記号字句
	{
		internal ReferenceMarkToken(int idx) : base(idx)
		{ }

		public override char this[int index]
		{
			get
			{
				return "※"[index];
			}
		}

		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.米印字句; }
		}
	}

	/// <summary>
	/// 中点を表す字句クラス。
	/// </summary>
	internal class MiddleDotToken : Torbetix.一文字記号字句
	{
		internal MiddleDotToken( int idx ) : base( idx )
		{ }

		public override char this[int index]
		{
			get
			{
				return "・"[index];
			}
		}

		/// <summary>
		/// 字句の分類識別子。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.ドット字句; }
		}
	}

	/// <summary>
	/// Exclamation token: index 0 is '！', 1 is '!'.
	/// </summary>
	internal class ExclamationToken : Torbetix.一文字記号字句
	{
		internal ExclamationToken(int idx) : base(idx)
		{ }

		public override char this[int index]
		{
			get
			{
				return "！!"[index];
			}
		}

		/// <summary>
		/// 字句の PhraseType を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.感嘆符字句; }
		}
	}

	/// <summary>
	/// 矢印字句。
	/// </summary>
	internal sealed class ArrowToken : Torbetix.一文字記号字句
	{
		internal ArrowToken( int idx ) : base( idx )
		{ }

		/// <summary>
		/// 字句の矢印の向きを取得する。
		/// </summary>
		public LookupMode GetDirection()
		{
			// The switch follows the order of the arrow string below: 0 '←' is Exact, 1 '↑'
			// Partial, 2 '→' Prefix and 3 '↓' Suffix; any other index falls back to Exact.
			switch ( this.index )
			{
				case 0:
					return LookupMode.Exact;
				case 1:
					return LookupMode.Partial;
				case 2:
					return LookupMode.Prefix;
				case 3:
					return LookupMode.Suffix;
				default:
					return LookupMode.Exact;
			}
		}

		public override char this[int index]
		{
			get
			{
				return "←↑→↓"[index];
			}
		}

		/// <summary>
		/// 矢印字句の PhraseType を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.矢印字句; }
		}
	}
}
