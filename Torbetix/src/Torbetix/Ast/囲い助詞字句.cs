using Torbetix.TypeModel;
namespace Torbetix.Ast;

/// <summary>
/// 特別な囲みの助詞としての字句である。
/// </summary>
public class 囲い助詞字句 : 助詞字句
{
    /// <summary>
    /// This is the text that ActualText returns, and it can differ from Text, which comes from the
    /// text argument.
    /// </summary>
    readonly string _actualText;

    /// <summary>
    /// 囲い助詞字句 を初期化する。
    /// </summary>
    /// <param name="actual">実際のテキスト表現</param>
    /// <param name="text">テキスト</param>
    /// <param name="range">ソースコードの位置</param>
    internal 囲い助詞字句(string actual, string text, CodeRange range)
        : base(text, range)
    {
        // ToParticle and other users of ActualText see this value, not the displayed Text.
        _actualText = actual;
    }

    /// <summary>
    /// このトークンの実際の文字列表現を取得する。
    /// </summary>
    public override string ActualText => _actualText;

    /// <summary>
    /// このトークンのフレーズ分類を取得する。
    /// </summary>
    public override PhraseTypes PhraseType => PhraseTypes.助詞字句;

    public override string ToString() => $"{Text}({GetType().Name})";
}
