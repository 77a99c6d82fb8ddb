using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 囲い句。
    /// </summary>
    public class 四角囲い句 : 囲い句, IExpressionPhrase
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 四角囲い句(IPhrase start, IPhrase end)
            : base(start, end)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 四角囲い句(IPhrase start, IPhrase innerPhrase, IPhrase end)
            : base(start, new IPhrase[] { innerPhrase }, end)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 四角囲い句(IPhrase start, IPhrase[] innerPhrases, IPhrase end)
            : base(start, innerPhrases, end)
        {
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.四角囲い句;
    }
}
