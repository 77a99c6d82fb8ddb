/*
 * Represents a statement that changes a variable. It keeps the target phrase and the new content
 * phrase alongside the sentence handled by SpecialStatement.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 変数を変更する「Torbetix.Ast.IStatement」文です。
    /// </summary>
    public class 変える文 : Torbetix.Ast.SpecialStatement
    {
        public readonly IPhrase 対象;
        public readonly IPhrase 内容;

        /// <summary>
        /// 対象の句と内容の句から初期化します。
        /// </summary>
		internal 変える文(Sentence sentence, IPhrase variablePhrase, IPhrase valuePhrase)
            : base(sentence)
        {
            this.対象 = variablePhrase;
            this.内容 = valuePhrase;
        }


        public override PhraseTypes PhraseType
        {
            get 
            {
                return PhraseTypes.変える文; 
            }
        }
    }
}
