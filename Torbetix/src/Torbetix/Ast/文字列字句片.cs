/*
 * A string fragment token. Its raw source text is kept unchanged. ActualText is a lazily cached
 * copy in which each newline sequence is converted to the environment newline. UnescapeNewLines is
 * also shared with 文字列定数句.
 */
using System;
using System.Text;
using System.Diagnostics;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 文字列字句片。
    /// </summary>
    public sealed class 文字列字句片 : Token, IConstantPhrase
    {
        /// <summary>
        /// The raw text is hidden from the debugger view. Text returns it, with null replaced by an
        /// empty string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _text;
        /// <summary>
        /// This caches the ActualText result. It stays null until first access.
        /// </summary>
        private string _byText;

        /// <summary>
        /// This takes both the range and the text from an existing token.
        /// </summary>
        internal 文字列字句片(Token it) : base(it.Range)
        {
            this._text = it.Text;
        }

        internal 文字列字句片(string txt) : base(CodeRange.Empty)
        {
            this._text = txt;
        }

        internal 文字列字句片(string txt, CodeRange rnd) : base(rnd)
        {
            this._text = txt;
        }

        /// <summary>
        /// Used only to build the shared Empty instance, which has empty text and an empty range.
        /// </summary>
        private 文字列字句片() : base(CodeRange.Empty)
        {
            this._text = string.Empty;
        }

        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public override string Text => _text == null ? string.Empty : _text;

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public override string ActualText
        {
            get
            {
                // The conversion runs once, and later reads return the cached string.
                if (this._byText == null)
                {
                    this._byText = UnescapeNewLines(this._text);
                }
                return this._byText;
            }
        }

        /// <summary>
        /// 空要素。
        /// </summary>
        public static 文字列字句片 Empty = new 文字列字句片();

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.文字列字句片;

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType() => PluginManager.ConvertType(WKTypes.String);

        /// <summary>
        /// 改行コードを環境の改行に揃える。
        /// </summary>
        internal static string UnescapeNewLines(string text)
        {
            // A null input gives an empty string.
            if (text == null)
            {
                return "";
            }
            else
            {
                string rs;
                // Text without any '\n' is returned as the same string, without copying.
                int at = text.IndexOf('\n');
                if (at != -1)
                {
                    var sb = new StringBuilder();
                    int ex = 0;
                    do
                    {
                        int nr = 1;
                        // A '\r' just before the '\n' is included in the break, so both characters
                        // are replaced. A lone '\r' is left as it is.
                        if (at > 0 && text[at - 1] == '\r')
                        {
                            --at;
                            ++nr;
                        }
                        // The text between breaks is copied, and AppendLine adds
                        // Environment.NewLine. For "a\r\nb\nc" this gives "a", newline, "b",
                        // newline, "c".
                        sb.Append(text.Substring(ex, at - ex));
                        sb.AppendLine();
                        at += nr;
                        ex = at;
                        at = text.IndexOf('\n', at);
                    } while (at != -1);
                    // This appends whatever follows the last break.
                    sb.Append(text.Substring(ex));
                    rs = sb.ToString();
                }
                else
                {
                    rs = text;
                }
                return rs;
            }
        }

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            // This uses the raw field, so a null text shows as empty here.
            return $"{_text}({GetType().Name})";
        }
    }
}
