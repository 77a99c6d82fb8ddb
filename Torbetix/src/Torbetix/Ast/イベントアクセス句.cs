/*
 * Represents access to an object's event, as in Aのクリックした時. The event itself is looked up through
 * the event-name token. The receiver and the full token list are kept for traversal and
 * replacement.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aのクリックした時」のように、オブジェクトのイベントにアクセスする句です。
    /// </summary>
    public class イベントアクセス句 : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// イベントをもつオブジェクトの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Receiver;

        /// <summary>
        /// イベント手順名の字句です。
        /// </summary>
        private readonly Torbetix.Ast.イベント手順名字句 _EventName;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal イベントアクセス句(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.イベント手順名字句 eventName, Torbetix.Ast.IPhrase[] phrases)
        {
            // The event name token is readonly and is never retargeted by Replace; only the
            // receiver can change.
            this._Receiver = receiver;
            this._EventName = eventName;
            this._文句 = phrases;
        }

        /// <summary>
        /// イベントをもつオブジェクトの句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase ReceiverPhrase
        {
            get { return this._Receiver; }
        }

        /// <summary>
        /// アクセスするイベントを参照します。
        /// </summary>
        public Torbetix.TypeModel.IPEvent EventInfo
        {
            // This reads through the token on each access, so it reflects whatever event the token
            // currently holds.
            get { return this._EventName.EventInfo; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.イベントアクセス句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // This runs after the token list update, so ReceiverPhrase and Phrases both refer to
            // the new phrase.
            if (this._Receiver == oldPhrase) this._Receiver = newPhrase;
        }
    }
}
