namespace Torbetix.TypeModel
{
    /// <summary>
    /// 実際の引数を持たない補語（自分や形式補語）
    /// </summary>
    public interface IVirtualComplement : IComplement
    {
    }
}
