/*
 * Terminal token for a field reference, holding its IPField so that the token's PType and member
 * info both come from that field.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // フィールド値定数
    [TokenKind(PhraseTypes.フィールド名字句)]
    public class フィールド名字句 : 種類メンバ名字句
    {
        protected IPField fieldInfo;

        internal フィールド名字句(string value, IPField field) : base(value)
        {
            this.fieldInfo = field;
        }

        internal フィールド名字句(string value, IPField field, CodeRange codeRange) : base(value, codeRange)
        {
            this.fieldInfo = field;
            Range = codeRange;
        }

        public override PhraseTypes PhraseType { get => PhraseTypes.フィールド名字句; }
        
        public override PType GetPType() => fieldInfo.ValueType;
        
        public IPField FieldInfo => fieldInfo;
        
        public override IPMemberInfo MemberInfo => fieldInfo;
        
        public override string DisplayText
        {
            get
            {
                // Formats as declaring type name, "の", the base display text, ":" plus the value
                // type name when one exists, then " (種類変数)"; e.g. declaring type A, base text B
                // and value type N give "AのB:N (種類変数)", and without a value type "AのB (種類変数)".
                string typeText;
                if (this.fieldInfo.ValueType != null)
                {
                    typeText = ":" + fieldInfo.ValueType.Name;
                }
                else
                {
                    typeText = "";
                }
                return fieldInfo.DeclaringType.Name + "の" + base.DisplayText + typeText + " (種類変数)";
            }
        }
    }
}
