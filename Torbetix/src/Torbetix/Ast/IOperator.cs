namespace Torbetix.Ast
{
    /// <summary>
    /// 演算子の字句を表すインターフェースです。
    /// </summary>
    public interface IOperator : IToken
    {
    }
}
