using Torbetix.TypeModel;
namespace Torbetix.Ast;

/// <summary>
/// 連用助詞字句
/// </summary>
[TokenKind(PhraseTypes.連用助詞)]
public class 連用助詞字句 : 助詞字句
{
    /// <summary>
    /// 連用助詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助詞の文字列</param>
    public 連用助詞字句(string value)
        : base(value) { }

    /// <summary>
    /// 連用助詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助詞の文字列</param>
    /// <param name="range">ソースコードの位置</param>
    public 連用助詞字句(string value, CodeRange range)
        : base(value, range) { }

    /// <summary>
    /// エディターに表示するこのトークンの説明を取得する。
    /// </summary>
    public override string DisplayText => Text + " [助詞(連用形)]";

    /// <summary>
    /// Parsers that match on phrase type see this token as a continuative particle, not as the
    /// plain particle kind inherited from the base class.
    /// </summary>
    public override PhraseTypes PhraseType => PhraseTypes.連用助詞;
}
