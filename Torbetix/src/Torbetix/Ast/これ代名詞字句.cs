/*
 * Pronoun token at word-list index 1 whose type is the construct of the context bound through
 * BindContext; before any binding it reports null.
 */
using App.Invocation;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// "これ"を表す字句
    /// </summary>
	public class これ代名詞字句 : 代名詞字句, IHintProvider
	{
		IVariableTable _Context;

        /// <summary>
        /// これ代名詞字句 を初期化する。
        /// </summary>
        internal これ代名詞字句() : base(1) {}

        internal override void BindContext(IVariableTable context) => _Context = context;

		public override PType GetPType() => _Context == null ? null : _Context.Construct();

		public override PhraseTypes PhraseType => PhraseTypes.これ代名詞字句;

		public string GetHintUrl() => "/keywords/this.htm";
	}
}
