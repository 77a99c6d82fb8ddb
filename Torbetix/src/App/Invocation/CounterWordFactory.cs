/*
 * Builds 助数詞字句 tokens from matched text through one shared instance; that token class derives from
 * TerminalToken, not from 助詞字句.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation;

/// <summary>
/// 助数詞字句レクサー
/// </summary>
internal class CounterWordFactory : ITokenFactory
{
    /// <summary>
    /// 単一初期化
    /// </summary>
    public static readonly CounterWordFactory Instance = new();

    protected CounterWordFactory() { }

    public bool AcceptsType(System.Type type)
        => type.IsAssignableFrom(typeof(助数詞字句));

    /// <summary>
    /// Only the exact phrase type mapped from the token class matches, while AcceptsType also takes
    /// base classes.
    /// </summary>
    public bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(助数詞字句));

    public Token CreateToken(TrieNode<ITokenFactory> node, string t) => new 助数詞字句(t);
}
