/*
 * Marks a 属性値代入句 whose value is one literal-like phrase; it adds only its own PhraseType, so
 * callers can switch on the phrase type instead of inspecting the value.
 */
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 属性値代入句のうち、値が数値・変数・種類名・定数の一つの字句だけのものです。
    /// </summary>
    public class AssignPropertyLiteralPhrase : Torbetix.Ast.属性値代入句
    {
        internal AssignPropertyLiteralPhrase(Torbetix.Ast.Token memberName, Torbetix.Ast.IPhrase literal)
            : base(memberName, literal)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.AssignPropertyLiteralPhrase; }
        }
    }
}
