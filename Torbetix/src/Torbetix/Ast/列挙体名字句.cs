/*
 * Terminal token for a name within one enum type, which the constructor sets once and EnumPType
 * exposes read-only.
 */
namespace Torbetix.Ast
{
    using Torbetix.TypeModel;

    // Enumの項目初期化子
    [TokenKind(PhraseTypes.列挙体名字句)]
    public class 列挙体名字句 : TerminalToken
    {
        internal readonly PTypeEnum enumType;

        /// <summary>
        /// 名前が属する列挙型です。
        /// </summary>
        public PTypeEnum EnumPType { get => this.enumType; }

        internal 列挙体名字句(string value, PTypeEnum type) : base(value)
        {
            this.enumType = type;
        }

        public override PhraseTypes PhraseType { get => PhraseTypes.列挙体名字句; }
    }
}
