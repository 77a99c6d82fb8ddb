namespace Torbetix.Ast
{
    /// <summary>
    /// 制御構造の文を表すインターフェースです。
    /// </summary>
    public interface IControlStatement : IStatement
    {
    }
}
