using System;

namespace Torbetix
{
    /// <summary>
    /// 翻訳する情報を表します。
    /// </summary>
    public class 翻訳Attribute : Attribute
    {
        public readonly string Code;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code"></param>
        public 翻訳Attribute(string code)
        {
            this.Code = code;
        }
    }
}
