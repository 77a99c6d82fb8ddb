/*
 * A round-bracket enclosure around a single type token. It forwards the type and pending-type
 * setting to that token.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 型名を囲う丸囲い句。
    /// </summary>
    public class 型名囲い句 : 丸囲い句, IPTypeToken
    {
        /// <summary>
        /// The same token that was placed as the only inner phrase.
        /// </summary>
        private IPTypeToken _token;

        /// <summary>
        /// コンストラクタ。囲われた型名の字句が型を指します。
        /// </summary>
        public 型名囲い句(IPhrase start, IPTypeToken token, IPhrase end)
            : base(start, new IPhrase[] { token }, end)
        {
            // Both ProduireType and SetPendingType read this field.
            this._token = token;
        }

        /// <summary>
        /// このTokenが指すPType。
        /// </summary>
        public PType ProduireType => this._token.ProduireType;

        /// <summary>
        /// 保留中の型を設定する。
        /// </summary>
        public void SetPendingType(PType ptype)
        {
            // This forwards to the enclosed token. It does not change ActualPhrase.
            _token.SetPendingType(ptype);
        }
    }
}
