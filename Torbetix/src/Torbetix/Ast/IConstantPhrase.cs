namespace Torbetix.Ast
{
    /// <summary>
    /// 定数を表す句のインターフェースです。
    /// </summary>
    public interface IConstantPhrase : IPhrase
    {
    }
}
