/*
 * An identifier name that defers to a wrapped phrase, reading its name and type from that phrase
 * on each access instead of fixing them at construction.
 */
using System;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class PendingIdentName : IdentName
    {
        private readonly IPhrase phrase;

        public PType ProduireType => phrase.GetPType()!;

        public override string Name => phrase.ActualText;

        public PendingIdentName(IPhrase phrase)
            : base(phrase.ActualText, phrase.Range)
        {
            this.phrase = phrase;
        }
    }
}
