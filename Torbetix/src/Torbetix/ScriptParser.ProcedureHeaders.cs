/*
 * Parses the body of a script-level type declaration and the headers of the procedures declared
 * inside it, turning tokens from a TokenCursor into a Construct with its fields, static variables,
 * procedures, events and base or implemented types. ParseConstructDeclaration walks the body one
 * token at a time, collecting phrases on a stack until a statement ends, and then reads the
 * statement as a field, a reserved-verb sentence or a procedure. Procedure lines are rewound to
 * their start and handed to ParseProcedure. ParseProcedureHeader relies on ParseParameterList,
 * which relies on ParseBracketedArgument, to split a header into a name, parameters and a
 * procedure keyword. Errors are reported with PD codes, and the cursor is moved to a recovery
 * point so parsing can carry on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Parsing;
using Fragments;
using Bindings;
using App.Invocation;
using Torbetix.Ast;
using Torbetix.TypeModel;
using static Torbetix.Ast.Construct;

namespace Torbetix
{
	public sealed partial class ScriptParser
	{
		/// <summary>
		/// Reads the construct name from phrases, registers the construct in the current file and
		/// parses its body until the 終わり verb or the end of input. Each recognised member is added
		/// directly to the Construct.
		/// </summary>
		private void ParseConstructDeclaration(TokenCursor cursor, ParseScope scope, PhraseCollection phrases, TokenCursor texts)
		{
			var fileDefinition = scope.CurrentFile();
			var constructName = phrases.ToString();
			var nameRange = phrases.GetRange();
			// The name and its range are read before phrases is cleared, so the caller's
			// collection is empty once body parsing begins.
			phrases.Clear();

			// 宣言
			var construct = new Construct(fileDefinition, constructName, nameRange);
			// A duplicate name still reaches AddOrSet after PD-22 is reported, so the new
			// construct takes the file's entry under that name.
			if (fileDefinition.Constructs.ContainsKey(construct.Name))
			{
				this.ReportParseError("PD-22", "同じ名前の種類がすでに宣言されています。", scope, construct.NamePhrase);
			}
			fileDefinition.Constructs.AddOrSet(construct);

			// 種類の本体の構文解析
			var constructDefinition = new ConstructScope(construct, scope);

			// Maps the body text range to the new construct scope, so later lookups inside the
			// body resolve against this construct.
			scope.GetSource().SetScope(texts, constructDefinition);

			// Holds the phrases of the statement being read, with the newest on top. It is cleared
			// only at a newline or after a procedure is parsed, not at each sentence end.
			var itemStack = new PhraseStack();

			// tmpBuffer marks the start of the current line, after at most one whitespace token.
			// Procedure headers are re-parsed from it, and error recovery uses it as the restart
			// point.
			TokenCursor tmpBuffer = cursor.Clone();
			tmpBuffer.MoveNext();
			cursor.MoveNext();

			// A modifier read at the start of a statement is kept across iterations until a field,
			// procedure or reserved-verb statement uses it and resets it to None.
			AccessModifiers accessModifier = AccessModifiers.None;

			while (!cursor.IsEnd())
			{
				// A newline starts a new statement. The stack is emptied and tmpBuffer moves to
				// the first non-blank token of the next line.
				if (cursor.IsNewLineToken())
				{
					itemStack.Clear();
					if (cursor.MoveNext())
					{
						if (cursor.IsPhrase(PhraseTypes.空白字句))
						{
							cursor.MoveNext();
						}

						tmpBuffer.CopyFrom(cursor);
					}

					continue;
				}
				if (cursor.IsPhrase(PhraseTypes.空白字句))
				{
					cursor.MoveNext();
					continue;
				}

				if (this.TryParseVerb(cursor, ReservedVerbs.終わり, out var endVerb))
				{
					break;
				}
				if (cursor.HasToken<コメント字句>())
				{
					cursor.MoveNext();
					continue;
				}
				if (this.IsSentenceEnd(cursor))
				{
					cursor.MoveNext();
					continue;
				}

				// Annotations, implementation keywords and modifiers are recognised only at the
				// start of a statement with no modifier pending. Later tokens fall through to the
				// general phrase handling.
				if (itemStack.Count == 0 && accessModifier == AccessModifiers.None)
				{
					if (cursor.IsPhrase(PhraseTypes.米印字句))
					{
						var annotationStmt = this.ParseAnnotation(cursor);
						construct.AnnotationList.Add(annotationStmt);
						continue;
					}
					// Each implementation keyword overwrites ImplementType, so when several
					// appear, the last one wins.
					if (MatchKeywordSequence(cursor, Keywords.抽象的))
					{
						construct.ImplementType = ImplementTypes.抽象的;
						cursor.MoveNext();
						continue;
					}
					if (MatchKeywordSequence(cursor, Keywords.実装なし))
					{
						construct.ImplementType = ImplementTypes.実装なし;
						cursor.MoveNext();
						continue;
					}
					if (MatchKeywordSequence(cursor, Keywords.単一種類))
					{
						construct.ImplementType = ImplementTypes.単一種類;
						cursor.MoveNext();
						continue;
					}
					if (MatchKeywordSequence(cursor, Keywords.構造体))
					{
						construct.ImplementType = ImplementTypes.構造体;
						cursor.MoveNext();
						continue;
					}

					// An arrow before the modifier narrows access. A Prefix arrow makes the field
					// Writable, an Exact arrow makes it Readable, and any other direction leaves
					// ReadAndWrite.
					FieldAccessTypes fieldAccessType = FieldAccessTypes.ReadAndWrite;
					if (cursor.IsPhrase(PhraseTypes.矢印字句))
					{
						var arrow = cursor.GetToken() as ArrowToken;
						if (arrow.GetDirection() == LookupMode.Prefix)
						{
							fieldAccessType = FieldAccessTypes.Writable;
						}
						else if (arrow.GetDirection() == LookupMode.Exact)
						{
							fieldAccessType = FieldAccessTypes.Readable;
						}
						cursor.MoveNext();
					}

					// 修飾子付き変数定義
					if (this.TryReadAccessModifier(cursor, out accessModifier))
					{
						cursor.MoveNext();
						SkipTrivia(cursor);

						// A Fail-stage symbol reference right after the modifier is left to
						// ParseFieldDefinition. A Recover-stage reference blocks the identifier
						// path entirely.
						if (cursor.IsSymbolRefKind(ParseStage.Fail))
						{
							this.ParseFieldDefinition(cursor, constructDefinition);
						}
						else if (!cursor.IsSymbolRefKind(ParseStage.Recover)
							&& this.ParseIdentifierName(cursor, out var variableName, ScopeKind.Shared, Keywords.手順宣言, Keywords.時の手順, Keywords.は助詞))
						{
							SkipTrivia(cursor);
							// An identifier becomes a field only when it is followed by "!", ":",
							// an equality comparison or a statement end. Anything else leaves the
							// tokens to the following branches.
							if (   cursor.IsPhrase(PhraseTypes.感嘆符字句)
								|| cursor.IsPhrase(PhraseTypes.コロン字句)
								|| IsEqualityComparison(cursor)
								|| IsStatementEnd(cursor))
							{
								var fieldDefinition = new フィールド変数定義(variableName.Name, null, accessModifier, fieldAccessType, construct);

								// A trailing "!" marks the field static, which sends it to
								// StaticVariables instead of FieldVariables.
								if (cursor.IsPhrase(PhraseTypes.感嘆符字句))
								{
									cursor.MoveNext();
									fieldDefinition.IsStatic = true;
								}
								else
								{
									fieldDefinition.IsStatic = false;
								}

								SkipTrivia(cursor);
								if (cursor.IsPhrase(PhraseTypes.コロン字句))
								{
									// 型名が付いている
									cursor.MoveNext();
									SkipTrivia(cursor);
									if (!this.ParseTypeReference(cursor, constructDefinition, true, out IPTypeToken ct))
									{
										// A colon with no readable type reports PD-23, recovers
										// from the line start and skips adding the field.
										this.ParseErrorToEnd(cursor, tmpBuffer, "PD-23", ":以降には種類名を指定する必要があります。", constructDefinition);
										continue;
									}
									fieldDefinition.SetStaticType(ct.ProduireType);
								}

								SkipTrivia(cursor);
								if (this.TryParseOperator(cursor, out Token token))
								{
									SkipTrivia(cursor);

									// 代入処理
									if (!IsStatementEnd(cursor) && this.ParseCallPhrase(cursor, out IPhrase expression, constructDefinition, false))
									{
										// The initial value's type is applied to the field only
										// for private fields. For other modifiers, the assigned
										// expression is parsed and then dropped.
										if (accessModifier == AccessModifiers.Private)
										{
											this.ApplyInitialValueType(fieldDefinition, expression);
										}
									}

									if (cursor.IsPhrase(PhraseTypes.米印字句))
									{
										fieldDefinition.Annotation = this.ParseAnnotation(cursor);
									}
								}
								else if (cursor.IsPhrase(PhraseTypes.米印字句))
								{
									fieldDefinition.Annotation = this.ParseAnnotation(cursor);
								}
								else if (!IsStatementEnd(cursor.GetLookahead()))
								{
									fieldDefinition = null;
								}

								if (fieldDefinition == null)
								{
									continue;
								}

								if (fieldDefinition.IsStatic)
								{
									construct.StaticVariables.Add(fieldDefinition);
								}
								else
								{
									construct.FieldVariables.Add(fieldDefinition);
								}
								accessModifier = AccessModifiers.None;
								continue;
							}
						}
					}
					else if (this.TryParseAccessModifier(cursor, out accessModifier))
					{
						cursor.MoveNext();
					}
				}
				else if (this.TryParseOperator(cursor, out Token newVerb))
				{
					IPhrase verb = itemStack.PopLastWord();
					PType verbType = null;
					if (   this.ParseCallPhrase(cursor, out IPhrase additionalPhrase, constructDefinition, false)
						&& additionalPhrase is 実補語句 realComplement
						&& realComplement.Particle is CopulaDeToken)
					{
						verbType = realComplement.Expression.GetPType();
					}

					// A field declared this way defaults to Public when no modifier was given.
					if (accessModifier == AccessModifiers.None)
					{
						accessModifier = AccessModifiers.Public;
					}

					var kv = new フィールド変数定義(verb.ActualText, verbType, accessModifier, FieldAccessTypes.ReadAndWrite, construct);

					construct.FieldVariables.Add(kv);

					if (cursor.IsPhrase(PhraseTypes.米印字句))
					{
						kv.Annotation = this.ParseAnnotation(cursor);
					}
					accessModifier = AccessModifiers.None;
					continue;
				}

				// A Fail-stage symbol reference starts a variable declaration. It becomes a field
				// with no modifier only when the statement ends right after it and the result is a
				// 変数宣言句. Otherwise it is pushed as an ordinary phrase.
				if (cursor.IsSymbolRefKind(ParseStage.Fail))
				{
					this.ParseVariableDeclarationPhrase(cursor, out IPhrase declarationPhrase, constructDefinition, true);
					if (IsStatementEnd(cursor.GetLookahead())
						&& declarationPhrase is 変数宣言句 declaration)
					{
						var kv = new フィールド変数定義(
							declaration.ActualText, declaration.Variable.ValueType, AccessModifiers.None, FieldAccessTypes.ReadAndWrite, construct);

						construct.FieldVariables.Add(kv);
					}
					else
					{
						itemStack.Push(declarationPhrase);
					}
				}
				else if (cursor.IsPhrase(PhraseTypes.カンマ字句))
				{
					itemStack.Push(cursor.GetToken());
					cursor.MoveNext();
				}
				else if (IsProcedureKeyword(cursor))
				{
					// subTemp saves the keyword position so the cursor can return to it if the
					// line turns out not to be a procedure header.
					var subTemp = cursor.Clone();

					if (!cursor.MoveNext())
					{
						break;
					}

					// A procedure keyword followed by a colon, an equality operator or a statement
					// end is read as a header.
					if (cursor.GetLookahead().IsPhrase(PhraseTypes.コロン字句) || cursor.GetLookahead().IsPhrase(PhraseTypes.等価比較演算子字句) || IsStatementEnd(cursor.GetLookahead()))
					{
						accessModifier = AccessModifiers.None;
						// The cursor is rewound to the line start so that ParseProcedure sees the
						// whole header, including the name and parameters written before the
						// keyword.
						cursor.CopyFrom(tmpBuffer);

						Procedure procedure = this.ParseProcedure(cursor, constructDefinition, construct, tmpBuffer);
						itemStack.Clear();

						if (procedure != null)
						{
							construct.Procedures.Add(procedure);
							continue;
						}
					}

					// If the line is not a header, or ParseProcedure returns null, the keyword
					// token is kept on the stack as a plain word.
					cursor.CopyFrom(subTemp);
					itemStack.Push(cursor.GetToken());
					cursor.MoveNext();
				}
				else if (this.MatchWordSequence(cursor, "という属性"))
				{
					// The words collected so far are passed in source order, which is the reverse
					// of stack order, as the head of a property declaration.
					this.ParsePropertyProcedure(cursor, constructDefinition, construct, this.ToReversedPhraseCollection(itemStack), tmpBuffer);
				}
				else
				{
					// The changed flag is set only while this one phrase is parsed and is cleared
					// again right after.
					constructDefinition.SetChanged(true);

					if (this.ParseVerbPhrase(cursor, constructDefinition, out IPhrase xOperationExpression, out TypeModel.動詞語 xOperations))
					{
						itemStack.Push(xOperationExpression);
					}
					else if (this.ParseSimplePhrase(cursor, out xOperationExpression, itemStack, constructDefinition, false, true, false))
					{
						// A phrase followed by a procedure keyword, a complement start, a comma or
						// という属性 is pushed as is, so that a later header or property branch can
						// consume it. Otherwise, the parser first tries to attach it as a
						// complement.
						if (IsProcedureKeyword(cursor) || HasComplementStart(cursor) || cursor.IsPhrase(PhraseTypes.カンマ字句))
						{
							itemStack.Push(xOperationExpression);
						}
						else if (cursor.TryMatchText("という属性"))
						{
							itemStack.Push(xOperationExpression);
						}
						else if (!this.TryParseComplement(cursor, itemStack, xOperationExpression, constructDefinition))
						{
							this.PushPhrase(itemStack, xOperationExpression, constructDefinition);
						}
					}
					else
					{
						itemStack.Push(cursor.GetToken());
						cursor.MoveNext();
					}

					constructDefinition.SetChanged(false);

					if (IsStatementEnd(cursor.GetLookahead()))
					{
						Sentence sentence;
						// A single stack item is used directly only when it is already a Sentence.
						// Several items are combined in reverse stack order, which is source
						// order.
						if (itemStack.Count == 1)
						{
							sentence = itemStack.Peek() as Sentence;
						}
						else
						{
							sentence = Sentence.CreateFromPhrases(this.ToReversedPhraseCollection(itemStack), constructDefinition);
						}

						// Only sentences whose verb is reserved change the construct. Other
						// statements are left on the stack until the next newline.
						if (sentence != null && sentence.PVerb is 予約動詞語 rserved)
						{
							switch (rserved.VerbType)
							{
								case ReservedVerbs.継承:
									{
										// 継承 takes its base type from the を phrase. 実装 below adds
										// the を phrase as another implemented type.
										if (sentence.TryGetPhrase("を", out var typePhrase))
										{
											construct.InheritTypePhrase = typePhrase;
										}
										break;
									}
								case ReservedVerbs.実装:
									{
										if (sentence.TryGetPhrase("を", out var typePhrase))
										{
											construct.AddPhrase(typePhrase);
										}
										break;
									}
								case ReservedVerbs.持つ:
									{
										this.DeclareField(FieldAccessTypes.ReadAndWrite, sentence, constructDefinition);
										break;
									}
								case ReservedVerbs.対応:
									{
										// 対応 and 発生 read their target from the に phrase. For 発生,
										// that phrase is only a presence check, and the event is
										// built from the whole sentence.
										if (sentence.TryGetPhrase("に", out var typePhrase))
										{
											construct.CorrespondTypePhrase = typePhrase;
										}
										break;
									}
								case ReservedVerbs.発生:
									{
										if (sentence.TryGetPhrase("に", out var typePhrase))
										{
											construct.Events.Add(new ConstructEvent(sentence, construct));
										}
										break;
									}
								default:
									{
										// Any other reserved verb reports PD-24 and recovers from
										// the line start.
										this.ParseErrorToEnd(cursor, tmpBuffer, "PD-24", ":以降には種類名を指定する必要があります。", constructDefinition);
										break;
									}
							}

							accessModifier = AccessModifiers.None;
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses one header line starting at the cursor: an optional modifier, the parameters and
		/// name, the procedure keyword, then an optional return type or constructor argument list
		/// and an optional quoted block. It returns a scope for the new procedure, or null when the
		/// line is not a header. Every consumed token is also collected into the procedure's
		/// HeaderPhrases.
		/// </summary>
		private ProcedureScope2 ParseProcedureHeader(Construct construct, ParseScope offset, TokenCursor cursor)
		{
			// Collects each token and phrase of the header in order. On a missing closing bracket,
			// it is replaced with an empty collection, so only the recovery phrases remain.
			var delegateHeader = new PhraseCollection();

			var delegateBaseType = AccessModifiers.Public;
			// The modifier defaults to Public. A modifier that stands alone on the statement
			// yields null, not a procedure.
			if (this.TryReadAccessModifier(cursor, out delegateBaseType))
			{
				delegateHeader.Add(cursor.GetToken());
				cursor.MoveNext();
				if (IsStatementEnd(cursor.GetLookahead()))
				{
					return null;
				}
			}
			else
			{
				delegateBaseType = AccessModifiers.Public;
			}

			this.TryCollectTrivia(cursor, delegateHeader);

			// ParseParameterList moves the cursor to the procedure keyword. If it fails or finds
			// no name, there is no header.
			var complementList = this.ParseParameterList(offset, cursor, out var nameParticle, out var isVoid, delegateHeader);
			if (complementList == null || nameParticle == null)
			{
				return null;
			}

			if (!IsProcedureKeyword(cursor))
			{
				return null;
			}

			var headToken = cursor.GetToken();
			if (headToken != null)
			{
				delegateHeader.Add(headToken);
			}

			cursor.MoveNext();
			Procedure procedure;

			var name = nameParticle.ActualText;
			bool nameIsFixed = nameParticle.IsQuoted;

			// The name chooses the procedure. はじめ is an ordinary procedure on a GlobalConstruct
			// and a fixed はじめ procedure on any other construct. 終わり is fixed. A name equal to the
			// construct name gives the fixed 既定 procedure.
			if (name == "はじめ")
			{
				if (construct is GlobalConstruct)
				{
					procedure = new Procedure(construct, name);
				}
				else
				{
					procedure = construct.CreateFixedProcedure(Procedure.ProcedureKinds.はじめ);
				}
			}
			else
			{
				// を作る手順 with the name 自分 or the construct's own name, and with no parameters, also
				// produces the fixed はじめ procedure, keeping the written name as VerbName.
				if (headToken.Text == "を作る手順" && (name == "自分" || name == construct.Name) && complementList.Count == 0)
				{
					procedure = construct.CreateFixedProcedure(Procedure.ProcedureKinds.はじめ);
					procedure.VerbName = name;
				}
				else if (name == "終わり")
				{
					procedure = construct.CreateFixedProcedure(Procedure.ProcedureKinds.終わり);
				}
				else
				{
					// An empty name also takes this path, even when the construct name is empty.
					// The keyword text then decides the kind and return rules.
					if (construct.Name != name
						|| name.Length == 0)
					{
						// 特殊な手順
						procedure = new Procedure(construct, name);
						switch (headToken.Text)
						{
							case "かどうかを判定する手順":
							case "かどうかの手順":
								procedure.Kind = Procedure.ProcedureKinds.Method;
								procedure.SetReturnRequestType(Procedure.ReturnRequestType.Required);
								nameIsFixed = true;
								procedure.SetReturnValueType(Torbetix.CoreLibrary.真偽値.BooleanType, TypingMode.Static);
								break;
							case "を求める手順":
								{
									procedure.Kind = Procedure.ProcedureKinds.Method;
									procedure.SetReturnRequestType(Procedure.ReturnRequestType.Required);

									// Without an attributive complement, an implicit receiver 自分
									// with the particle の is added. The procedure then always has
									// a receiver parameter.
									bool hasAttributive = false;
									for (int i = 0; i < complementList.Count; i++)
									{
										if (complementList[i] is IAttributiveComplement)
										{
											hasAttributive = true;
											break;
										}
									}

									if (!hasAttributive)
									{
										complementList.Add(new UserDefaultReceiverComplement("自分", offset.Construct(), PParticle.の, new IPhrase[0]));
									}
									// The suffix is fixed unless the name ends in かどうか. For
									// example, a name ending in かどうか leaves nameIsFixed false.
									nameIsFixed = !name.EndsWith("かどうか");
									break;
								}
							case "を取得する手順":
								// A getter needs zero parameters. With one or more, the same
								// keyword gives an ordinary Method.
								if (complementList.Count == 0)
								{
									procedure.Kind = Procedure.ProcedureKinds.Getter;
									procedure.SetReturnRequestType(Procedure.ReturnRequestType.Required);
								}
								else
								{
									procedure.Kind = Procedure.ProcedureKinds.Method;
								}
								break;
							case "を設定する手順":
								if (complementList.Count == 0)
								{
									procedure.Kind = Procedure.ProcedureKinds.Setter;
									// A setter gets its value through the special variable 設定値,
									// added as a single parameter at index complementList.Count,
									// which is 0 here. A colon return type later gives it that
									// type too.
									var arg1 = procedure.GetSpecialVariable("設定値", true);
									complementList.Add(new UserSingleParameter(arg1, complementList.Count));
								}
								else
								{
									procedure.Kind = Procedure.ProcedureKinds.Method;
								}
								break;
							case "の手順":
								{
									procedure.Kind = Procedure.ProcedureKinds.Method;
									bool hasAttributive = false;
									for (int i = 0; i < complementList.Count; i++)
									{
										if (complementList[i] is IAttributiveComplement)
										{
											hasAttributive = true;
											break;
										}
									}

									// The suffix is fixed when any complement is attributive or
									// when the parameters were written in brackets after the name.
									if (hasAttributive | isVoid)
									{
										nameIsFixed = true;
									}
									break;
								}
							default:
								{
									// An event handler gets three special variables, 発生元, イベント and
									// この時, created ahead of the body.
									if (KeywordToken.IsKeyword(headToken, Keywords.時の手順))
									{
										procedure.Kind = Procedure.ProcedureKinds.EventHandle;
										procedure.GetSpecialVariable("発生元", true);
										procedure.GetSpecialVariable("イベント", true);
										procedure.GetSpecialVariable("この時", true);
									}
									else
									{
										procedure.Kind = Procedure.ProcedureKinds.Method;
									}
									break;
								}
						}
						procedure.SetIsFixedSuffix(nameIsFixed);

						// Bracketed parameters after the name always require a return value,
						// overriding any Void set by the suffix rules above.
						if (isVoid)
						{
							procedure.SetReturnRequestType(Procedure.ReturnRequestType.Required);
						}
					}
					else
					{
						procedure = construct.CreateFixedProcedure(Procedure.ProcedureKinds.既定);
					}
				}
			}

			if (complementList != null)
			{
				procedure.SetComplements(complementList);
			}
			var procedureScope = new ProcedureScope2(procedure, offset);

			// A colon introduces the result. 無字句 marks a Void return, and otherwise a return is
			// required and its type is parsed.
			if (cursor.IsPhrase(PhraseTypes.コロン字句))
			{
				delegateHeader.Add(cursor.GetToken());
				cursor.MoveNext();
				this.TryCollectTrivia(cursor, delegateHeader);

				if (this.MatchPhraseTypeFollowed(cursor, PhraseTypes.無字句))
				{
					procedure.SetReturnRequestType(Procedure.ReturnRequestType.Void);
					delegateHeader.Add(cursor.GetToken());
					cursor.MoveNext();
				}
				else
				{
					procedure.SetReturnRequestType(Procedure.ReturnRequestType.Required);
					if (this.ParseTypeReference(cursor, offset, true, out IPTypeToken ct))
					{
						delegateHeader.Add(ct);
						procedure.SetReturnValueType(ct.ProduireType, TypingMode.Static);

						// A setter's value variable takes the same static type as the declared
						// return.
						if (procedure.Kind == Procedure.ProcedureKinds.Setter)
						{
							procedure.GetSpecialVariable("設定値", true).SetStaticType(ct.ProduireType);
						}
					}
				}
			}
			else if (cursor.GetLookahead().IsPhrase(PhraseTypes.等価比較演算子字句))
			{
				delegateHeader.Add(cursor.GetToken());
				cursor.MoveNext();
				this.TryCollectTrivia(cursor, delegateHeader);


				if (cursor.IsSymbolRefKind(ParseStage.Finish))
				{
					procedureScope.GetSymbols();
					delegateHeader.Add(cursor.GetToken());
					cursor.MoveNext();

					var constructorParams = new List<IPhrase>();

					if (!cursor.IsSymbolKind(ParseStage.Finish))
					{
						// Arguments are read until the statement ends or the closing bracket is
						// reached. A phrase that fails to parse stops the loop, and the closing
						// check below then reports it.
						while (!IsStatementEnd(cursor))
						{
							var secure = cursor.Clone();
							var temp = new PhraseStack();

							if (this.ParseSimplePhrase(cursor, out var paramPhrase, temp, offset, true, false, true))
							{
								constructorParams.Add(paramPhrase);
								delegateHeader.Add(paramPhrase);

								if (cursor.IsPhrase(PhraseTypes.カンマ字句))
								{
									delegateHeader.Add(cursor.GetToken());
									cursor.MoveNext();
									if (!this.CollectPhrasesUntilSeparator(cursor, delegateHeader))
									{
										this.RecoverUntilPhraseType(cursor, secure, delegateHeader, offset, null, null, PhraseTypes.カンマ字句, true);
									}
								}
								else if (cursor.IsSymbolKind(ParseStage.Finish))
								{
									break;
								}
							}
							else
							{
								break;
							}
						}
					}

					// A missing closing bracket reports PD-25, discards the header collected so
					// far and leaves ConstructorParamList unset.
					if (!cursor.IsSymbolKind(ParseStage.Finish))
					{
						delegateHeader = this.NewPhraseCollection();
						this.RecoverToStatementEnd(cursor, cursor, delegateHeader, offset, "PD-25", "閉じ括弧" + ParseErrorPhrase.MissingError);
					}
					else
					{
						procedure.ConstructorParamList = constructorParams;

						delegateHeader.Add(cursor.GetToken());
						cursor.MoveNext();
					}

					procedureScope.RemoveLocalsFromScope();
				}
			}

			// After a topic particle, a Middle-stage symbol reference starts a quoted block. A
			// failure to close it reports PD-26.
			if (this.TryParseTopicParticle(cursor, delegateHeader))
			{
				if (cursor.IsSymbolRefKind(ParseStage.Middle))
				{
					if (ParseQuotedBlock(cursor, out var delegateReturnExpression, offset))
					{
						delegateHeader.Add(delegateReturnExpression);
					}
					else
					{
						delegateHeader = this.NewPhraseCollection();
						this.RecoverToStatementEnd(cursor, cursor, delegateHeader, offset, "PD-26", "閉じ括弧" + ParseErrorPhrase.MissingError);
					}
				}
			}
			((IDeclarationCode)procedure).Modifier = delegateBaseType;
			procedure.HeaderPhrases = delegateHeader.ToArray();

			return procedureScope;
		}

		/// <summary>
		/// Finds the procedure name and its parameters. The name is written either before bracketed
		/// parameters or after particle-marked parameters. The cursor is left on the procedure
		/// keyword, and each piece is appended to phrases. Returns null on an empty bracketed name
		/// or an unclosed bracket. nameParticle stays null when no name could be formed.
		/// </summary>
		private List<IUserParameter> ParseParameterList(ParseScope scope, TokenCursor temp, out 名前句 nameParticle, out bool isVoid, PhraseCollection phrases)
		{
			nameParticle = null;
			isVoid = false;

			var parameters = new List<IUserParameter>();

			var extendArgCommon = new PhraseCollection();
			var extendArgRange = temp.GetToken().Range;

			isVoid = false;

			// secureMemory keeps the start position for a rollback. not_bracket_temp scans ahead
			// without moving temp until the form of the header is known.
			TokenCursor secureMemory = temp.Clone();
			TokenCursor not_bracket_temp = temp.Clone();
			while (!not_bracket_temp.IsEnd())
			{
				// A procedure keyword met during the scan, and followed by a colon, a complement
				// start or a statement end, means the whole header is a name with no parameters.
				// The parameter list is returned empty.
				if (IsProcedureDeclaration(not_bracket_temp))
				{
					var declarationStart = not_bracket_temp.Clone();
					if (!not_bracket_temp.MoveNext())
					{
						break;
					}
					if (!MatchTokenType<カンマ字句>(not_bracket_temp))
					{
						if (not_bracket_temp.IsPhrase(PhraseTypes.コロン字句) || HasComplementStart(not_bracket_temp) || IsStatementEnd(not_bracket_temp.GetLookahead()))
						{
							nameParticle = new 名前句(extendArgCommon.ToString(), extendArgCommon.GetRange());
							phrases.Add(nameParticle);
							temp.CopyFrom(declarationStart);
							return parameters;
						}
					}
					not_bracket_temp.CopyFrom(declarationStart);
				}

				// A Finish-stage symbol reference right after the name means bracketed parameters
				// follow, which sets isVoid.
				if (not_bracket_temp.IsSymbolRefKind(ParseStage.Finish))
				{
					isVoid = true;
					temp.CopyFrom(not_bracket_temp);
					break;
				}
				else if (not_bracket_temp.IsPhrase(PhraseTypes.カンマ字句)
					|| not_bracket_temp.IsSymbolRefKind(ParseStage.Pending)
					|| not_bracket_temp.IsSymbolRefKind(ParseStage.Fail)
					|| not_bracket_temp.IsKeyword(Keywords.である))
				{
					isVoid = false;
					break;
				}

				extendArgCommon.Add(not_bracket_temp.GetToken());

				// A main particle is added to the name buffer and ends the scan. The later branch
				// clears that buffer before reading the real name.
				if (not_bracket_temp.GetToken() is 主要助詞字句)
				{
					isVoid = false;
					break;
				}

				not_bracket_temp.MoveNext();
			}

			if (isVoid)
			{
				// A Finish reference with no name before it restores the cursor and yields null.
				if (extendArgCommon.Count == 0)
				{
					temp.CopyFrom(secureMemory);
					return null;
				}

				nameParticle = new 名前句(extendArgCommon.ToString(), extendArgRange);
				phrases.Add(nameParticle);
				if (temp.IsSymbolRefKind(ParseStage.Finish))
				{
					phrases.Add(temp.GetToken());
					temp.MoveNext();

					while (!temp.IsEnd())
					{
						if (temp.IsSymbolKind(ParseStage.Finish))
						{
							break;
						}

						var secure = temp.Clone();
						// Each bracketed parameter gets the current list count as its index, so
						// the first parameter has index 0.
						if (this.ParseSingleParameter(scope, temp, parameters.Count, out var parsedParameter))
						{
							parameters.Add(parsedParameter);
							phrases.Add(parsedParameter);
						}
						else
						{
							// An unreadable parameter reports PD-27 and skips to the next comma.
							// If recovery stops at whitespace or a newline, the loop ends and the
							// closing check fails.
							this.RecoverUntilPhraseType(temp, secure, phrases, scope, "PD-27", "変数名として解釈できませんでした。", PhraseTypes.カンマ字句, true);
							if (temp.IsWhiteSpaceToken())
							{
								break;
							}
							else if (temp.IsNewLineToken())
							{
								break;
							}
						}


						if (temp.IsPhrase(PhraseTypes.カンマ字句))
						{
							phrases.Add(temp.GetToken());
							temp.MoveNext();
							if (!this.CollectPhrasesUntilSeparator(temp, phrases))
							{
								this.RecoverUntilPhraseType(temp, secure, phrases, scope, null, null, PhraseTypes.カンマ字句, true);
							}
						}
					}

					// If the closing bracket is still missing, PD-28 is reported, recovery runs
					// from the start of the header and null is returned.
					if (!temp.IsSymbolKind(ParseStage.Finish))
					{
						phrases = this.NewPhraseCollection();

						this.RecoverToStatementEnd(temp, secureMemory, phrases, scope, "PD-28", "閉じ括弧" + ParseErrorPhrase.MissingError);
						return null;
					}
					phrases.Add(temp.GetToken());
					temp.MoveNext();
				}
			}
			else
			{
				// If the cursor is already on the procedure keyword, there are no particle
				// parameters to read.
				if (!IsProcedureKeyword(temp))
				{
					while (!temp.IsEnd())
					{
						this.CollectPhrasesUntilSeparator(temp, phrases);
						var secure = temp.Clone();
						// A failed bracketed attempt restores the cursor, so the particle form is
						// tried on the same tokens.
						var bracketed = this.ParseBracketedArgument(scope, temp, parameters.Count, out var parsedParameter);
						if (!bracketed)
						{
							temp.CopyFrom(secure);
						}
						if (bracketed)
						{
							parameters.Add(parsedParameter);
							phrases.Add(parsedParameter);
						}
						else if (this.ParseParticleParameter(scope, temp, out parsedParameter))
						{
							parameters.Add(parsedParameter);
							phrases.Add(parsedParameter);
						}
						else if (IsProcedureKeyword(temp))
						{
							temp.CopyFrom(secure);
							break;
						}
						else
						{
							// Any other token reports PD-29, skips to a comma and ends parameter
							// reading.
							this.RecoverUntilPhraseType(temp, secure, phrases, scope, "PD-29", "手順引数として解釈できませんでした。", PhraseTypes.カンマ字句, true);
							break;
						}

						// An adnominal token or a comma between parameters is kept in phrases and
						// skipped.
						if (temp.HasToken<連体詞の字句>())
						{
							phrases.Add(temp.GetToken());
							temp.MoveNext();
						}
						else if (temp.IsPhrase(PhraseTypes.カンマ字句))
						{
							phrases.Add(temp.GetToken());
							temp.MoveNext();
						}
					}

				}

				// The name is read after the parameters, from the current token up to a procedure
				// keyword that is followed by a colon or a statement end.
				if (!temp.IsEnd())
				{
					extendArgRange = temp.GetToken().Range;

					extendArgCommon.Clear();
					while (!temp.IsEnd())
					{
						if (IsProcedureKeyword(temp))
						{
							// For 時の手順, everything collected so far becomes the start of the name,
							// and the parameter list is emptied. An event handler's header
							// therefore has no parameters of its own.
							if (temp.IsKeyword(Keywords.時の手順))
							{
								extendArgCommon.InsertRange(0, phrases);
								phrases.Clear();
								parameters.Clear();
							}

							var subTemp = temp.Clone();
							if (!temp.MoveNext())
							{
								break;
							}
							if (temp.IsPhrase(PhraseTypes.コロン字句) || IsStatementEnd(temp.GetLookahead()))
							{
								nameParticle = new 名前句(extendArgCommon.ToString(), extendArgRange);
								phrases.Add(nameParticle);
								temp.CopyFrom(subTemp);
								break;
							}
							temp.CopyFrom(subTemp);
						}

						// When no identifier can be read, the loop stops and nameParticle may stay
						// null. ParseProcedureHeader then rejects the header.
						if (!this.ParseIdentifierName(temp, out var v2, ScopeKind.Public, Keywords.手順宣言, Keywords.時の手順, Keywords.である))
						{
							break;
						}
						extendArgCommon.Add(new 名前句(v2));
					}
				}
			}

			return parameters;
		}
		/// <summary>
		/// Reads one parameter that begins with an AtToken, such as a bracketed variable name
		/// optionally followed by a particle. It returns false without restoring the cursor, so
		/// callers must rewind. PD-30 and PD-31 are reported before returning false.
		/// </summary>
		private bool ParseBracketedArgument(ParseScope scope, TokenCursor temp, int complementCount, out IUserParameter parameter)
		{
			parameter = null;
			if (!temp.HasToken<AtToken>())
			{
				return false;
			}
			var phrases = new PhraseCollection();
			phrases.Add(temp.GetToken());
			temp.MoveNext();
			// The opening bracket must be a Pending or Fail symbol reference. The closing one must
			// match one of those kinds, or PD-31 is reported.
			if (temp.IsSymbolRefKind(ParseStage.Pending) || temp.IsSymbolRefKind(ParseStage.Fail))
			{
				var token = temp.GetToken();
				phrases.Add(token);
				temp.MoveNext();

				this.TryCollectTrivia(temp, phrases);

				if (!this.ParseIdentifierName(temp, out var ident, ScopeKind.Shared, null))
				{
					this.ReportParseError("PD-30", "変数名として解釈できませんでした。", scope, temp.GetToken());
					return false;
				}
				var parameterVariable = new PArgVariable(ident.Name, null, null);
				phrases.Add(new 変数字句(parameterVariable, ident.Range));
				if (!temp.IsSymbolKind(ParseStage.Pending) && !temp.IsSymbolKind(ParseStage.Fail))
				{
					this.ReportParseError("PD-31", "]または】が不足しています。", scope, temp.GetToken());
					return false;
				}
				var endToken = temp.GetToken();
				phrases.Add(endToken);
				temp.MoveNext();

				// A particle after the bracket counts only when it is followed by a comma or
				// another Pending or Fail bracket, and not by a statement end.
				if (this.ParseIdentifierName(temp, out ident, ScopeKind.Global, Keywords.手順宣言, Keywords.時の手順))
				{
					if (!temp.IsPhrase(PhraseTypes.カンマ字句) && !temp.IsSymbolRefKind(ParseStage.Fail) && !temp.IsSymbolRefKind(ParseStage.Pending))
					{
						return false;
					}
					if (IsStatementEnd(temp.GetLookahead()))
					{
						return false;
					}

					var pt = new 助詞字句(ident.Text, ident.Range);
					phrases.Add(pt);

					var theParticle = PParticle.Create(ident.Name);
					// The particle の makes a default complement. Any other particle makes a
					// particle parameter through PParticle.Create.
					if (pt.Text == "の")
					{
						parameter = new UserDefaultComplement(parameterVariable, phrases.ToArray());
					}
					else
					{
						var param1 = new ProcedureExtendParticleParameter(parameterVariable, theParticle, phrases.ToArray());
						parameter = param1;
					}
				}
				else
				{
					// With no particle, the parameter is positional, and complementCount is its
					// index.
					var param1 = new ProcedureExtendSingleParameter(parameterVariable, complementCount, phrases.ToArray());
					parameter = param1;
				}
				return true;
			}
			return false;
		}
	}
}
