/*
 * Represents a call with a receiver by pairing the receiver phrase with the prototype expression
 * written after it, and answers the prototype interface by forwarding to that prototype. Only two
 * answers are its own. The receiver type comes from the receiver when one is written, and the
 * scope comes from the construct given at creation. After resolution the chosen call expression is
 * stored here. Candidate overloads come either from a sentence prototype or from the prototype's
 * verb.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aを〜する」の受け手を伴う手順呼出しを、その原型の式とまとめて表す句です。
    /// </summary>
    public class レシーバ呼出句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IPrototypeExpression
    {
        /// <summary>
        /// 受け手の句です。受け手のない呼出しではnullです。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase _Receiver;

        /// <summary>
        /// 呼び出しの原型となる式です。
        /// </summary>
        private readonly Torbetix.Ast.IPrototypeExpression _Prototype;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        /// <summary>
        /// 呼出しが書かれたスコープです。
        /// </summary>
        private readonly Torbetix.Ast.Construct _Scope;

        /// <summary>
        /// 解決された呼び出し式です。
        /// </summary>
        private Torbetix.Ast.ProcedureCallExpression _CallExpression;

        /// <summary>
        /// The receiver may be null. Every forwarding member reads prototype, so prototype must not
        /// be null.
        /// </summary>
        internal レシーバ呼出句(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.IPrototypeExpression prototype, Torbetix.Ast.IPhrase[] phrases, Torbetix.Ast.Construct scope)
        {
            this._Receiver = receiver;
            this._Prototype = prototype;
            this._文句 = phrases;
            this._Scope = scope;
        }

        /// <summary>
        /// 受け手の句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase Receiver
        {
            get { return this._Receiver; }
        }

        /// <summary>
        /// 呼び出しの原型となる式を参照します。
        /// </summary>
        public Torbetix.Ast.IPrototypeExpression Prototype
        {
            get { return this._Prototype; }
        }

        /// <summary>
        /// 解決された呼び出し式を参照します。
        /// </summary>
        public Torbetix.Ast.ProcedureCallExpression CallExpression
        {
            get { return this._CallExpression; }
        }

        /// <summary>
        /// 解決された呼び出し式を設定します。
        /// </summary>
        internal void SetCallExpression(Torbetix.Ast.ProcedureCallExpression callExpression)
        {
            // This is set once resolution has picked a call. Before that, CallExpression is null.
            this._CallExpression = callExpression;
        }

        /// <summary>
        /// 呼び出しの候補となる手順の一覧です。原型が文ならその候補を、それ以外は原型の動詞の候補を返します。
        /// </summary>
        public OverloadCollection Overloads
        {
            get
            {
                // A sentence carries its own overload list, so that list is used instead of the
                // verb's.
                if (this._Prototype is Sentence sentence)
                {
                    return sentence.Overloads;
                }
                // Throws if the prototype names no verb.
                return ((IVerbTokenOwner)this._Prototype).PVerb.Overloads;
            }
        }

        #region IProcedurePrototype

        /// <summary>
        /// Verb members come from the prototype, so the receiver does not change which verb is
        /// named.
        /// </summary>
        public 動詞字句 動詞字句 => this._Prototype.動詞字句;

        public 動詞語 PVerb => this._Prototype.PVerb;

        /// <summary>
        /// 受け手があればその型、なければ原型の受け手の型です。
        /// </summary>
        public PType ReceiverType => this._Receiver != null ? this._Receiver.GetPType() : this._Prototype.ReceiverType;

        /// <summary>
        /// 呼出しが書かれた種類です。
        /// </summary>
        public PType ScopeType => this._Scope;

        /// <summary>
        /// These flags follow the prototype. For a PrototypeBasePhrase prototype that means the
        /// return value is used, it is not for runtime, and there is no base sentence.
        /// </summary>
        public bool UseReturnValue => this._Prototype.UseReturnValue;

        public bool ForRuntime => this._Prototype.ForRuntime;

        public Sentence BaseSentence => this._Prototype.BaseSentence;

        /// <summary>
        /// Complement queries go only to the prototype. The receiver phrase does not add to these
        /// counts.
        /// </summary>
        public int ComplementCount => this._Prototype.ComplementCount;

        public int FormalComplementCount => this._Prototype.FormalComplementCount;

        public PType GetReceiverType(ISelfComplement complement) => this._Prototype.GetReceiverType(complement);

        public string[] GetParticleNames() => this._Prototype.GetParticleNames();

        public bool Contains(IComplement complement) => this._Prototype.Contains(complement);

        public bool Contains(IPParticle particle) => this._Prototype.Contains(particle);

        public PType GetParameterType(IComplement complement) => this._Prototype.GetParameterType(complement);

        public bool TryGetPhrase(IPParticle particle, out IPhrase phrase) => this._Prototype.TryGetPhrase(particle, out phrase);

        public bool TryGetPhrase(IComplement complement, out IPhrase phrase) => this._Prototype.TryGetPhrase(complement, out phrase);

        #endregion

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.レシーバ呼出句; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The call's value is that of its prototype.
            return this._Prototype.GetPType();
        }
    }
}
