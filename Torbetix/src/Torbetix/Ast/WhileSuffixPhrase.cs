/*
 * Marks a complement phrase as the suffix of a while-style loop, adding nothing to 実補語句 beyond its
 * own type.
 */
namespace Torbetix.Ast
{
    public class WhileSuffixPhrase : 実補語句
    {

        internal WhileSuffixPhrase(IPhrase[] phrases, IPhrase predicate, Torbetix.Ast.助詞字句 postpositionToken)
            : base(phrases, predicate, postpositionToken)
        {
            
        }
    }
}
