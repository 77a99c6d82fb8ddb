using System;

namespace Torbetix
{
    /// <summary>
    /// 手順が受け取る形式補語（例:「昇順に」）を指定します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class 補語Attribute : Attribute
    {
        /// <summary>
        /// 形式補語
        /// </summary>
        public readonly string 形式補語;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="形式補語">形式補語</param>
        public 補語Attribute(string 形式補語)
        {
            this.形式補語 = 形式補語;
        }
    }
}
