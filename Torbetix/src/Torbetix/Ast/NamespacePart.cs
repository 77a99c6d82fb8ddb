/*
 * Represents one named section of a ProduireFile, holding its ordered code elements alongside
 * procedure, variable, static-variable and annotation lists plus a closing block statement. Most
 * queries scan codeList directly, while Range, TextLength and the position lookups delegate to the
 * CodeElementCollection, so they reflect whatever elements are currently in it. Name and
 * NamePhrase stay in step: setting either rewrites the other.
 */
using System;
using System.Collections.Generic;

using Parsing;


namespace Torbetix.Ast
{
	public class NamespacePart : IDeclarationCode, IStatementContainer, ICodeElementContainer, ICodeElement, INamedElement
	{		
		public readonly ProduireFile ProduireFile;
		public readonly ProcedureCollection Procedures;
		public readonly VariableList Variables;
		public readonly VariableList StaticVariables;
		private List<アノテーション文> annotationList;
		private ブロック終了文 blockEnd;
		
		protected internal string name = "";
		protected CodeElementCollection codeList = new CodeElementCollection();
		protected internal IPhrase namePhrase;
		private AccessModifiers modifier;
		private string indent;

		internal NamespacePart(ProduireFile c)
		{
			this.ProduireFile = c;
			
			codeList = new CodeElementCollection();
			Procedures = new ProcedureCollection();
			Variables = new VariableList();
			StaticVariables = new VariableList();
		}
		
		internal NamespacePart(ProduireFile c, string d) : this(c)
		{
			SetName(d);
		}
		
		
		/// <summary>
		/// Only Procedures and codeList are emptied; Variables, StaticVariables, annotations and
		/// the block end keep their contents.
		/// </summary>
		public virtual void Clear()
		{
			Procedures.Clear();
			codeList.Clear();
		}
		
		public void Remove(ICodeElement element)
		{
			codeList.Remove(element);
		}
		
		public T[] GetICodeElement<T>() where T:ICodeElement
		{
			List<T> a = new List<T>();
			
			foreach(ICodeElement s in codeList)
			{
				if(s is T)
				{
					a.Add((T)s);
				}
			}
			
			return a.ToArray();
		}
		
		public Procedure[] GetProcedures()
		{
			return GetProcedures(Procedure.ProcedureKinds.Method);
		}
		
		/// <summary>
		/// Results come from codeList in element order, not from the Procedures collection, and an
		/// empty array is returned when nothing matches.
		/// </summary>
		public Procedure[] GetProcedures(Procedure.ProcedureKinds kind)
		{
			List<Procedure> list = new List<Procedure>();
			
			// Kind指定なしの場合は全てを返す。
			bool all = kind == Procedure.ProcedureKinds.Method;
			
			foreach (ICodeElement elm in codeList)
			{
				Procedure p = elm as Procedure;
				if(p != null){
					if (all || p.Kind == kind) {
						list.Add(p);
					}
				}
			}
			
			if(list.Count == 0)
				return new Procedure[]{};
			
			return list.ToArray();
		}
		
		/// <summary>
		/// Matches VerbName by exact string equality and, unlike the kind overload, returns null
		/// instead of an empty array when nothing matches, so callers must check for null.
		/// </summary>
		public Procedure[] GetProcedures(string name)
		{
			List<Procedure> list = new List<Procedure>();
			
			foreach (ICodeElement elm in codeList)
			{
				if(elm is Procedure){
					Procedure p = (Procedure)elm;
					if(p.VerbName == name) {
						list.Add(p);
					}
				}
			}
			
			if(list.Count!=0){
				return list.ToArray();
			}
			
			return null;
		}
		
		/// <summary>
		/// Only top-level elements are scanned; the first 変数宣言句 whose name satisfies
		/// KanaHelper.MatchesKana wins, and null means no declaration was found.
		/// </summary>
		internal ICodeElement FindVariableDeclaration(string variableName)
		{
			ICodeElement ret = null;
			
			foreach(ICodeElement s in codeList)
			{
				if(s is 変数宣言句)
				{
					変数宣言句 v = s as 変数宣言句;
					if(KanaHelper.MatchesKana(variableName, v.Variable.Name))
					{
						ret = v;
						break;
					}
				}
			}
			
			return ret;
		}
		
		public ブロック終了文 BlockEnd
		{
			get
			{
				return blockEnd;
			}
			set
			{
				blockEnd = value;
			}
		}
		
		/// <summary>
		/// Created on first read, so callers can add to it directly; until then annotationList
		/// stays null.
		/// </summary>
		public List<アノテーション文> AnnotationList
		{
			get
			{
				if(annotationList == null)
					annotationList = new List<アノテーション文>();
				
				return annotationList;
			}
		}
		
		/// <summary>
		/// Builds a new list of names on each read, empty if AnnotationList was never touched.
		/// </summary>
		public List<string> Annotations
		{
			get
			{
				List<string> list = new List<string>();
				
				if(annotationList != null)
				{
					foreach(アノテーション文 a in annotationList)
					{
						list.Add(a.名前);
					}
				}
				return list;
			}
		}
		
		public virtual string Name
		{
			get { return name; }
			set{ SetName(value); }
		}

		/// <summary>
		/// Trim throws on null; the rebuilt 名前句 carries CodeRange.Empty, so any source position
		/// from an earlier phrase is lost.
		/// </summary>
		private void SetName(string value)
		{
			name = value.Trim();
			namePhrase = new 名前句(name, Torbetix.Ast.CodeRange.Empty);
		}
		
		public IPhrase NamePhrase
		{
			get { return namePhrase; }
			set
			{
				namePhrase = value;
				// The name is copied from ActualText without trimming, unlike SetName.
				name = namePhrase.ActualText;
			}
		}
		public string Indent
		{
			get { return indent; }
			set { indent = value; }
		}
		public AccessModifiers Modifier
		{
			get { return modifier; }
			set { modifier = value; }
		}
		
		public virtual int GetLineNo(int localLineNo)
		{
			return localLineNo + (Range.Start.LineNo + 1);
		}
		
		public IStatement GetStatementFromPosition(IPositionComparer position)
		{
			return codeList.FindStatementAt(position);
		}
		
		public CodeElementCollection CodeList
		{
			get { return codeList; }
		}
		
		/// <summary>
		/// Recomputed on every read from the current elements, so it shifts as codeList changes.
		/// </summary>
		public CodeRange Range
		{
			get{ return codeList.GetRange(); }
		}
		
		public ICodeElement GetElementFromPosition(IPositionComparer comp)
		{
			return codeList.FindElementAt(comp);
		}
		
		public int TextLength
		{
			get
			{
				return codeList.GetTextLength();
			}
		}
		
		public PhraseTypes PhraseType
		{
			get{ return PhraseTypes.NamespacePart; }
		}
		
		public bool TryGetVariable(string name, out PVariable variable)
		{
			return Variables.TryGetVariable(name,out variable);
		}

		public override string ToString()
		{
			// Produces text such as "Foo:12", the name followed by the start line of the range.
			return string.Format("{0}:{1}", name, this.Range.Start.LineNo);
		}

	}
}
