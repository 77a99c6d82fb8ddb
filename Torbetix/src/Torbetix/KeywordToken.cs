/*
 * Terminal token for a recognised keyword. It keeps the matched text through TerminalToken and the
 * Keywords value given at construction. Match and IsKeyword compare that value, and GetHintUrl
 * maps two keywords to help paths, returning null for the rest.
 */
using System;
using Torbetix.Ast;

namespace Torbetix
{
	/// <summary>
	/// キーワード
	/// </summary>
	[TokenKind( PhraseTypes.KeywordToken )]
	public class KeywordToken : TerminalToken, IKeywordToken, IHintProvider
	{
		private Keywords _Keyword;

		/// <summary>
		/// KeywordToken のインスタンスを初期化します。
		/// </summary>
		/// <param name="value"></param>
		/// <param name="keywordType"></param>
		public KeywordToken(string value, Keywords keywordType) : base(value)
		{
			_Keyword = keywordType;
    }

    public bool Match(Keywords keyword)
		{
      return _Keyword == keyword;
		}

		public bool Accepts( PhraseTypes type )
		{
			return type == PPhrase.GetPhraseType(typeof( KeywordToken ) );
		}

		/// <summary>
		/// キーワードを表す列挙型の値
		/// </summary>
		public Keywords Keyword
		{
      get { return _Keyword; }
		}
		public override PhraseTypes PhraseType { get { return PhraseTypes.KeywordToken; } }

		/// <summary>
		/// Gives false for any token that is not a KeywordToken, so callers need no separate type
		/// check.
		/// </summary>
		internal static bool IsKeyword(Token t, Keywords key)
		{
      return t is KeywordToken && (t as KeywordToken).Keyword == key;
		}

		public string GetHintUrl()
		{
			switch (_Keyword)
			{
				case Keywords.手順宣言:
					return "/syntax/procedure.html";
				case Keywords.とする:
					return "/syntax/variable.html";
				default:
					return null;
			}
		}

		/// <summary>
		/// Joins the phrases' text into one keyword token and gives it the phrases' combined range.
		/// </summary>
		internal static KeywordToken FromPhrases(PhraseCollection phrases, Keywords key)
		{
			return new KeywordToken(PPhrase.ConcatText(phrases), key) { Range = phrases.GetRange() };
		}
	}
}
