/*
 * Terminal token for a property reference: its PType, member info, display text and hint link all
 * come from the wrapped IPPropertyInfo.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // 設定項目名定数
    [TokenKind(PhraseTypes.設定項目名字句)]
    public class 設定項目名字句 : 種類メンバ名字句, IHintProvider, ICodeElement
    {
        private readonly IPPropertyInfo propertyInfo;

        internal 設定項目名字句(string value, IPPropertyInfo info) : base(value)
        {
            propertyInfo = info;
        }

        internal 設定項目名字句(string value, IPPropertyInfo info, CodeRange codeRange) : base(value, codeRange)
        {
            propertyInfo = info;
            Range = codeRange;
        }

        public override PhraseTypes PhraseType { get => PhraseTypes.設定項目名字句; }
        
        public override PType GetPType() => this.propertyInfo.ValueType;

        /// <summary>
        /// Appends "#" and the property name to the declaring type's doc URL, e.g. base "u" and
        /// property P give "u#P"; a null or empty base URL yields null.
        /// </summary>
        public string GetHintUrl()
        {
            string obj = this.propertyInfo.DeclaringType.GetDocUrl();
            if (!string.IsNullOrEmpty(obj))
            {
                return obj + "#" + this.propertyInfo.Name;
            }
            return null;
        }
        
        public IPPropertyInfo PropertyInfo => propertyInfo;

        public override IPMemberInfo MemberInfo => propertyInfo;

        public override string DisplayText
        {
            get
            {
                // Same layout as the field token but ending in " (設定項目)"; the ":" and type name
                // are left out when the value type is null.
                string typeText;
                if (this.propertyInfo.ValueType != null)
                {
                    typeText = ":" + this.propertyInfo.ValueType.Name;
                }
                else
                {
                    typeText = "";
                }
                
                return this.propertyInfo.DeclaringType.Name + "の" + base.DisplayText + typeText + " (設定項目)";
            }
        }
    }
}
