using Torbetix.TypeModel;
namespace Torbetix.Ast;

/// <summary>
/// 助数詞字句
/// </summary>
[TokenKind(PhraseTypes.助数詞字句)]
public class 助数詞字句 : TerminalToken
{
    /// <summary>
    /// 助数詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助数詞の文字列</param>
    public 助数詞字句(string value)
        : base(value) { }

    /// <summary>
    /// 助数詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助数詞の文字列</param>
    /// <param name="range">ソースコードの位置</param>
    public 助数詞字句(string value, CodeRange range)
        : base(value, range) { }

    /// <summary>
    /// このトークンの説明 (Description) を取得する。
    /// </summary>
    public override string DisplayText => Text + " [助数詞]";

    /// <summary>
    /// このトークンのフレーズ分類を取得する。
    /// </summary>
    public override PhraseTypes PhraseType => PhraseTypes.助数詞字句;
}
