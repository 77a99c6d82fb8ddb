namespace Torbetix.Ast
{
    /// <summary>
    /// 乗算・除算の優先順位で結合する演算子のインターフェースです。
    /// </summary>
    public interface IMultiDivideOperator : IOperator
    {
    }
}
