/*
 * Adds a receiver to the function-style call form, as in Aの手順名(引数). DotNetClassicStylePhrase
 * builds on this class.
 */
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aの手順名(引数)」のように、オブジェクトの手順を関数の形で呼び出す句です。
    /// </summary>
    public class TypicalReceiverFunctionStylePhrase : Torbetix.Ast.FunctionStyleBasePhrase
    {
        /// <summary>
        /// 手順を呼び出すオブジェクトの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Receiver;

        internal TypicalReceiverFunctionStylePhrase(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.IPhrase functionName, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
            : base(functionName, parameter, phrases)
        {
            // The receiver is held outside the base class, so the base's Replace cannot see it.
            this._Receiver = receiver;
        }

        /// <summary>
        /// 手順を呼び出すオブジェクトの句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase Receiver
        {
            get { return this._Receiver; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.TypicalReceiverFunctionStyle; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            // The base runs first to update the token list and the name. Then the receiver
            // reference is retargeted if it was the replaced phrase.
            base.Replace(oldPhrase, newPhrase);

            if (this._Receiver == oldPhrase) this._Receiver = newPhrase;
        }
    }
}
