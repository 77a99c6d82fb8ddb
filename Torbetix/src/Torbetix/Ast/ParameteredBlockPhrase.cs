/*
 * Wraps a block together with its argument declarations. The token list covers both parts, and the
 * value type comes from the block.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 引数の宣言を伴うブロックの句です。値としては匿名手順になります。
    /// </summary>
    public class ParameteredBlockPhrase : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 本体のブロックです。
        /// </summary>
        private readonly Torbetix.Ast.ブロック句 _Block;

        /// <summary>
        /// 引数とブロックを含むすべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal ParameteredBlockPhrase(Torbetix.Ast.ブロック句 block, Torbetix.Ast.IPhrase[] phrases)
        {
            // The block is readonly and has no Replace override here, so it stays the same object
            // even if the token list is changed.
            this._Block = block;
            this._文句 = phrases;
        }

        /// <summary>
        /// 本体のブロックを参照します。
        /// </summary>
        public Torbetix.Ast.ブロック句 BlockPhrase
        {
            get { return this._Block; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ParameteredBlock; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Delegating to the block gives a parameterized block the same anonymous procedure
            // type as a plain block.
            return this._Block.GetPType();
        }
    }
}
