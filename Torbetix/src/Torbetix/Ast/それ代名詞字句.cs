/*
 * Pronoun token at index 0 whose type comes from the phrase the bound context reports as referred
 * to; それら代名詞字句 reuses all of it with index 4 through the protected constructor.
 */
using App.Invocation;
using Parsing;
using Torbetix.TypeModel;
using PTYPE = Torbetix.TypeModel.PType;

namespace Torbetix.Ast
{
    /// <summary>
    /// 代名詞字句
    /// </summary>
    public class それ代名詞字句 : 代名詞字句, IHintProvider
    {
        private IItReferedPhrase _ItReferedPhrase;

        /// <summary>
        /// それ代名詞字句 を初期化する。
        /// </summary>
		internal それ代名詞字句() : base(0) { }

        /// <summary>
        /// それ代名詞字句 を初期化する。
        /// </summary>
        protected それ代名詞字句(int index) : base(index) { }

        /// <summary>
        /// Each call replaces the stored phrase, setting it to null when the context is not an
        /// IItReferenceHolder, and marks any phrase it finds as referred.
        /// </summary>
        internal override void BindContext(IVariableTable context)
        {
            if (context is IItReferenceHolder)
                _ItReferedPhrase = (context as IItReferenceHolder).ItReferedPhrase();
            else _ItReferedPhrase = null;

            if (_ItReferedPhrase != null)
                _ItReferedPhrase.SetRefered();
        }

        /// <summary>
        /// このインスタンスのもつ P型を取得する。
        /// </summary>
        public override PTYPE GetPType() => _ItReferedPhrase == null ? null : _ItReferedPhrase.GetPType();

        public string GetHintUrl() => "/keywords/it.htm";

        public override PhraseTypes PhraseType => PhraseTypes.それ代名詞字句;
    }
}
