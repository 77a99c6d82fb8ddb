/*
 * Carries the name of a variable that is passed as an argument without being evaluated, and leaves
 * reads, writes and object creation to derived classes. The base class holds only the name, which
 * ToString and the explicit string conversion expose.
 */
namespace Torbetix
{
    /// <summary>
    /// 評価せず、変数として受け取る引数を表します。読み書きは派生クラスが行います。
    /// </summary>
    public abstract class PVariableName
    {
        private readonly string variableName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="variableName">変数名</param>
        protected PVariableName(string variableName)
        {
            this.variableName = variableName;
        }

        /// <summary>
        /// 変数名
        /// </summary>
        public string VariableName
        {
            get { return variableName; }
        }

        /// <summary>
        /// 変数の値を取得します。
        /// </summary>
        public abstract T GetValue<T>();

        /// <summary>
        /// 変数へ値を設定します。
        /// </summary>
        public abstract void SetValue<T>(T value);

        /// <summary>
        /// オブジェクトを作成して変数へ設定します。
        /// </summary>
        public abstract T CreateObject<T>() where T : IProduireClass;

        public static explicit operator string(PVariableName name)
        {
            // Casting a null PVariableName to string yields null instead of throwing.
            return name == null ? null : name.variableName;
        }

        public override string ToString()
        {
            return variableName;
        }
    }
}
