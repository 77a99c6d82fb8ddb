/*
 * Small records that bind a source phrase to the IL storage holding its value: a local, a field or
 * an argument index. Local nodes can add a source and target type for a conversion, an element
 * type, or a list of conversions. LocalTypedCopy carries the same data as LocalTyped and differs
 * only by its type. NullPhrase is a shared empty phrase whose members report no text, an empty
 * range and no type.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Cli
{
	abstract class EmitNode
	{
		internal readonly IPhrase Phrase;

		internal EmitNode(IPhrase phrase)
		{
			this.Phrase=phrase;
		}
	}

	abstract class LocalNode : EmitNode
	{
		internal readonly LocalBuilder Local;

		internal LocalNode(LocalBuilder local, IPhrase phrase) : base(phrase)
		{
			this.Local=local;
		}
	}

	class LocalConversion : LocalNode
	{
		internal readonly Type TargetType;
		internal readonly Type SourceType;

		public LocalConversion(LocalBuilder local, IPhrase phrase, Type sourceType, Type targetType) : base(local, phrase)
		{
			this.TargetType=targetType;
			this.SourceType=sourceType;
		}
	}

	class LocalDispatch : LocalNode
	{
		/// <summary>
		/// Starts empty and is filled after construction; readonly fixes the reference, not the
		/// list's contents.
		/// </summary>
		public readonly List<LocalConversion> Conversions=new List<LocalConversion>();

		public LocalDispatch(LocalBuilder local, IPhrase phrase) : base(local, phrase)
		{
		}
	}

	class LocalReference : LocalNode
	{
		public LocalReference(LocalBuilder local, IPhrase phrase) : base(local, phrase)
		{
		}
	}

	class LocalTyped : LocalNode
	{
		internal readonly Type ElementType;

		public LocalTyped(LocalBuilder local, IPhrase phrase, Type elementType) : base(local, phrase)
		{
			this.ElementType=elementType;
		}
	}

	class LocalTypedCopy : LocalTyped
	{
		internal LocalTypedCopy(LocalBuilder local, IPhrase phrase, Type elementType) : base(local, phrase, elementType)
		{
		}
	}

	class FieldNode : EmitNode
	{
		internal readonly FieldBuilder Field;

		internal FieldNode(FieldBuilder field, IPhrase phrase) : base(phrase)
		{
			this.Field=field;
		}
	}

	class ArgumentNode : EmitNode
	{
		internal readonly short Index;
		internal readonly PArgVariable Argument;

		internal ArgumentNode(PArgVariable argument, short index, IPhrase phrase) : base(phrase)
		{
			this.Argument=argument;
			this.Index=index;
		}
	}

	/// <summary>
	/// The protected constructor makes Instance the only object created here, so callers can
	/// compare against it by reference.
	/// </summary>
	class NullPhrase : IPhrase, IStatement, ICodeElement
	{
		protected NullPhrase()
		{
		}

		public string ActualText
			=> null;

		public string DisplayText
			=> null;

		public string Text
			=> null;

		public CodeRange Range
			=> CodeRange.Empty;

		public int TextLength
			=> 0;

		public PhraseTypes PhraseType
			=> PhraseTypes.なし;

		public PType GetPType()
			=> null;

		internal static NullPhrase Instance=new NullPhrase();
	}
}
