/*
 * Represents a block of statements between opening and closing tokens, with the variables declared
 * in it and optional arguments. It can get the text inside the delimiters in two ways: by slicing
 * the source it was parsed from, or by rebuilding it from the statements. Its value type is always
 * the anonymous procedure type.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 『』で囲まれた文の並び（ブロック）を表現。値としては匿名手順になる。
    /// </summary>
    public class ブロック句 : PhraseBase
    {
        readonly StatementCollection statements;
        readonly IPhrase start;
        readonly IPhrase end;
        readonly VariableList variables;
        /// <summary>
        /// This is set after construction through SetSource. While it is null, ProgramString
        /// rebuilds the text from the statements.
        /// </summary>
        string source;
        /// <summary>
        /// This is set through SetEndWord. When it is present, ProgramString strips it from the end
        /// of the rebuilt text.
        /// </summary>
        string endWord;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="statements">ブロック内の文</param>
        /// <param name="start">開きの字句（なければnull）</param>
        /// <param name="end">閉じの字句（なければnull）</param>
        /// <param name="variables">ブロック内で宣言された変数</param>
        internal ブロック句(StatementCollection statements, IPhrase start, IPhrase end, VariableList variables)
        {
            this.statements = statements;
            this.start = start;
            this.end = end;
            this.variables = variables;
        }

        /// <summary>
        /// ブロック内の文。
        /// </summary>
        public StatementCollection Statements => statements;

        /// <summary>
        /// ブロック内で宣言された変数。
        /// </summary>
        public VariableList Variables => variables;

        /// <summary>
        /// 宣言された引数。引数のないブロックではnull。
        /// </summary>
        public PVariable[] Args { get; internal set; }

        /// <summary>
        /// ブロックを解析した元のソース文字列を設定します。
        /// </summary>
        internal void SetSource(string source)
        {
            this.source = source;
        }

        /// <summary>
        /// 文字列から解析したブロックの終わりの語を設定します。
        /// </summary>
        internal void SetEndWord(string endWord)
        {
            this.endWord = endWord;
        }

        /// <summary>
        /// 囲いの内側のプログラム文字列。元のソースがあればそこから切り出し、なければ文から組み立てる。
        /// </summary>
        public string ProgramString
        {
            get
            {
                if (source != null && start != null && end != null)
                {
                    // The slice starts just after the opener's last character and ends just before
                    // the closer's first character. For example, an opener ending at 4 and a
                    // closer starting at 11 give from 5, to 11 and a 6-character result.
                    int from = start.Range.End.CharPosition + 1;
                    int to = end.Range.Start.CharPosition;
                    // Reversed or out-of-range positions fall through to the rebuilt text instead
                    // of making Substring throw.
                    if (0 <= from && from <= to && to <= source.Length)
                    {
                        return source.Substring(from, to - from);
                    }
                }
                string text = statements.ToString();
                // Without an end word, or when the text does not end with it, the statement text
                // is returned whole.
                return endWord != null && text.EndsWith(endWord) ? text.Substring(0, text.Length - endWord.Length) : text;
            }
        }

        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public override string Text => (start?.Text ?? string.Empty) + statements.ToString() + (end?.Text ?? string.Empty);

        /// <summary>
        /// 開きから閉じまでの範囲。
        /// </summary>
        public override CodeRange Range => start != null && end != null ? new CodeRange(start.Range.Start, end.Range.End) : CodeRange.Empty;

        /// <summary>
        /// 文節種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.ブロック句;

        /// <summary>
        /// ブロックは値として匿名手順になる。
        /// </summary>
        public override PType GetPType() => PluginManager.ConvertType(typeof(CoreLibrary.匿名手順));
    }
}
