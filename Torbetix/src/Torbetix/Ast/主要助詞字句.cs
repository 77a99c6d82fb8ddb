/*
 * Particle token for core particles that still reports the plain 助詞字句 phrase type, so only its
 * class sets it apart.
 */
using Torbetix.TypeModel;
namespace Torbetix.Ast;

/// <summary>
/// 文中助詞
/// </summary>
public class 主要助詞字句 : 助詞字句
{
    internal 主要助詞字句(string text)
        : base(text) { }

    public override PhraseTypes PhraseType => PhraseTypes.助詞字句;

    public override string ToString() => $"{Text}({GetType().Name})";
}
