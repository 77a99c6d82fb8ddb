/*
 * Defines string constants whose values equal their own identifiers, and gathers a subset of them
 * into All for membership checks.
 */
namespace Torbetix
{
    public static class KomeWords
    {
        #region コメント
        public const string よみがな = "よみがな";

        public const string コンソール = "コンソール";
        public const string コンパイル = "コンパイル";
        #endregion
        /// <summary>
        /// Every constant from 別プロセス to 管理者実行, together with 語尾 and お上品, is listed in All.
        /// </summary>
        public const string 別プロセス = "別プロセス";

        public const string 開始引数 = "開始引数";

        public const string ライブラリ = "ライブラリ";

        public const string ウェブアプリ = "ウェブアプリ";

        /// <summary>
        /// The only ASCII value in the set. A case-sensitive comparison against All would not
        /// accept a different casing such as wpf.
        /// </summary>
        public const string WPF = "WPF";

        public const string プラグインなし = "プラグインなし";

        public const string プラグイン明示 = "プラグイン明示";
        #region コメント
        public const string 宣言必須 = "宣言必須";
        #endregion
        public const string 管理者実行 = "管理者実行";

        public const string 製品名 = "製品名";
        #region コメント
        public const string 著作権 = "著作権";

        public const string プロデル = "プロデル";

        public const string バージョン = "バージョン";

        public const string 説明 = "説明";
        #endregion
        public const string 語尾 = "語尾";

        public const string お上品 = "お上品";
        #region コメント
        /// <summary>
        /// Not every constant is listed: コンパイル, 製品名, 著作権, プロデル, バージョン and 説明 are absent, so a check
        /// against All rejects them.
        /// </summary>
        public static readonly string[] All =
        [
            よみがな,
            コンソール,
            別プロセス,
            開始引数,
            ライブラリ,
            ウェブアプリ,
            WPF,
            プラグインなし,
            プラグイン明示,
            宣言必須,
            管理者実行,
            語尾,
            お上品
        ];
        #endregion
    }
}
