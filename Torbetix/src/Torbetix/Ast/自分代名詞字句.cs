/*
 * Pronoun token at word-list index 2 whose type is the construct of the bound context; before
 * BindContext it reports null, and it shares its help link with これ.
 */
using App.Invocation;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// "自分"を表す字句
    /// </summary>
	public class 自分代名詞字句 : 代名詞字句, IHintProvider
	{
		IVariableTable _Context;

        /// <summary>
        /// 自分代名詞字句 を初期化する。
        /// </summary>
        internal 自分代名詞字句() : base(2) {}

        internal override void BindContext(IVariableTable context) => _Context = context;

		public override PType GetPType() => _Context == null ? null : _Context.Construct();

		public override PhraseTypes PhraseType => PhraseTypes.自分代名詞字句;

		public string GetHintUrl() => "/keywords/this.htm";
	}
}
