using Torbetix.TypeModel;
namespace Torbetix.Ast;

/// <summary>
/// 助詞字句
/// </summary>
[種類(ClassLoadMode.Explicit)]
[TokenKind(PhraseTypes.助詞字句)]
public class 助詞字句 : TerminalToken, IProduireClass
{
    /// <summary>
    /// 助詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助詞の文字列</param>
    public 助詞字句(string value)
        : base(value) { }

    /// <summary>
    /// 助詞字句 を初期化する。
    /// </summary>
    /// <param name="value">助詞の文字列</param>
    /// <param name="range">ソースコードの位置</param>
    public 助詞字句(string value, CodeRange range)
        : base(value, range) { }

    /// <summary>
    /// The phrases' texts are joined into one token, which spans the range computed from all of
    /// them.
    /// </summary>
    internal 助詞字句(params IPhrase[] phrases)
        : base(PPhrase.JoinText(phrases), PPhrase.GetRange(phrases)) { }

    /// <summary>
    /// The particle is built from ActualText, so a subclass that overrides it changes which
    /// particle is made.
    /// </summary>
    internal IPParticle ToParticle() => PParticle.Create(ActualText);

    /// <summary>
    /// このトークンのフレーズ分類を取得する。
    /// </summary>
    public override PhraseTypes PhraseType => PhraseTypes.助詞字句;

    /// <summary>
    /// エディターに表示するこのトークンの説明を取得する。
    /// </summary>
    public override string DisplayText => Text + " [助詞]";

    /// <summary>
    /// Only Text and Range are copied, and any ActualText override on the source phrase is lost.
    /// </summary>
    public static 助詞字句 Create(IPhrase phrase)
        => new(phrase.Text){Range = phrase.Range};
}
