namespace Torbetix.Ast
{
    /// <summary>
    /// 字句を表すインターフェースです。
    /// </summary>
    public interface IToken : IPhrase
    {
    }
}
