/*
 * Represents a generic type name together with its type arguments. The full phrase list keeps
 * separators. GetElements filters out whitespace, line breaks, commas and operators, and caches
 * the result on first use.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// ジェネリック型の名前と型引数を参照する句を表現する「Torbetix.Ast.PhraseContainer」クラスです。 
    /// </summary>
    public class ジェネリック型名句 : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// このフレーズのすべての文句の配列を格納します。
        /// </summary>
        private readonly IPhrase[] _Phrases;
        private IPhrase[] _Elements;

        /// <summary>
        /// ジェネリック型を作るための名前です。
        /// </summary>
        public readonly IPhrase TypeName;

        /// <summary>
        /// このフレーズのすべての文句の配列を格納します。
        /// </summary>
        ///<returns>このフレーズのすべての文句の配列</returns>
		public override IPhrase[] Phrases
        {
            get { return this._Phrases; }
        }

        /// <summary>
        /// 文句の種類を取得します。常に「|PhraseTypes.ジェネリック型名句|」を結果として返します。 
        /// </summary>
        ///<returns>常に | PhraseTypes.ジェネリック型名句 |</returns>
		public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ジェネリック型名句; }
        }

        public ジェネリック型名句(IPhrase typeName ,IPhrase[] phrases)
        {
            this.TypeName = typeName;
            this._Phrases = phrases;
        }

        public IPhrase[] GetElements()
        {
            // Built once and cached. For phrases [A, comma, space, B] the result is [A, B], and
            // later calls return that same array.
            if (_Elements == null) {
                var ar = new PhraseCollection();
                foreach (var item in _Phrases)
                {
                    if (!PPhrase.IsWhiteSpaceNewLine(item) 
                        && item.PhraseType != PhraseTypes.カンマ字句 
                        && !(item is IOperator))
                    {
                        ar.Add(item);
                    }
                }

                _Elements = ar.ToArray();
            }

            return _Elements;
        }

        public int GetElementCount()
        {
            // After GetElements has run, the cached length is returned.
            if (_Elements != null) { return _Elements.Length; }

            // Before that, only whitespace, line breaks and commas are skipped, so operator
            // phrases are counted here but left out by GetElements.
            int count = 0;
            foreach (var item in _Phrases)
            {
                if (!PPhrase.IsWhiteSpaceNewLine(item)
                    && item.PhraseType != PhraseTypes.カンマ字句)
                {
                    count++;
                }
            }

            return count;
            
        }
    }
}
