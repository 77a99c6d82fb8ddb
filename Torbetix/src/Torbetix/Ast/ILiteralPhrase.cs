namespace Torbetix.Ast
{
    /// <summary>
    /// 書かれたままの語として読まれる句を表すインターフェースです。
    /// </summary>
    public interface ILiteralPhrase : IPhrase
    {
    }
}
