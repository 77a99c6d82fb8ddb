/*
 * A meta statement for an import sentence that supplies a help link, taken as a fixed string from
 * qo.rw.
 */
#nullable enable
namespace Torbetix.Ast
{
    public class UsingStatement : MetaStatement, IHintProvider
    {
        public override PhraseTypes PhraseType => PhraseTypes.ImportStatement;

        public UsingStatement(Sentence sentence)
            : base(sentence)
        {
        }

        public string GetHintUrl()
        {
            return qo.rw.Qe();
        }
    }
}
