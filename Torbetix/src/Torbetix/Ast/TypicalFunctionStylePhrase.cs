/*
 * Marks a verb called in function form, as in 手順名(引数). Storage, argument splitting and replacement
 * all come from the function-style base; only the phrase kind differs.
 */
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「手順名(引数)」のように、動詞を関数の形で呼び出す句です。
    /// </summary>
    public class TypicalFunctionStylePhrase : Torbetix.Ast.FunctionStyleBasePhrase
    {
        internal TypicalFunctionStylePhrase(Torbetix.Ast.IPhrase functionName, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
            : base(functionName, parameter, phrases)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.TypicalFunctionStyle; }
        }
    }
}
