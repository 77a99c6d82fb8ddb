/*
 * Builds 連用助詞字句 tokens from matched text through one shared instance, which tells the lexer which
 * requested token classes and phrase types it serves.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation;

/// <summary>
/// 連用助詞レクサー
/// </summary>
internal class ConjunctiveParticleFactory : ITokenFactory
{
    /// <summary>
    /// 単一初期化
    /// </summary>
    public static readonly ConjunctiveParticleFactory Instance = new();

    protected ConjunctiveParticleFactory() { }

    /// <summary>
    /// True for 連用助詞字句 itself or any class it derives from, so a request for 助詞字句 also accepts this
    /// factory.
    /// </summary>
    public bool AcceptsType(System.Type type)
        => type.IsAssignableFrom(typeof(連用助詞字句));

    public bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(連用助詞字句));

    public Token CreateToken(TrieNode<ITokenFactory> node, string t) => new 連用助詞字句(t);
}
