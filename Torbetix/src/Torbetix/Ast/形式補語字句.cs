/*
 * Token for a formal complement that keeps its form name apart from its source text. Its display
 * text and help link come from the procedure resolved for its parent sentence when one is there.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast;

/// <summary>
/// 形式補語字句
/// </summary>
[TokenKind(PhraseTypes.形式補語字句)]
public class 形式補語字句 : TerminalToken, IHintProvider
{
    readonly string _formName;

    internal 形式補語字句(string value)
        : base(value)
    {
        _formName = value;
    }

    /// <summary>
    /// The source text comes from the quoted phrase and the form name from its ActualPhrase, so
    /// Text and ActualText differ here.
    /// </summary>
    internal 形式補語字句(DoubleQuotedPhrase phrase, Sentence sentence)
        : base(phrase.Text)
    {
        _ParentSentence     = sentence;
        _formName = phrase.ActualPhrase.Text;
    }

    internal 形式補語字句(string value, CodeRange range)
        : base(value, range)
    {
        _formName = value;
    }

    private Sentence _ParentSentence;
    public Sentence ParentSentence
    {
        get => _ParentSentence;
        set => _ParentSentence = value;
    }

    public override string ActualText
    {
        get { return _formName; }
    }

    /// <summary>
    /// エディターに表示するこのトークンの説明を取得する。
    /// </summary>
    public override string DisplayText => _ParentSentence is
        {
            // Property pattern: it matches only when the sentence, its CallExpression and its
            // MethodInfo are all non-null, and binds the method to minfo.
            CallExpression.MethodInfo:{ } minfo
        } ? $"「{minfo.Name}」手順 [形式補語]"
        : _formName + " [形式補語]";

    public override PhraseTypes PhraseType => PhraseTypes.形式補語字句;

    /// <summary>
    /// Null when no sentence or call is attached.
    /// </summary>
    public string GetHintUrl() => _ParentSentence?.CallExpression?.GetHintUrl();
}
