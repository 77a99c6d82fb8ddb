/*
 * Parses operands and the member, indexer, call and type constructs that can follow them, turning
 * tokens from a TokenCursor into phrase objects. ParseOperand dispatches on the kind of the
 * current token, while ParseObjectAccess and ParseBracketedArguments extend a phrase that is
 * already parsed, calling TryParseNounProcedure, BuildComplementPhrase, ResolveNetTypeName and
 * ParseOperand along the way. TryParseNounProcedure and TryParseTypeMemberAccess save a cursor
 * with Clone and restore it with CopyFrom when they fail, so a failed attempt leaves the cursor
 * where it started. A type's member and event names are added to the parser's shared lexicon only
 * while they may appear and are removed afterwards, so each add must keep its matching remove.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Web;

using App.Invocation;
using Bindings;
using Fragments;
using Parsing;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix
{
	public sealed partial class ScriptParser
	{
		/// <summary>
		/// Parses what follows the already parsed phrase u; t holds the phrases gathered before it.
		/// Returns false with v null only when the token after the connector starts a new phrase or
		/// complement. In every other case it returns true, and v stays null if the final operand
		/// parse fails, because TryParseNounProcedure has already set it to null.
		/// </summary>
		private bool ParseObjectAccess(TokenCursor q, PhraseStack r, IVariableTable s, PhraseCollection t, IPhrase u, out IPhrase v)
		{
			// Steps past the connecting token before testing what comes after it, so even the
			// false result has consumed one token.
			q.MoveNext();

			if (IsPhraseStart(q.GetLookahead()) || HasComplementStart(q))
			{
				v = null;
				return false;
			}
			else
			{
				// Works on a new collection seeded from t's phrases, so the tokens added below go
				// into pcShared.
				PhraseCollection pcShared = CreatePhraseCollection(t.ToArray());
				this.TryCollectTrivia(q, pcShared);

				// Reclassifies the current token as a call token, then saves the position in k;
				// TryParseNounProcedure restores q from k whenever it gives up.
				q.MatchRules(callTokenTypes);
				TokenCursor k = q.Clone();
				if (this.TryParseNounProcedure(q, k, r, pcShared, u, s, out v) == false)
				{
					// The ネット型 keyword is only taken as a type marker when u can name a type: a
					// type token (also inside quotes), a quoted phrase, a name or a generic type
					// name.
					if (q.IsKeyword(Keywords.ネット型) &&
						(this.IsPhraseOfType<IPTypeToken>(u) ||
						u is DoubleQuotedPhrase ||
						u is 名前句 ||
						u is ジェネリック型名句))
					{
						pcShared.Add(q.GetToken());
						q.MoveNext();

						ネット型名句 pnetType = ResolveNetTypeName(s, u, pcShared);
						v = pnetType;
					}
					else if (
						this.MatchTokenInterface<設定項目名字句>(q) ||
						this.MatchTokenInterface<フィールド名字句>(q) ||
						this.MatchTokenInterface<メンバ名字句>(q) ||
						this.MatchTokenInterface<変数字句>(q) ||
						this.MatchTokenInterface<イベント手順名字句>(q))
					{
						// Any of the five member-name token kinds becomes the member part of an
						// ObjectAccessPhrase on u.
						Token pSetName = q.GetToken();
						pcShared.Add(pSetName);

						ObjectAccessPhrase pva = new ObjectAccessPhrase(u, pSetName, pcShared.ToArray());
						v = pva;

						q.MoveNext();
					}
					else if (q.IsPhrase(PhraseTypes.形式補語字句))
					{
						// A 形式補語字句 is only accepted here when it can also be read as one of the
						// member-name token kinds; otherwise the access fails.
						if (
							q.TryToken<設定項目名字句>() ||
							q.TryToken<フィールド名字句>() ||
							q.TryToken<メンバ名字句>() ||
							q.TryToken<変数字句>() ||
							q.TryToken<イベント手順名字句>())
						{
							Token pSetName = q.GetToken();
							pcShared.Add(pSetName);

							v = new ObjectAccessPhrase(u, pSetName, pcShared.ToArray());

							q.MoveNext();
						}
						else
						{
							v = null;
							return false;
						}
					}
					else
					{
						IPhrase pInstance;
						// Fallback: parses the next operand in colon-phrase mode (w is true) and
						// treats it as a counter, an index or a member of u.
						if (this.ParseOperand(q, out pInstance, NewPhraseStack(), s, true, false, false))
						{
							pcShared.Add(pInstance);

							// An operand followed by a counter token forms a 主序数詞句, and a verb
							// right after it turns that into an OrdinalVerbPhrase.
							if (q.TryToken<助数詞字句>())
							{
								Token ptCounter = q.GetToken();
								pcShared.Add(ptCounter);
								主序数詞句 valens = new 主序数詞句(u, pInstance, ptCounter, pcShared.ToArray());
								// Leaves valens as the collection's only phrase, which
								// GetSinglePhrase returns at 111 when no verb follows.
								pcShared.SetSingle(valens);
								q.MoveNext();

								if (q.HasToken<動詞字句>())
								{
									動詞字句 pv = q.GetToken() as 動詞字句;
									pcShared.Add(pv);

									v = new OrdinalVerbPhrase(valens, pv, pcShared.ToArray(), s.Construct());
									q.MoveNext();
								}
								else
								{
									v = pcShared.GetSinglePhrase();
								}
							}
							else
							{
								pInstance.GetPType();
								// A string constant or number after u is read as an indexer key,
								// and any other operand as a member access.
								if (
									pInstance is 文字列定数句 ||
									pInstance is 数値字句)
								{
									v = new インデクサアクセス句(u, pInstance, pcShared.ToArray());
								}
								else
								{
									v = new ObjectAccessPhrase(u, pInstance, pcShared.ToArray());
								}
							}
						}
					}
				}
				return (true);
			}
		}

		private ネット型名句 ResolveNetTypeName(IVariableTable q, IPhrase r, PhraseCollection s)
		{
			// Looks through quoting to the underlying phrase, but keeps r so a quoted name can be
			// told its resolved type.
			IPhrase r2 = PPhrase.GetActual(r);

			ネット型名句 value = new ネット型名句(s.ToArray());
			// A phrase that is already a type token supplies its type directly, with no lookup.
			if (r2 is IPTypeToken)
			{
				value.SetPendingType((r2 as IPTypeToken).ProduireType);
				return (value);
			}

			Type t = ResolveSystemType(q, r2);
			if (t != null)
			{
				PType f = PTypeManaged.GetInstance(t);
				value.SetPendingType(f);

				// When the name was written in quotes, the quoted phrase is given a 種類字句 built
				// from the resolved type.
				DoubleQuotedPhrase par = r as DoubleQuotedPhrase;
				if (par != null)
				{
					種類字句 ptype = new 種類字句(r2.Text, s.GetRange(), f);
					par.IsEnclosure(ptype);
				}
			}
			else
			{
				// An unknown type raises PG-08 at the name's range; the type-name phrase is still
				// returned, with no pending type set.
				this.RaiseScriptError(
					"PG-08",
					string.Concat("「", r2.Text, "」というクラスは定義されていません。"),
					r2.Range,
					q
				);
			}
			return (value);
		}

		/// <summary>
		/// スクリプトで定義された型に基づかない.NET標準の型を引き出します。
		/// </summary>
		/// <param name="r">型と思われる式。</param>
		private static Type ResolveSystemType(IVariableTable used_by_macro, IPhrase r)
		{
			// Starts from the whole phrase; for a generic name, the plain lookup further down
			// falls back to the bare type name when the generic head does not resolve.
			IPhrase mappable = r;

			// ジェネリック型か
			ジェネリック型名句 gtype = r as ジェネリック型名句;
			if (gtype != null)
			{
				mappable = gtype.TypeName;

				Type head = used_by_macro.Plugins().ResolveManagedType(mappable.ActualText);
				if (head != null)
				{
					var types = gtype.GetElements();

					try
					{
						// Element 0 is the type name and the rest are type arguments, so elements
						// [name, A, B] give two arguments, each resolved recursively.
						Type[] generic_types = new Type[types.Length - 1];
						for (int i = 0; i < generic_types.Length; i++)
						{
							generic_types[i] = ResolveSystemType(used_by_macro, types[i + 1]);
						}

						// MakeGenericType throws on a null argument or a wrong argument count, and
						// the catch turns that into null.
						return (head.MakeGenericType(generic_types));
					}
					catch (Exception)
					{
						return null;
					}
				}
			}

			Type type;
			try
			{
				// Lookup errors are turned into null, so callers only need to test for null.
				type = used_by_macro.Plugins().ResolveManagedType(mappable.ActualText);
			}
			catch (Exception)
			{
				type = null;
			}
			return (type);
		}

		#region 型判定

		/// <summary>
		/// Unwraps a single DoubleQuotedPhrase level before the type test, so a quoted type name
		/// counts as the type it quotes.
		/// </summary>
		private bool IsPhraseOfType<A>(IPhrase q)
		{
			if (q is DoubleQuotedPhrase)
			{
				q = (q as DoubleQuotedPhrase).ActualPhrase;
			}
			return (q is A);
		}
		#endregion

		/// <summary>
		/// Replaces the single phrase in s, taken as the head p1, with the phrase for p1 followed
		/// by a bracketed list. The cursor starts on the opening bracket; a missing closing bracket
		/// yields PE-34.
		/// </summary>
		private void ParseBracketedArguments(TokenCursor q, IVariableTable r, PhraseCollection s)
		{
			IPhrase p1 = s.GetSinglePhrase();
			s.Clear();

			bool b = false;
			List<IPEvent> AccessibleMembers = null;
			// For a type head, the type's members are bound into the lexicon so names inside the
			// brackets read as setting names for initializers; b records that they are still
			// bound.
			if (p1 is 種類字句)
			{
				PType pt = (p1 as 種類字句).ProduireType;
				AccessibleMembers = new List<IPEvent>();
				pt.ListEvents(AccessibleMembers);
				this.BindMemberNames(q, AccessibleMembers);
				b = true;
			}

			PhraseCollection v = this.CreatePhraseCollection(new IPhrase[] { p1 });
			this.TryCollectTrivia(q, v);

			括弧字句 向こう括弧 = q.GetToken() as 括弧字句;
			v.Add(向こう括弧);

			IPhrase env = null;
			// Elements are parsed in a child scope over r; ParseAttributeValue needs it as an
			// EntryPointScope.
			EntryPointScope child = new EntryPointScope(r);
			if (q.MoveNext())
			{
				this.CollectPhrasesUntilSeparator(q, v);
				if (q.IsSymbolKind(ParseStage.Finish) == false)
				{
					PhraseCollection env_list = this.NewPhraseCollection();
					PhraseStack z = this.NewPhraseStack();
					bool flag_comma = false;
					bool is_result_complement = false;
					bool is_has_initialize = false;
					// Each pass reads either an attribute initializer or a phrase sequence. The
					// loop stops at the closing bracket, at a keyword or comparison lookahead,
					// when ParsePhraseSequence fails, or at the end of the statement or condition.
					do
					{
						this.CollectPhrasesUntilSeparator(q, env_list);
						IPhrase Matrix;
						if (q.HasToken<設定項目名字句>() && this.ParseAttributeValue(q, out Matrix, child))
						{
							env_list.Add(Matrix);
							is_has_initialize = true;
						}
						else
						{
							// At the first element that is not an initializer, the member names
							// are unbound and the rule is reapplied, so the rest of the list lexes
							// with normal vocabulary.
							if (b)
							{
								this.UnbindMemberNames(q, AccessibleMembers);
								q.ApplyRule();

								b = false;
							}

							IPhrase form;
							bool flag = this.ParsePhraseSequence(q, z, out form, child, true, false, true);
							if (flag == false)
							{
								break;
							}
							if (form != null)
							{
								z.Push(form);
							}
							if (z.Count > 0)
							{
								foreach (IPhrase complement in z.PopToArray())
								{
									// Flags record what the list contains; they pick the result
									// type after the loop.
									if (complement is 実補語句 ||
										complement is 形式補語字句)
									{
										is_result_complement = true;
									}
									else if (complement is 属性値代入句)
									{
										is_has_initialize = true;
									}
									else if (complement.PhraseType == PhraseTypes.カンマ字句)
									{
										flag_comma = true;
									}
									env_list.Add(complement);
								}
							}

							if (q.IsSymbolKind(ParseStage.Finish) ||
								q.GetLookahead().HasToken<IKeywordToken>() ||
								q.GetLookahead().HasToken<ICompareOperator>())
							{
								break;
							}
							if (q.IsPhrase(PhraseTypes.カンマ字句))
							{
								env_list.Add(q.GetToken());
								q.MoveNext();

								flag_comma = true;
							}
							else if (q.IsPhrase(PhraseTypes.コロン字句))
							{
								env_list.Add(q.GetToken());
								q.MoveNext();
							}
						}
					} while (!IsStatementEnd(q) && !IsConditionEnd(q));
					// Priority order: any complement makes a ComplementContainer, then
					// initializers make 初期属性値列挙句, then commas make カンマ列挙句; otherwise the single
					// phrase is used as is.
					if (is_result_complement)
					{
						env = new ComplementContainer(env_list.ToArray(), null);
					}
					else if (is_has_initialize)
					{
						env = new 初期属性値列挙句(env_list.ToArray());
					}
					else if (flag_comma)
					{
						env = new カンマ列挙句(env_list.ToArray());
					}
					else
					{
						env = env_list.GetSinglePhrase();
					}
					if (env != null)
					{
						v.Add(env);
					}
				}
			}
			bool flag2 = false;
			// A type head whose members were never unbound (for example, an empty list or only
			// initializers) is unbound here. flag2 marks a type name that also resolves as a verb.
			if (p1 is 種類字句)
			{
				if (b)
				{
					this.UnbindMemberNames(q, AccessibleMembers);

					b = false;
				}
				動詞語 verb;
				if (((IProcedureResolver)r).TryResolveVerb(p1.ActualText, out verb))
				{
					flag2 = true;
				}
			}
			this.CollectPhrasesUntilSeparator(q, v);
			if (q.IsSymbolKind(ParseStage.Finish))
			{
				括弧字句 向う括弧 = q.GetToken() as 括弧字句;
				v.Add(向う括弧);
				q.MoveNext();

				PType t = p1.GetPType();

				// A type head that is not also a verb becomes a typed construction, using the
				// attributed form when the list held initializers.
				if (p1 is IPTypeToken && flag2 == false)
				{
					if (env is 初期属性値列挙句)
					{
						s.Add(new AttributedTypeNamePhrase(p1 as IPTypeToken, v.ToArray()));
						return;
					}
					s.Add(new ParameteredTypePhrase(p1 as IPTypeToken, env, v.ToArray()));
					return;
				}
				else if (
					(t != null && t.HasIndexer) ||
					p1 is IVariableToken ||
					p1 is フィールドアクセス句 ||
					p1 is 設定項目アクセス句
					)
				{
					// Heads with an indexer type, and variables, fields or settings, are read as
					// indexer access.
					s.Add(new MathIndexerAccessPhrase(p1, env, v.ToArray()));
				}
				else if (p1 is 動詞字句)
				{
					// A verb head becomes a procedure call; if it resolves to a procedure
					// returning an array type, that type's verbs are added to the current file's
					// references.
					ProcedureCallExpression callexp = ProcedureCallExpression.CreateCall(
						new FunctionCallPhrase(p1 as 動詞字句, env, v.ToArray(), r.Construct()),
						(IProcedureResolver)r
						);
					RegisterArrayReturnVerbs(callexp.MethodInfo, r);
					this.TrackDynamicCall(callexp, r);
					s.Add(callexp);
				}
				else if (p1 is IConstantPhrase)
				{
					// Constants cannot take an index, so PE-33 is reported rather than an access.
					ParseErrorPhrase err = CreateParseError(
						"PE-33",
						"定数には添字を指定できません。",
						r,
						v.ToArray()
						);
					s.Add(err);
				}
				else
				{
					s.Add(new MathFunctionStylePhrase(p1, env, v.ToArray()));
				}
				return;
			}
			s.Add(CreateParseError("PE-34", ")" + ParseErrorPhrase.MissingError, r, v.ToArray()));
			return;
		}
		/// <summary>
		/// Adds the array type's verbs to the current file's references; a null procedure, meaning
		/// nothing resolved, is ignored.
		/// </summary>
		private static void RegisterArrayReturnVerbs(手順定義 q, IVariableTable r)
		{
			if (q == null)
			{
				return;
			}
			PType pm = q.ReturnValueType;
			if (pm is PTypeArray)
			{
				r.CurrentFile().References.AddVerbs(pm);
			}
		}
		/// <summary>
		/// Tries to read a noun procedure name, either directly or after a type or variable token
		/// and a 連体詞の字句. q is the working cursor and r the saved position; every failure path
		/// copies r back into q and sets w to null. s is the stack of preceding complements, and u
		/// is the subject phrase.
		/// </summary>
		private bool TryParseNounProcedure(TokenCursor q, TokenCursor r, PhraseStack s, PhraseCollection t, IPhrase u, IVariableTable v, out IPhrase w)
		{
			PhraseCollection v3 = this.CreatePhraseCollection(t.ToArray());
			IPhrase p = null;
			if (!this.MatchAndConsumeInterface<名詞手順名字句>(q))
			{
				if (!q.TryToken<種類字句>() && !q.HasToken<IVariableToken>())
				{
					q.CopyFrom(r);
					w = null;
					return false;
				}
				p = q.GetToken();
				v3.Add(p);
				q.MoveNext();
				this.TryCollectTrivia(q, v3);
				if (IsStatementEnd(q))
				{
					q.CopyFrom(r);
					w = null;
					return false;
				}
				if (!q.GetLookahead().HasToken<連体詞の字句>())
				{
					q.CopyFrom(r);
					w = null;
					return false;
				}
				v3.Add(q.GetToken());
				q.MoveNext();
				if (!this.MatchAndConsumeInterface<名詞手順名字句>(q))
				{
					q.CopyFrom(r);
					w = null;
					return false;
				}
			}
			名詞手順名字句 名前Token = q.GetToken() as 名詞手順名字句;
			// If the verb has a default particle, or complements are already stacked, earlier
			// phrases are pushed onto s up to the first 連体詞の字句 (all of them if there is none), and
			// BuildComplementPhrase picks the ones the verb takes.
			if (名前Token.Verb.Overloads.HasDefaultParticle || s.Count > 0)
			{
				q.MoveNext();
				while (v3.Count > 0)
				{
					IPhrase env = v3[0];
					if (env is 連体詞の字句)
					{
						break;
					}
					v3.RemoveAt(0);
					s.Push(env);
				}
				v3.Add(名前Token);
				w = this.BuildComplementPhrase(s, v3, p, 名前Token, v);
				return true;
			}

			// 補語引数の判定
			PType formcomp_type = u.GetPType();
			// Otherwise a single default argument is accepted, but only when u's type is unknown
			// or not runtime bound: exactly one complement, no formal complements and a default
			// argument present.
			if (formcomp_type == null || !formcomp_type.IsRuntimeBound())
			{
				q.MoveNext();

				ComplementContainer cont = new ComplementContainer(v3.ToArray(), 名前Token.PVerb);
				if (cont.DefaultArgument != null && cont.ComplementCount == 1 && cont.FormalComplementCount == 0)
				{
					v3.Add(名前Token);
					BaseNounPhrase bne = new BaseNounPhrase(cont.DefaultArgument, 名前Token, v3.ToArray(), v.Construct());
					w = this.BuildProcedureCall(bne, v);
					return true;
				}
			}

			q.CopyFrom(r);
			w = null;
			return false;
		}

		/// <summary>
		/// Pops from q the complements that verb t accepts, stopping at the first one it rejects,
		/// and builds the call. s is the type or variable subject found before the 連体詞の字句, or null.
		/// </summary>
		private IPhrase BuildComplementPhrase(PhraseStack q, PhraseCollection r, IPhrase s, 動詞字句 t, IVariableTable u)
		{
			動詞語 p = t.Verb;

			PhraseCollection matrix = new PhraseCollection();
			PhraseCollection matrix2 = new PhraseCollection();
			while (q.Count > 0)
			{
				IPhrase form = q.Peek();
				// Whitespace and commas are held in matrix2 and only kept when an accepted
				// complement lies beyond them. Otherwise the loop at 580 pushes them back: with a
				// stack of X, space, comma (comma on top), they return as comma on top again.
				if (PPhrase.IsWhiteSpace(form) || form.PhraseType == PhraseTypes.カンマ字句)
				{
					matrix2.Add(q.Pop());
				}
				else
				{
					IPhrase inval = null;
					if (form is 実補語句)
					{
						実補語句 hmm = form as 実補語句;
						// A real complement is kept if the verb knows its particle, its text is a
						// formal complement, or its particle is a ToParticleToken.
						if (!p.ContainsParticle(hmm.Particle.Text) && !p.HasFormComplement(hmm.Text) &&
							!(hmm.Particle is ToParticleToken))
						{
							break;
						}
						inval = q.Pop();
					}
					else if (form is 形式補語字句)
					{
						if (!p.HasFormComplement(form.Text))
						{
							break;
						}
						inval = q.Pop();
					}
					else if (form is DoubleQuotedPhrase)
					{
						DoubleQuotedPhrase hh = form as DoubleQuotedPhrase;
						if (!p.HasFormComplement(hh.ActualText))
						{
							break;
						}
						// A quoted word naming a formal complement is rewrapped as a 形式補語字句.
						inval = new 形式補語字句(hh, (Sentence)null);
						q.Pop();
					}
					else
					{
						// A phrase of any other kind is only taken as the nearest item; once
						// something is accepted, it ends the scan.
						if (matrix.Count != 0)
						{
							break;
						}
						inval = q.Pop();
					}
					if (matrix2.Count != 0)
					{
						matrix.InsertRange(0, matrix2);
						matrix2.Clear();
					}
					// Inserting at the front undoes the stack's reversal, so accepted complements
					// keep their source order.
					matrix.Insert(0, inval);
				}
			}
			if (matrix2.Count != 0)
			{
				for (int i = matrix2.Count - 1; i > -1; i--)
				{
					q.Push(matrix2[i]);
				}
				matrix2.Clear();
			}
			// If nothing was accepted but the stack is not empty, the top phrase is taken anyway.
			if ((matrix.Count == 0 && q.Count > 0))
			{
				matrix.Insert(0, q.Pop());
			}
			r.InsertRange(0, matrix);
			ComplementContainer pc = new ComplementContainer(matrix.ToArray(), t.PVerb);
			IPhrase[] array = r.ToArray();

			IPrototypeExpression value;
			// The plain BaseNounPhrase is used only when there is no subject and the complements
			// reduce to one default argument with no formal complements.
			if (s != null || pc.ComplementCount != 1 || pc.FormalComplementCount != 0 || pc.DefaultArgument == null)
			{
				value = new ComplementBaseNounPhrase(pc, s, t, array, u.Construct());
			}
			else
			{
				value = new BaseNounPhrase(pc.DefaultArgument, t, array, u.Construct());
			}
			return (BuildProcedureCall(value, u));
		}
		/// <summary>
		/// Tries to read a property, field or event of type r after the current token. Enums are
		/// rejected at once. The type's member and event names are added to the lexicon for this
		/// one token and removed on every path that gets past the enum check; on failure q is
		/// restored from u.
		/// </summary>
		private bool TryParseTypeMemberAccess(TokenCursor q, PType r, IPhrase s, PhraseCollection t, TokenCursor u, IVariableTable v)
		{
			if (r.IsEnum)
			{
				return false;
			}
			PhraseLexicon lexicon = q.parser.Lexicon();
			List<IPEvent> accessibleMembers = new List<IPEvent>();
			r.ListEvents(accessibleMembers);
			this.BindMemberNames(q, accessibleMembers);
			string[] eventNames = r.GetEventNames();
			if (eventNames != null)
			{
				for (int i = 0; i < eventNames.Length; i++)
				{
					lexicon.AddPhrase(EventProcedureFactory.Instance, eventNames[i]);
				}
			}
			bool result;
			if (q.MoveNext())
			{
				q.MatchRules(procedureCallTokenTypes);
				result = false;
				if (this.MatchTokenInterface<設定項目名字句>(q))
				{
					設定項目名字句 pset = q.GetToken() as 設定項目名字句;
					IPPropertyInfo pm = pset.PropertyInfo;
					// A property token declared in r's hierarchy is used as is. Otherwise r is
					// searched for a property of the same name, and the token is rebuilt against
					// that property, so the access binds to r's member.
					if (r.IsInherit(pm.DeclaringType))
					{
						t.Add(pset);
					}
					else if (r.TryGetPropertyInfo(pm.Name, out pm))
					{
						t.Add(new 設定項目名字句(pset.Text, pm));
					}
					else
					{
						pm = null;
					}
					if (pm != null)
					{
						t.SetSingle(new 設定項目アクセス句(pm, s, pset, t.ToArray()));
						q.MoveNext();
						result = true;
					}
				}
				if (result == false && this.MatchTokenInterface<変数字句>(q))
				{
					変数字句 pv = q.GetToken() as 変数字句;
					フィールド変数定義 pdef = pv.Variable as フィールド変数定義;
					// Only field variables declared in r's hierarchy count as field access.
					if (pdef != null && r.IsInherit(pdef.DeclaringType))
					{
						t.Add(pv);
						t.SetSingle(new フィールドアクセス句(pdef, s, pv, t.ToArray()));
						q.MoveNext();
						result = true;
					}
				}
				if (result == false && this.MatchTokenInterface<イベント手順名字句>(q))
				{
					イベント手順名字句 pev = q.GetToken() as イベント手順名字句;
					t.Add(pev);
					t.SetSingle(new イベントアクセス句(s, pev, t.ToArray()));
					q.MoveNext();
					result = true;
				}
			}
			else
			{
				result = false;
			}
			// Removes exactly the event names added at 620, then the member names, so the lexicon
			// returns to its earlier state.
			if (eventNames != null)
			{
				for (int i = 0; i < eventNames.Length; i++)
				{
					lexicon.RemoveTokens<EventProcedureFactory>(eventNames[i]);
				}
			}
			this.UnbindMemberNames(q, accessibleMembers);
			if (!result)
			{
				q.CopyFrom(u);
			}
			return result;
		}
		private void UnbindMemberNames(TokenCursor q, IReadOnlyList<IPMemberInfo> r)
		{
			PhraseLexicon s = q.parser.Lexicon();
			// Removes in the reverse order of BindMemberNames: properties under all their names,
			// fields under their single name. ReadNext follows the lexicon change.
			for (int count = r.Count, i = 0; i < count; i++)
			{
				IPMemberInfo member = r[count - i - 1];
				if (member is IPPropertyInfo)
				{
					IPPropertyInfo property = member as IPPropertyInfo;
					s.RemoveNamed<SettingItemFactory>(property.Names);
				}
				else if (member is フィールド変数定義)
				{
					s.RemoveTokens<VariableFactory>(member.Name);
				}
			}
			q.ReadNext();
		}
		private void BindMemberNames(TokenCursor q, IReadOnlyList<IPMemberInfo> r)
		{
			PhraseLexicon s = q.parser.Lexicon();
			// Only properties and field variables are bound; other member kinds in r are skipped.
			foreach (IPMemberInfo member in r)
			{
				if (member is IPPropertyInfo)
				{
					IPPropertyInfo property = member as IPPropertyInfo;
					s.AddNamedPhrase(this.GetPropertyWrapper(property), property.Names);
				}
				else if (member is フィールド変数定義)
				{
					フィールド変数定義 field = member as フィールド変数定義;
					s.AddPhrase(this.GetVariableWrapper(field), field.Name);
				}
			}
			q.ReadNext();
		}

		/// <summary>
		/// Parses one operand into r. Returns false at the end of a statement and after a stray
		/// operator (PE-39, the token is consumed). Otherwise returns true, even when parsing ends
		/// in an error phrase. When w is true, the whole job is passed to ParseColonPhrase with u
		/// and v.
		/// </summary>
		private bool ParseOperand(TokenCursor q, out IPhrase r, PhraseStack s, IVariableTable t, bool u, bool v, bool w)
		{
			if (IsStatementEnd(q))
			{
				r = null;
				return false;
			}
			if (w)
			{
				return this.ParseColonPhrase(q, s, out r, t, u, v, false);
			}
			else if (q.HasToken<括弧字句>())
			{
				if (q.IsSymbolRefKind(ParseStage.Resume))
				{
					this.ParseQuotedString(q, out r, t);
				}
				else if (q.IsSymbolRefKind(ParseStage.Finish))
				{
					括弧字句 向こう = q.GetToken() as 括弧字句;
					q.MoveNext();
					PhraseCollection paramnets = NewPhraseCollection();
					this.CollectPhrasesUntilSeparator(q, paramnets);
					if (q.IsSymbolKind(ParseStage.Finish))
					{
						paramnets.Add(new 丸囲い句(向こう, q.GetToken()));
						q.MoveNext();
						r = paramnets.GetSinglePhrase();
					}
					else
					{
						PhraseCollection v2;
						IPhrase item;
						if (this.ParseCallPhrase(q, out item, t, false))
						{
							v2 = this.CreatePhraseCollection(new IPhrase[] { item });
						}
						else
						{
							v2 = this.NewPhraseCollection();
						}
						v2.InsertRange(0, paramnets);
						this.CollectPhrasesUntilSeparator(q, v2);
						if (q.IsSymbolKind(ParseStage.Finish))
						{
							r = new 丸囲い句(向こう, v2.ToArray(), q.GetToken());
							q.MoveNext();
						}
						else
						{
							this.ParseUntilToken(q, t, v2, ParseStage.Finish);
							if (q.IsSymbolKind(ParseStage.Finish))
							{
								r = new 丸囲い句(向こう, new IPhrase[]
								{
									this.CreateParseError("PE-24",
										"式" + ParseErrorPhrase.NotInterpretableError,
										t,
										v2.ToArray()
									)
								}, q.GetToken());
								q.MoveNext();
							}
							else
							{
								v2.Insert(0, 向こう);
								r = this.CreateParseError("PE-35",
									")" + ParseErrorPhrase.MissingError,
									t,
									v2.ToArray()
								);
							}
						}
					}
				}
				else if (q.IsSymbolRefKind(ParseStage.Pending))
				{
					TokenCursor b = q.Clone();
					if (this.ParseSquareBrackets(q, out r, t, false) == false)
					{
						// On failure, an error phrase reaching to a boundary is built from the
						// saved cursor b.
						r = this.ParseErrorToBoundary(q, b, "PE-36", "]で閉じられていません。", t);
					}
				}
				else if (q.IsSymbolRefKind(ParseStage.Close))
				{
					this.ParseConstantList(q, out r, t);
				}
				else if (q.IsSymbolRefKind(ParseStage.Recover))
				{
					動詞語 puri;
					// A verb phrase is tried first; a quoted string is tried only when that left r
					// null, with PE-37 if it is not closed.
					if (this.ParseVerbPhrase(q, t, out r, out puri))
					{
						return true;
					}
					else if (r == null)
					{
						TokenCursor b = q.Clone();
						DoubleQuotedPhrase value;
						if (this.ParseDoubleQuoted(q, out value))
						{
							r = value;
						}
						else
						{
							r = this.ParseErrorToBoundary(q, b, "PE-37", "『\"』で閉じられていません。", t);
						}
					}
				}
				else
				{
					// Any other bracket kind cannot start an operand; PE-25 is reported and the
					// token consumed so parsing can move on.
					r = this.CreateParseError("PE-25", "式" + ParseErrorPhrase.NotInterpretableError,
						t, new IPhrase[] { q.GetToken() });
					q.MoveNext();
				}
			}
			else if (q.HasToken<数値字句>())
			{
				r = q.GetToken();
				q.MoveNext();
			}
			else if (q.HasToken<代名詞字句>())
			{
				Token pd = q.GetToken();
				r = pd;
				(pd as 代名詞字句).BindContext(t);
				// それ代名詞字句 gives PE-38 when the scope holds references but none is set; the token
				// is still consumed.
				if (pd is それ代名詞字句 && t is IItReferenceHolder && !(t as IItReferenceHolder).HasItReferedPhrase())
				{
					r = this.CreateParseError("PE-38", "「それ」が示す文がありません。",
						t, new IPhrase[] { pd });
				}
				q.MoveNext();
			}
			else if (this.MatchTokenInterface<真偽値字句>(q) || q.HasToken<バツ字句>())
			{
				r = q.GetToken();
				q.MoveNext();
			}
			else if (this.MatchPhraseTypeFollowed(q, PhraseTypes.無字句))
			{
				r = q.GetToken();
				q.MoveNext();
			}
			else
			{
				if (q.HasToken<IOperator>())
				{
					r = this.CreateParseError("PE-39", "計算式の文法が間違っています。", t, new IPhrase[] { q.GetToken() });
					q.MoveNext();
					return (false);
				}
				IPTypeToken value2;
				// A type token only counts when ParseTypeReference succeeds; otherwise the checks
				// below still run.
				if (this.MatchTokenInterface<IPTypeToken>(q) && this.ParseTypeReference(q, t, false, out value2))
				{
					r = value2;
				}
				else if (q.IsPhrase(PhraseTypes.カンマ字句))
				{
					r = q.GetToken();
					q.MoveNext();
				}
				else if (this.MatchTokenInterface<変数字句>(q))
				{
					r = q.GetToken();
					q.MoveNext();
				}
				else
				{
					// Reclassifies the token with the declaration rules before the name-like cases
					// are tried.
					q.MatchRules(declarationTokenTypes);
					動詞語 puri;
					if (this.ParseVerbPhrase(q, t, out r, out puri))
					{
						return true;
					}
					if (this.MatchPhraseTypeFollowed(q, PhraseTypes.特別変数字句))
					{
						r = q.GetToken();
						// A special variable is fetched from the current procedure, with true
						// passed as the second argument, and added to the lexicon so later uses
						// lex as a variable.
						if (t is IDeclarationScope)
						{
							Procedure sbd = (t as IDeclarationScope).CurrentProcedure();
							if (sbd != null)
							{
								PArgVariable pav = sbd.GetSpecialVariable(r.ActualText, true);
								q.parser.Lexicon().AddPhrase(this.GetVariableWrapper(pav), pav.Name);
							}
						}
						q.MoveNext();
					}
					else if (this.MatchTokenInterface<変数字句>(q))
					{
						r = q.GetToken();
						q.MoveNext();
					}
					else if (this.MatchTokenInterface<種類字句>(q))
					{
						種類字句 p = q.GetToken() as 種類字句;
						q.MoveNext();
						r = p;
					}
					else if (this.MatchTokenInterface<列挙体名字句>(q))
					{
						r = q.GetToken();
						q.MoveNext();
					}
					else if (this.MatchTokenInterface<種類メンバ名字句>(q))
					{
						// In an entry-point scope an attribute value is tried first. Otherwise the
						// member is accepted only if the scope contains it; else r stays null for
						// the fallback at 1011.
						if (t is EntryPointScope == false || this.ParseAttributeValue(q, out r, t as EntryPointScope) == false)
						{
							種類メンバ名字句 p = q.GetToken() as 種類メンバ名字句;
							if (t.ContainsMember(p.MemberInfo))
							{
								q.MoveNext();
								r = p;
							}
							else
							{
								r = null;
							}
						}
					}
					else if (this.MatchTokenInterface<メンバ名字句>(q))
					{
						メンバ名字句 p = q.GetToken() as メンバ名字句;
						if (t is EntryPointScope == false || this.ParseAttributeValue(q, out r, t as EntryPointScope) == false)
						{
							// For an ambiguous member name, the first property and then the first
							// field variable that the scope contains wins. If neither matches, a
							// single token factory decides it.
							MemberCandidates q3 = p.Candidates;
							r = null;

							if (q3.Properties != null)
							{
								foreach (IPPropertyInfo ipm in q3.Properties)
								{
									if (t.ContainsMember(ipm))
									{
										q.MoveNext();
										r = new 設定項目名字句(p.Text, ipm, p.Range);
										break;
									}
								}
							}

							if (r == null && q3.Fields != null)
							{
								foreach (IPField field in q3.Fields)
								{
									if (field is フィールド変数定義 && t.ContainsMember(field))
									{
										q.MoveNext();
										r = new 変数字句(field as フィールド変数定義, p.Range);
										break;
									}
								}
							}

							if (r == null)
							{
								List<ITokenFactory> factories = q3.Factories;
								if (factories != null && factories.Count == 1)
								{
									r = p.Materialize(factories[0], q);
									q.MoveNext();
								}
							}
						}
					}
					else if (q.HasToken<メンバ名字句>() || q.HasToken<種類メンバ名字句>())
					{
						// Member names that the typed matches above did not accept are only taken
						// as attribute values in an entry-point scope.
						if (t is EntryPointScope && this.ParseAttributeValue(q, out r, t as EntryPointScope))
						{
						}
					}
					else if (this.MatchTokenInterface<定型字句>(q))
					{
						IPhrase graphic;
						// Text missing from fixedPhraseTable leaves r null, so the word fallback
						// handles it.
						if (fixedPhraseTable.TryGetValue(q.GetToken().ActualText, out graphic))
						{
							r = new 定型句(graphic, q.GetToken());
							q.MoveNext();
						}
					}
					else if (IsCountedVariableReference(q))
					{
						r = q.GetToken();
						q.MoveNext();
					}
					// Anything still unparsed is read as a word phrase, and then any name suffix
					// is attached.
					if (r == null)
					{
						this.ParseWordPhrase(q, out r, t);
						this.ParseNameSuffix(q, ref r);
					}
				}

			}
			return (true);
		}
	}
}
