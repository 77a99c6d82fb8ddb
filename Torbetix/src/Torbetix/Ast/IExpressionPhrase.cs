namespace Torbetix.Ast
{
    /// <summary>
    /// 値を計算する式の句を表すインターフェースです。
    /// </summary>
    public interface IExpressionPhrase : IPhrase
    {
    }
}
