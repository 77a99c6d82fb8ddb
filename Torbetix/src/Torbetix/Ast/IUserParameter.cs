using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 利用者が手順定義で書いた引数（補語）の句を表すインターフェースです。
    /// </summary>
    public interface IUserParameter : IPhrase, IPhraseContainer, IComplement
    {
    }
}
