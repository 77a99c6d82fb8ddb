namespace Torbetix
{
    using System;

    /// <summary>
    /// TypeModelを名前空間から読み取るモード
    /// </summary>
    [Flags]
    public enum ClassLoadMode
    {
        /// <summary>
        /// すでに読み込まれた名前空間にあるTypeModelを読み込む
        /// </summary>
        Public,
        /// <summary>
        /// Values are 0, 1 and 2; Public, being 0, is what an empty flag set reads as.
        /// </summary>
        IncludeNonPublic,
        /// <summary>
        /// すでに名前空間が読み込まれていない状態なら一切探さない
        /// </summary>
        Explicit
    }
}
