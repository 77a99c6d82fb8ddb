/*
 * Models user-defined procedures in the syntax tree. A Procedure keeps header phrases, a
 * StatementCollection body, complements and the parameter array derived from them, local and
 * special variables, and annotations; position queries try the header phrases first and then the
 * body. The 加える methods rebuild the complement list and pass it through SetComplements, so
 * parameters and local variables are recomputed. FixedProcedure covers the はじめ, 終わり and 既定
 * procedures, PropertyProcedure groups getter and setter procedures with its own code list, and
 * ConstructEvent derives an event name from a parsed sentence.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Torbetix.TypeModel;

using System.Diagnostics;

namespace Torbetix.Ast
{
	/// <summary>
	/// 手順定義を表す
	/// </summary>
	[種類("ユーザ手順定義")]
	public class Procedure : 手順定義, IDeclarationCode, IStatementContainer, ITreatElement
	{
		#region フィールド


		/// <summary>
		/// Starts as an empty array so Parameters and GetSpecialVariable can use Length before
		/// SetComplements runs; SetComplements replaces it.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] IUserParameter[] parameters = new IUserParameter[0];
		/// <summary>
		/// Created on first use by GetSpecialVariable; maps each special variable name to the
		/// single variable made for it.
		/// </summary>
		internal Dictionary<string, PArgVariable> specialVariables;

		/// <summary>
		/// この手順を含んでいる構築を参照する
		/// </summary>
		public readonly Construct Construct;

		/// <summary>
		/// 手順の文一覧を格納するコレクションを取得する。
		/// </summary>
		public readonly StatementCollection Statements = new StatementCollection();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected ProcedureKinds kind;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ReturnRequestType returnRqType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool isNounFormSuffix;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PType returnValueType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		TypingMode typingMode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		IPhrase[] headerPhrases;

		/// <summary>
		/// All complements in declaration order, as set by SetComplements; null until then.
		/// </summary>
		IComplement[] complements;
		/// <summary>
		/// Particle of the last attributive complement seen by SetComplements.
		/// </summary>
		IPParticle defaultParticle;
		IPName verb;
		string yomigana;
		bool hasReturnValue;
		bool mustUseReturnValue;

		/// <summary>
		/// この手順のローカル変数一覧
		/// </summary>
		public readonly VariableList LocalVariables = new VariableList();
		List<アノテーション文> annotationList;


		#endregion

		#region フィールド - ユーザ手順

		public const string EventProcedureSuffix = "時";

		AccessModifiers modifier = AccessModifiers.Public;
		protected string verbName = "";
		string sourceText;
		Object tag;
		List<IPhrase> constructorParamList;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// 指定したインスタンスで初期化する
		/// </summary>
		/// <param name="construct"></param>
		internal Procedure(Construct construct)
		{
			this.Construct = construct;
		}

		/// <summary>
		/// 指定した構築に属する、指定した名前の手順で初期化する
		/// </summary>
		/// <param name="construct"></param>
		/// <param name="name"></param>
		public Procedure(Construct construct, string name)
			: this(construct)
		{
			this.verbName = name;
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 指定した名前と型の特殊変数を取得する。
		/// </summary>
		/// <param name="specialName"></param>
		/// <param name="create">取得に失敗したら作成するかどうか。</param>
		/// <returns></returns>
		public PArgVariable GetSpecialVariable(string specialName, bool create)
		{
			if (this.specialVariables == null)
			{
				this.specialVariables = new Dictionary<string, PArgVariable>();
			}

			PArgVariable var;
			// The non-short-circuit & still performs the lookup when create is false, and a miss
			// then returns null. With create true, a new variable is placed after the parameter
			// slots: with 2 parameters and no specials it gets index 2, the next one 3. It is
			// added to both LocalVariables and the dictionary.
			if (!this.specialVariables.TryGetValue(specialName, out var) & create)
			{
				var = new PArgVariable(specialName, null, this);

				var.allocationIndex = this.parameters.Length + this.specialVariables.Count;
				this.LocalVariables.Add(var);
				this.specialVariables.Add(specialName, var);
			}
			return var;
		}

		internal void SetYomigana(string value)
		{ this.yomigana = value; }


		#endregion

		#region ICodeElementContainer メンバ

		/// <summary>
		/// この手順が存在する行から、ソースコード上の行番号を計算する。
		/// </summary>
		/// <param name="localLineNo">手順の範囲は1からとする行番号。</param>
		/// <returns></returns>
		public virtual int GetLineNo(int localLineNo)
		{
			return localLineNo + this.Range.Start.LineNo;
		}

		/// <summary>
		/// テキストの文字位置に、その位置に存在するコード要素を取得する。

		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public ICodeElement GetElementFromPosition(IPositionComparer position)
		{
			ICodeElement ret;
			// Header phrases are tested before the body, so a position on the declaration line
			// resolves to a header phrase.
			if (headerPhrases != null)
			{
				ret = PPhrase.HitTestPhrase(position, this.headerPhrases);
			}
			else
			{
				ret = null;
			}
			if (ret == null)
			{
				ret = this.Statements.FindElementAt(position);
			}
			return ret;
		}

		/// <summary>
		/// テキストの文字位置に、その位置に存在する文を取得する。

		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public IStatement GetStatementFromPosition(IPositionComparer position)
		{
			IStatement ret;
			if (headerPhrases != null)
			{
				// A hit header phrase that is not an IStatement becomes null here, and the search
				// then falls through to the body statements.
				ret = PPhrase.HitTestPhrase(position, this.headerPhrases) as IStatement;
			}
			else
			{
				ret = null;
			}
			if (ret == null)
			{
				ret = this.Statements.FindStatementAt(position);
			}
			return ret;
		}

		#endregion

		#region ITreatElement メンバ

		public bool Treat<T>(ICodeModelWalker<T> walker, T element) where T : class
		{
			// Header and body are both walked even when the first reports a match; the result is
			// true if either did.
			bool ret = false;
			if (this.headerPhrases != null)
			{
				if (walker.Walk(this.headerPhrases, element))
				{
					ret = true;
				}
			}
			if (Statements.WalkElements<T>(walker, element))
			{
				ret = true;
			}
			return ret;
		}
		#endregion

		#region ユーザ手順メソッド

		/// <summary>
		/// この手順の説明を取得する。
		/// </summary>
		/// <returns></returns>
		public override string GetDescription()
		{
			// Reads the content of the annotation named 説明; null when there is none.
			return this.GetAnnotationParam("説明");
		}


		#endregion

		#region プロパティ

		/// <summary>
		/// 手順の種類を取得または設定する
		/// </summary>
		/// <remarks>
		/// ユーザが使えるのは Method, Getter, Setter のみ。
		/// </remarks>
		public ProcedureKinds Kind
		{
			get { return this.kind; }
			set { this.kind = value; }
		}

		internal ReturnRequestType GetReturnRequestType()
		{ return this.returnRqType; }

		internal void SetReturnRequestType(ReturnRequestType value)
		{ this.returnRqType = value; }

		#region override プロパティ

		/// <summary>
		/// この手順の戻り値の型を表す。
		/// </summary>
		public override PType ReturnValueType
		{
			get {
				return this.returnValueType;
			}
		}

		/// <summary>
		/// この手順の戻り値を、呼び出し元で使用する必要があるかどうかを表す
		/// </summary>
		public override bool MustUseReturnValue
		{
			get { return this.mustUseReturnValue; }
		}

		/// <summary>
		/// この手順の戻り値の型を取得または設定する。
		/// </summary>
		/// <param name="type"></param>
		/// <param name="typingMode"></param>
		public void SetReturnValueType(PType type, TypingMode typingMode)
		{
			this.returnValueType = type;
			this.typingMode = typingMode;
			// Any call marks the procedure as having a return value, whatever type is passed,
			// including null.
			this.hasReturnValue = true;
		}

		internal TypingMode GetTypingMode()
		{
			return this.typingMode;
		}

		/// <summary>
		/// この手順の形式動詞が、形式動詞接尾辞だけにより構成されるかどうかを表す
		/// </summary>
		public override bool IsNounForm
		{
			get { return isNounFormSuffix; }
		}

		public void SetIsFixedSuffix(bool value)
		{ isNounFormSuffix = value; }

		public override bool IsAbstract
		{
			get { return false; }
		}

		/// <summary>
		/// この手順のパラメータを格納するコレクションを取得する。
		/// </summary>
		public IUserParameter[] Parameters
		{
			get
			{
				return this.parameters;
			}
		}

		public IPhrase[] HeaderPhrases
		{
			get
			{
				return this.headerPhrases;
			}
			set
			{
				this.headerPhrases = value;
			}
		}

		/// <summary>
		/// 補語一覧を設定する。
		/// </summary>
		/// <param name="complementList">補語一覧</param>
		public void SetComplements(List<IUserParameter> complementList)
		{
			// Every item goes into complements in order, but parameters excludes ISelfComplement
			// and 形式補語定義 items. Variable parameters among ユーザ実補語定義 and UserSingleParameter get
			// consecutive allocation indexes from 0, are added to LocalVariables and point back to
			// this procedure. Example: [self, A, 形式, B] gives four complements, parameters [A, B],
			// and indexes 0 and 1 when both are variable parameters.
			this.complements = new IComplement[complementList.Count];
			List<IUserParameter> plist = new List<IUserParameter>();
			int i = 0;
			for (int j = 0; j < complementList.Count; j++)
			{
				IUserParameter item = complementList[j];
				complements[j] = item;

				if (item is IAttributiveComplement)
				{
					IAttributiveComplement item2 = item as IAttributiveComplement;
					// The cast requires every attributive complement to be a 実補語定義型; the last such
					// item decides the default particle.
					this.defaultParticle = ((実補語定義型)item2).Particle;
				}
				if (!(item is ISelfComplement) && !(item is 形式補語定義))
				{
					plist.Add(item);
					if (item is ユーザ実補語定義 || item is UserSingleParameter)
					{
						if (item is IVariableParameter)
						{
							PArgVariable varg = (item as IVariableParameter).Variable;
							LocalVariables.Add(varg);
							varg.allocationIndex = i++;
							varg.Declared = this;
						}
					}
				}
			}
			this.parameters = plist.ToArray();
		}

		/// <summary>
		/// 要素の修飾子の一覧を取得する。
		/// </summary>
		public List<アノテーション文> AnnotationList
		{
			get
			{
				// Created on first read so callers can add to it; Annotations and the annotation
				// lookups do not create it.
				if (this.annotationList == null)
				{
					this.annotationList = new List<アノテーション文>();
				}
				return annotationList;
			}
		}

		/// <summary>
		/// この手順に適用されている修飾語の一覧を取得する。
		/// </summary>
		public List<string> Annotations
		{
			get
			{
				List<string> list = new List<string>();
				if (this.annotationList != null)
				{
					foreach (アノテーション文 anot in this.annotationList)
					{
						list.Add(anot.名前);
					}
				}
				return list;
			}
		}

		/// <summary>
		/// この手順の動詞を表す文字列を取得する。
		/// </summary>
		public override string Verb
		{
			get
			{
				return verbName;
			}
		}

		/// <summary>
		/// この手順の動詞を取得する。
		/// </summary>
		public override IPName Verbs
		{
			get
			{
				if (this.verb == null)
				{
					// The PName is built from VerbName on first read and cached, so a later change
					// to VerbName does not update it.
					this.verb = new PName(this.VerbName);
				}
				return verb;
			}
		}

		/// <summary>
		/// この手順の標準助詞を取得する。
		/// </summary>
		public override IPParticle DefaultParticle
		{
			get
			{
				return defaultParticle;
			}
		}

		public override IComplement[] Complements
		{
			get { return this.complements; }
		}

		/// <summary>
		/// 手順を定義する主構築を表す
		/// </summary>
		public override PType DeclaringType
		{
			get { return this.Construct; }
		}

		/// <summary>
		/// この手順が戻り値を持つかどうかを表す
		/// </summary>
		public override bool HasReturnValue
		{
			get { return this.hasReturnValue; }
		}

		#endregion

		#endregion

		#region ユーザ手順プロパティ

		/// <summary>
		/// 手順のアクセス修飾子を取得する。
		/// </summary>
		public override AccessModifiers Modifier
		{
			get { return modifier; }
		}

		AccessModifiers IDeclarationCode.Modifier
		{
			get
			{
				return modifier;
			}
			set
			{
				modifier = value;
			}
		}

		#region (IDeclarationCode メンバ)

		string INamedElement.Name
		{
			get
			{
				return verbName;
			}
			set
			{
				verbName = value;
			}
		}

		/// <summary>
		/// この手順の出力用の名前を取得または設定する
		/// </summary>
		public string VerbName
		{
			get
			{
				return verbName;
			}
			set
			{
				verbName = value;
			}
		}

		/// <summary>
		/// この手順の出力用の名前を取得する
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.UniqueName;
			}
		}

		/// <summary>
		/// この手順の公開名を取得する
		/// </summary>
		public override string UniqueName
		{
			get
			{
				// Appends a suffix by kind to the base unique name. A getter not named 取得する gains
				// を取得する, a setter not named 設定する gains を設定する, and an event handler gains 時; other
				// kinds use the base name unchanged.
				StringBuilder sb = new StringBuilder();
				sb.Append(base.UniqueName);
				switch (this.kind)
				{
					case ProcedureKinds.Getter:
						if (verbName != "取得する")
						{
							sb.Append("を取得する");
						}
						break;

					case ProcedureKinds.Setter:
						if (verbName != "設定する")
						{
							sb.Append("を設定する");
						}
						break;

					case ProcedureKinds.EventHandle:
						sb.Append(EventProcedureSuffix);
						break;
				}
				return sb.ToString();
			}
		}
		/// <summary>
		/// 読みがなを取得する。
		/// </summary>
		public override string Yomigana
		{
			get
			{
				return yomigana;
			}
		}

		/// <summary>
		/// この手順のインデント文字列を取得または設定する。
		/// </summary>
		public string Indent
		{
			get
			{
				return Statements.Indent;
			}
			set
			{
				Statements.Indent = value;
			}
		}

		#endregion

		/// <summary>
		/// この手順の先頭位置、範囲などの情報を取得する。
		/// </summary>
		public virtual CodeRange Range
		{
			get
			{
				// Body range alone when there is no header; otherwise the header and body ranges
				// combined.
				CodeRange bodyRange = Statements.GetRange();
				if (this.headerPhrases == null)
				{
					return bodyRange;
				}
				else
				{
					return CodeRange.Combine(HeaderRange, bodyRange);
				}
			}
		}

		/// <summary>
		/// この手順のテキストの文字列長を取得する。
		/// </summary>
		public int TextLength
		{
			get
			{
				// Derived from Range, so it follows the header and body positions rather than
				// summing element lengths.
				return this.Range.Length;
			}
		}

		#endregion

		#region (IPhrase メンバ)

		/// <summary>
		/// この要素の句の種類 (PhraseType) を取得する。
		/// </summary>
		public virtual PhraseTypes PhraseType
		{
			get
			{
				return PhraseTypes.手順定義;
			}
		}

		#endregion

		#region ユーザ手順メソッド

		#region 要素を加えるメソッド群
		/// <summary>
		/// 指定した助詞と名前で仮引数を作成し、この手順へ加え、追加した仮引数を返す。
		/// </summary>
		/// <param name="助詞">加える仮引数の助詞</param>
		/// <param name="名前">加える仮引数の名前</param>
		/// <returns>この手順に追加した仮引数</returns>
		[自分へ]
		[手順名("仮引数を", "加える")]
		public ユーザ実補語定義 仮引数を加える([で]string 助詞, [という] string 名前)
		{
			// 引数を作る
			PArgVariable param = new PArgVariable(名前, null, this);
			// The new parameter variable is wrapped in a complement whose only phrase is a 変数字句
			// for it.
			ユーザ実補語定義 complement = ユーザ実補語定義.CreateComplement(param, PParticle.Create(助詞), new IPhrase[] { new 変数字句(param) });

			// 古い補語配列を複製しつつ新しい補語配列を作る
			List<IUserParameter> newList = new List<IUserParameter>();
			// Existing complements are copied into a fresh list, and the whole list goes back
			// through SetComplements. That call recomputes parameters, the default particle and
			// local variable registration.
			if (this.complements != null)
			{
				newList.Capacity = this.complements.Length + 1;
				foreach (IComplement item in this.complements)
				{
					newList.Add(item as IUserParameter);
				}
			}
			// 追加する補語を加える
			newList.Add(complement);
			// 新しい補語配列を設定する
			this.SetComplements(newList);


			return complement;
		}

		/// <summary>
		/// 指定した助詞でレシーバ補語を作成し、この手順へ加え、追加したレシーバ補語を返す。
		/// </summary>
		/// <param name="助詞">加えるレシーバ補語の助詞</param>
		/// <returns>この手順に追加したレシーバ補語</returns>
		[自分へ]
		[手順名("レシーバ補語を", "加える")]
		public ユーザ主補語定義 レシーバ補語を加える([で] string 助詞)
		{
			IPhrase[] phrases = new IPhrase[] { new 助詞字句(助詞) };

			// The receiver complement is named 自分 and typed by the declaring construct; its only
			// phrase is the particle.
			ユーザ主補語定義 complement = new ユーザ主補語定義("自分", this.Construct, PParticle.Create(助詞), phrases);

			// 古い補語配列を複製しつつ新しい補語配列を作る
			List<IUserParameter> newList = new List<IUserParameter>();
			if (this.complements != null)
			{
				newList.Capacity = this.complements.Length + 1;
				foreach (IComplement item in this.complements)
				{
                    newList.Add(item as IUserParameter);
				}
			}
			// 追加する補語を加える
			newList.Add(complement);
			// 新しい補語配列を設定する
			this.SetComplements(newList);

			return complement;
		}

		/// <summary>
		/// 指定した名前で形式補語を作成し、この手順へ加え、追加した形式補語を返す。
		/// </summary>
		/// <param name="名前">加える形式補語の名前</param>
		/// <returns>この手順に追加した形式補語</returns>
		[自分へ]
		[手順名("形式補語を", "加える")]
		public ユーザ形式補語定義 形式補語を加える([という] string 名前)
		{
			// A formal complement carries only its name token.
			ユーザ形式補語定義 complement = new ユーザ形式補語定義(new IPhrase[] { new 形式補語字句(名前) });

			// 古い補語配列を複製しつつ新しい補語配列を作る
			List<IUserParameter> newList = new List<IUserParameter>();
			if (this.complements != null)
			{
				newList.Capacity = this.complements.Length + 1;
				foreach (IComplement item in this.complements)
				{
					newList.Add(item as IUserParameter);
				}
			}
			// 追加する補語を加える
			newList.Add(complement);
			// 新しい補語配列を設定する
			this.SetComplements(newList);


			return complement;
		}

		/// <summary>
		/// 指定した内容から文を作成し、この手順へ加え、追加した文を返す。
		/// </summary>
		/// <param name="内容">加える文の内容</param>
		/// <returns>この手順に追加した文</returns>
		[自分へ]
		[手順名("文を", "加える")]
		public スニペット文 文を加える([という] string 内容)
		{
			// Appended as a snippet without a following line break.
			スニペット文 stat = new スニペット文(内容);
			this.Statements.Add(stat);
			return stat;
		}

		/// <summary>
		/// 指定した内容から文を作成し、この手順へ加える。
		/// 内容が改行の場合は、改行文としてこの手順へ加える。
		/// </summary>
		/// <param name="文">加える文の内容</param>
		[自分へ]
		[手順名("加える")]
		public void 加える([を] string 文)
		{
			// Only an exact Environment.NewLine becomes a line statement; any other text,
			// including other line endings, becomes a snippet.
			if (文 == Environment.NewLine)
			{
				this.Statements.AddLine();
			}
			else
			{
				スニペット文 stat = new スニペット文(文);
				this.Statements.Add(stat);
			}
		}
		#endregion

		#region メソッド公開用プロパティ

		[設定項目]
		public override string 名前
		{
			get { return this.DisplayName; }
		}

		[設定項目]
		public string 固有名
		{
			get { return DisplayName; }
		}

		[設定項目]
		public string[] 助詞一覧
		{
			get
			{
				return GetParticles();
			}
		}

		[設定項目]
		public アノテーション文[] 注釈一覧
		{
			get
			{
				return this.AnnotationList.ToArray();
			}
		}

		[設定項目]
		public string ソース
		{
			set
			{
				// Replaces the body. The text is split on \r\n only, and each non-empty line
				// becomes an unknown token followed by a line break. Empty text gives a single
				// line break, and a procedure block end is always appended last. Example: a\r\nb
				// yields a, newline, b, newline, block end.
				this.sourceText = value;
				this.Statements.Clear();
				if (!string.IsNullOrEmpty(this.sourceText))
				{
					string srctxt = value;
					string[] lines = srctxt.Split(new[] { "\r\n" }, StringSplitOptions.None);
					for (int i = 0; i < lines.Length; i++)
					{
						//行末の場合改行文字しか入らないので
						if (lines[i].Length > 0)
						{
							this.Statements.Add(未知語字句.CreateUnknownToken(lines[i]));
						}
						// Every split piece gets a line break, so text ending in \r\n produces one
						// extra line break before the block end.
						this.Statements.Add(改行字句.Create(Environment.NewLine));
					}
				}
				else
				{
					this.Statements.Add(改行字句.Create(Environment.NewLine));
				}

				this.Statements.Add(ModelBuilder.BlockEnd(BlockTypes.手順, this));
			}
			get
			{
				return this.sourceText;
			}
		}

		[設定項目]
		public IEnumerable<PVariable> 変数一覧
		{
			get
			{
				return this.LocalVariables;
			}
		}

		[設定項目]
		public IComplement[] 仮引数一覧
		{
			get
			{
				IComplement[] i = Parameters;
				return i;
			}
		}

		[設定項目]
		[非表示]
		public IStatement[] 文一覧
		{
			get
			{
				// Returns a copy, so changing the array does not change the body. The setter
				// replaces the statements but leaves Statements.BlockEnd as it was.
				List<IStatement> list = new List<IStatement>(Statements.Count);
				foreach (IStatement item in this.Statements)
				{
					list.Add(item);
				}
				return list.ToArray();
			}
			set
			{
				this.Statements.Clear();
				foreach (IStatement item in value)
				{
					Statements.Add(item);
				}
			}
		}

		[設定項目]
		public string 戻り値型名
		{
			set
			{
				// The name is resolved through the file's references, and the return type is set
				// with static typing. Reading gives an empty string when no type is set.
				this.SetReturnValueType(this.Construct.ProduireFile.References.GetProduireType(value), TypingMode.Static);
			}
			get
			{
				PType t = this.ReturnValueType;
				if (t == null) { return ""; }
				return t.Name;
			}
		}

		[設定項目]
		public Object タグ
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public List<IPhrase> ConstructorParamList
		{
			get
			{
				return this.constructorParamList;
			}
			set
			{
				this.constructorParamList = value;
			}
		}

		#endregion

		/// <summary>
		/// この手順が最初の行で定義された句要素の一覧を HeaderPhrases プロパティから取得できます。
		/// これはその句が存在する範囲を取得するプロパティです。
		/// </summary>
		public CodeRange HeaderRange
		{
			get
			{
				if (this.headerPhrases == null)
					return CodeRange.Empty;
				else
					return PPhrase.GetRange(this.headerPhrases);
			}
		}
		#endregion

		internal void BindComplementTypes(Sentence sentence)
		{
			// For each ユーザ実補語定義 complement, the sentence phrase with the same particle supplies
			// the parameter type when it has one. complements must already have been set by
			// SetComplements.
			foreach (IComplement complement in this.complements)
			{
				if (complement is ユーザ実補語定義)
				{
					ユーザ実補語定義 camp2 = complement as ユーザ実補語定義;
					IPhrase p;
					if (sentence.TryGetPhrase(camp2.Particle, out p))
					{
						Torbetix.TypeModel.PType t = p.GetPType();
						if (t != null)
						{
							camp2.UpdateParamType(t);
						}
					}
				}
			}

		}

		/// <summary>
		/// 指定した注釈が付けられているかどうかを調べる
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool ContainsAnnotation(string name)
		{
			// Compares annotation names exactly and stops at the first match.
			if (this.annotationList == null)
			{
				return false;
			}
			bool ret = false;
			foreach (アノテーション文 c in this.annotationList)
			{
				if (c.名前 == name)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// 指定した注釈の内容を取得する。
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string GetAnnotationParam(string name)
		{
			if (this.annotationList == null)
			{
				return null;
			}
			// Returns the content of the first annotation with that name, or null.
			string ret = null;
			foreach (アノテーション文 c in this.annotationList)
			{
				if (c.名前 == name)
				{
					ret = c.内容;
					break;
				}
			}
			return ret;
		}

		public override string ToString()
		{
			// Format is unique name, start line of Range and construct name.
			return string.Format("{0}:{1}@{2}", this.UniqueName, this.Range.Start.LineNo, this.Construct.Name);
		}
		/// <summary>
		/// 手順の戻り値の種類
		/// </summary>
		public enum ReturnRequestType
		{
			Dynamic,        //必要に応じて (有無は動的に判断されます)
			Required,       //は必要です (戻り値がない場合、エラーになります)
			Void,           //は不要です (戻り値がある場合、警告が表示されます)
		}

		/// <summary>
		/// プロパティ手順や、イベント登録手順の種類
		/// </summary>
        public enum ProcedureKinds
        {
            Method = 0,
            Getter = 1,
            Setter = 2,
            EventHandle = 3,
            はじめ = 4,
            終わり = 5,
            既定 = 6,
            一致判定 = 7,
            のn番目 = 8,
            指す型 = 9,

        }
    }

	[非表示]
	public class FixedProcedure : Procedure
	{
		internal FixedProcedure(Construct construct, Procedure.ProcedureKinds kind)
			: base(construct)
		{
			// Only はじめ, 終わり and 既定 are accepted. 既定 takes the construct's name as its verb, and
			// any other kind throws ArgumentException.
			this.kind = kind;
			switch (kind)
			{
				case Procedure.ProcedureKinds.はじめ:
					verbName = "はじめ";
					break;
				case ProcedureKinds.終わり:
					verbName = "終わり";
					break;
				case Procedure.ProcedureKinds.既定:
					verbName = construct.Name;
					break;
				default:
					throw new System.ArgumentException("無効な種別です", "kind");
			}
		}

		public override int GetLineNo(int localLineNo)
		{
			// Lines in the global construct are already file lines, so no offset is added.
			if (this.Construct is GlobalConstruct)
			{
				return localLineNo;
			}
			return base.GetLineNo(localLineNo);
        }

		/// <summary>
		/// この手順の先頭位置、範囲などの情報を取得する。
		/// </summary>
		public override CodeRange Range
		{
			get
			{
                // A zero-length range at CodePosition(1, 0, 0) is combined with the body, so the
                // global はじめ procedure's range begins there rather than at its first statement.
                if (Construct is GlobalConstruct && kind == ProcedureKinds.はじめ)
                {
					CodeRange headerRange = new CodeRange(new CodePosition(1, 0, 0), 0);
					CodeRange bodyRange = Statements.GetRange();
					
					return CodeRange.Combine(headerRange, bodyRange);
				}
				return base.Range;
			}
		}

		/// <summary>
		/// この要素の句の種類 (PhraseType) を取得する。
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get
			{
				return PhraseTypes.固定手順定義;
			}
		}
	}

	/// <summary>
	/// プロパティ手順を表す。
	/// </summary>
	public class PropertyProcedure : IDeclarationCode, IStatementContainer
	{
		#region フィールド

		/// <summary>
		/// Getter and setter procedures of the property; either may be null.
		/// </summary>
		internal Procedure setterProcedure;
		internal Procedure getterProcedure;
		List<アノテーション文> annoList;

		/// <summary>
		/// Holds the property's own code elements; Range and position lookups use this list, not
		/// the getter and setter.
		/// </summary>
		readonly CodeElementCollection codeList;

		PType propertyType;
		ブロック終了文 blockEnd;

		string name;
		IPhrase namePhrase;
		string indent;

		AccessModifiers modifier;

		public readonly Construct Construct;
		#endregion

		#region コンストラクタ

		internal PropertyProcedure(Construct c, IPhrase namePhrase)
			: base()
		{
			this.namePhrase = namePhrase;
			// The name is taken from the phrase text; the Name and NamePhrase setters keep the two
			// in step.
			this.name = namePhrase.ActualText;
			this.Construct = c;
			this.codeList = new CodeElementCollection();
		}

		#endregion

		#region メソッド

		#region プロパティ

		/// <summary>
		/// 手順のコレクションを取得する。
		/// </summary>
		public CodeElementCollection CodeList
		{
			get
			{
				return this.codeList;
			}
		}


		/// <summary>
		/// Setter 手順を取得する。
		/// </summary>
		public Procedure Setter
		{
			get
			{
				return this.setterProcedure;
			}
		}


		/// <summary>
		/// Getter 手順を取得する。
		/// </summary>
		public Procedure Getter
		{
			get
			{
				//上書きされた場合、動的に型を取得する
				if (this.getterProcedure != null)
				{
					if (propertyType != null)
					{
						propertyType = this.getterProcedure.ReturnValueType;
					}
				}
				return this.getterProcedure;
			}
		}

		/// <summary>
		/// プロパティの型を取得または設定する。通常は指定する必要はなく、Getter手順の戻り値の型を使用する。
		/// </summary>
		public PType ValueType
		{
			get
			{
				// An explicitly set type wins; otherwise the getter's return type is used, or null
				// when there is no getter.
				if (this.propertyType != null)
				{
					return this.propertyType;
				}
				if (this.getterProcedure != null)
				{
					return this.getterProcedure.ReturnValueType;
				}
				return null;
			}
			set
			{
				this.propertyType = value;
			}
		}


		/// <summary>
		/// プロパティのブロックの終了文
		/// </summary>
		public ブロック終了文 BlockEnd
		{
			get
			{
				return this.blockEnd;
			}
			set
			{
				this.blockEnd = value;
			}
		}

		public List<アノテーション文> AnnotationList
		{
			get
			{
				if (this.annoList == null)
				{
					this.annoList = new List<アノテーション文>();
				}
				return annoList;
			}
		}

		/// <summary>
		/// この手順に適用されている修飾語の一覧を取得する。
		/// </summary>
		public List<string> Annotations
		{
			get
			{
				List<string> list = new List<string>();
				if (this.annoList != null)
				{
					foreach (アノテーション文 anot in this.annoList)
					{
						list.Add(anot.名前);
					}
				}
				return list;
			}
		}


		/// <summary>
		/// Getter 手順を作成する。
		/// </summary>
		/// <returns></returns>
		public Procedure CreateGetter()
		{
			// Builds a procedure with one line break and a procedure block end; it is returned
			// without being stored as this property's getter.
			Procedure proc = new Procedure(this.Construct, "取得する");
			proc.Statements.AddLine();
			proc.Statements.BlockEnd = ModelBuilder.BlockEnd(BlockTypes.手順, proc);
			return proc;
		}

		/// <summary>
		/// Setter 手順を作成する。
		/// </summary>
		/// <returns></returns>
		public Procedure CreateSetter()
		{
			// Same shape as CreateGetter, and likewise not stored as the setter.
			Procedure proc = new Procedure(this.Construct, "設定する");
			proc.Statements.AddLine();
			proc.Statements.BlockEnd = ModelBuilder.BlockEnd(BlockTypes.手順, proc);
			return proc;
		}

		/// <summary>
		/// プロパティの名前を取得または設定する。
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				// Setting the name replaces the phrase with a 名前句 that has an empty range.
				namePhrase = new 名前句(name, CodeRange.Empty);
			}
		}

		/// <summary>
		/// プロパティの名前の字句を表す句を取得する。
		/// </summary>
		public IPhrase NamePhrase
		{
			get { return namePhrase; }
			set 
			{
				namePhrase = value;
				this.name = namePhrase.ActualText;
			}
		}

		/// <summary>
		/// インデント
		/// </summary>
		public string Indent
		{
			get { return indent; }
			set { indent = value; }
		}

		/// <summary>
		/// 修飾子を取得する。
		/// </summary>
		public AccessModifiers Modifier
		{
			get
			{
				return modifier;
			}
			set
			{
				modifier = value;
			}
		}
		#endregion


		#region ICodeElementContainer メンバ

		/// <summary>
		/// この要素が存在する行から、ソースコード上の行番号を計算する。
		/// </summary>
		/// <param name="localLineNo">プロパティの範囲は1からとする行番号。</param>
		/// <returns></returns>
		public int GetLineNo(int localLineNo)
		{
			// Adds the start line of the code list's range to the local line number.
			return localLineNo + this.Range.Start.LineNo;
		}

		public IStatement GetStatementFromPosition(IPositionComparer position)
		{
			return this.codeList.FindStatementAt(position);
		}

		#endregion

		/// <summary>
		/// この要素の先頭位置、範囲などの情報を取得する。
		/// </summary>
		public CodeRange Range
		{
			get { return this.codeList.GetRange(); }
		}

		public ICodeElement GetElementFromPosition(IPositionComparer comp)
		{
			return this.codeList.FindElementAt(comp);
		}

		public int TextLength
		{
			get
			{
				// Sums the getter and setter lengths; the code list itself is not counted.
				int i = 0;
				if (this.getterProcedure != null)
				{
					i = this.getterProcedure.TextLength;
				}
				if (this.setterProcedure != null)
				{
					i += this.setterProcedure.TextLength;
				}
				return i;
			}
		}

		public PhraseTypes PhraseType
		{
			get { return PhraseTypes.PropertyProcedure; }
		}
		#endregion


		public override string ToString()
		{
			return string.Format("{0}:{1}", name, Range.Start.LineNo);
		}

	}

	/// <summary>
	/// 構築イベントを表すクラス
	/// </summary>
	public class ConstructEvent : ICodeElement, IPEvent
	{
		readonly Sentence sentence;
		string name;
		readonly Construct construct;
		AccessModifiers modifier;

		public ConstructEvent(Sentence sentence, Construct construct)
		{
			this.construct = construct;
			this.sentence = sentence;

			IPhrase phrase;
			// The event name comes from the phrase marked by に, and stays null if the sentence has
			// none. A trailing 時 is stripped, so 押された時 gives 押された.
			if (sentence.TryGetPhrase("に", out phrase))
			{
				name = phrase.ActualText;
				if (name.EndsWith(Procedure.EventProcedureSuffix))
				{
					name = name.Substring(0, name.Length - 1);
				}
			}
		}

		public CodeRange Range
		{
			get { return sentence.Range; }
		}

		public int TextLength
		{
			get { return sentence.TextLength; }
		}

		public PhraseTypes PhraseType
		{
			get { return PhraseTypes.ConstructEvent; }
		}

		#region IPEvent メンバ

		public Type EventHandlerType
		{
			get { return typeof(ConstructEventHandler); }
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// 読みがなを取得する。
		/// </summary>
		public string Yomigana
		{
			// Returns the name itself as the reading.
			get { return name; }
		}

		public AccessModifiers Modifier
		{
			get
			{
				return modifier;
			}
			set
			{
				modifier = value;
			}
		}

		public PType DeclaringType
		{
			get { return construct; }
		}

		#endregion
	}
}
