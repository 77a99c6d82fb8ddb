using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// コード中の範囲の情報を保持する構造体。
    /// </summary>
    [Serializable()]
    public struct CodeRange
    {
        public readonly CodePosition Start;
        public readonly CodePosition End;


        /// <summary>
        /// コード情報の新規インスタンスを初期化する。
        /// </summary>
        /// <param name="start">始位置。</param>
        /// <param name="length">字句の文字数。</param>
        public CodeRange(CodePosition start, int length)
        {
            Start = start;
            // End is inclusive: start at char 10 with length 3 gives End at char 12. Length 0
            // gives an End one before Start.
            End = new CodePosition(start.LineNo, 
                start.Row + length - 1, start.CharPosition + length - 1);
        }

        /// <summary>
        /// コード情報の新規インスタンスを初期化する。
        /// </summary>
        /// <param name="start">始位置。</param>
        /// <param name="end">終位置。</param>
        public CodeRange(CodePosition start, CodePosition end)
        {
            Start = start;
            End = end;
        }


        /// <summary><see cref="object.Equals(object)"/> をオーバーライドします。</summary>
        public override bool Equals(object obj)
        {
            // Casting throws for a non-CodeRange argument, including null.
            CodeRange o = (CodeRange)obj;
            return Start == o.Start && End == o.End;
        }
        /// <summary><see cref="object.GetHashCode"/> をオーバーライドします。</summary>
        public override int GetHashCode()
        {
            return Start.GetHashCode() + End.GetHashCode();
        }

        /// <summary>
        /// CodeRange 構造体の 2 つの値を比較して、等しいかどうかを返します。
        /// </summary>
        public static bool operator ==(CodeRange c1, CodeRange c2)
        {
            return c1.Equals(c2);
        }
        /// <summary>
        /// CodeRange 構造体の 2 つの値を比較して、等しくないかどうかを返します。
        /// </summary>
        public static bool operator !=(CodeRange c1, CodeRange c2)
        {
            return !c1.Equals(c2);
        }
        
        /// <summary>
        /// 長さを取得する。
        /// </summary>
        public int Length => End.CharPosition - Start.CharPosition + 1;

        /// <summary>
        /// 値が空かどうかを取得する。
        /// </summary>
        public bool IsEmpty => Start.IsEmpty && End.IsEmpty;

        /// <summary>
        /// 位置の情報を表すテキストを返します。
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}～{1}", Start, End);
        }

        /// <summary>
        /// 2つの CodeRange を組み合わせて、
        /// より長い CodeRange の新規インスタンスを生成します。
        /// </summary>
        /// <param name="a">片方の CodeRange。</param>
        /// <param name="b">もう片方の CodeRange。</param>
        /// <returns>新規 CodeRange 型インスタンスを返します。</returns>
        public static CodeRange Combine(CodeRange a, CodeRange b)
        {
            // The result spans from a's start to b's end, so a must come first; the order is not
            // checked.
            CodePosition start = a.Start, end = b.End;
            return new CodeRange(start, end);
        }

        /// <summary>
        /// 空の範囲。
        /// </summary>
        public static readonly CodeRange Empty =
            new CodeRange(CodePosition.Empty, CodePosition.Empty);
    }
}
