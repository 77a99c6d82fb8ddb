namespace Torbetix.Ast
{
    /// <summary>
    /// 冪乗算・剰余算の優先順位で結合する演算子のインターフェースです。
    /// </summary>
    public interface IRemainPowerOperator : IOperator
    {
    }
}
