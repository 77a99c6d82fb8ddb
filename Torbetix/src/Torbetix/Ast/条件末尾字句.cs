/*
 * Condition-ending word token whose index selects both its text in Lexicon.ComparisonWords and the
 * comparison it stands for.
 */
using Parsing;

namespace Torbetix.Ast;

[TokenKind(PhraseTypes.条件末尾字句)]
public class 条件末尾字句 : StringsToken
{
    public OperatorTypes CompareType
    {
        get
        {
            // Indices 3 and 4 share SmallerThan, and any index past 5 gives None.
            OperatorTypes result = index switch
            {
                0 => OperatorTypes.LargerEqual, 
                1 => OperatorTypes.SmallEqual, 
                2 => OperatorTypes.LargerThan, 
                3 => OperatorTypes.SmallerThan, 
                4 => OperatorTypes.SmallerThan, 
                5 => OperatorTypes.NotEqual, 
                _ => OperatorTypes.None, 
            };
            return result;
        }
    }

    public override string this[int index] => Lexicon.ComparisonWords[index];

    public override PhraseTypes PhraseType => PhraseTypes.条件末尾字句;

    internal 条件末尾字句(int c) : base(c)
    {
    }
}
