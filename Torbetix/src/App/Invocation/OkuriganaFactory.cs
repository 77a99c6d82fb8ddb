/*
 * Builds 送りがな字句 tokens from matched text; the private constructor makes the static Alias field the
 * only instance.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation;

internal class OkuriganaFactory : ITokenFactory
{
    /// <summary>
    /// 単一初期化
    /// </summary>
    public static readonly OkuriganaFactory Alias = new OkuriganaFactory();

    private OkuriganaFactory() { }
    
    /// <summary>
    /// Accepts 送りがな字句 or any base of it, such as TerminalToken.
    /// </summary>
    public bool AcceptsType(System.Type type) => type.IsAssignableFrom(typeof(送りがな字句));

    public bool AcceptsPhraseType(PhraseTypes phraseType) => phraseType == PPhrase.GetPhraseType(typeof(送りがな字句));

    // Token 字句 実態化 (Instantiation)
    public Token CreateToken(TrieNode<ITokenFactory> c, string t) => new 送りがな字句(t);
}
