/*
 * Represents an array literal with two views of its contents: every phrase from the opening to the
 * closing bracket, and only the element phrases. An assignment target can give it a concrete array
 * type through SetArrayType; until then GetPType reports a flexible array with no element type.
 * The type is mutable state on the phrase, so the last SetArrayType call decides what GetPType
 * returns.
 */
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「[1, 2, 3]」のように、括弧で囲んだ配列定数を表す句です。
    /// </summary>
    public class 配列句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 括弧を含むすべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        /// <summary>
        /// 区切りや空白を除いた要素の句です。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _要素;

        /// <summary>
        /// 代入先から与えられた配列の型です。
        /// </summary>
        private Torbetix.TypeModel.PTypeArray _ArrayPType;

        internal 配列句(Torbetix.Ast.IPhrase openBracket, Torbetix.Ast.IPhrase[] elements, Torbetix.Ast.IPhrase closeBracket)
        {
            // all keeps source order for the container while actual drops separators; for [1, 2]
            // with elements 1, comma, blank, 2, all has 6 entries and actual has 2.
            List<Torbetix.Ast.IPhrase> all = new List<Torbetix.Ast.IPhrase>();
            List<Torbetix.Ast.IPhrase> actual = new List<Torbetix.Ast.IPhrase>();
            all.Add(openBracket);
            foreach (var phrase in elements)
            {
                all.Add(phrase);
                // Commas, full stops and blanks only separate the elements.
                if (!(phrase is カンマ字句) && !(phrase is 句点字句) && !PPhrase.IsWhiteSpaceNewLine(phrase))
                {
                    actual.Add(phrase);
                }
            }
            all.Add(closeBracket);
            this._文句 = all.ToArray();
            this._要素 = actual.ToArray();
        }

        /// <summary>
        /// 要素の句の配列です。
        /// </summary>
        public Torbetix.Ast.IPhrase[] ActualPhrases
        {
            get { return this._要素; }
        }

        /// <summary>
        /// 配列の型です。型が与えられていないときはnullです。
        /// </summary>
        public Torbetix.TypeModel.PTypeArray ArrayPType
        {
            get { return this._ArrayPType; }
        }

        /// <summary>
        /// 代入先の配列の型を設定します。
        /// </summary>
        public void SetArrayType(Torbetix.TypeModel.PTypeArray arrayType)
        {
            // A later call overwrites an earlier one, and passing null brings back the flexible
            // default in GetPType.
            this._ArrayPType = arrayType;
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.配列句; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Without a type from the assignment target the literal is a flexible array.
            return this._ArrayPType ?? Torbetix.TypeModel.PTypeArray.GetInstance((Torbetix.TypeModel.PType)null, Torbetix.TypeModel.PTypeArray.ArrayKind.Flex);
        }
    }
}
