/*
 * Defines statements such as imports, resource and assembly imports, and references. MetaStatement
 * wraps a parsed Sentence and forwards its text, range, phrases and position lookup to it. Each
 * subclass only names its kind and reads a file name from the phrase marked with the particle を.
 */
using System;

namespace Torbetix.Ast
{
    public abstract class MetaStatement : Torbetix.Ast.IStatement, Torbetix.Ast.IPhraseContainer, Torbetix.Ast.ICodeElementContainer
    {
        /// <summary>
        /// Shared with subclasses so their FileName getters can query the sentence's phrases.
        /// </summary>
        protected Torbetix.Ast.Sentence sentence;

        internal MetaStatement(Torbetix.Ast.Sentence sentence)
        {
            this.sentence = sentence;
        }

        public Torbetix.Ast.Sentence Sentence
        {
            get { return this.sentence; }
        }

        public abstract PhraseTypes PhraseType
        {
            get;
        }
        public string Text
        {
            get { return this.sentence.Text; }
        }

        public int TextLength
        {
            // Computed from Text on each access, so it follows the sentence's current text.
            get { return Text.Length; }
        }

        public CodeRange Range
        {
            get { return this.sentence.Range; }
        }

        public override string ToString()
        {
            return string.Format("{2}({0}):{1}", this.GetType().Name, this.Range.Start.LineNo, this.Text);
        }

        public Torbetix.Ast.ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            return this.sentence.GetElementFromPosition(comp);
        }

        public IPhrase[] Phrases
        {
            get { return this.sentence.Phrases; }
        }
    }

    public class ImportResourceStatement : MetaStatement
    {
        public ImportResourceStatement(Sentence sentence)
            : base(sentence)
        {
        }

        public string FileName
        {
            // Takes the actual text of the phrase marked with を as the file name.
            get { return this.sentence.GetPhrase("を").ActualText; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ImportResourceStatement; }
        }
    }

    public class ImportAssemblyStatement : MetaStatement
    {
        public ImportAssemblyStatement(Sentence sentence)
            : base(sentence)
        {
        }

        public string FileName
        {
            get { return this.sentence.GetPhrase("を").ActualText; }
        }
        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ImportAssemblyStatement; }
        }
    }

    public class ImportStatement : MetaStatement, IHintProvider
    {
        /// <summary>
        /// Plugin reference supplied by whoever creates the statement; this class only stores it.
        /// </summary>
        internal PluginReference Plugin;

        public ImportStatement(Sentence sentence, PluginReference plugin)
            : base(sentence)
        {
            this.Plugin = plugin;
        }

        public string FileName
        {
            get { return this.sentence.GetPhrase("を").ActualText; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ImportStatement; }
        }

        /// <summary>
        /// Relative path of the help page about import syntax.
        /// </summary>
        public string GetHintUrl()
        {
            return "/syntax/import.htm";
        }
    }

    public class CorrespondStatement : MetaStatement
    {
        public CorrespondStatement(Sentence sentence)
            : base(sentence)
        {
        }

        public string FileName
        {
            get { return this.sentence.GetPhrase("を").ActualText; }
        }
        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ImportStatement; }
        }
    }

    public class ReferStatement : MetaStatement
    {
        /// <summary>
        /// The constructor leaves this public field unset, so it stays null until other code
        /// assigns it.
        /// </summary>
        public ProduireFile ReferProduireFile;

        public ReferStatement(Sentence sentence)
            : base(sentence)
        {
        }

        public string FileName
        {
            get { return this.sentence.GetPhrase("を").ActualText; }
        }
        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.参照する文; }
        }
    }

}
