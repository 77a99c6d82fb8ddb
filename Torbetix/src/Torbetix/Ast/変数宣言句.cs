using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 変数の宣言を表現する句。
    /// </summary>
    public class 変数宣言句 : PhraseContainer
    {
        private PVariable variable;
        private readonly IPhrase[] phrases;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="variable">宣言する変数</param>
        /// <param name="phrases">宣言を構成する句</param>
        internal 変数宣言句(PVariable variable, IPhrase[] phrases)
        {
            this.variable = variable;
            this.phrases = phrases;
        }

        /// <summary>
        /// 宣言する変数を取得します。
        /// </summary>
        public PVariable Variable => variable;

        /// <summary>
        /// 宣言する変数を置き換えます。
        /// </summary>
        internal void SetVariable(PVariable variable)
        {
            this.variable = variable;
        }

        /// <summary>
        /// 宣言を構成する句。
        /// </summary>
        public override IPhrase[] Phrases => phrases;

        /// <summary>
        /// 文節種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.変数宣言句;

        /// <summary>
        /// 宣言した変数の型。
        /// </summary>
        public override PType GetPType() => variable?.ValueType;
    }
}
