/*
 * Opening and closing bracket tokens share one index, taken from 括弧字句.GetBracketCode, into two
 * parallel character strings, so the same index gives a matching pair; for example, 2 gives '（'
 * and '）'.
 */
using Torbetix;
using Torbetix.Ast;
using Parsing;

namespace Fragments
{
    class OpenBracketToken : 括弧字句
    {
        internal OpenBracketToken(int j) : base(j)
        {

		}

        /// <summary>
        /// Builds the opening bracket for a stage, and the flag picks between the two indices of a
        /// stage that has a pair.
        /// </summary>
        public OpenBracketToken(ParseStage j, bool k) : base(括弧字句.GetBracketCode(j, k))
        {

        }

		public override char this[int index]=> "「｢（(［[｛{『【“”\"〈"[index];

        public override bool IsOpen => true;

        public override PhraseTypes PhraseType  => PhraseTypes.開き括弧字句;
	}

    class CloseBracketToken : 括弧字句
    {
		internal CloseBracketToken(int j) : base(j)
		{

		}
		public override char this[int index] => "」｣）)］]｝}』】””\"〉"[index];

		public override bool IsOpen => false;

		public override PhraseTypes PhraseType=>PhraseTypes.閉じ括弧字句;
	}
}
