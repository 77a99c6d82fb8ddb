using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// "それら"を表す字句
    /// </summary>
    /// <seealso cref="Torbetix.Ast.それ代名詞字句" />
    public class それら代名詞字句 : それ代名詞字句
    {
        /// <summary>
        /// コンテキストから "それら"を表す式のためのインスタンスを初期化する。
        /// </summary>
		public それら代名詞字句() : base(4) {}
    }
}
