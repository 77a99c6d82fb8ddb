/*
 * Identifier text with its source range; QuotedIdentName keeps a separate Name alongside the
 * written Text.
 */
namespace Torbetix.Ast
{
    using System;

    public class IdentName
    {
        private string text;
        private CodeRange range;

        public IdentName(string text, CodeRange range)
        {
            Text = text;
            Range = range;
        }

        /// <summary>
        /// Copies ActualText and Range from the phrase at construction.
        /// </summary>
        public IdentName(IPhrase nameToken)
        {
            Text = nameToken.ActualText;
            Range = nameToken.Range;
        }
        
        public string Text { get => text; set => text = value;}

        /// <summary>
        /// By default Name and Text share one field, so setting either changes both;
        /// QuotedIdentName overrides Name to use its own field.
        /// </summary>
        public virtual string Name { get => text; set => text = value;}

        public CodeRange Range { get => range; set => range = value; }
        
        public override string ToString() => Text;
    }

    public class QuotedIdentName : IdentName
    {
        private string name;

        public QuotedIdentName(string name, string text, CodeRange range) : base(text, range)
        {
            this.name = name;
        }

        public override string Name { get => name; set => name = value; }
    }
}
