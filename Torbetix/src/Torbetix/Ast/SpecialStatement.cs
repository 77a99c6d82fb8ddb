/*
 * Defines the AST nodes for special statements, each a thin wrapper around one parsed prototype
 * sentence. SpecialStatement forwards text, length, range, phrases and verb data to that sentence.
 * Each subclass adds only a PhraseTypes tag, a hint page path, or phrases pulled out of the
 * sentence by particle. CreateObjectExpression also resolves the created type while it is being
 * constructed, and may rewrite its sentence so that the type name becomes a typed token. ブロック終了文
 * does not wrap a sentence; it reports the text and range of one end phrase, with fallbacks when
 * that phrase is absent.
 */
using System;
using Torbetix.TypeModel;
using App.Invocation;

namespace Torbetix.Ast
{
    /// <summary>
    /// Base for statements whose text, range and verb all come from one wrapped sentence. The node
    /// keeps no text of its own, so any change to the sentence shows through every property here.
    /// </summary>
    public abstract class SpecialStatement : IStatement, IPhraseContainer, IVerbTokenOwner
    {
        public readonly IPrototypeSentence Sentence;
        /// <summary>
        /// No constructor shown sets this field, so it stays null until it is assigned from
        /// outside.
        /// </summary>
        public IPhrase PrepositionPhrase;
        protected SpecialStatement(IPrototypeSentence sentence)
        {
            Sentence = sentence;
        }
        public string DisplayText
        {
            get { return Text; }
        }

        public string Text
        {
            get
            {
                return Sentence.Text;
            }
        }

        public int TextLength
        {
            get
            {
                return Sentence.TextLength;
            }
        }

        public CodeRange Range
        {
            get
            {
                return Sentence.Range;
            }
        }

        public virtual PhraseTypes PhraseType
        {
            get { return PhraseTypes.SpecialSentence; }
        }
        public override string ToString()
        {
            return string.Format("{2}({0}):{1}", GetType().Name, Range.Start.LineNo, Text);
        }
        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // Hit testing is delegated to the sentence. A sentence that is not a phrase container
            // yields null, so callers get no element rather than the whole statement.
            if (Sentence is IPhraseContainer)
                return (Sentence as IPhraseContainer).GetElementFromPosition(position);
            return null;
        }

        public IPhrase[] Phrases
        {
            get
            {
                if (Sentence is IPhraseContainer)
                    return (Sentence as IPhraseContainer).Phrases;
                // A sentence that is not a container is reported as the only phrase, so in that
                // case callers get a one-element array holding the sentence itself.
                return new IPhrase[] { Sentence };
            }
        }

        public 動詞字句 動詞字句
        {
            get
            {
                return Sentence.動詞字句;
            }
        }

