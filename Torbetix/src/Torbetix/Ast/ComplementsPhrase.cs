/*
 * Complement container built from a phrase array and a 動詞語, tagged as IComplementsExpression.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast;

public class ComplementsPhrase : ComplementContainer, IComplementsExpression
{
    public ComplementsPhrase(IPhrase[] phrases, 動詞語 verb) : base(phrases, verb) { }
}
