/*
 * Token whose text is picked by an index into Lexicon.EventWords; it reports 特別変数字句 as its phrase
 * type and prints its text with its class name.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 自分キーワードまたは継承元キーワードを表す字句
    /// </summary>
    [TokenKind(PhraseTypes.特別変数字句)]
	public class 特別変数字句 : StringsToken, IExpressionPhrase
	{
        /// <summary>
        /// 特別変数字句 を初期化する。
        /// </summary>
		internal 特別変数字句(int index) : base(index) {}

		public override string this[int index]
		{
			get { return Lexicon.EventWords[index]; }
		}

		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.特別変数字句; }
		}

		public override string ToString()
		{
			return $"{Text}({GetType().Name})";
		}
	}
}
