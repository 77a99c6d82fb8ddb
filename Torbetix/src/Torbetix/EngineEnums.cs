using Torbetix.Ast;
using System;
using Torbetix.TypeModel;
using System.Reflection.Emit;
using System.Reflection.Metadata;

namespace Torbetix
{
    /// <summary>
    /// スクリプトのイベントハンドラのシグネチャ
    /// </summary>
    /// <param name="sender">発生元</param>
    /// <param name="e">イベント情報</param>
    public delegate void ProduireEventHandler(object sender, ProduireEventArgs e);

    /// <summary>
    /// コード実行ハンドラのシグネチャ
    /// </summary>
    /// <param name="engine">スクリプトエンジン</param>
    /// <returns>成功ならTrue</returns>
    public delegate bool RunCodeHandler(ScriptEngine engine);

    /// <summary>
    /// 復帰処理
    /// </summary>
    public enum ScopeEnds
    {
        /// <summary>
        /// エラー発生で中断
        /// </summary>
        None,
        /// <summary>
        /// 値が返されて中断しました。
        /// </summary>
        ReturnedValue,
        /// <summary>
        /// 抜け出す
        /// </summary>
        Breaked,
        /// <summary>
        /// 続ける
        /// </summary>
        Continue,
    }

    /// <summary>
    /// スクリプトエラーハンドラのシグネチャ
    /// </summary>
    /// <param name="code">身コード</param>
    /// <param name="message">エラーメッセージ</param>
    /// <param name="breakPoint">ブレークポイント</param>
    /// <returns>継続するならTrue</returns>
    public delegate bool ScriptErrorHandler(string code,string message, BreakPoint breakPoint);

    /// <summary>
    /// 特別なふるまいをする手順
    /// </summary>
    public enum SpecialMethods
    {
        /// <summary>
        /// 指定なし
        /// </summary>
        None,
        /// <summary>
        /// 代入
        /// </summary>
        Assign,
        /// <summary>
        /// 抽出
        /// </summary>
        Extract,
        /// <summary>
        /// 減算
        /// </summary>
        Subtraction,
        /// <summary>
        /// 加算
        /// </summary>
        Addition,
        /// <summary>
        /// 不等号
        /// </summary>
        Inequality,
        /// <summary>
        /// インクリメント
        /// </summary>
        Increase,
        /// <summary>
        /// デクリメント
        /// </summary>
        Decrease,
        /// <summary>
        /// 作成
        /// </summary>
        Create,
        /// <summary>
        /// 乗算
        /// </summary>
        Multiply,
        /// <summary>
        /// データ除算
        /// </summary>
        Division,
        /// <summary>
        /// 等号
        /// </summary>
        Equality,
    }

    /// <summary>
    /// A flags enum, so targets combine bitwise; None is zero and cannot be tested with HasFlag.
    /// </summary>
    [Flags]
    public enum VisibilityTarget
    {
        /// <summary>
        /// Zero means no target.
        /// </summary>
        None = 0,
        FormDesigner = 1,
        CodeAssist = 2,
        /// <summary>
        /// All equals 3, the bitwise OR of FormDesigner (1) and CodeAssist (2).
        /// </summary>
        All = FormDesigner | CodeAssist,
    }



}
