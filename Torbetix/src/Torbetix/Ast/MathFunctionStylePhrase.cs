using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「A(1)」のように、数学の関数のように書かれた呼び出しや添字の句です。
    /// </summary>
    public class MathFunctionStylePhrase : Torbetix.Ast.FunctionStyleBasePhrase
    {
        internal MathFunctionStylePhrase(Torbetix.Ast.IPhrase functionName, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
            : base(functionName, parameter, phrases)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.MathFunctionStyle; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // A type name written as a function constructs that type; for other names the result
            // is known only at run time.
            if (this.FunctionName is IPTypeToken)
            {
                return (this.FunctionName as IPTypeToken).ProduireType;
            }
            return null;
        }
    }
}
