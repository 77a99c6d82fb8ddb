/*
 * A dynamic call that stands for a comparison. It keeps the two compared phrases and always
 * reports the boolean type, whichever overload was resolved.
 */
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
namespace Torbetix.Ast
{
	public sealed class CompareCallExpression : DynamicCallExpression
	{
		public	readonly	IPhrase		LeftPhrase;
		public	readonly	IPhrase		RightPhrase;
		
		internal CompareCallExpression( IPrototypeExpression expr, IPhrase leftPhrase, IPhrase rightPhrase, OverloadCollection overloads ) : base( expr, overloads )
		{
			this.LeftPhrase		= leftPhrase;
			this.RightPhrase	= rightPhrase;
		}
		public override PhraseTypes PhraseType	{ get{ return PhraseTypes.CompareCallExpression; } }
		/// <summary>
		/// Casts the prototype's verb to 予約動詞語 with `as` and reads its VerbType.
		/// </summary>
		public ReservedVerbs VerbType{ get{ return (protoExpr.PVerb as 予約動詞語).VerbType; } }
		/// <summary>
		/// The result type is fixed here, so a resolved method's return type is never used for
		/// comparisons.
		/// </summary>
		public override PType GetPType()	{ return 真偽値.BooleanType; }
		public override string ToString()
		{
			return string.Format( "{0}({1})", Text, this.GetType().Name );
		}
	}
}