        public 動詞語 PVerb
        {
            get
            {
                return Sentence.PVerb;
            }
        }
    }
    public class 返す文 : SpecialStatement, IHintProvider
    {
        /// <summary>
        /// Stored exactly as given. The base class still reports text and range from the whole
        /// sentence, not from this phrase.
        /// </summary>
        public readonly IPhrase ReturnPhrase;

        public 返す文(IPrototypeSentence sentence, IPhrase returnPhrase) : base(sentence)
        {
            ReturnPhrase = returnPhrase;
        }

        public override PhraseTypes PhraseType { get { return PhraseTypes.返す文; } }

        public string GetHintUrl()
        {
            return "/syntax/procedure.html";
        }
    }

    public class AssignVerbStatement : SpecialStatement, IHintProvider
    {
        /// <summary>
        /// Both sides are stored exactly as given, while the text and range still come from the
        /// whole sentence.
        /// </summary>
        public readonly IPhrase 左辺;
        public readonly IPhrase 右辺;
        public AssignVerbStatement(Sentence sentence, IPhrase 左辺, IPhrase 右辺) : base(sentence)
        {
            this.左辺 = 左辺;
            this.右辺 = 右辺;
        }

        public override PhraseTypes PhraseType { get { return PhraseTypes.AssignVerbStatement; } }
        public string GetHintUrl()
        {
            return "/syntax/variable.html";
        }
    }
    /// <summary>
    /// Records the type named by the "を" phrase when the node is built. Also keeps a flag that
    /// SetRefered sets and IsRefered reads.
    /// </summary>
    public class CreateObjectExpression : SpecialStatement, IItReferedPhrase
    {
        public readonly ProcedureCallExpression CallExpr;
        PType createdType;
        bool isRefered;

        internal CreateObjectExpression(Sentence sen, ProcedureCallExpression callExpr, IVariableTable ParseOption) : base(sen)
        {
            CallExpr = callExpr;
            IPhrase prod;
            // Wrapper phrases are unwrapped first so that only the bare type or function name is
            // looked up. For example, a ParameteredTypePhrase is reduced to its TypePhrase.
            if (Sentence.TryGetPhrase("を", out prod))
            {
                if(prod is ParameteredTypePhrase)
                {
                    prod = (prod as ParameteredTypePhrase).TypePhrase;
                }
                else if (prod is FunctionStyleBasePhrase)
                {
                    prod = (prod as FunctionStyleBasePhrase).FunctionName;
                }
                else if(prod is AttributedTypeNamePhrase)
                {
                    prod = (prod as AttributedTypeNamePhrase).TypePhrase;
                }
                // A token that already carries a type is used directly, and constants are never
                // looked up. When the sentence has no "を" phrase, createdType stays null.
                if (prod is IPTypeToken)
                    createdType = (prod as IPTypeToken).ProduireType;
                else if (!(prod is IConstantPhrase) && prod != null)
                {
                    // The lookup uses ActualText in the current file's references. On a miss,
                    // createdType is null and the sentence is left unchanged.
                    createdType = ParseOption.CurrentFile().References.GetProduireType(prod.ActualText);
                    if (createdType != null)
                    {
                        種類字句 pt = new 種類字句(prod.Text, prod.Range, createdType);
                        // The sentence then holds a token that carries the resolved type, with the
                        // original phrase's text and range.
                        sen.Replace(prod, pt);
                    }
                }
            }
        }

        public IPhrase CreateTypePhrase
        {
            get
            {
                IPhrase result;
                // Reads the "を" phrase at call time. After a successful lookup in the constructor,
                // this may return the replacement 種類字句 rather than the parsed phrase.
                Sentence.TryGetPhrase("を", out result);
                return result;
            }
        }
        public IPhrase NamePhrase
        {
            get
            {
                IPhrase result;
                // The "という" phrase is tried before "として", and null is returned when neither is
                // present.
                if (Sentence.TryGetPhrase("という", out result) || Sentence.TryGetPhrase("として", out result))
                    return result;
                return null;
            }
        }
        public string ActualText
        {
            get
            {
                return Sentence.ActualText;
            }
        }
        
        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.CreateObjectExpression; }
        }

        /// <summary>
        /// Null when the constructor could not determine the type.
        /// </summary>
        public PType GetPType()
        {
            return createdType;
        }

        public void SetRefered() { isRefered = true; }
        public bool IsRefered
        {
            get { return isRefered; }
        }
    }

    public class 抜け出す文 : SpecialStatement, IHintProvider
    {
        internal 抜け出す文(IPrototypeSentence sentence) : base(sentence)
        { }

        public override PhraseTypes PhraseType { get { return PhraseTypes.抜け出す文; } }
        public string GetHintUrl()
        {
            return "/syntax/procedure.html";
        }
    }
    public class 続ける文 : SpecialStatement, IHintProvider
    {
        internal 続ける文(IPrototypeSentence sentence) : base(sentence)
        { }

        public override PhraseTypes PhraseType { get { return PhraseTypes.続ける文; } }
        public string GetHintUrl()
        {
            return "/syntax/forloop.html";
        }
    }

    public class RaiseEventStatement : SpecialStatement
    {
        ConstructEvent constructEvent;
        IPhrase eventArg;
        internal RaiseEventStatement(Sentence sentence, ConstructEvent constructEvent) : base(sentence)
        {
            this.constructEvent = constructEvent;
            // The event argument is optional: eventArg stays null when the sentence has no "で"
            // phrase.
            sentence.TryGetPhrase("で", out eventArg);
        }

        public ConstructEvent ConstructEvent
        {
            get { return constructEvent; }
        }
        public IPhrase EventArg
        {
            get { return eventArg; }
        }
        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.RaiseEventStatement; }
        }
    }
    
    public class 使う文 : SpecialStatement
    {
        public readonly IPhrase 対象;

        internal 使う文(Sentence sentence, IPhrase target) : base(sentence)
        {
            対象 = target;
        }

        public override PhraseTypes PhraseType { get { return PhraseTypes.使う文; } }
    }
    /// <summary>
    /// Marks the end of a block. Unlike the other nodes here, it wraps an end phrase instead of a
    /// sentence, and it keeps the block type and the owning container.
    /// </summary>
    public class ブロック終了文 : IStatement
    {
        internal readonly IPhrase endPhrase;
        internal readonly BlockTypes blockType;
        public readonly IStatementContainer ControlStatement;

        internal ブロック終了文(IPhrase block, BlockTypes blockType, IStatementContainer parent)
        {
            endPhrase = block;
            this.blockType = blockType;
            ControlStatement = parent;
        }
        internal ブロック終了文(string typeName, BlockTypes blockType, IStatementContainer parent)
        {
            // Built from a name alone, so the synthesized end phrase has text but an empty range.
            endPhrase = new 未知語字句(typeName, CodeRange.Empty);
            this.blockType = blockType;
            ControlStatement = parent;
        }

        public string DisplayText
        {
            get { return Text; }
        }

        public string Text
        {
            get
            {
                // When there is no end phrase, a default end keyword is produced. Range then
                // reports an empty range.
                if(endPhrase == null)
                {
                    return "終わり";
                }
                return endPhrase.Text;

            }
        }

        public int TextLength
        {
            get
            {
                // The length is taken from Text, so a missing end phrase still counts the length
                // of the default keyword.
                return Text.Length;
            }
        }

        public CodeRange Range
        {
            get { return endPhrase == null ? CodeRange.Empty : endPhrase.Range; }
        }

        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.ブロック終了文; }
        }

        public override string ToString()
        {
            return string.Format("{2}({0}):{1}", GetType().Name, Range.Start.LineNo, Text);
        }
    }
}
