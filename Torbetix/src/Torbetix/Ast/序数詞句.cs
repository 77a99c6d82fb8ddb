/*
 * Represents an ordinal phrase built from an index phrase and a measure word. The measure word is
 * normalised by removing a trailing 目.
 */
using Torbetix.TypeModel;
using System;
using Torbetix.CoreLibrary;

namespace Torbetix.Ast
{
    public class 序数詞句 : Torbetix.Ast.PhraseContainer
    {

        private readonly IPhrase[] Elements;
        private readonly IPhrase IndexPhrase;
        private readonly string _MeasureWord;

        public 序数詞句(IPhrase index, IPhrase measureToken, IPhrase[] phrases)
        {
            IndexPhrase = index;
            _MeasureWord = measureToken.ActualText;
            // Only one trailing 目 is removed: 番目 becomes 番, and a word without 目 is kept as it is.
            if (_MeasureWord.EndsWith("目"))
            {
                _MeasureWord = _MeasureWord.Substring(0, _MeasureWord.Length - 1);
            }
            this.Elements = phrases;
        }

        public override IPhrase[] Phrases
        {
            get
            {
                return this.Elements;
            }
        }

        public IPhrase Index
        {
            get
            {
                return IndexPhrase;
            }
        }

        public string MeasureWord
        {
            get { return _MeasureWord; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // This kind reports no type; 主序数詞句 resolves one through its receiver.
            return null;
        }

        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.序数詞句;
            }
        }
    }
}
