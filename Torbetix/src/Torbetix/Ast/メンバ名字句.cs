/*
 * Token for a name that matched several members; it keeps the MemberCandidates and trie node so a
 * chosen factory can later produce the concrete token, and it can be tied to a variable or other
 * phrase that then supplies its type.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // 種類メンバ定数(定数、設定項目、フィールド値)
    [TokenKind(PhraseTypes.メンバ名字句)]
    public class メンバ名字句 : TerminalToken, IUnknownToken, IToken, IPhrase, IStatement, ICodeElement
    {
        private readonly App.Invocation.MemberCandidates candidates;
        private readonly Parsing.TrieNode<Parsing.ITokenFactory> node;
        private IPhrase actualPhrase;

        internal メンバ名字句(Parsing.TrieNode<Parsing.ITokenFactory> trieNode, string value, App.Invocation.MemberCandidates memberCandidates) : base(value)
        {
            node = trieNode;
            candidates = memberCandidates;
        }

        internal Token Materialize(Parsing.ITokenFactory factory, Parsing.TokenCursor cursor)
        {
            // Uses the stored node and the original text, then passes the new token to the cursor
            // through SetToken.
            Token token = factory.CreateToken(node, text);
            cursor.SetToken(token);
            return token;
        }

        internal App.Invocation.MemberCandidates Candidates => candidates;

        public IPhrase ActualPhrase => actualPhrase;

        public void SetActualVariable(PVariable variable)
        {
            // A first actual phrase is kept and later variables are ignored, though
            // SetActualPhrase still overwrites it.
            if (actualPhrase != null)
            {
                return;
            }

            actualPhrase = new 変数字句(variable, text, range);
        }
        
        public void SetActualPhrase(IPhrase phrase) => actualPhrase = phrase;

        public bool HasConstEnum
        {
            get
            {
                // True when at least one factory candidate exists; fields and properties do not
                // count.
                int num = 0;
                if (candidates.Factories != null)
                {
                    num += candidates.Factories.Count;
                }
                return num != 0;
            }
        }
        
        public override string DisplayText => base.DisplayText + " (" + candidates.KindNames + ")";

        public override PhraseTypes PhraseType { get => PhraseTypes.メンバ名字句; }
        
        public override PType GetPType()
        {
            // Null until an actual phrase is recorded.
            if (actualPhrase != null)
            {
                return actualPhrase.GetPType();
            }
            return null;
        }
    }
}
