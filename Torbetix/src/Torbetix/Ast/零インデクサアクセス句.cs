/*
 * Differs from its base indexer access only in the phrase type it reports, which marks the index
 * as counting from zero.
 */
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 添字を0から数えて要素にアクセスするインデクサアクセス句です。
    /// </summary>
    public class 零インデクサアクセス句 : Torbetix.Ast.インデクサアクセス句
    {
        internal 零インデクサアクセス句(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.IPhrase indexer, Torbetix.Ast.IPhrase[] phrases)
            : base(receiver, indexer, phrases)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.零インデクサアクセス句; }
        }
    }
}
