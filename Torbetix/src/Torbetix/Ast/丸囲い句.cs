using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 丸囲い句。
    /// </summary>
    public class 丸囲い句 : 囲い句, IExpressionPhrase
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 丸囲い句(IPhrase start, IPhrase end)
            : base(start, new IPhrase[] { }, end)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 丸囲い句(IPhrase start, IPhrase[] innerPhrases, IPhrase end)
            : base(start, innerPhrases, end)
        {
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.丸囲い句;
    }
}
