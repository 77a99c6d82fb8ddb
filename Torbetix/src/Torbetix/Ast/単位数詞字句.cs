using Torbetix.TypeModel;
namespace Torbetix.Ast;

/// <summary>
/// 単位数詞字句
/// </summary>
[TokenKind(PhraseTypes.単位数詞)]
public class 単位数詞字句 : 助詞字句
{
    /// <summary>
    /// 単位数詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助詞の文字列</param>
    public 単位数詞字句(string value)
        : base(value) { }

    /// <summary>
    /// 単位数詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助詞の文字列</param>
    /// <param name="range">ソースコードの位置</param>
    public 単位数詞字句(string value, CodeRange range)
        : base(value, range) { }

    /// <summary>
    /// エディターに表示するこのトークンの説明を取得する。
    /// </summary>
    public override string DisplayText => Text + " [助詞(助数詞)]";

    /// <summary>
    /// This reports the counter-word kind even though the class derives from the particle token.
    /// </summary>
    public override PhraseTypes PhraseType => PhraseTypes.単位数詞;
}
