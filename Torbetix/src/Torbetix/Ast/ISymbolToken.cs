namespace Torbetix.Ast
{
    /// <summary>
    /// 記号一文字の字句を表すインターフェースです。
    /// </summary>
    public interface ISymbolToken : IToken
    {
    }
}
