using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 文字列位置用の比較クラス。
    /// </summary>
    public struct CharPositionComparer : IPositionComparer
    {
        private readonly int Index;

        /// <summary>
        /// CharPositionComparer 構造体のインスタンスを初期化し、
        /// 文字数位置を指定して、その位置を比較対象にできるように
        /// します。
        /// </summary>
        /// <param name="charPosition">比較 (テスト) する文字数位置。</param>
        public CharPositionComparer(int charPosition)
        {
            this.Index = charPosition;
        }

        /// <summary>
        /// <seealso cref="IPositionComparer.Compare"/>の実装。
        /// 比較する文字数位置が、コード要素の範囲の前・中・後のいずれにあるか
        /// を調査し、整数として値を返します。
        /// </summary>
        public int Compare(ICodeElement element)
        {
            // 文字数位置が始位置以上のトークンを指定している
            if (element.Range.Start.CharPosition <= Index)
            {
                int end = element.Range.End.CharPosition;
                if (Index <= end)
                    return 0;   // 一致する場合
                return 1;       // 位置がトークンより後ろにある
            }

            // 位置がトークンより前にあれば -1 を返します
            return -1;
        }

        /// <summary>
        /// <paramref name="element"/> が比較する文字数位置の対象であるか
        /// どうかを返します。
        /// </summary>
        /// <param name="element">対象であるかどうかをテストするコード要素。</param>
        public bool HitTest(ICodeElement element)
        {
            // A container counts as hit only when one of its children is at the position, not by
            // its own range.
            if (element is IStatementContainer)
                return (element as IStatementContainer).GetElementFromPosition(this) != null;

            return this.Contains( element.Range );
        }

        /// <summary>
        /// <paramref name="range"/> の範囲内に比較する位置が
        /// 含まれるかどうかを返します。
        /// </summary>
        public bool Contains(CodeRange range)
        {
            return range.Start.CharPosition <= Index && Index <= range.End.CharPosition;
        }
    }

    /// <summary>
    /// 行列位置用の比較クラス。
    /// </summary>
    public struct LineRowPositionComparer : IPositionComparer
    {
        private readonly int LineNo;
        private readonly int Row;

        /// <summary>
        /// LineRowPositionComparer 構造体のインスタンスを初期化し、
        /// 行と列を指定して、その行列位置を比較対象にできるようにします。
        /// </summary>
        /// <param name="lineNo">比較 (テスト) する行。</param>
        /// <param name="row">比較 (テスト) する行の文字数。</param>
        public LineRowPositionComparer(int lineNo, int row)
        {
            this.LineNo = lineNo;
            this.Row = row;
        }

        /// <summary>
        /// <seealso cref="IPositionComparer.Compare"/>の実装。
        /// 比較を行うメソッド。実際に <paramref name="element"/> に指定された
        /// コード要素の行と列の値についてと比較します。
        /// </summary>
        public int Compare(ICodeElement element)
        {
            CodeRange range = element.Range;
            // Orders by line first, then by the start column; the end of the range is ignored
            // here.
            int num = LineNo - range.Start.LineNo;
            if (num != 0)
                return num;

            int num2 = range.Start.Row;
            return Row - num2;
        }

        /// <summary>
        /// <paramref name="element"/> が比較する行列位置の対象であるか
        /// どうかを返します。
        /// </summary>
        /// <param name="element">対象であるかどうかをテストするコード要素。</param>
        public bool HitTest(ICodeElement element)
        {
            if (element is IStatementContainer)
                return (element as IStatementContainer).GetElementFromPosition(this) != null;

            return this.Contains(element.Range);
        }

        /// <summary>
        /// <paramref name="range"/> の範囲内に比較する位置が
        /// 含まれるかどうかを返します。
        /// </summary>
        public bool Contains(CodeRange range)
        {
            CodePosition start = range.Start, end = range.End;
            // On a single line both column bounds apply; on the first or last line of a multi-line
            // range only one applies.
            if (start.LineNo == LineNo &&
                LineNo == end.LineNo)
            {
                return start.Row <= Row && Row <= end.Row;

            }
            if (start.LineNo == LineNo)
                return start.Row <= Row;
            if (LineNo == end.LineNo)
                return Row <= end.Row;
            // 始行と終行の間の行
            return start.LineNo < LineNo && LineNo < end.LineNo;
        }
    }
}
