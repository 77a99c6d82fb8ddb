using System;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 監視中に発生したエラーの情報を表します。
    /// </summary>
    [説明("発生したエラーの番号、メッセージ、発生した場所を保持するオブジェクトです。")]
    public class エラー情報 : IProduireClass
    {
        /// <summary>
        /// エラー情報の新しいインスタンスを初期化します。
        /// 内容はエラーが発生したときに設定されます。
        /// </summary>
        public エラー情報()
        {
        }

        /// <summary>
        /// 例外からエラー情報の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="ex">発生した例外</param>
        public エラー情報(Exception ex)
        {
            メッセージ = ex.Message;
            // Only script errors carry an error number; other exceptions leave it at 0.
            if (ex is ProduireException pe)
            {
                番号 = pe.ErrorNumber;
            }
        }

        /// <summary>
        /// エラー番号を取得または設定します。
        /// </summary>
        [設定項目]
        public int 番号 { get; set; }

        /// <summary>
        /// エラーメッセージを取得または設定します。
        /// </summary>
        [設定項目]
        public string メッセージ { get; set; }

        /// <summary>
        /// エラーが発生したファイルの名前を取得または設定します。
        /// </summary>
        [設定項目]
        public string ファイル { get; set; }

        /// <summary>
        /// エラーが発生した行の番号を取得または設定します。
        /// </summary>
        [設定項目]
        public int 行番号 { get; set; }
    }
}
