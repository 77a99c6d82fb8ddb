/*
 * Represents an annotation line with its raw text, a name and a content string. An annotation is
 * built either from source with a range, or from a name alone with an empty range. The content can
 * be split into items separated by commas or spaces.
 */
using System;
using System.Collections.Generic;

namespace Torbetix.Ast
{
    /// <summary>
    /// 構文木の文を提供する「Torbetix.Ast.ICodeElement」クラスを継承するクラスです。アノテーション文の構文要素へのアクセス方法などを提供します。
    /// </summary>
    public class アノテーション文 : Torbetix.Ast.IStatement
    {
        private string text;
        private string _Name;
        private string _値;
        private CodeRange location;

        public アノテーション文(string text, string name, string content, CodeRange position)
        {
            this.location = position;
            this.text = text;
            this._Name = name;
            this._値 = content;
        }

        public アノテーション文(string name)
        {
            // The text is rebuilt as the ※ mark followed by the name. The content stays null, so
            // SplitContentItems would throw until 内容 is set.
            this.text = "※" + name;
            this.location = CodeRange.Empty;
            this._Name = name;
        }

        /// <summary>
        /// 名前を取得します。
        /// </summary>
        public string 名前
        {
            get { return this._Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 値を取得します。
        /// </summary>
        public string 内容
        {
            get { return this._値; }
            set { _値 = value; }
        }

        /// <summary>
        /// Splits 内容 on half- and full-width commas and spaces and drops empty pieces. For "a, b"
        /// the result is a and b, because the empty piece between the comma and the space is
        /// skipped.
        /// </summary>
        internal List<string> SplitContentItems() { 
        
            List<string> result = new List<string>();

            int position = 0;
            int i = 0;
            for (; i < _値.Length; i++)
            {
                var current = _値[i];
                if (current == ',' || current == '，' || current == ' ' || current == '　')
                {
                    if (i - position > 0) { result.Add(_値.Substring(position, i - position)); }
                    // Moves the start past the separator, so runs of separators produce no empty
                    // items.
                    position = i + 1;
                }
            }
            // Adds the last piece, which no separator ends; for content ending in a separator
            // nothing is added here.
            if (i - position > 0) { result.Add(_値.Substring(position, i - position)); }

            return result;
        }


        public string DisplayText
        {
            get
            {
                // Same as Text; no formatting is applied.
                return Text;
            }
        }

        /// <summary>
        /// この文句で使われている文字列が格納されて参照するプロパティです。
        /// </summary>
        ///<returns>文字列</returns>
		public string Text
        {
            get
            {
                return this.text;
            }
        }

        public int TextLength
        {
            get
            {
                return Text.Length;
            }
        }

        public CodeRange Range
        {
            get
            {
                return this.location;
            }
        }

        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.アノテーション文;
            }
        }

        public override string ToString()
        {
            return String.Format("({0}):{1}", this.GetType().Name, this.Range.Start.LineNo);
        }
    }

}
