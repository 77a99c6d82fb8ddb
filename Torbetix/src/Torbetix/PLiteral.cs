namespace Torbetix
{
    /// <summary>
    /// 評価せず、書かれたままの文字列として受け取る引数を表します。
    /// </summary>
    public class PLiteral
    {
        /// <summary>
        /// 書かれた文字列
        /// </summary>
        public readonly string Value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="value">書かれた文字列</param>
        public PLiteral(string value)
        {
            this.Value = value;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
