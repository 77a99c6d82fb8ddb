/*
 * Represents a dictionary literal as parallel arrays, where Keys[i] pairs with Values[i], plus the
 * full child array including the brackets. Its static type is always the core library's 辞書 type
 * looked up through PluginManager, whatever the keys and values hold. GetKeyString lets a consumer
 * tell keys written as names from keys written as expressions.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「[名前=値, ...]」のように、括弧で囲んだ辞書定数を表す句です。
    /// </summary>
    public class 辞書定数句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// キーの句です。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _Keys;

        /// <summary>
        /// 値の句です。キーと同じ順に並びます。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _Values;

        /// <summary>
        /// 括弧を含むすべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal 辞書定数句(Torbetix.Ast.IPhrase[] keys, Torbetix.Ast.IPhrase[] values, Torbetix.Ast.IPhrase[] phrases)
        {
            this._Keys = keys;
            this._Values = values;
            this._文句 = phrases;
        }

        /// <summary>
        /// キーの句の配列です。
        /// </summary>
        public Torbetix.Ast.IPhrase[] Keys
        {
            get { return this._Keys; }
        }

        /// <summary>
        /// 値の句の配列です。
        /// </summary>
        public Torbetix.Ast.IPhrase[] Values
        {
            get { return this._Values; }
        }

        /// <summary>
        /// 名前として書かれたキーならその文字列を、式のキーならnullを返します。
        /// </summary>
        public string GetKeyString(int index)
        {
            // Bare words used as keys were turned into 名前句 by the parser.
            if (this._Keys[index] is 名前句 name)
            {
                // ActualText is returned, so a key built from an IdentName yields its Name rather
                // than its source text; an index outside Keys throws IndexOutOfRangeException.
                return name.ActualText;
            }
            return null;
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.辞書定数句; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            return PluginManager.GetProduireType(typeof(Torbetix.CoreLibrary.辞書));
        }
    }
}
