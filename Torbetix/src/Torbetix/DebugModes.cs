namespace Torbetix
{
    public enum DebugModes
    {
        /// <summary>
        /// None, the default value, means no stepping.
        /// </summary>
        None,
        /// <summary>
        /// すべてのトークンのステップインを実施して、呼び出し先でブレークする
        /// </summary>
        Step,
        /// <summary>
        /// 現在の手順を終了し終え、呼び出し元へ帰る直前にブレーク
        /// </summary>
        StepOut,
        /// <summary>
        /// ２つの手順について、次のステートメントへ進んだときにブレークする
        /// </summary>
        StepOver
    }
}
