/*
 * Represents a noun-procedure call written after a single default argument and answers the
 * IPrototypeExpression queries about that call. Complement queries go to a ComplementContainer
 * built from the default argument alone, so the phrases passed on to ObjectAccessPhrase play no
 * part in them. The remaining prototype members return fixed values: no receiver type, no base
 * sentence, the return value used and not a runtime call.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aの名詞手順」のように、一つの既定の引数に名詞手順を続けた手引き句です。
    /// </summary>
    public class BaseNounPhrase : ObjectAccessPhrase, IPrototypeExpression
    {
        /// <summary>
        /// 呼び出す動詞の字句です。
        /// </summary>
        private readonly 動詞字句 _動詞字句;

        /// <summary>
        /// 引数の補語です。
        /// </summary>
        private readonly ComplementContainer _Arguments;

        /// <summary>
        /// 呼出しが書かれた種類です。
        /// </summary>
        private readonly PType _Scope;

        internal BaseNounPhrase(IPhrase defaultArgument, 動詞字句 verb, IPhrase[] phrases, PType scope)
            : base(defaultArgument, verb, phrases)
        {
            this._動詞字句 = verb;
            // For an ordinary expression, the container's first loop stops at index 0 and its
            // second loop takes the expression as DefaultArgument, mapped to 「の」. ComplementCount
            // is then 1, FormalComplementCount 0 and GetParticleNames empty. A null verb throws
            // here on verb.PVerb.
            this._Arguments = new ComplementContainer(new IPhrase[] { defaultArgument }, verb.PVerb);
            this._Scope = scope;
        }


        #region IProcedurePrototype

        /// <summary>
        /// 呼び出す動詞の字句を取得します。
        /// </summary>
        public 動詞字句 動詞字句 => this._動詞字句;

        /// <summary>
        /// 呼び出す動詞を取得します。
        /// </summary>
        public 動詞語 PVerb => this._動詞字句.PVerb;

        public PType ReceiverType => null;

        /// <summary>
        /// 呼出しが書かれた種類を取得します。
        /// </summary>
        public PType ScopeType => this._Scope;

        public bool UseReturnValue => true;

        public bool ForRuntime => false;

        public Sentence BaseSentence => null;

        public int ComplementCount => this._Arguments.ComplementCount;

        public int FormalComplementCount => this._Arguments.FormalComplementCount;

        public PType GetReceiverType(ISelfComplement complement) => this._Arguments.GetReceiverType(complement);

        public string[] GetParticleNames() => this._Arguments.GetParticleNames();

        public bool Contains(IComplement complement) => this._Arguments.Contains(complement);

        public bool Contains(IPParticle particle) => this._Arguments.Contains(particle);

        public PType GetParameterType(IComplement complement) => this._Arguments.GetParameterType(complement);

        public bool TryGetPhrase(IPParticle particle, out IPhrase phrase) => this._Arguments.TryGetPhrase(particle, out phrase);

        public bool TryGetPhrase(IComplement complement, out IPhrase phrase) => this._Arguments.TryGetPhrase(complement, out phrase);

        #endregion

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.BaseNoun; }
        }
    }
}
