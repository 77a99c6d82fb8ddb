using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// キーワード列挙型句。
    /// </summary>
    public class KeywordEnumulationPhrase : PhraseContainer
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="phrases"></param>
        public KeywordEnumulationPhrase(IPhrase[] phrases)
        {
            // The array is kept by reference, so replacements made through Phrases change this
            // array in place.
            this.phrases = phrases;
        }

        private readonly IPhrase[] phrases;

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => this.phrases;

        /// <summary>
        /// 文法句の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.KeywordEnumulation;

    }
}
