/*
 * Terminal token naming an event procedure, carrying an IPEvent that may be null; its display text
 * is a fixed label and GetPType returns null.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // イベント手順名の名前Token
    [TokenKind(PhraseTypes.イベント手順名字句)]
    public class イベント手順名字句 : TerminalToken
    {
        private readonly IPEvent eventInfo;

        internal イベント手順名字句(string value, IPEvent info) : base(value)
        {
            this.eventInfo = info;
        }

        public IPEvent EventInfo => eventInfo;

        public override string DisplayText => "(イベント手順)";

        public override PhraseTypes PhraseType { get => PhraseTypes.イベント手順名字句; }

        public override PType GetPType() => null;
    }
}
