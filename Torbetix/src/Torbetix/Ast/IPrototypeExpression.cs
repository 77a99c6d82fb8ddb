namespace Torbetix.Ast
{
    /// <summary>
    /// 手順呼出しの原型となる式を表すインターフェースです。
    /// </summary>
    public interface IPrototypeExpression : IPhrase, TypeModel.IProcedurePrototype
    {
    }
}
