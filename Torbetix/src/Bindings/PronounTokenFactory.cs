/*
 * Matches the self-reference words from Lexicon and picks the pronoun token class by the integer
 * tag on the matched entry.
 */
using App.Invocation;
using Parsing;
using Torbetix;
using Torbetix.Ast;
using Fragments;

namespace Bindings;

/// <summary>
/// 代名詞レクサー
/// </summary>
internal class PronounTokenFactory : StringListMatcher
{
    public static readonly PronounTokenFactory Instance = new();

    private PronounTokenFactory() : base(Lexicon.SelfReferenceWords) { }

    /// <summary>
    /// The check runs the other way from the sibling factories: it accepts when the requested type
    /// is 代名詞字句 or a class derived from it, and phrase-type requests never match.
    /// </summary>
    public override bool AcceptsType(System.Type phraseType) => typeof(代名詞字句).IsAssignableFrom(phraseType);
    public override bool AcceptsPhraseType(PhraseTypes phraseType) => false;
    public override Token CreateToken(TrieNode<ITokenFactory> node, string t)
    {
        // The node's value is read as a TaggedMatcher<int>. Tags 0 to 3 map to fixed classes and
        // any other tag gives それら代名詞字句; these match the indexes each token passes to its base,
        // which 代名詞字句 uses to look its word up in the same list.
        int index = (node.Value as TaggedMatcher<int>).Value();

        return index switch
        {
            0 => new それ代名詞字句(),
            1 => new これ代名詞字句(),
            2 => new 自分代名詞字句(),
            3 => new BaseReferenceToken(),
            _ => new それら代名詞字句()
        };
    }
}
