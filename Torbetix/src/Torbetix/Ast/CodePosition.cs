/*
 * Immutable line, column and character-offset triple marking a point in source text. The internal
 * constructors read it from a TokenCursor, and equality compares all three fields. Empty (all -1)
 * is the sentinel that IsEmpty tests for.
 */
using System;
using Parsing;

namespace Torbetix.Ast
{
    /// <summary>
    /// コード中の位置の情報を保持する構造体。
    /// </summary>
    [Serializable()]
    public struct CodePosition
    {
        public readonly int LineNo;
        public readonly int Row;
        public readonly int CharPosition;

        /// <summary>
        /// TokenCursor から行と位置を取得し、CodePosition 構造体を生成します。
        /// </summary>
        internal CodePosition(TokenCursor doc)
        {
            // LineNo is the cursor's line number plus one, so a cursor line of 0 is stored as 1.
            LineNo = doc.GetLineNo() + 1 ;
            Row = doc.column ;
            // The offset comes from the start of the cursor's current token, not from the column.
            CharPosition = doc.GetToken().Range.Start.CharPosition;
        }
        /// <summary>
        /// Same as above, but the caller supplies the character offset instead of reading it from
        /// the token.
        /// </summary>
        internal CodePosition(TokenCursor doc, int charPosition)
        {
            LineNo = doc.GetLineNo() + 1;
            Row = doc.column;
            CharPosition = charPosition;
        }

        /// <summary>
        /// 直接値の初期化。
        /// </summary>
        public CodePosition(int lineNo, int row, int startPosition)
        {
            LineNo = lineNo;
            Row = row;
            CharPosition = startPosition;
        }

        /// <summary><see cref="object.Equals(object)"/> をオーバーライドします。</summary>
        public override bool Equals(object obj)
        {
            CodePosition o = (CodePosition)obj;
            return LineNo == o.LineNo && Row == o.Row && CharPosition == o.CharPosition;
        }
        /// <summary><see cref="object.GetHashCode"/> をオーバーライドします。</summary>
        public override int GetHashCode()
        {
            // Sums the three field hashes, consistent with Equals comparing the same three fields.
            return LineNo.GetHashCode() + Row.GetHashCode() + CharPosition.GetHashCode();
        }

        /// <summary>
        /// CodePosition 構造体の 2 つの値を比較して、等しいかどうかを返します。
        /// </summary>
        public static bool operator ==(CodePosition c1, CodePosition c2)
        {
            return c1.Equals(c2);
        }
        /// <summary>
        /// CodePosition 構造体の 2 つの値を比較して、等しくないかどうかを返します。
        /// </summary>
        public static bool operator !=(CodePosition c1, CodePosition c2)
        {
            return !c1.Equals(c2);
        }

        /// <summary>
        /// 位置が空かどうかを取得します。
        /// </summary>
        public bool IsEmpty => this == Empty;

        /// <summary>
        /// 位置を文字列で示します。
        /// </summary>
        public override string ToString()
        {
            // CharPosition is left out of the text: (3, 5, 40) prints as 3行5文字目.
            return string.Format("{0}行{1}文字目", LineNo, Row);
        }

        /// <summary>
        /// 空の位置。
        /// </summary>
        public static readonly CodePosition Empty = new CodePosition( -1, -1 , -1 );
    }
}
