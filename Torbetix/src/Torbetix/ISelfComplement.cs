namespace Torbetix.TypeModel
{
    /// <summary>
    /// 手順の対象（自分）を受け取る補語
    /// </summary>
    public interface ISelfComplement : IComplement
    {
        /// <summary>
        /// 自分に続く助詞
        /// </summary>
        IPParticle Particle { get; }
    }
}
