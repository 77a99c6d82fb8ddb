/*
 * Models a two-operand expression. It keeps the left operand, the operator and the right operand
 * separately, next to the full phrase list used for traversal. Its type is worked out from those
 * parts on each call and is never cached.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 左右の句を演算子で結ぶ二項演算式を表現。
    /// </summary>
    public class 二項演算式 : PhraseContainer, IExpressionPhrase
    {
        /// <summary>
        /// 演算子の左側の句。
        /// </summary>
        public readonly IPhrase LeftPhrase;

        /// <summary>
        /// 演算子の字句。
        /// </summary>
        public readonly IPhrase OperatorPhrase;

        /// <summary>
        /// 演算子の右側の句。
        /// </summary>
        public readonly IPhrase RightPhrase;

        /// <summary>
        /// Holds every phrase in source order, whitespace included, so it can hold more items than
        /// the three parts above.
        /// </summary>
        readonly IPhrase[] phrases;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="left">左側の句</param>
        /// <param name="op">演算子</param>
        /// <param name="right">右側の句</param>
        /// <param name="phrases">空白を含む、式を構成する句すべて</param>
        internal 二項演算式(IPhrase left, IPhrase op, IPhrase right, IPhrase[] phrases)
        {
            this.LeftPhrase = left;
            this.OperatorPhrase = op;
            this.RightPhrase = right;
            this.phrases = phrases;
        }

        /// <summary>
        /// 式を構成する句すべて。
        /// </summary>
        public override IPhrase[] Phrases => phrases;

        /// <summary>
        /// 文節種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.二項演算式;

        /// <summary>
        /// 比較・論理の演算子なら真偽値、それ以外は左側の句（なければ右側の句）の型。
        /// </summary>
        public override PType GetPType()
        {
            // Checked before the operands, so a comparison such as a > b gives the converted
            // Boolean type even when both sides are numbers.
            if (OperatorPhrase is ICompareOperator)
            {
                return PluginManager.ConvertType(WKTypes.Boolean);
            }
            // With no left phrase the right one decides; with neither, the result is null.
            return LeftPhrase?.GetPType() ?? RightPhrase?.GetPType();
        }

        /// <summary>
        /// 式の型の基本型。型が決まらなければ(型を問わない引数など)「数値」。
        /// </summary>
        public PPrimitiveType GetPrimitiveType()
        {
            PType type = GetPType();
            // The variant check comes first, so an untyped operand gives 数値 instead of reading
            // PrimitiveType.
            return PType.IsVariant(type) ? PPrimitiveType.数値 : type.PrimitiveType;
        }
    }
}
