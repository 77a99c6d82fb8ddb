/*
 * Builds 単位数詞字句 tokens from matched text through one shared instance; the protected constructor
 * leaves any other creation to subclasses.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation;

/// <summary>
/// 助数詞(単位数詞)字句レクサー
/// </summary>
internal class CounterParticleFactory : ITokenFactory
{
    /// <summary>
    /// 単一初期化
    /// </summary>
    public static readonly CounterParticleFactory Instance = new ();

    protected CounterParticleFactory() { }
    
    /// <summary>
    /// Accepts a request for 単位数詞字句 or any of its bases, for example 助詞字句, since the check runs
    /// from the requested type.
    /// </summary>
    public bool AcceptsType(System.Type type)
        => type.IsAssignableFrom(typeof(単位数詞字句));
    
    public bool AcceptsPhraseType(PhraseTypes phraseType)
        => phraseType == PPhrase.GetPhraseType(typeof(単位数詞字句));

    public Token CreateToken(TrieNode<ITokenFactory> node, string t) => new 単位数詞字句(t);
}
