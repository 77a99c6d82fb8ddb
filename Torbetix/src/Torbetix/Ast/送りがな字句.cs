using Torbetix.TypeModel;

namespace Torbetix.Ast;

/// <summary>
/// 送りがな字句
/// </summary>
[TokenKind(PhraseTypes.送りがな字句)]
public class 送りがな字句 : TerminalToken
{
    /// <summary>
    /// 送りがな字句 を初期化する。
    /// </summary>
    /// <param name="f">送りがな</param>
    public 送りがな字句(string f)
        : base(f) { }

    public override PhraseTypes PhraseType => PhraseTypes.送りがな字句;
}
