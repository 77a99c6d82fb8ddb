namespace Torbetix.TypeModel
{
    /// <summary>
    /// 「の」で手順名に連なる（連体修飾の）補語
    /// </summary>
    public interface IAttributiveComplement : IComplement
    {
    }
}
