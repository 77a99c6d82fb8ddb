namespace Torbetix.Ast
{
    /// <summary>
    /// アクセス修飾子として読まれる記号の字句を表すインターフェースです。
    /// </summary>
    public interface AccessMarker : IToken
    {
    }
}
