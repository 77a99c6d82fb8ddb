namespace Torbetix.Ast
{
    /// <summary>
    /// 代入先になれる句のインターフェースです。
    /// </summary>
    public interface IAssignablePhrase : IPhrase
    {
    }
}
