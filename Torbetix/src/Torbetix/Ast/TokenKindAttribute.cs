/*
 * Class-level attribute tagging a token class with its PhraseTypes value, kept in a read-only
 * field.
 */
namespace Torbetix.Ast
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TokenKindAttribute : Attribute
    {
        public readonly PhraseTypes PhraseType;

        public TokenKindAttribute(PhraseTypes phraseType) => PhraseType = phraseType;
    }
}
