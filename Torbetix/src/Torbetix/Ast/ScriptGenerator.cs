/*
 * Turns a parsed script tree back into source text, sending each token to an ICodeBuilder with a
 * CodePartsType tag that says what kind of part it is. The constructor fills two lookup tables
 * keyed by PhraseTypes: one for statements and phrases, one for code elements. WritePhrase,
 * WriteStatement and WriteCodeElement look up a node's PhraseType and call the registered writer,
 * and most writers recurse into child phrases through those same lookups. Generate is the entry
 * point: it first edits the entry statements' imports, then writes every top-level element, with
 * the entry procedure's body written inline. Indentation is shared through the builder: an
 * IIndentCodeBuilder's indent string is saved and restored around each nested list, and an
 * IAutoIndentCodeBuilder's level is raised and lowered in matching pairs.
 */
using System;

using Torbetix.TypeModel;
using Bindings;

namespace Torbetix.Ast
{
	public sealed class ScriptGenerator
	{
		/// <summary>
		/// Signature of the GenerateError event: the message plus the statement that could not be
		/// turned back into text. Only WriteGenerateIncomplete raises it.
		/// </summary>
		public delegate void GenerateErrorHandler(string message, IStatement statement);

		/// <summary>
		/// Every writer takes IStatement, even when it is registered for a phrase type, and casts
		/// with `as` to the class it expects. A node's class must therefore match the writer
		/// registered for its PhraseType, or the cast yields null.
		/// </summary>
		delegate void StatementWriter(IStatement statement, ICodeBuilder builder);

		/// <summary>
		/// Null by default, which keeps single-line comments exactly as parsed. When set through
		/// CommentType, WriteComment puts this in front of a single-line comment's InnerText.
		/// </summary>
		string commentPrefix;

		/// <summary>
		/// Raised by WriteGenerateIncomplete after it has written the failed node's text; with no
		/// handler attached, nothing else happens.
		/// </summary>
		public event GenerateErrorHandler GenerateError;

		/// <summary>
		/// Writer signature for code elements such as procedures, types, namespaces and properties.
		/// Only WriteCodeElement consults these writers.
		/// </summary>
		delegate void ElementWriter(ICodeElement ce, ICodeBuilder builder);

		/// <summary>
		/// One table for both statement kinds and token/phrase kinds, because RegisterPhraseWriters
		/// adds to it as well. WritePhrase and WriteStatement both look up writers here by
		/// PhraseType.
		/// </summary>
		DelegateList<StatementWriter> statementWriters = new DelegateList<StatementWriter>();
		/// <summary>
		/// Looked up only by WriteCodeElement. An element whose type is missing here falls back to
		/// the phrase and statement paths.
		/// </summary>
		DelegateList<ElementWriter> elementWriters = new DelegateList<ElementWriter>();

		#region コンストラクタ

		/// <summary>
		/// The three registrations run for every instance, so each generator builds its own tables.
		/// This includes the temporary instance created by GenerateProcedureHeader.
		/// </summary>
		public ScriptGenerator()
		{
			this.RegisterStatementWriters();
			this.RegisterElementWriters();
			this.RegisterPhraseWriters();
		}

		/// <summary>
		/// Several kinds share one writer. CreateObjectExpression, 使う文 and AssignVerbStatement all
		/// go through WriteSpecialStatement, which only unwraps the inner Sentence. The four
		/// reference and import kinds share WriteMetaStatement in the same way.
		/// </summary>
		void RegisterStatementWriters()
		{
			this.statementWriters.Add(PhraseTypes.Sentence, WriteSentence);
			this.statementWriters.Add(PhraseTypes.StaticCallExpression, WriteStaticCall);
			this.statementWriters.Add(PhraseTypes.DynamicCallExpression, WriteDynamicCall);
			this.statementWriters.Add(PhraseTypes.ParticalCallExpression, WritePartialCall);
			this.statementWriters.Add(PhraseTypes.CompareCallExpression, WriteCompareCall);
			this.statementWriters.Add(PhraseTypes.繰り返し文, WriteLoop);
			this.statementWriters.Add(PhraseTypes.もし文, WriteIf);
			this.statementWriters.Add(PhraseTypes.分岐文, WriteSwitch);
			this.statementWriters.Add(PhraseTypes.代入文, WriteAssignment);
			this.statementWriters.Add(PhraseTypes.対象限定文, WriteScopeLimitation);
			this.statementWriters.Add(PhraseTypes.TryCatchStatement, WriteTryCatch); //0.2.7
			this.statementWriters.Add(PhraseTypes.AssignEventStatement, WriteAssignEvent); //0.3.4.1
			this.statementWriters.Add(PhraseTypes.NoArgsProcedureCallExpression, WriteNoArgsCall);
			this.statementWriters.Add(PhraseTypes.CreateObjectExpression, WriteSpecialStatement);
			this.statementWriters.Add(PhraseTypes.変える文, WriteChangeStatement);
			this.statementWriters.Add(PhraseTypes.使う文, WriteSpecialStatement);
			this.statementWriters.Add(PhraseTypes.AssignVerbStatement, WriteSpecialStatement); //0.3.0.8

			// Whitespace and indent tokens are registered like any statement, so the spacing that
			// was parsed is written back as it was instead of being regenerated.
			this.statementWriters.Add(PhraseTypes.空白字句, WriteWhiteSpace);
			this.statementWriters.Add(PhraseTypes.インデント空白, WriteIndent);
			this.statementWriters.Add(PhraseTypes.参照する文, WriteMetaStatement); //0.3.0.2
			this.statementWriters.Add(PhraseTypes.ImportAssemblyStatement, WriteMetaStatement);
			this.statementWriters.Add(PhraseTypes.ImportResourceStatement, WriteMetaStatement);
			this.statementWriters.Add(PhraseTypes.ImportStatement, WriteMetaStatement);
			this.statementWriters.Add(PhraseTypes.ブロック終了文, WriteBlockEnd);
			this.statementWriters.Add(PhraseTypes.アノテーション文, WriteAnnotation);

			this.statementWriters.Add(PhraseTypes.ProcessAndAssignStatement, WriteProcessAndAssign);

			// Local variable declarations and field declarations are written by the same writer;
			// it casts both to 変数宣言句.
			this.statementWriters.Add(PhraseTypes.変数宣言句, WriteVariableDeclaration);
			this.statementWriters.Add(PhraseTypes.DeclareFieldStatement, WriteVariableDeclaration);
			this.statementWriters.Add(PhraseTypes.一行コメント字句, WriteComment);
			this.statementWriters.Add(PhraseTypes.コメント字句, WriteComment);
			this.statementWriters.Add(PhraseTypes.句点字句, WritePeriod);
			this.statementWriters.Add(PhraseTypes.ピリオド字句, WritePeriod);
			this.statementWriters.Add(PhraseTypes.返す文, WriteReturn);
			this.statementWriters.Add(PhraseTypes.抜け出す文, WriteBreak);
			this.statementWriters.Add(PhraseTypes.続ける文, WriteContinue);
		}

		/// <summary>
		/// Both procedure kinds share WriteProcedure. CodeElementIndentSpacer only wraps a nested
		/// element list, which is written without a level change.
		/// </summary>
		void RegisterElementWriters()
		{
			this.elementWriters.Add(PhraseTypes.手順定義, WriteProcedure);
			this.elementWriters.Add(PhraseTypes.固定手順定義, WriteProcedure);
			this.elementWriters.Add(PhraseTypes.種類定義, WriteConstruct);
			this.elementWriters.Add(PhraseTypes.NamespacePart, WriteNamespacePart);

			this.elementWriters.Add(PhraseTypes.PropertyProcedure, WriteProperty);

			this.elementWriters.Add(PhraseTypes.CodeElementIndentSpacer, WriteCodeElementBlock);
		}

