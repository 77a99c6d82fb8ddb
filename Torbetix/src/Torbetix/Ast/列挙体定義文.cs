/*
 * Represents an enumeration definition with a name and arrays of key and value phrases. The
 * constructor scans the phrase list for a common element type and switches to a compound type once
 * two different types appear. GetKeyString reads a key's text according to the key's phrase kind.
 */
using System;
using Torbetix.CoreLibrary;
using Torbetix.Ast;

namespace Torbetix.Ast
{
    /// <summary>
    /// 構文木の文を提供する「Torbetix.Ast.ICodeElement」クラスを継承するクラスです。列挙体定義文を表します。
    /// </summary>
    public class 列挙体定義文 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase, Torbetix.Ast.IConstantPhrase
    {
        private readonly string _Name;

        public readonly IPhrase[] Keys, Values;
        internal readonly IPhrase[] valuePhrases;
        private Torbetix.TypeModel.PType _ElementType;
        
        private bool _IsCompoundType;

        internal 列挙体定義文(string name, IPhrase[] keys, IPhrase[] values, IPhrase[] phrases)
        {
            this._Name = name;
            this.Keys = keys;
            this.Values = values;
            this.valuePhrases = phrases;

            // Scans the phrases argument, not Values. With types A, A, B, ElementType becomes A at
            // the first phrase and is unchanged at the second. At the third the definition becomes
            // compound with ElementType cleared, and later phrases are skipped. An empty array
            // leaves ElementType null and IsCompoundType false.
            for (int i = 0; i < phrases.Length; i++)
            {
                // If ElementType is already set, a phrase whose type is null also differs and
                // makes the definition compound. A null type before any type has been found
                // changes nothing.
                if (!this._IsCompoundType && this._ElementType != phrases[i].GetPType())
                {
                    if (_ElementType == null)
                    {
                        _ElementType = phrases[i].GetPType();
                    }
                    else
                    {
                        this._IsCompoundType = true;
                        this._ElementType = null;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the phrase kinds in order and returns null for any other kind; an index outside
        /// Keys throws IndexOutOfRangeException.
        /// </summary>
        public string GetKeyString(int i)
        {
            var current = this.Keys[i];

            if (current is 連結文字列句)
            {
                return (current as 連結文字列句).ActualText;
            }

            if (current is 文字列定数句)
            {
                return (current as 文字列定数句).ActualText;
            }

            if (current is Torbetix.Ast.DoubleQuotedPhrase)
            {
                // A quoted phrase returns the text of the phrase inside the quotes.
                return (current as Torbetix.Ast.DoubleQuotedPhrase).ActualPhrase.ActualText;
            }

            if (current is 名前句)
            {
                return (current as 名前句).ActualText;
            }

            return null;
        }

        public override PhraseTypes PhraseType { get { return PhraseTypes.列挙体定義文; } }

        public override IPhrase[] Phrases
        {
            get
            {
                return this.valuePhrases;
            }
        }

        public Torbetix.TypeModel.PType ElementType
        {
            get { return this._ElementType; }
            // These setters let callers replace what the constructor worked out; setting one does
            // not update the other.
            set { this._ElementType = value; }
        }

        public bool IsCompoundType
        {
            get { return this._IsCompoundType; }
            set { this._IsCompoundType = value; }
        }

        public string Name
        {
            get
            {
                return this._Name;
            }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The definition as a whole evaluates to a 辞書 dictionary, whatever its element type.
            return Torbetix.TypeModel.PluginManager.GetProduireType(typeof(Torbetix.CoreLibrary.辞書));
        }

        public override string ToString()
        {
            return String.Format("{0}({1})", this.Text, this.GetType().Name);
        }
    }
}
