/*
 * Represents a variable declaration statement. On top of the 変数宣言句 it extends, it records the
 * phrase giving the initial value and whether the variable was declared static. Both are fixed at
 * construction and are only read afterwards.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Torbetix.Ast.IPhrase」の文です。変数の宣言文を表します。
    /// </summary>
    public class DeclareFieldStatement : Torbetix.Ast.変数宣言句
    {
        private IPhrase _ValuePhrase;
        private bool _IsStatic;

        internal DeclareFieldStatement(PVariable value, IPhrase valuePhrase, IPhrase[] phrases, bool staticAttribute)
            : base(value, phrases)
        {
            this._ValuePhrase = valuePhrase;
            this._IsStatic = staticAttribute;
        }

        /// <summary>
        /// 初期値を取得します。
        /// </summary>
        public IPhrase ValuePhrase
        {
            get { return this._ValuePhrase; }
        }

        /// <summary>
        /// 静的変数であるかを取得します。
        /// </summary>
        public bool IsStatic
        {
            get { return this._IsStatic; }
        }

        /// <summary>
        /// Overrides the base kind so consumers can tell a field declaration apart from a plain
        /// 変数宣言句.
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.DeclareFieldStatement;
            }
        }
    }
}
