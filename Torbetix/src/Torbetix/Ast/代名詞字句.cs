/*
 * Base for pronoun tokens. The indexer maps the index given to the constructor onto
 * Lexicon.SelfReferenceWords, the list PronounTokenFactory matches, and each subclass takes its
 * context through BindContext.
 */
using App.Invocation;
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 代名詞字句
    /// </summary>
    public abstract class 代名詞字句 : StringsToken, ILiteralPhrase
    {
        /// <summary>
        /// 代名詞字句 を初期化する。
        /// </summary>
        /// <param name="index">インデックス</param>
        protected 代名詞字句(int index) : base(index)
        {
        }

        public override string this[int index] => Lexicon.SelfReferenceWords[index];

        public override string ToString() => $"{Text}({GetType().Name})";

        internal abstract void BindContext(IVariableTable context);
    }
}
