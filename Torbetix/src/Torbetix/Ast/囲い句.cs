/*
 * The base for enclosed phrases: a start mark, inner phrases and an end mark. The inner content is
 * collapsed once, in the constructor, into ActualPhrase, and typing and text are taken from it.
 * Phrases rebuilds the full sequence on each call. IsEnclosure recognises enclosures by
 * PhraseType, and PPhrase.GetActual and 連結文字列句 use it.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 囲い句。
    /// </summary>
    public abstract class 囲い句 : PhraseContainer, IProduireClass
    {
        /// <summary>
        /// 実際の要素。
        /// </summary>
        public readonly IPhrase ActualPhrase;

        /// <summary>
        /// 開始の印句。
        /// </summary>
        internal readonly IPhrase startPhrase;

        /// <summary>
        /// 内容。
        /// </summary>
        internal readonly IPhrase[] innerPhrases;

        /// <summary>
        /// 終了の印句。
        /// </summary>
        internal readonly IPhrase endPhrase;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        protected 囲い句(IPhrase start, IPhrase end)
            : this(start, new IPhrase[] { }, end)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        protected 囲い句(IPhrase start, IPhrase[] innerPhrases, IPhrase end)
        {
            // The constructor keeps the inner array as given. ActualPhrase is computed from it
            // here and nowhere else.
            this.startPhrase = start;
            this.innerPhrases = innerPhrases;
            // Whitespace and comments are dropped. No remaining phrase gives null, one gives that
            // phrase, and several are combined, which can give a ParseErrorPhrase.
            this.ActualPhrase = PPhrase.CompactPhrases(this.innerPhrases);
            this.endPhrase = end;
        }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases
        {
            get
            {
                // A new array is built on each call, holding the start mark, the inner phrases and
                // the end mark. With no inner phrases it is [start, end].
                var result = new IPhrase[this.innerPhrases.Length + 2];
                result[0] = this.startPhrase;
                if (innerPhrases.Length == 1)
                {
                    result[1] = innerPhrases[0];
                }
                else if (innerPhrases.Length != 0)
                {
                    System.Array.Copy(this.innerPhrases, 0, result, 1, this.innerPhrases.Length);
                }
                result[result.Length - 1] = this.endPhrase;
                return result;
            }
        }

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public override string ActualText => this.ActualPhrase?.ActualText ?? "";

        /// <summary>
        /// 表示するテキスト。
        /// </summary>
        public override string DisplayText => this.ActualPhrase?.DisplayText ?? "";

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType() => this.ActualPhrase?.GetPType();

        /// <summary>
        /// 囲まれている中身。
        /// </summary>
        [設定項目]
        public IPhrase 中身
        {
            // Double-quoted content is unwrapped. Because the nested phrase's own 中身 is used,
            // several layers of double quotes are all removed. Other enclosure kinds are returned
            // as they are.
            get
            {
                var actual = this.ActualPhrase;
                if (actual is DoubleQuotedPhrase)
                {
                    actual = (actual as DoubleQuotedPhrase).中身;
                }
                return actual;
            }
        }

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            // Only the text is returned, without the type name or range.
            return Text;
        }

        /// <summary>
        /// The check uses PhraseType, not the class. Any subclass reporting one of these kinds
        /// qualifies, such as 型名囲い句, which inherits the 丸囲い句 kind.
        /// </summary>
        internal static bool IsEnclosure(IPhrase phrase)
        {
            if (phrase == null) return false;
            switch (phrase.PhraseType)
            {
                case PhraseTypes.DoubleQuoted:
                case PhraseTypes.丸囲い句:
                case PhraseTypes.四角囲い句:
                    return true;
                default:
                    return false;
            }
        }
    }
}