		/// <summary>
		/// These go into statementWriters as well, so a token is found whether it reaches the table
		/// through WritePhrase or WriteStatement. Most of these writers only pick the CodePartsType
		/// for the token's text.
		/// </summary>
		void RegisterPhraseWriters()
		{
			this.statementWriters.Add(PhraseTypes.助詞字句, WriteParticle);
			this.statementWriters.Add(PhraseTypes.単位数詞, WriteParticle);
			this.statementWriters.Add(PhraseTypes.助数詞字句, WriteParticle);
			this.statementWriters.Add(PhraseTypes.AboutParticleToken, WriteParticle);
			this.statementWriters.Add(PhraseTypes.が助詞, WriteParticle);
			this.statementWriters.Add(PhraseTypes.と助詞, WriteParticle);
			this.statementWriters.Add(PhraseTypes.である助詞, WriteParticle);
			this.statementWriters.Add(PhraseTypes.動詞字句, WriteVerb);
			this.statementWriters.Add(PhraseTypes.動詞名詞化, WriteVerb);
			this.statementWriters.Add(PhraseTypes.名詞手順名, WriteVerb);
			this.statementWriters.Add(PhraseTypes.形式補語字句, WriteFormalComplement);
			this.statementWriters.Add(PhraseTypes.真値字句, WriteBoolean);
			this.statementWriters.Add(PhraseTypes.偽値字句, WriteBoolean);
			this.statementWriters.Add(PhraseTypes.バツ字句, WriteCross);
			this.statementWriters.Add(PhraseTypes.カンマ字句, WriteComma);
			this.statementWriters.Add(PhraseTypes.波字句, WriteWave);
			this.statementWriters.Add(PhraseTypes.シャープ字句, WriteSharp);
			this.statementWriters.Add(PhraseTypes.コロン字句, WriteColon);
			this.statementWriters.Add(PhraseTypes.アンパサンド字句, WriteAmpersand);
			this.statementWriters.Add(PhraseTypes.感嘆符字句, WriteExclamation);
			// Every arithmetic and shift operator token is tagged Operator here.
			// WriteBinaryExpression assigns its own tags, and for these operators it also uses
			// Operator.
			this.statementWriters.Add(PhraseTypes.加算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.減算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.乗算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.除算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.除余算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.冪乗算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.剰余算演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.左シフト演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.左シフト演算子句, WriteOperator);
			this.statementWriters.Add(PhraseTypes.右シフト演算子, WriteOperator);
			this.statementWriters.Add(PhraseTypes.右シフト演算子句, WriteOperator);
			this.statementWriters.Add(PhraseTypes.列挙体名字句, WriteEnumName);
			this.statementWriters.Add(PhraseTypes.定数値名字句, WriteConstantName);
			this.statementWriters.Add(PhraseTypes.定型句, WriteFixedPhrase);
			this.statementWriters.Add(PhraseTypes.開き括弧字句, WriteBracket);
			this.statementWriters.Add(PhraseTypes.閉じ括弧字句, WriteBracket);

			this.statementWriters.Add(PhraseTypes.改行字句, WriteNewLine);

			// A bare fragment is written as a single StringPhrase. A string constant is split so
			// that its quotes and its content get different tags.
			this.statementWriters.Add(PhraseTypes.文字列字句片, WriteStringFragment);
			this.statementWriters.Add(PhraseTypes.文字列定数句, WriteStringConstant); //0.3.0.4 
			this.statementWriters.Add(PhraseTypes.連結文字列句, WriteConcatString);
			this.statementWriters.Add(PhraseTypes.配列句, WriteArray);
			this.statementWriters.Add(PhraseTypes.辞書定数句, WriteDictionary);
			this.statementWriters.Add(PhraseTypes.種類字句, WriteType);
			this.statementWriters.Add(PhraseTypes.UserSingleParameter, WriteUserParameter);
			this.statementWriters.Add(PhraseTypes.UserParticleParameter, WriteUserParameter);
			this.statementWriters.Add(PhraseTypes.ユーザ主補語定義, WriteUserParameter);
			this.statementWriters.Add(PhraseTypes.UserDefaultComplement, WriteUserParameter); //0.3.0.4
			this.statementWriters.Add(PhraseTypes.ProcedureExtendSingleParameter, WriteUserParameter);
			this.statementWriters.Add(PhraseTypes.ProcedureExtendParticleParameter, WriteUserParameter);
			this.statementWriters.Add(PhraseTypes.連体詞の字句, WriteAdnominal);
			this.statementWriters.Add(PhraseTypes.NoArgsProcedureCallPhrase, WriteNoArgsCall);

			this.statementWriters.Add(PhraseTypes.属性値代入句, WritePropertyAssignment);
			this.statementWriters.Add(PhraseTypes.AssignPropertyLiteralPhrase, WritePropertyAssignment); //0.3.4.1

			this.statementWriters.Add(PhraseTypes.変数字句, WriteVariable);
			this.statementWriters.Add(PhraseTypes.レシーバ呼出句, WriteReceiverCall);
			this.statementWriters.Add(PhraseTypes.符号付き句, WriteSigned);
			this.statementWriters.Add(PhraseTypes.ブロック句, WriteBlock); //0.3.0.3
			this.statementWriters.Add(PhraseTypes.無字句, WriteEmpty);
			this.statementWriters.Add(PhraseTypes.カンマ列挙句, WriteCommaList);
			this.statementWriters.Add(PhraseTypes.静的変数式, WriteStaticVariable);
			this.statementWriters.Add(PhraseTypes.設定項目名字句, WriteSettingName); //0.3.0.7
			this.statementWriters.Add(PhraseTypes.設定項目アクセス句, WriteSettingAccess); //0.3.0.7
			this.statementWriters.Add(PhraseTypes.フィールドアクセス句, WriteFieldAccess); //0.3.0.7
			this.statementWriters.Add(PhraseTypes.過去後置アクセス句, WritePastPostfixAccess); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.イベント手順名字句, WriteEventName); //0.3.4.1

