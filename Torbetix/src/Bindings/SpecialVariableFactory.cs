/*
 * Matches the words of Lexicon.EventWords and turns each match into a 特別変数字句 built from the int
 * held by the matched node's TaggedMatcher<int>. It accepts 特別変数字句, and any base type or interface
 * it implements, as a phrase type, and is used through the single Instance.
 */
using App.Invocation;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace Bindings;

/// <summary>
/// 特別変数レクサー
/// </summary>
internal class SpecialVariableFactory : StringListMatcher
{
    public static readonly SpecialVariableFactory Instance = new();

    private SpecialVariableFactory() : base(Lexicon.EventWords) { }

    public override bool AcceptsType(System.Type phraseType)
        => phraseType.IsAssignableFrom(typeof(特別変数字句));

    public override bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(特別変数字句));

    /// <summary>
    /// The node value must be a TaggedMatcher&lt;int&gt;; any other value makes the as-cast yield
    /// null and the call throw.
    /// </summary>
    public override Token CreateToken(TrieNode<ITokenFactory> node, string t)
    => new 特別変数字句((node.Value as TaggedMatcher<int>).Value());
}
