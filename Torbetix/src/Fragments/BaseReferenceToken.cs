/*
 * Pronoun token at word-list index 3 whose type is the inherited type of the construct in the
 * context given through BindContext.
 */
using App.Invocation;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Fragments
{
    /// <summary>
    /// "継承元"を表す字句
    /// </summary>
	internal class BaseReferenceToken : 代名詞字句, IHintProvider
	{
		IVariableTable _Context;

        /// <summary>
        /// BaseReferenceToken を初期化する。
        /// </summary>
        internal BaseReferenceToken() : base(3) {}

        internal override void BindContext(IVariableTable context) => _Context = context;

		public override PhraseTypes PhraseType => PhraseTypes.継承元代名詞字句;

		/// <summary>
		/// Null until BindContext has supplied a context.
		/// </summary>
		public override PType GetPType() => _Context == null ? null : _Context.Construct().InheritType;

		public string GetHintUrl() => "/keywords/base.htm";
	}
}
