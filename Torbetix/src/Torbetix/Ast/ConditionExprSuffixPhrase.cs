/*
 * Wraps a condition made of an expression followed by a suffix token. It keeps the full phrase
 * sequence for traversal, plus direct references to the expression and the suffix, and its type is
 * always the boolean type.
 */
using System.Diagnostics;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class ConditionExprSuffixPhrase : PhraseContainer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPhrase[] _allPhrases;

        private readonly IPhrase _exprPhrase;

        private readonly Token _suffix;

        public override IPhrase[] Phrases => _allPhrases;

        public IPhrase ExprPhrase => _exprPhrase;

        public Token SuffixToken => _suffix;

        public override PhraseTypes PhraseType => PhraseTypes.ConditionSuffix;

        /// <summary>
        /// allPhrases is stored as given and is not checked to contain exprPhrase or suffix.
        /// </summary>
        internal ConditionExprSuffixPhrase(IPhrase[] allPhrases, IPhrase exprPhrase, Token suffix)
        {
            _allPhrases = allPhrases;
            _exprPhrase = exprPhrase;
            _suffix = suffix;
        }

        public override PType GetPType()
        {
            return 真偽値.BooleanType;
        }

        public override string ToString()
        {
            // Places Text and the concrete class name into a format string taken from qo.rw.
            return string.Format(qo.rw.iL(), Text, GetType().Name);
        }
    }
}
