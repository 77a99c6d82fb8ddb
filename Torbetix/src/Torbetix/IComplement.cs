namespace Torbetix.TypeModel
{
    /// <summary>
    /// 手順の補語（引数）
    /// </summary>
    public interface IComplement
    {
    }
}
