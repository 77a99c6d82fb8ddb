namespace Torbetix.Ast
{
    /// <summary>
    /// 乗算・除算・除余算の優先順位で結合する演算子のインターフェースです。
    /// </summary>
    public interface IMultiDivideRemainOperator : IOperator
    {
    }
}