			// Condition parts: the condition ends and logical words become IfStruct, while
			// comparison operators become ConditionOperator.
			this.statementWriters.Add(PhraseTypes.TypeOfCondition, WriteTypeOfCondition); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.日本語条件句, WriteJapaneseCondition); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.末尾付き日本語条件句, WriteJapaneseCondition); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.条件末尾字句, WriteConditionEnd); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.でない条件末尾字句, WriteConditionEnd); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.論理積字句, WriteLogicalWord); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.論理和字句, WriteLogicalWord); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.比較演算子字句, WriteComparisonOperator); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.等価比較演算子字句, WriteComparisonOperator); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.二項演算式, WriteBinaryExpression); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.四角囲い句, WriteEnclosure); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.DoubleQuoted, WriteEnclosure); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.丸囲い句, WriteEnclosure); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.未知語字句, WriteUnknownWord); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.ひらがな字句, WriteUnknownWord); //0.3.0.8
			// Error-carrying nodes: parse errors are written with the Error tag, while incomplete
			// statements are written normally.
			this.statementWriters.Add(PhraseTypes.ParseError, WriteParseError); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.KeywordEnumulation, WriteKeywordEnumeration); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.IncompleteStatement, WriteIncomplete); //0.3.0.8
			this.statementWriters.Add(PhraseTypes.GenerateIncomplete, WriteGenerateIncomplete); //0.3.0.8

			this.statementWriters.Add(PhraseTypes.StatementIndentSpacer, WriteStatementBlock); //0.2.7
			this.statementWriters.Add(PhraseTypes.KeywordToken, WriteKeyword); //0.3.2
			this.statementWriters.Add(PhraseTypes.列挙体定義文, WriteEnumDefinition); //0.3.2
		}

		#endregion
		#region ▽Generate

		/// <summary>
		/// The builder takes the file's own newline string, so the returned text keeps the file's
		/// line endings. All other work is done by the two-argument overload.
		/// </summary>
		public string Generate(ProduireFile qualetro)
		{
			CodeBuilder sb = new CodeBuilder();
			sb.NewLineString = qualetro.NewLineString;
			this.Generate(qualetro, sb);
			return sb.ToString();
		}

		public void Generate(ProduireFile qualetro, ICodeBuilder builder)
		{
			// Only qualetro is checked; a null builder fails at the first call made on it.
			if (qualetro == null)
			{
				throw new ArgumentNullException("qualetro");
			}

			// StartBuild is called before any output. FinishBuild is called only on normal
			// completion, so if a writer throws, FinishBuild is not called and the outer indent
			// string is not restored.
			builder.StartBuild();

			// Import statements naming a plugin that the file no longer references, and every
			// resource import, are removed from the entry statements before anything is written.
			// This edits the parsed file itself, so calling Generate changes qualetro as a side effect.
			StatementCollection sc = qualetro.Global.EntryCode.Statements;
			if (sc.Count != 0)
			{
				// Removing at i-- steps the index back so that the loop's i++ returns to the same
				// slot, which now holds the next statement. For example, a removal at 2 leaves i
				// at 1, and the next pass checks index 2 again.
				for (int i = 0; i < sc.Count; i++)
				{
					IStatement s = sc[i];
					if (s is ImportStatement)
					{
						ImportStatement istat = s as ImportStatement;
						// An import whose Plugin is null is never removed by this check.
						if (istat.Plugin != null)
						{
							if (!qualetro.Plugins.Contains(istat.Plugin.FileName))
							{
								sc.RemoveAt(i--);
							}
						}
					}
					else if (s is ImportResourceStatement)
					{
						sc.RemoveAt(i--);
					}
				}
			}

			// The global element list's own Indent is appended to the builder's current indent
			// string for as long as the top-level elements are being written.
			CodeElementCollection ecl = qualetro.Global.CodeList;
			string prev = null;
			IIndentCodeBuilder indent = builder as IIndentCodeBuilder;
			if (indent != null)
			{
				prev = indent.Indent;
				indent.Indent = prev + ecl.Indent;
			}
			for (int i = 0; i < ecl.Count; i++)
			{
				ICodeElement gce = ecl[i];
				// The entry procedure, a FixedProcedure of Kind はじめ, does not go through
				// WriteCodeElement. It gets no header, and pushIndent is false, so its statements
				// stay at the current level. The imports that are not yet present are written
				// first, so they appear at the top of its body.
				if (gce is FixedProcedure && (gce as Procedure).Kind == Procedure.ProcedureKinds.はじめ)
				{
					StatementCollection stmts = (gce as FixedProcedure).Statements;

					// The returned collection is not used here; only the lines it writes matter.
					this.WriteMissingImports(qualetro, builder);
					this.WriteStatements(stmts, builder, false);
					continue;
				}

				this.WriteCodeElement(gce, builder);
			}

			if (indent != null)
			{
				indent.Indent = prev;
			}

			builder.FinishBuild();
		}

		/// <summary>
		/// For each plugin in the file, this scans the entry statements for an ImportStatement that
		/// names the same file, and writes a new import line for any plugin without one. It runs
		/// after Generate has removed unreferenced imports, so only the imports that were kept
		/// count as already present.
		/// </summary>
		StatementCollection WriteMissingImports(ProduireFile qualetro, ICodeBuilder builder)
		{
			StatementCollection sc = qualetro.Global.EntryCode.Statements;

			foreach (PluginReference ltdr in qualetro.Plugins)
			{
				bool flag = false;
				for (int i = 0; i < sc.Count; i++)
				{
					ImportStatement istat = sc[i] as ImportStatement;
					if (istat != null && istat.Plugin != null)
					{
						// The name comparison ignores case, so an existing import of "foo.dll"
						// counts as present for a plugin named "Foo.dll" and no extra line is
						// written.
						if (string.Compare(ltdr.FileName, istat.Plugin.FileName, true)==0)
						{
							flag = true;
							break;
						}
					}
				}
				if (!flag)
				{
					// The line is built from three parts, each with its own tag: the file name
					// inside 「」 (StringPhrase), then を (Particle), then 利用する (MethodName),
					// followed by a newline.
					builder.Write("「" + ltdr.FileName + "」", CodePartsType.StringPhrase);
					builder.Write("を", CodePartsType.Particle);
					builder.Write("利用する", CodePartsType.MethodName);
					builder.WriteLine();
				}
			}

			return sc;
		}

		/// <summary>
		/// Saves and restores the indent string in the same way as Generate, but does not change
		/// the auto-indent level. Callers that need a deeper level raise it themselves, as
		/// WriteConstruct does.
		/// </summary>
		void WriteCodeElements(CodeElementCollection cel, ICodeBuilder builder)
		{
			string prev = null;
			IIndentCodeBuilder indent = builder as IIndentCodeBuilder;
			if (indent != null)
			{
				prev = indent.Indent;
				indent.Indent = prev + cel.Indent;
			}

			foreach (ICodeElement ce in cel)
			{
				this.WriteCodeElement(ce, builder);
			}

			if (indent != null)
			{
				indent.Indent = prev;
			}
		}
		#endregion

		#region ▽GenerateImpl

		#region ▽基本の手順

		/// <summary>
		/// This is the only dispatch entry that accepts null; a null phrase writes nothing. The
		/// lookup order is: a registered writer first, then recursion into an IPhraseContainer's
		/// children, and finally the raw Text tagged as Statement.
		/// </summary>
		void WritePhrase(IPhrase phrase, ICodeBuilder builder)
		{
			if (phrase == null)
			{
				return;
			}

			StatementWriter method;
			if (this.statementWriters.TryGetValue(phrase.PhraseType, out method))
			{
				method(phrase, builder);
			}
			else if (phrase is IPhraseContainer)
			{
				this.WritePhrases((phrase as IPhraseContainer).Phrases, builder);
			}
			else
			{
				builder.Write(phrase.Text, CodePartsType.Statement);
			}
		}

		/// <summary>
		/// The array itself must not be null. Null elements are allowed, because WritePhrase skips
		/// them.
		/// </summary>
		void WritePhrases(IPhrase[] phrases, ICodeBuilder builder)
		{
			for (int i = 0; i < phrases.Length; i++)
			{
				this.WritePhrase(phrases[i], builder);
			}
		}

		/// <summary>
		/// Skips the writer table entirely: the phrase's whole Text gets the given tag. The phrase
		/// must not be null.
		/// </summary>
		void WritePhraseAs(IPhrase phrase, CodePartsType type, ICodeBuilder builder)
		{
			builder.Write(phrase.Text, type);
		}

		/// <summary>
		/// Each element's Text is written as a single part with the same tag, so any nested
		/// structure is flattened. Neither the array nor its elements may be null.
		/// </summary>
		void WritePhrasesAs(IPhrase[] phrases, CodePartsType type, ICodeBuilder builder)
		{
			for (int i = 0; i < phrases.Length; i++)
			{
				builder.Write(phrases[i].Text, type);
			}
		}
		#endregion

		#region ▽Construct

		/// <summary>
		/// The header is written as one Construct part: the name followed by とは. Nested elements go
		/// one level deeper on auto-indent builders. The BlockEnd is written after the level is
		/// lowered, so it lines up with the header.
		/// </summary>
		internal void WriteConstruct(ICodeElement ce, ICodeBuilder builder)
		{
			Construct cons = ce as Construct;

			IAutoIndentCodeBuilder ab = builder as IAutoIndentCodeBuilder;

			builder.Write(cons.NamePhrase.Text + "とは", CodePartsType.Construct);
			if (ab != null) ab.IncreaseLevel();

			this.WriteCodeElements(cons.CodeList, builder);

			if (ab != null) ab.DecreaseLevel();

            if(cons.BlockEnd != null)
            this.WriteStatement(cons.BlockEnd, builder);

			// When the element's start line number is -1, a newline is added after it. The
			// namespace, property and procedure writers make the same check.
			if (cons.Range.Start.LineNo == -1)
			{
				builder.WriteLine();
			}
		}
		#endregion

		#region ▽Namespace
		/// <summary>
		/// 名前空間定義
		/// </summary>
		internal void WriteNamespacePart(ICodeElement ce, ICodeBuilder builder)
		{
			// Unlike WriteConstruct, this does not raise the auto-indent level. The children are
			// written at the current level, with only the list's indent string added.
			NamespacePart np = ce as NamespacePart;

			builder.Write(np.NamePhrase.Text + "という名前空間", CodePartsType.Namespace);

			this.WriteCodeElements(np.CodeList, builder);
			if(np.BlockEnd != null)
			this.WriteStatement(np.BlockEnd, builder);

			if (np.Range.Start.LineNo == -1)
			{
				builder.WriteLine();
			}
		}

		#endregion

		#region ▽Procedure

		/// <summary>
		/// Tries the element table first, then the phrase path (which consults statementWriters and
		/// the container fallback), then the statement path. An element that matches none of these
		/// writes nothing.
		/// </summary>
		void WriteCodeElement(ICodeElement ce, ICodeBuilder builder)
		{
			ElementWriter writer;
			if (this.elementWriters.TryGetValue(ce.PhraseType, out writer))
			{
				writer(ce, builder);
			}
			else if (ce is IPhrase)
			{
				this.WritePhrase(ce as IPhrase, builder);
			}
			else if (ce is IStatement)
			{
				this.WriteStatement((IStatement)ce, builder);
			}
		}
		#endregion

		/// <summary>
		/// No null check here. A statement with no registered writer is written as its whole Text
		/// tagged Statement; unlike WritePhrase, this does not recurse into containers.
		/// </summary>
		void WriteStatement(IStatement statement, ICodeBuilder builder)
		{
			StatementWriter method;
			if (this.statementWriters.TryGetValue(statement.PhraseType, out method)) // 0.2.7
			{
				method(statement, builder);
				return;
			}

			builder.Write(statement.Text, CodePartsType.Statement);
		}
		/// <summary>
		/// 手順
		/// </summary>
		internal void WriteProcedure(ICodeElement ce, ICodeBuilder builder)
		{
			// After the header, the body is written with pushIndent true, so its statements sit
			// one level deeper. The body's BlockEnd is written by WriteStatements after the level
			// has been lowered again.
			Procedure p = ce as Procedure;

			this.WriteProcedureHeader(p, builder);

			StatementCollection sc = p.Statements;
			this.WriteStatements(sc, builder, true);

			if (p.Range.Start.LineNo == -1)
			{
				builder.WriteLine();
			}
		}

		#region ▽プロパティ

		/// <summary>
		/// プロパティ
		/// </summary>
		internal void WriteProperty(ICodeElement ce, ICodeBuilder builder)
		{
			// The property name is tagged MethodName and the fixed suffix is tagged Procedure. The
			// property's child elements are written through WriteCodeElements with no level
			// change.
			PropertyProcedure pp = ce as PropertyProcedure;

			builder.Write(pp.NamePhrase.Text, CodePartsType.MethodName);
			builder.Write("という属性", CodePartsType.Procedure);
			this.WriteCodeElements(pp.CodeList, builder);
            if(pp.BlockEnd != null)
			this.WriteStatement(pp.BlockEnd, builder);

			if (pp.Range.Start.LineNo == -1)
			{
				builder.WriteLine();
			}
		}

		#endregion

		#region ▽Procedure

		/// <summary>
		/// Builds a new generator, with all of its tables, and a plain CodeBuilder on every call.
		/// Only the header is produced, using the builder's default newline string.
		/// </summary>
		public static string GenerateProcedureHeader(Procedure procedure)
		{
			ScriptGenerator gen = new ScriptGenerator();
			CodeBuilder cb = new CodeBuilder();
			gen.WriteProcedureHeader(procedure, cb);
			return cb.ToString();
		}

		/// <summary>
		/// When HeaderPhrases is set, each phrase is written in order, but the name phrase is
		/// replaced by p.VerbName. A quoted name keeps its first and last characters around the new
		/// name: Text "[old]" with VerbName "new" gives "[new]".
		/// </summary>
		void WriteProcedureHeader(Procedure p, ICodeBuilder builder)
		{
			if (p.HeaderPhrases != null)
			{
				foreach (IPhrase ph in p.HeaderPhrases)
				{
					if (ph is AccessMarker)
					{
						builder.Write(ph.Text, CodePartsType.Struct);
					}
					else if (ph is IKeywordToken)
					{
						builder.Write(ph.Text, CodePartsType.Procedure);
					}
					else if (ph is 名前句)
					{
						名前句 np = ph as 名前句;
						if (np.IsQuoted)
						{
							builder.Write(np.Text.Substring(0, 1) + p.VerbName + np.Text.Substring(np.Text.Length - 1, 1), CodePartsType.MethodName);
						}
						else
						{
							builder.Write(p.VerbName, CodePartsType.MethodName);
						}
					}
					else
					{
						this.WritePhrase(ph, builder);
					}
				}
			}
			else
			{
				// With no header phrases, a header is built from VerbName and a suffix that
				// depends on Kind.
				builder.Write(p.VerbName, CodePartsType.MethodName);
				switch (p.Kind)
				{
					// These three kinds get の手順 as the suffix; every other kind gets 手順.
					case Procedure.ProcedureKinds.一致判定:
					case Procedure.ProcedureKinds.のn番目:
					case Procedure.ProcedureKinds.指す型:
						builder.Write("の手順", CodePartsType.Procedure);
						break;
					default:
						builder.Write("手順", CodePartsType.Procedure);
						break;
				}
			}
		}
		#endregion

		#region ▽StatementCollection

		/// <summary>
		/// Writes a statement list at the current level, because pushIndent is false. It uses a
		/// fresh CodeBuilder with the default newline string.
		/// </summary>
		public string GenerateString(StatementCollection statements)
		{
			CodeBuilder program = new CodeBuilder();
			this.WriteStatements(statements, program, false);
			return program.ToString();
		}

		/// <summary>
		/// 文の一覧を逆生成してカスケードに取り込みます。
		/// </summary>
		internal void WriteStatements(StatementCollection ssc, ICodeBuilder builder, bool pushIndent)
		{
			// Writes a block of statements. The list's Indent is appended to the indent string,
			// and the auto-indent level is raised only when pushIndent is true. The level is
			// lowered before the block's BlockEnd is written, so the end line aligns with the line
			// that opened the block.
			IAutoIndentCodeBuilder ab = builder as IAutoIndentCodeBuilder;
			
			string prev = null;
			IIndentCodeBuilder indent = builder as IIndentCodeBuilder;
			if (indent != null)
			{
				prev = indent.Indent;
				indent.Indent = prev + ssc.Indent;
			}

			if (pushIndent && ab != null) ab.IncreaseLevel();
			// Any exception stops writing the rest of this block and is passed on to the caller
			// after the indent level and indent string are restored.
			try
			{
				// Statements that are also phrases go through WritePhrase, which skips nulls and
				// has the container fallback. All others go through WriteStatement.
				foreach (IStatement ss in ssc)
				{
					if (ss is IPhrase)
					{
						this.WritePhrase(ss as IPhrase, builder);
					}
					else
					{
						this.WriteStatement(ss, builder);
					}
				}
			}
			catch
			{
				//インデントを戻してから、例外を呼び出し元へ送ります。
				if (pushIndent && ab != null) ab.DecreaseLevel();
				if (indent != null)
				{
					indent.Indent = prev;
				}
				throw;
			}
			if (pushIndent && ab != null) ab.DecreaseLevel();

			//ブロック終了文だけは常に対で存在します。
			if (ssc.BlockEnd != null)
			{
				// The indent string still includes ssc.Indent at this point; it is restored only
				// after the BlockEnd has been written.
				this.WriteStatement(ssc.BlockEnd, builder);
			}

			if (indent != null)
			{
				indent.Indent = prev;
			}
		}

		#endregion

		#region ▽基本の手順の細部
		/// <param name="phrases">要素はnullを含まない。</param>
		void WriteStructuredPhrases(IPhrase[] phrases, ICodeBuilder builder)
		{
			// Used for the headers of loops, switches and scope limitations. A 実補語句 is unpacked
			// recursively so that its particle tokens are tagged Struct, and reserved verbs are
			// also tagged Struct. A CompareCallExpression's children are dispatched one by one
			// rather than through WriteCompareCall.
			foreach (IPhrase ph in phrases)
			{
				if (ph is 実補語句)
				{
					this.WriteStructuredPhrases((ph as 実補語句).Phrases, builder);
				}
				else if (ph is 助詞字句)
				{
					builder.Write(ph.Text, CodePartsType.Struct);
				}
				else if (ph is CompareCallExpression)
				{
					this.WritePhrases((ph as CompareCallExpression).Phrases, builder);
				}
				else if (ph is IVerbTokenOwner && (ph as IVerbTokenOwner).PVerb.IsReserved())
				{
					builder.Write(ph.Text, CodePartsType.Struct);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteSentence(IStatement statement, ICodeBuilder builder)
		{
			// When Phrases is null, the statement object itself is written as a single Text part.
			Sentence sentence = statement as Sentence;
			if (sentence.Phrases != null)
			{
				this.WritePhrases(sentence.Phrases, builder);
			}
			else
			{
				builder.Write(statement, CodePartsType.Text);
			}
		}

		/// <summary>
		/// 手順呼出式文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteStaticCall(IStatement statement, ICodeBuilder builder)
		{
			// Only the wrapped Expression is written. If it is null, WritePhrase writes nothing.
			ProcedureCallExpression s = statement as ProcedureCallExpression;
			this.WritePhrase(s.Expression, builder);
		}

		/// <summary>
		/// 動的呼出し式を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteDynamicCall(IStatement statement, ICodeBuilder builder)
		{
			// Verb tokens and formal-complement tokens are tagged Dynamic regardless of what the
			// table holds for their type; every other child is dispatched. WritePartialCall
			// follows the same rule.
			DynamicCallExpression s = statement as DynamicCallExpression;
			foreach (IPhrase ph in s.Phrases)
			{
				if (ph is 動詞字句 || ph is 形式補語字句)
				{
					builder.Write(ph.Text, CodePartsType.Dynamic);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 不完全な手順式句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WritePartialCall(IStatement statement, ICodeBuilder builder)
		{
			ParticalCallExpression ep = statement as ParticalCallExpression;
			foreach (IPhrase ph in ep.Phrases)
			{
				if (ph is 動詞字句 || ph is 形式補語字句)
				{
					builder.Write(ph.Text, CodePartsType.Dynamic);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 比較呼出式句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteCompareCall(IStatement statement, ICodeBuilder builder)
		{
			// The 仮定形動詞字句 test comes first, so a phrase that would pass both tests is tagged
			// IfStruct instead of Dynamic.
			CompareCallExpression s = statement as CompareCallExpression;
			foreach (IPhrase ph in s.Phrases)
			{
				if (ph is 仮定形動詞字句)
				{
					builder.Write(ph, CodePartsType.IfStruct);
				}
				else if (ph is 動詞字句 || ph is 形式補語字句)
				{
					builder.Write(ph, CodePartsType.Dynamic);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 「対象を作る」「対象を使う」文を逆生成してカスケードに取り込みます。
		/// </summary>
		/// <param name="statement">SpecialStatementだが、型はIStatement。</param>
		void WriteSpecialStatement(IStatement statement, ICodeBuilder builder)
		{
			SpecialStatement s = statement as SpecialStatement;
			this.WriteSentence(s.Sentence, builder);
		}

		/// <summary>
		/// [変える]文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteChangeStatement(IStatement statement, ICodeBuilder builder)
		{
			// When the sentence text starts with その, it is written one level deeper on an
			// auto-indent builder. The increase and decrease are paired, so the level is the same
			// afterwards. WriteAssignment applies the same rule.
			変える文 s = statement as 変える文;
			IAutoIndentCodeBuilder ab = builder as IAutoIndentCodeBuilder;
			if (ab != null)
			{
				bool ppush = s.Sentence.ActualText.StartsWith("その");
				if (ppush) ab.IncreaseLevel();
				this.WriteSentence(s.Sentence, builder);
				if (ppush) ab.DecreaseLevel();
			}
			else
			{
				this.WriteSentence(s.Sentence, builder);
			}
		}

		/// <summary>
		/// 名詞手順名字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteNoArgsCall(IStatement statement, ICodeBuilder builder)
		{
			// Registered for both the statement form and the phrase form; in each case the whole
			// Text is written as a single MethodName part.
			builder.Write(statement.Text, CodePartsType.MethodName);
		}

		/// <summary>
		/// 属性値代入句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WritePropertyAssignment(IStatement statement, ICodeBuilder builder)
		{
			// Member-name tokens, both plain and type-member, are tagged PropertyName instead of
			// going through their registered writers.
			属性値代入句 pal = statement as 属性値代入句;
			foreach (IPhrase ph in pal.Phrases)
			{
				if (ph is メンバ名字句 || ph is 種類メンバ名字句)
				{
					builder.Write(ph.Text, CodePartsType.PropertyName);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 親対象を利用する文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteMetaStatement(IStatement statement, ICodeBuilder builder)
		{
			MetaStatement s = statement as MetaStatement;
			this.WriteSentence(s.Sentence, builder);
		}

		/// <summary>
		/// 戻り値を返す文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteReturn(IStatement statement, ICodeBuilder builder)
		{
			// Every phrase except the last is dispatched normally, and the last one is written as
			// Struct. With 3 phrases, indexes 0 and 1 are dispatched and index 2 is tagged Struct.
			// At least one phrase is required, because an empty array makes phrases[0] out of
			// range.
			IPhrase[] phrases = (statement as 返す文).Sentence.Phrases;
			int i = 0;
			for (; i < phrases.Length - 1; i++)
			{
				this.WritePhrase(phrases[i], builder);
			}
			builder.Write(phrases[i].Text, CodePartsType.Struct);
		}

        /// <summary>
        /// ループを抜けます。
        /// </summary>
        void WriteBreak(IStatement statement, ICodeBuilder builder)
        {
            // Every phrase's Text is written as Struct without dispatching, so nested parts are
            // not tagged individually. WriteContinue does the same.
            抜け出す文 s = statement as 抜け出す文;
            foreach (IPhrase phrase in s.Sentence.Phrases)
            {
                builder.Write(phrase.Text, CodePartsType.Struct);
            }
        }

        /// <summary>
        /// ループの次のスキャンへ進みます。
        /// </summary>
        void WriteContinue(IStatement statement, ICodeBuilder builder)
        {
            続ける文 s = statement as 続ける文;
            foreach (IPhrase phrase in s.Sentence.Phrases)
            {
                builder.Write(phrase.Text, CodePartsType.Struct);
            }
        }

		/// <summary>
		/// ブロック終了文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteBlockEnd(IStatement statement, ICodeBuilder builder)
		{
			// The tag for the end token is chosen from blockType to match the tag of the block's
			// opening part: Namespace for namespaces, Construct for 種類, and Procedure for 手順 and
			// 設定項目. Any other block type gets Struct.
			ブロック終了文 op = statement as ブロック終了文;
			switch (op.blockType)
			{
                case BlockTypes.名前空間:
					builder.Write(op.Text, CodePartsType.Namespace);
					break;
				case BlockTypes.種類:
					builder.Write(op.Text, CodePartsType.Construct);
					break;
				case BlockTypes.手順:
				case BlockTypes.設定項目://0.3.0.7
					builder.Write(op.Text, CodePartsType.Procedure);
					break;
				default:
					builder.Write(op.Text, CodePartsType.Struct);
					break;
			}
		}

		void WriteVariableDeclaration(IStatement statement, ICodeBuilder builder)
		{
			変数宣言句 p = statement as 変数宣言句;
			foreach (IPhrase ph in p.Phrases)
			{
				if (ph is AccessMarker)
				{
					builder.Write(ph.Text, CodePartsType.Struct);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 処理対象参照句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteProcessAndAssign(IStatement statement, ICodeBuilder builder)
		{
			// A complement is unpacked only when its particle is して, って, で or を; its particle
			// token is then tagged Struct. Other complements are dispatched whole. Outside
			// complements, the keywords とする and にする and any 送りがな字句 are tagged Struct, and
			// everything else is dispatched.
			ProcessAndAssignStatement p = statement as ProcessAndAssignStatement;
			foreach (IPhrase ph in p.Phrases)
			{
				if (ph is 実補語句)
				{
					実補語句 tango = ph as 実補語句;
					string ss = tango.Particle.Text;
					if (ss == "して" || ss == "って" || ss == "で" || ss=="を")
					{
						foreach (IPhrase ph2 in tango.Phrases)
						{
							if (ph2 is 助詞字句)
							{
								builder.Write(ph2.Text, CodePartsType.Struct);
							}
							else
							{
								this.WritePhrase(ph2, builder);
							}
						}
					}
					else
					{
						this.WritePhrase(ph, builder);
					}
				}
				else
				{
					if (ph is KeywordToken)
					{
						if (ph.Text=="とする" || ph.Text=="にする")
						{
							builder.Write(ph.Text, CodePartsType.Struct);
							continue;
						}
					}
					if (ph is 送りがな字句)
					{
					    builder.Write(ph.Text, CodePartsType.Struct);
						continue;
					}
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// 文の句点を逆生成してカスケードに取り込みます。
		/// </summary>
		void WritePeriod(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Period);
		}

		/// <summary>
		/// 空白字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteWhiteSpace(IStatement statement, ICodeBuilder builder)
		{
			// The token object itself is passed to the builder and tagged Text, rather than only
			// its Text string.
			空白字句 statement2 = statement as 空白字句;
			builder.Write(statement2, CodePartsType.Text);
		}

		/// <summary>
		/// インデント空白文字を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteIndent(IStatement statement, ICodeBuilder builder)
		{
			インデント空白 statement2 = statement as インデント空白;
			builder.Write(statement2, CodePartsType.Indent);
		}

		/// <summary>
		/// 繰り返し文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteLoop(IStatement statement, ICodeBuilder builder)
		{
            // When IsSingleLine is set, only the header is written and loop.Statements is skipped
            // entirely.
            繰り返し文 loop = statement as 繰り返し文;
			this.WriteStructuredPhrases(loop.Header.Phrases, builder);
			if(!loop.IsSingleLine)
			this.WriteStatements(loop.Statements, builder, true);
		}

		/// <summary>
		/// もし文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteIf(IStatement statement, ICodeBuilder builder)
		{
			// Each branch is written in order: prefix phrases, the dispatched condition, suffix
			// phrases, and then the body one level deeper. The else part, if any, follows, and
			// then the closing token.
			もし文 opti = statement as もし文;

			foreach (CaseIf ci in opti.CaseList)
			{
				// prefixPhrases and suffixPhrases must be non-null arrays, because WritePhrasesAs
				// loops over them directly.
				this.WritePhrasesAs(ci.prefixPhrases, CodePartsType.IfStruct, builder);
				this.WritePhrase(ci.Condition, builder);
				this.WritePhrasesAs(ci.suffixPhrases, CodePartsType.IfStruct, builder);
				this.WriteStatements(ci.Statements, builder, true);
			}

			if (opti.ElseCase != null)
			{
				this.WritePhrasesAs(opti.ElseCase.elsePhrases, CodePartsType.IfStruct, builder);
				this.WriteStatements(opti.ElseCase.Statements, builder, true);
			}

            if(opti.BlockEnd != null)
			builder.Write(opti.BlockEnd, CodePartsType.IfStruct);
		}

		/// <summary>
		/// 分岐文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteSwitch(IStatement statement, ICodeBuilder builder)
		{
			// After the header, a SwitchCase writes its CasePhrase and then its label. A
			// SwitchCaseBase that is not a SwitchCase writes only its label. Each case body is one
			// level deeper, and non-case statements between cases are dispatched normally.
			分岐文 s = statement as 分岐文;
			this.WriteStructuredPhrases(s.Sentence.Phrases, builder);
			foreach (IStatement s2 in s.Statements)
			{
				if (s2 is SwitchCaseBase)
				{
					SwitchCaseBase scb = s2 as SwitchCaseBase;
					if (scb is SwitchCase)
					{
						this.WritePhrase((scb as SwitchCase).CasePhrase, builder);
					}
					builder.Write(scb.CaseLabel.Text, CodePartsType.Struct);
					this.WriteStatements(scb.Statements, builder, true);
				}
				else
				{
					this.WriteStatement(s2, builder);
				}
			}
		}

		/// <summary>
		/// 代入文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteAssignment(IStatement statement, ICodeBuilder builder)
		{
			代入文 s = statement as 代入文;
            IAutoIndentCodeBuilder ab = builder as IAutoIndentCodeBuilder;
			if (ab != null)
			{//0.3.1.6
				// The level is raised when the joined text of all the phrases starts with その.
				bool ppush = PPhrase.JoinText(s.Phrases).StartsWith("その");
				if (ppush) ab.IncreaseLevel();
				this.WritePhrases(s.Phrases, builder);
				if (ppush) ab.DecreaseLevel();
			}
			else
			{
				this.WritePhrases(s.Phrases, builder);
			}
		}

		/// <summary>
		/// 例外監視文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteTryCatch(IStatement statement, ICodeBuilder builder)
		{
			// The two keywords are fixed literals rather than taken from the parsed phrases. Both
			// bodies are written one level deeper.
			TryCatchStatement s = statement as TryCatchStatement;
			builder.Write("例外監視", CodePartsType.Struct);
			this.WriteStatements(s.TryStatements, builder, true);
			builder.Write("発生した場合", CodePartsType.Struct);
			this.WriteStatements(s.CatchStatements, builder, true);
		}

		/// <summary>
		/// 対象限定文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteScopeLimitation(IStatement statement, ICodeBuilder builder)
		{
			// The header goes through the structured-phrase rules, and the statements follow one
			// level deeper.
			対象限定文 ScopeLimitationStatement = statement as 対象限定文;
			this.WriteStructuredPhrases(ScopeLimitationStatement.Phrases, builder);
			this.WriteStatements(ScopeLimitationStatement.Statements, builder, true);
		}

		/// <summary>
		/// アノテーション文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteAnnotation(IStatement statement, ICodeBuilder builder)
		{
			アノテーション文 annotell = statement as アノテーション文;
			builder.Write(annotell.Text, CodePartsType.Comment);
		}

		/// <summary>
		/// 一行コメント字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteComment(IStatement statement, ICodeBuilder builder)
		{
			// Both comment kinds arrive here. When a prefix is set, only single-line comments are
			// rewritten as the prefix followed by InnerText: prefix "#" with InnerText "abc" gives
			// "#abc". Multi-line comments always keep their original text.
			コメント字句 cmtTango = statement as コメント字句;
			if (cmtTango is 一行コメント字句)
			{
				一行コメント字句 oneLine = cmtTango as 一行コメント字句;
				if (commentPrefix != null)
				{
					builder.Write(commentPrefix + oneLine.InnerText, CodePartsType.Comment);
				}
				else
				{
					builder.Write(oneLine.Text, CodePartsType.Comment);
				}
            }
            else
            {
                builder.Write(cmtTango.Text, CodePartsType.Comment);
            }
		}

		/// <summary>
		/// イベントを代入する文を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteAssignEvent(IStatement statement, ICodeBuilder builder)
		{
			// Keyword tokens are tagged Struct directly; every other phrase is dispatched.
			AssignEventStatement phrase = statement as AssignEventStatement;
			foreach (IPhrase ph in phrase.Phrases)
			{
				if (ph is KeywordToken)
				{
					this.WritePhraseAs(ph, CodePartsType.Struct, builder);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// コメントの文頭文字列
		/// </summary>
		public string CommentType
		{
			// Setting this to null returns WriteComment to writing single-line comments with their
			// original text.
			get { return commentPrefix; }
			set { commentPrefix = value; }
		}

		/// <summary>
		/// 文字列字句片を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteStringFragment(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.StringPhrase);
		}

		/// <summary>
		/// 文字句定数句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteStringConstant(IStatement statement, ICodeBuilder builder) //0.3.0.4 
		{
			// The quotes are tagged Struct and the content is tagged StringPhrase. When innerText
			// is null, only the two quotes are written.
			文字列定数句 tp = statement as 文字列定数句;
			builder.Write(tp.startQuote, CodePartsType.Struct);
			if (tp.innerText != null) builder.Write(tp.innerText, CodePartsType.StringPhrase);
			builder.Write(tp.endQuote, CodePartsType.Struct);
		}

		/// <summary>
		/// 連結文字列句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteConcatString(IStatement statement, ICodeBuilder builder)
		{
			連結文字列句 magicTango = statement as 連結文字列句;
			foreach (IPhrase ph in magicTango.Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}

		/// <summary>
		/// 配列句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteArray(IStatement statement, ICodeBuilder builder)
		{
			配列句 arrayTango = statement as 配列句;
			foreach (IPhrase ph in arrayTango.Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}

		/// <summary>
		/// 辞書定数句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteDictionary(IStatement statement, ICodeBuilder builder)
		{
			辞書定数句 stmt = statement as 辞書定数句;
			foreach (IPhrase ph in stmt.Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}

		/// <summary>
		/// 種類字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteType(IStatement statement, ICodeBuilder builder)
		{
			// The token is tagged TypePhrase only when ProduireType has been resolved; otherwise
			// it is tagged Unknown.
			IPTypeToken t = statement as IPTypeToken;
			if (t.ProduireType != null)
			{
				builder.Write(t.Text, CodePartsType.TypePhrase);
			}
			else
			{
				builder.Write(t.Text, CodePartsType.Unknown);
			}
		}

		/// <summary>
		/// 子手順助詞を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteParticle(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Particle);
		}

		/// <summary>
		/// 動詞字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteVerb(IStatement statement, ICodeBuilder builder)
		{
			// Shared by three verb-like kinds. Conditional-form verbs are tagged IfStruct, and
			// every other verb is tagged MethodName.
			if (statement is 仮定形動詞字句)
			{
				builder.Write(statement, CodePartsType.IfStruct);
			}
			else
			{
				builder.Write(statement, CodePartsType.MethodName);
			}
		}

		/// <summary>
		/// 形式補語字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteFormalComplement(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.MethodName);
		}

		/// <summary>
		/// 連体詞を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteAdnominal(IStatement statement, ICodeBuilder builder) //0.3.0.2 #t60325
		{
			builder.Write(statement.Text, CodePartsType.Particle);
		}

		/// <summary>
		/// 変数字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteVariable(IStatement statement, ICodeBuilder builder)
		{
			変数字句 x = statement as 変数字句;
			builder.Write(x.Text, CodePartsType.VariablePhrase);
		}

		/// <summary>
		/// レシーバ呼出句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteReceiverCall(IStatement statement, ICodeBuilder builder)
		{
			レシーバ呼出句 s = statement as レシーバ呼出句;
			this.WritePhrases(s.Phrases, builder);
		}

		/// <summary>
		/// ユーザ引数定義句を逆生成してカスケードに取り込みます。
		/// </summary>
		/// <param name="phrase">パラメータ。</param>
		void WriteUserParameter(IStatement phrase, ICodeBuilder builder) //0.3.0.4
		{
			// All six parameter kinds share this writer; each one's children are dispatched in
			// order.
			IUserParameter s = phrase as IUserParameter;
			this.WritePhrases(s.Phrases, builder);
		}

		/// <summary>
		/// ブロック句を逆生成してカスケードに取り込みます。
		/// </summary>
		/// <param name="statement">ブロック。</param>
		void WriteBlock(IStatement statement, ICodeBuilder builder) //0.3.0.3
		{
			// The fixed 『 and 』 surround the statements. The body is one level deeper, and the
			// closing 』 comes after the block's own BlockEnd, once the level has been restored.
			ブロック句 block = statement as ブロック句;
			builder.Write("『", CodePartsType.Struct);
			this.WriteStatements(block.Statements, builder, true);
			builder.Write("』", CodePartsType.Struct);
		}

		/// <summary>
		/// 真値字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteBoolean(IStatement statement, ICodeBuilder builder)
		{
			// Both the true token and the false token are tagged ConstPhrase.
			builder.Write(statement.Text, CodePartsType.ConstPhrase);
		}

		/// <summary>
		/// バツ字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteCross(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.ConstPhrase);
		}

		/// <summary>
		/// 波字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteWave(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Struct);
		}

		/// <summary>
		/// シャープ字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteSharp(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Struct);
		}

		/// <summary>
		/// コロン字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteColon(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Struct);
		}

		void WriteEmpty(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Struct);
		}

		void WriteComma(IStatement statement, ICodeBuilder builder)
		{
			// A comma written here is tagged Comma, while a comma inside a binary expression is
			// tagged IfStruct.
			builder.Write(statement.Text, CodePartsType.Comma);
		}
		/// <summary>
		/// カンマ列句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteCommaList(IStatement statement, ICodeBuilder builder)
		{
			カンマ列挙句 sp = statement as カンマ列挙句;
			foreach (IPhrase ph in sp.Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}

		void WriteAmpersand(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.ConstPhrase);
		}

		void WriteExclamation(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Struct);
		}
		/// <summary>
		/// 演算子を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteOperator(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Operator);
		}

		/// <summary>
		/// 列挙体名字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteEnumName(IStatement statement, ICodeBuilder builder)
		{
			// Enum names, constant names and fixed phrases all share the EnumValue tag.
			builder.Write(statement.Text, CodePartsType.EnumValue);
		}

		/// <summary>
		/// 定数値名字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteConstantName(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.EnumValue);
		}

		/// <summary>
		/// 定型句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteFixedPhrase(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.EnumValue);
		}

		/// <summary>
		/// 設定項目名字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteSettingName(IStatement statement, ICodeBuilder builder)
		{
			設定項目名字句 t = statement as 設定項目名字句;
			builder.Write(t.Text, CodePartsType.PropertyName);
		}

		/// <summary>
		/// 設定項目アクセス句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteSettingAccess(IStatement statement, ICodeBuilder builder)
		{
			// Setting-name tokens are tagged PropertyName; all other parts of the access are
			// dispatched.
			foreach (IPhrase ph in (statement as 設定項目アクセス句).Phrases)
			{
				if (ph is 設定項目名字句)
				{
					builder.Write(ph.Text, CodePartsType.PropertyName);
				}
				else
				{
					this.WritePhrase(ph, builder);
				}
			}
		}

		/// <summary>
		/// フィールドアクセス句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteFieldAccess(IStatement statement, ICodeBuilder builder)
		{
			// The first phrase, the receiver, is dispatched normally. After it, variable tokens
			// are tagged PropertyName instead of VariablePhrase. At least one phrase is required.
			IPhrase[] phrases = (statement as フィールドアクセス句).Phrases;

			this.WritePhrase(phrases[0], builder);
			for (int i = 1; i < phrases.Length; i++)
			{
				if (phrases[i] is 変数字句)
				{
					builder.Write(phrases[i].Text, CodePartsType.PropertyName);
				}
				else
				{
					this.WritePhrase(phrases[i], builder);
				}
			}
		}

		/// <summary>
		/// 過去後置アクセス句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WritePastPostfixAccess(IStatement statement, ICodeBuilder builder)
		{
			// The receiver is dispatched normally, and only the member's Text is tagged
			// PropertyName.
			過去後置アクセス句 sp = statement as 過去後置アクセス句;
			this.WritePhrase(sp.ReceiverPhrase, builder);
			builder.Write(sp.MemberPhrase.Text, CodePartsType.PropertyName);
		}

		/// <summary>
		/// イベント手順名字句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteEventName(IStatement statement, ICodeBuilder builder)
		{
			イベント手順名字句 ep = statement as イベント手順名字句;
			builder.Write(ep, CodePartsType.EventName);
		}

		/// <summary>
		/// 静的変数式句を逆生成してカスケードに取り込みます。
		/// </summary>
		void WriteStaticVariable(IStatement statement, ICodeBuilder builder)
		{
			// Inner is written before Definition, and either may be null, since WritePhrase skips
			// nulls.
			静的変数式 stmt = statement as 静的変数式;
			this.WritePhrase(stmt.Inner, builder);
			this.WritePhrase(stmt.Definition, builder);
		}

		void WriteBracket(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Bracket);
		}

		void WriteTypeOfCondition(IStatement statement, ICodeBuilder builder)
		{
			// Parts are written in order: the left side dispatched, the middle part as
			// ConditionOperator, the right side as TypePhrase, and the last part as
			// ConditionOperator. The middle and last phrases must not be null, because
			// WritePhraseAs reads their Text directly.
			TypeOfCondition s = statement as TypeOfCondition;
			this.WritePhrase(s.LeftPhrase, builder);
			this.WritePhraseAs(s.GetMiddlePhrase(), CodePartsType.ConditionOperator, builder);
			this.WritePhraseAs(s.RightPhrase, CodePartsType.TypePhrase, builder);
			this.WritePhraseAs(s.GetLastPhrase(), CodePartsType.ConditionOperator, builder);
		}

		void WriteJapaneseCondition(IStatement statement, ICodeBuilder builder)
		{
			// Shared by the plain and end-marked condition kinds, both of which are cast to
			// 日本語条件句.
			foreach (IPhrase ph in (statement as 日本語条件句).Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}

		/// <summary>
		/// Inside a binary expression, the tag for each token is chosen here instead of by the
		/// table. Comparison operators and condition words become ConditionOperator, shift and
		/// similar operators become Operator, 論理積演算子 and 論理和演算子 become IfStruct, and commas become
		/// IfStruct rather than Comma. All other phrases are dispatched.
		/// </summary>
		void WriteBinaryExpression(IStatement statement, ICodeBuilder builder)
		{
			foreach (IPhrase ph in (statement as 二項演算式).Phrases)
			{
				switch (ph.PhraseType)
				{
					case PhraseTypes.論理積字句:
					case PhraseTypes.比較演算子字句:
					case PhraseTypes.条件末尾字句:
					case PhraseTypes.等価比較演算子字句:
					case PhraseTypes.でない条件末尾字句:
					case PhraseTypes.論理和字句:
						builder.Write(ph, CodePartsType.ConditionOperator);
						break;
					case PhraseTypes.否定論理演算子:
					case PhraseTypes.排他的論理和演算子:
					case PhraseTypes.左シフト演算子:
					case PhraseTypes.右シフト演算子:
					case PhraseTypes.左シフト演算子句:
					case PhraseTypes.右シフト演算子句:
						builder.Write(ph, CodePartsType.Operator);
						break;
					case PhraseTypes.論理積演算子:
					case PhraseTypes.論理和演算子:
						builder.Write(ph, CodePartsType.IfStruct);
						break;
					default:
						if (ph is カンマ字句)
						{
							builder.Write(ph, CodePartsType.IfStruct);
						}
						else
						{
							this.WritePhrase(ph, builder);
						}
						break;
				}
			}
		}
		void WriteConditionEnd(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.IfStruct);
		}
		void WriteLogicalWord(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.IfStruct);
		}
		void WriteComparisonOperator(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.ConditionOperator);
		}

		void WriteEnclosure(IStatement statement, ICodeBuilder builder)
		{
			// All three enclosure kinds are cast to 囲い句, and their children are dispatched in
			// order.
			foreach (IPhrase ph in (statement as 囲い句).Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}
		void WriteUnknownWord(IStatement statement, ICodeBuilder builder)
		{
			// When the word has been resolved to an ActualPhrase, that phrase is dispatched in its
			// place; otherwise the raw text is tagged Unknown. ひらがな字句 is also routed here, so it
			// must be castable to 未知語字句.
			未知語字句 unknown = statement as 未知語字句;
			if (unknown.ActualPhrase == null)
			{
				builder.Write(statement.Text, CodePartsType.Unknown);
			}
			else
			{
				this.WritePhrase(unknown.ActualPhrase, builder);
			}
		}
		void WriteKeyword(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Struct);
		}
		void WriteSigned(IStatement statement, ICodeBuilder builder)
		{
			符号付き句 stmt = statement as 符号付き句;
			this.WritePhrases(stmt.Phrases, builder);
		}

		/// <summary>
		/// A container child is rendered into a separate CodeBuilder, which copies the newline
		/// string when the outer builder exposes one. The result is then written as a single Error
		/// part, so the tags of its inner parts are lost. Null children are skipped, and leaf
		/// children are tagged Error.
		/// </summary>
		void WriteParseError(IStatement statement, ICodeBuilder builder)
		{
			foreach (IPhrase ph in (statement as ParseErrorPhrase).Phrases)
			{
				if (ph is IPhraseContainer)
				{
					CodeBuilder sb = new CodeBuilder();
					if (builder is ICodeBuilderNL)
					{
						sb.NewLineString=(builder as ICodeBuilderNL).NewLineString;
					}
					this.WritePhrase(ph, sb);

					builder.Write(sb.ToString(), CodePartsType.Error);

				}
				else if (ph != null)
				{
					builder.Write(ph.Text, CodePartsType.Error);
				}
			}
		}

		/// <summary>
		/// Unlike a parse error, an incomplete statement's children are dispatched and tagged
		/// normally.
		/// </summary>
		void WriteIncomplete(IStatement statement, ICodeBuilder builder)
		{
			foreach (IPhrase ph in (statement as IncompleteStatement).Phrases)
			{
				this.WritePhrase(ph, builder);
			}
		}

		/// <summary>
		/// The text is written before the event is raised, so a handler sees the output already
		/// including this node.
		/// </summary>
		void WriteGenerateIncomplete(IStatement statement, ICodeBuilder builder)
		{
			builder.Write(statement.Text, CodePartsType.Error);
			if (this.GenerateError != null)
			{
				this.GenerateError("逆生成に失敗しています。", statement);
			}
		}

		/// <summary>
		/// Whitespace is tagged Text. A container is rendered into a separate builder and written
		/// as a single AssistWord part, in the same way as WriteParseError. Other leaves are tagged
		/// AssistWord. Null phrases are not checked here.
		/// </summary>
		void WriteKeywordEnumeration(IStatement statement, ICodeBuilder builder)
		{
			foreach (IPhrase ph in ((KeywordEnumulationPhrase)statement).Phrases)
			{
				if (PPhrase.IsWhiteSpace(ph))
				{
					builder.Write(ph, CodePartsType.Text);
				}
				else if (ph is IPhraseContainer)
				{
					CodeBuilder sb = new CodeBuilder();
					if (builder is ICodeBuilderNL)
					{
						sb.NewLineString = (builder as ICodeBuilderNL).NewLineString;
					}
					this.WritePhrase(ph, sb);

					builder.Write(sb.ToString(), CodePartsType.AssistWord);
				}
				else
				{
					builder.Write(ph.Text, CodePartsType.AssistWord);
				}
			}
		}

		void WriteEnumDefinition(IStatement statement, ICodeBuilder builder) //0.3.2
		{
			foreach (IPhrase p in (statement as 列挙体定義文).Phrases)
			{
				this.WritePhrase(p, builder);
			}
		}

		/// <summary>
		/// The wrapped statements are written one level deeper, with pushIndent set to true.
		/// </summary>
		void WriteStatementBlock(IStatement statement, ICodeBuilder builder)
		{
			StatementBlock b = statement as StatementBlock;
			this.WriteStatements(b.Statements, builder,true);
		}

		/// <summary>
		/// The wrapped elements are written with the list's indent string added but no change to
		/// the level.
		/// </summary>
		void WriteCodeElementBlock(ICodeElement element, ICodeBuilder builder)
		{
			CodeElementBlock b = element as CodeElementBlock;
			this.WriteCodeElements(b.CodeList, builder);
		}

		void WriteNewLine(IStatement statement, ICodeBuilder builder)
		{
			// The token's own text is not used; what gets written is left to the builder's
			// WriteLine.
			builder.WriteLine();
		}

		#endregion
		#endregion
	}
}
