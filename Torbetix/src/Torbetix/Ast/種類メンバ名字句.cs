/*
 * Abstract base for tokens tied to a type member; subclasses supply MemberInfo, whose declaring
 * type decides whether the token matches a given Construct.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // 種類メンバ定数値
    public abstract class 種類メンバ名字句 : TerminalToken
    {
        public abstract IPMemberInfo MemberInfo { get; }

        protected 種類メンバ名字句(string value) : base(value) { }

        protected 種類メンバ名字句(string value, CodeRange range) : base(value, range) { }

        internal bool MatchesConstruct(Construct construct) => MemberInfo.DeclaringType.IsAssignable(construct);
    }
}
