using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「A(1)」の形で書かれた名詞手順を、括弧の中を引数として呼び出す原型です。
    /// </summary>
    public class MathFunctionCall : PhraseContainer, IPrototypeExpression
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

        internal MathFunctionCall(MathFunctionStylePhrase phrase)
        {
            // The function name is a base noun phrase; its verb is called with the bracket's
            // elements as the arguments.
            this._動詞字句 = (phrase.FunctionName as BaseNounPhrase).動詞字句;
            this._Arguments = new ComplementContainer(phrase.GetElements(), this._動詞字句.PVerb);
            this._文句 = phrase.Phrases;
            this._Scope = null;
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

        public override IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override void Replace(IPhrase oldPhrase, IPhrase newPhrase)
        {
            PPhrase.Replace(this._文句, oldPhrase, newPhrase);
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.MathFunctionStyle; }
        }
    }
}
