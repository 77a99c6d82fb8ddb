/*
 * Base for call prototypes built from a verb token and its complements. It implements the
 * prototype interface mostly by forwarding complement queries to the ComplementContainer it is
 * given. It fixes the other answers: no receiver type, return value used, not for runtime, and no
 * base sentence. Subclasses choose which complements and tokens to supply.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 動詞字句と引数の補語から成る、手順呼出しの原型を表す句の基底クラスです。
    /// </summary>
    public abstract class PrototypeBasePhrase : PhraseContainer, IPrototypeExpression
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

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly IPhrase[] _文句;

        /// <summary>
        /// Both subclasses shown build arguments from the same verb's PVerb. The scope is only
        /// stored here and returned as ScopeType.
        /// </summary>
        protected PrototypeBasePhrase(動詞字句 verb, ComplementContainer arguments, IPhrase[] phrases, PType scope)
        {
            this._動詞字句 = verb;
            this._Arguments = arguments;
            this._文句 = phrases;
            this._Scope = scope;
        }

        /// <summary>
        /// 引数の補語を取得します。
        /// </summary>
        protected ComplementContainer Arguments
        {
            get { return this._Arguments; }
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

        /// <summary>
        /// This is always null here. レシーバ呼出句 can wrap this prototype and supply a receiver type
        /// from its own receiver phrase.
        /// </summary>
        public PType ReceiverType => null;

        /// <summary>
        /// 呼出しが書かれた種類を取得します。
        /// </summary>
        public PType ScopeType => this._Scope;

        /// <summary>
        /// These constant answers apply to every prototype built on this base, whatever the verb.
        /// </summary>
        public bool UseReturnValue => true;

        public bool ForRuntime => false;

        public Sentence BaseSentence => null;

        /// <summary>
        /// Counts come straight from the container. The container holds no phrases for
        /// NoArgsPrototypePhrase and only the ordinal for OrdinalVerbPhrase.
        /// </summary>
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

        public override IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        /// <summary>
        /// The verb and complements are readonly, so only the token list is passed to
        /// PPhrase.Replace.
        /// </summary>
        public override void Replace(IPhrase oldPhrase, IPhrase newPhrase)
        {
            PPhrase.Replace(this._文句, oldPhrase, newPhrase);
        }
    }
}
