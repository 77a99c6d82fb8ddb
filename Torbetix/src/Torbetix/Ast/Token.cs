using System;
using System.Diagnostics;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 字句の抽象クラス。
    /// </summary>
    public abstract class Token : IToken
    {
        /// <summary>
        /// 空の字句を初期化します。
        /// </summary>
        protected Token()
        {
            // A token built without a range has the empty range (-1 positions).
            range = CodeRange.Empty;
        }

        /// <summary>
        /// 字句を初期化します。
        /// </summary>
        /// <param name="range">コードの範囲。</param>
        public Token( CodeRange range )
        {
            this.range = range;
        }

        /// <summary>
        /// 字句のテキストデータを取得します。
        /// </summary>
        public abstract String Text { get; }

        /// <summary>
        /// プログラム上で記述されている形式のテキストデータを取得します。
        /// </summary>
        public virtual String ActualText => Text;
        
        /// <summary>
        /// 表示されるテキストデータを取得します。
        /// </summary>
        public virtual String DisplayText => Text;

        /// <summary>
        /// テキストデータの長さ。
        /// </summary>
        public int TextLength => Text.Length;

        /// <summary>
        /// 字句の PhraseType を取得します。
        /// </summary>
        public abstract PhraseTypes PhraseType { get; }

        /// <summary>
        /// 字句のコード上の位置を取得または設定します。
        /// </summary>
        public CodeRange Range
        {
            get { return range; }
            set { this.range = value; }
        }


        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        protected CodeRange range;

        /// <summary>
        /// 字句の型を取得します。既定では null を返します。
        /// </summary>
        public virtual PType GetPType()
        {
            return null;
        }

        /// <summary>
        /// 字句が空白かコメントかどうかを取得します。
        /// </summary>
        /// <param name="phrase">字句のインスタンス。</param>
        /// <returns>空白なら true、違うなら false。</returns>
        public static bool IsSpaceRemark( ICodeElement phrase )
        {
            return IsSpaceRemark( phrase.PhraseType );
        }

        /// <summary>
        /// 字句の分類識別子を指定して語が空白かどうかを取得します。
        /// </summary>
        /// <param name="phraseType">字句の分類を表す識別子。</param>
        /// <returns>空白なら true、違うなら false。</returns>
        public static bool IsSpaceRemark( PhraseTypes phraseType )
        {
            switch ( phraseType )
            {
                case PhraseTypes.コメント字句:
                case PhraseTypes.空白字句:
                case PhraseTypes.一行コメント字句:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 字句の分類識別子を指定して、その語が空白・改行を含むトークンか
        /// を取得する。
        /// </summary>
        public static bool IsSpaceRemarkNewLine( ICodeElement phrase )
        {
            switch (phrase.PhraseType)
            {
                case PhraseTypes.コメント字句:
                case PhraseTypes.空白字句:
                case PhraseTypes.改行字句:
                case PhraseTypes.一行コメント字句:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 文字列を返します。
        /// </summary>
        public override String ToString()
        {
            // Used for debugging; shows the start line, which is -1 for an empty range.
            return String.Format( "{0} ({1})@{2}", Text, GetType().Name, range.Start.LineNo );
        }
    }
}
