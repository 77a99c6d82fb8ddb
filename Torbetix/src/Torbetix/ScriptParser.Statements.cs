/*
 * Turns parsed phrases into statement nodes for a script parser. ParseStatement is the entry
 * point: it resolves a phrase into a procedure call, sends reserved verbs and special external
 * procedures to the matching builders below, and turns anything else into a passthrough node or a
 * parse error. The builders edit the Sentence in place, for example replacing literals with
 * variable tokens, and declare types and end scopes on the shared declaration scope. Dynamic calls
 * are queued in deferredUnknowns by TrackDynamicCall and removed again by UntrackDynamicCall once
 * a reserved-verb statement has absorbed the call. The last part holds token-level helpers for
 * access modifiers, comparison operators and complement phrases.
 */
using System.Collections.Generic;
using App.Invocation;
using Bindings;
using Parsing;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix
{
	public sealed partial class ScriptParser
	{
		private IStatement ParseStatement(TokenCursor q, IDeclarationScope r, IPhrase s)
		{
			// Declarations, blocks, static variable expressions and earlier parse errors are
			// already statements, so they are returned before prototype resolution can change
			// them.
			if (s is 静的変数式 || s is 変数宣言句 || s is ブロック句 || s is ParseErrorPhrase)
			{
				return s;
			}

			// ResolvePrototype may replace s by reference, typically with a
			// ProcedureCallExpression, so every type test below runs on the resolved phrase.
			this.ResolvePrototype(ref s, r);
			if (s is 反復句)
			{
				// A 反復句 wrapper is dropped here; the generic call path at the end re-wraps the
				// call through WrapRepeatPhrase.
				s = (s as 反復句).Inner;
			}

			if (s is ProcedureCallExpression)
			{
				ProcedureCallExpression cex = s as ProcedureCallExpression;
				var pattern = cex.Expression as Sentence;

				if (cex is StaticCallExpression && pattern != null)
				{
					// 手順の呼出文の解決
					var methodInfo = cex.MethodInfo;
					// If the receiver complement is present but its phrase has no type yet, the
					// receiver is given the method's declaring type.
					if (methodInfo.GetReceiverComplement() != null && pattern.TryGetPhrase(methodInfo.GetReceiverComplement().Particle, out IPhrase prev) && prev.GetPType() == null)
					{
						this.ApplyTypeToTarget(prev, methodInfo.DeclaringType);
					}

					// 特殊外部手順 (代入, 抜き出す, 増やす, 減らす)
					var extMethodInfo = methodInfo as 外部手順定義;
					if (extMethodInfo != null)
					{
						// Only Assign, Extract, Increase and Decrease end the parse here; any
						// other SpecialType falls through to the reserved-verb handling.
						switch (extMethodInfo.SpecialType)
						{
							case SpecialMethods.Assign:
								return this.ParseAssignStatement(pattern, r);
							case SpecialMethods.Extract:
								// 抜き出す手順
								this.ApplyArrayDeclaration(pattern, r);
								return cex;
							case SpecialMethods.Increase:
							case SpecialMethods.Decrease:
								return cex;
						}
					}
				}

				var verbPhrase = cex.PVerb;
				// A bare reserved verb with no arguments has no Sentence, so one is built from the
				// verb token alone; this lets the reserved-verb switch handle it with zero
				// complements.
				if (cex.Expression is NoArgsPrototypePhrase && verbPhrase is 予約動詞語)
				{
					pattern = Sentence.CreateFromPhrases(new List<IPhrase> { cex.動詞字句 }, r);
				}
				if (pattern != null && pattern.PVerb is 予約動詞語)
				{
					IStatement stmt = null;

					// 予約語ならばそれぞれの特殊文ノードを返す
					var vtype = (pattern.PVerb as 予約動詞語).VerbType;
					switch (vtype)
					{
						case ReservedVerbs.繰り返す:
							// The boolean picks the each-element form: false for 繰り返す, true for
							// それぞれ繰り返す.
							stmt = this.ParseRepeatStatement(pattern, false, null, q, r);
							break;
						case ReservedVerbs.それぞれ繰り返す:
							stmt = this.ParseRepeatStatement(pattern, true, null, q, r);
							break;
						case ReservedVerbs.利用:
							stmt = this.ParseImportStatement(pattern, r);
							break;
						case ReservedVerbs.参照:
							stmt = this.CreateReferStatement(pattern, r);
							break;
						case ReservedVerbs.作る:
							// 作る動詞
							stmt = this.CreateObjectFromCall(cex, r);
							break;
						case ReservedVerbs.貼る:
						case ReservedVerbs.追加:
							{
								// 貼る・追加動詞
								if (cex is StaticCallExpression)
								{
									if ((cex as StaticCallExpression).MethodInfo.IsCreateMethod)
									{
										stmt = this.CreateObjectFromCall(cex, r);
									}
									else
									{
										// For a static call that is not a create method, the
										// complements are still resolved to variables, but stmt
										// stays null, so the call goes down the generic path
										// below.
										this.ResolveComplementVariables(cex, r);
									}
								}
							}
							break;
						case ReservedVerbs.返す:
						case ReservedVerbs.抜ける:
						case ReservedVerbs.抜け出す:
							stmt = this.ParseReturnOrExit(pattern, r);
							break;
						case ReservedVerbs.出る:
							// 繰り返し脱出動詞
							if (pattern.ContainsFormal("繰り返しから") || pattern.ContainsFormal("繰り返しを") || pattern.ComplementCount == 0)
							{
								// The scope is marked as broken out of, and the call is removed
								// from the deferred dynamic-call list because it is now a
								// loop-exit statement and no longer an unresolved call.
								r.EndScope(ScopeEnds.Breaked);
								this.UntrackDynamicCall(pattern.CallExpression);
								return new 抜け出す文(pattern);
							}
							break;
						case ReservedVerbs.続ける:
							if (pattern.ContainsFormal("繰り返しを") || pattern.ContainsFormal("繰り返せを") || pattern.ComplementCount == 0)
							{
								stmt = new 続ける文(pattern);
								r.EndScope(ScopeEnds.Breaked);
								this.UntrackDynamicCall(pattern.CallExpression);
							}
							break;
						case ReservedVerbs.発生:
							if (pattern.TryGetPhrase("を", out IPhrase eventPhrase))
							{
								var name = eventPhrase.ActualText;
								// A trailing "時" is stripped from the event text before the
								// lookup, so "X時" and "X" name the same event.
								if (name.EndsWith("時"))
								{
									name = name.Substring(0, name.Length - 1);
								}
								r.Construct().TryGetEvent(name, out IPEvent evt);
								// evt is cast with as, so the statement receives null if the
								// lookup fails or the event is not a ConstructEvent.
								stmt = new RaiseEventStatement(pattern, evt as ConstructEvent);
							}
							break;
						case ReservedVerbs.持つ:
							// 持つ動詞
							if (pattern.TryGetPhrase("を", out IPhrase propPhrase) && propPhrase != null)
							{
								// 宣言句
								var vfp = this.ResolveVariableTarget(propPhrase, null, true, out var vnp, r);
								// The object phrase is swapped in place for the resolved variable
								// phrase, so the declaration node gets the updated phrase list.
								pattern.Replace(propPhrase, vnp);
								if (vfp != null)
								{
									stmt = new 変数宣言句(vfp, pattern.Phrases);
								}
							}
							break;
						case ReservedVerbs.代入:
							stmt = this.ParseAssignStatement(pattern, r);
							break;
						case ReservedVerbs.変える:
							// 変える動詞
							stmt = this.ParseChangeStatement(pattern, r);
							break;
						case ReservedVerbs.使う:
							// 使う動詞
							if (pattern.ComplementCount == 1 && pattern.TryGetPhrase(PParticle.を, out IPhrase vp))
							{
								stmt = new 使う文(pattern, vp);
								if (vp is IItReferedPhrase)
								{
									this.MarkPhraseReferred(r, vp as IItReferedPhrase);
								}
							}
							break;
						case ReservedVerbs.分岐:
							stmt = this.ParseBranchStatement(pattern, q, r);
							break;
					}
					// A null stmt means the reserved-verb handler did not recognise this shape;
					// the code then treats it as an ordinary procedure call.
					if (stmt != null)
					{
						return stmt;
					}
				}
				// Ordinary calls are recorded as referred, so that later phrases can refer back to
				// their result.
				this.MarkPhraseReferred(r, cex);

				// その他
				return this.WrapRepeatPhrase(cex);
			}
			else if (s is CreateObjectExpression)
			{
				return s;
			}
			else if (s is 文字列定数句 || s is 四角囲い句)
			{
				return s;
			}
			else if (s is 複文句)
			{
				// 複文句は素の文になる
				複文句 ブロ句 = (s as 複文句);
				// Only the inner expression of a 複文句 is returned as the statement.
				return ブロ句.Expression;
			}
			else if (s is Sentence)
			{
				// 文は不正
				Sentence 対象文 = (s as Sentence);
				// A Sentence that got this far was not resolved into any call, so its verb could
				// not be matched to a procedure.
				return this.CreateParseError(
					"PE-65",
					"「" + 対象文.VerbPhrase.ActualText + "」に対応する手順が決められませんでした",
					r,
					new IPhrase[] { s }
				);
			}
			else if (s is TypicalReceiverFunctionStylePhrase)
			{
				return s;
			}
			else if (s is IExpressionPhrase)
			{
				// 式句は文になり得ない
				return this.CreateParseError(
					"PE-67",
					"式だけでなく、文を書く必要があります。",
					r,
					new IPhrase[] { s }
				);
			}

			// Any phrase kind not matched above becomes a generic statement error.
			return this.CreateParseError("PE-14", ParseErrorPhrase.StatementError, r, new IPhrase[] { s });
		}

		/// <summary>
		/// 解析対象の他のファイルへの参照
		/// </summary>
		/// <param name="q">文</param>
		/// <param name="r">宣言スコープ</param>
		private ReferStatement CreateReferStatement(Sentence q, IDeclarationScope r)
		{
			var statement = new ReferStatement(q);
			// The referenced name is resolved against the current file's directory. When the
			// current file has no path, Combine gets an empty base and GetFullPath resolves
			// against the process working directory.
			var path = System.IO.Path.GetFullPath(
				System.IO.Path.Combine(
					(r.CurrentFile().FullPath.Length == 0) ? "" : System.IO.Path.GetDirectoryName(r.CurrentFile().FullPath),
					statement.FileName
				)
			);

			// The plugin library lookup is used only when a plugins path is set and no file exists
			// at the relative path; a null result keeps the relative path.
			if (!string.IsNullOrEmpty(PluginManager.PluginsPath) && !System.IO.File.Exists(path))
			{
				var path2 = r.Plugins().FindLibrary(statement.FileName);
				if (path2 != null)
				{
					path = path2;
				}
			}

			// The index name is the key for finding the same file again, and the comparison below
			// ignores case.
			var indexName = ProduireFile.GetIndexName(r.CurrentFile().GetAbstrutePath(path));

			// インデックス化した名前で、同じファイルが参照済みかチェックする
			ProduireFile namespaceReferFile = null;
			foreach (IPNamespace n in r.CurrentFile().References.Namespaces.Values)
			{
				if (!(n is ProduireFile))
				{
					continue;
				}

				var cr = (n as ProduireFile);
				if (cr.IndexName.Equals(indexName, System.StringComparison.CurrentCultureIgnoreCase))
				{
					namespaceReferFile = (n as ProduireFile);
					break;
				}
			}

			// ReferProduireFile stays null when no referenced ProduireFile namespace matches the
			// index name.
			statement.ReferProduireFile = namespaceReferFile;
			return statement;
		}

		private void TrackDynamicCall(IPhrase source, IVariableTable sb)
		{
			// Only calls made inside a declaration scope are queued, and only while the deferred
			// list exists; comparison calls are excluded even though they pass the
			// DynamicCallExpression test.
			if (sb is IDeclarationScope && this.deferredUnknowns != null)
			{
				if (!(source is CompareCallExpression) && source is DynamicCallExpression)
				{
					this.deferredUnknowns.Add(new DynamicCallEntry(source as DynamicCallExpression, sb));
				}
			}
		}

		private void UntrackDynamicCall(ProcedureCallExpression query)
		{
			if (query == null)
			{
				return;
			}

			// Matching is by reference, and only the first matching entry is removed.
			for (int i = 0; i < this.deferredUnknowns.Count; i++)
			{
				var procedure = this.deferredUnknowns[i];
				if (procedure is DynamicCallEntry)
				{
					var dynamicProcedure = (DynamicCallEntry)procedure;
					if (dynamicProcedure.Call == query)
					{
						this.deferredUnknowns.RemoveAt(i);
						return;
					}
				}
			}
		}

		/// <summary>
		/// 代入文
		/// </summary>
		private IStatement ParseAssignStatement(Sentence q, IVariableTable r)
		{
			// A literal after へ that is not already a variable token is resolved as a member and
			// replaced in the sentence before the target is read.
			if (q.TryGetPhrase("へ", out IPhrase subject) && subject is ILiteralPhrase && !(subject is 変数字句))
			{
				var typeToken = this.ResolveMemberPhrase(subject, r);
				q.Replace(subject, typeToken);
			}

			// Missing を or へ complements are marked on the sentence before lookup; either lookup
			// below may still leave its phrase null.
			q.MarkMissingParticle(new IPParticle[] { PParticle.を, PParticle.へ });

			q.TryGetPhrase((IPParticle)PParticle.へ, out IPhrase objectPhrase);
			q.TryGetPhrase(PParticle.を, out IPhrase valuePhrase);

			var assign例 = new AssignVerbStatement(q, objectPhrase, valuePhrase);
			return assign例;
		}

		private void ApplyArrayDeclaration(Sentence q, IVariableTable r)
		{
			// Without a と complement there is nothing to declare, and the method returns silently.
			if (!q.TryGetPhrase(PParticle.Create("と"), out IPhrase prev))
			{
				return;
			}

			PhraseContainer container;
			if (prev is 配列句)
			{
				container = prev as 配列句;
			}
			else if (prev is MultiplexParticleDummyPhrase)
			{
				container = prev as MultiplexParticleDummyPhrase;
			}
			else
			{
				this.RaiseScriptError("", "みなす文では配列句を指定します。", prev.Range, r);
				return;
			}

			foreach (var phrase in container.Phrases)
			{
				// Each literal element is resolved as a member; field variables declared inside
				// the list are flagged as having an initial value.
				if (phrase is ILiteralPhrase && !(phrase is 変数字句))
				{
					this.ResolveMemberPhrase(phrase, r);
				}
				if (phrase is 変数宣言句)
				{
					var cvl = (phrase as 変数宣言句).Variable;
					if (cvl is フィールド変数定義)
					{
						(cvl as フィールド変数定義).HasInitialValue = true;
					}
				}
			}
		}

		/// <summary>
		/// 変える文
		/// </summary>
		private IStatement ParseChangeStatement(Sentence q, IVariableTable r)
		{
			IStatement t = q;

			// 所属句がある場合、「は」部分は既に除かれているので 2 → 1 に減算。
			bool isMemberAccess = q.Former != null;
			// The expected complement count is 2, or 1 when a member-access Former phrase exists.
			// Example: with a Former and only a を complement, c is 1, the value comes from を, and
			// the object falls back to Former.
			int c = 2;
			if (isMemberAccess)
			{
				c--;
			}

			// If the count or particles do not match, the sentence itself is returned unchanged as
			// the statement.
			if (q.ComplementCount == c && (q.Contains(PParticle.を) || q.Contains((IPParticle)PParticle.へ)))
			{
				if (!q.TryGetPhrase(PParticle.を, out IPhrase valuePhrase))
				{
					if (isMemberAccess)
					{
						// The same Former phrase fills whichever slot, value or object, is
						// missing; when both are missing it fills both.
						valuePhrase = q.Former;
					}
					else
					{
						// エラー
						return this.CreateParseError("PM-1", "オブジェクトと設定項目を指定してください。", r, new IPhrase[] { q });
					}
				}

				if (!q.TryGetPhrase((IPParticle)PParticle.へ, out IPhrase objectPhrase))
				{
					if (isMemberAccess)
					{
						objectPhrase = q.Former;
					}
					else
					{
						// エラー
						return this.CreateParseError("PM-2", "設定する値を指定してください。", r, new IPhrase[] { q });
					}
				}
				t = new 変える文(q, valuePhrase, objectPhrase);
				return t;
			}

			return t;
		}

		/// <summary>
		/// 句が参照されたことを記録する
		/// </summary>
		private void MarkPhraseReferred(IVariableTable r, IItReferedPhrase s)
		{
			if (s == null)
			{
				return;
			}

			// A static call to an external procedure with no return value is not recorded, since
			// it produces nothing to refer back to.
			if (s is StaticCallExpression)
			{
				var mtd = (s as StaticCallExpression).MethodInfo;
				if (!mtd.HasReturnValue && mtd is 外部手順定義)
				{
					// 戻り値がない外部手順の場合、ここで処理を終了する。
					return;
				}
			}

			// The scope is told first, when it keeps references, and then the phrase is flagged
			// itself.
			if (r is IItReferenceHolder)
			{
				(r as IItReferenceHolder).ItReferedPhrase(s);
			}

			s.SetRefered();
		}

		/// <summary>
		/// 作る系の呼出句であれば、オブジェクト生成式に置き換える
		/// </summary>
		/// <param name="q">呼出句</param>
		/// <param name="r">変数表</param>
		private IPhrase CreateObjectFromCall(ProcedureCallExpression q, IVariableTable r)
		{
			Sentence subjectSentence = q.Expression as Sentence;

			// The create decision depends on the call. A static call uses its method's
			// IsCreateMethod. Otherwise the decision depends on the complement count of the
			// sentence (1, 2 or 3), and any other count means not create.
			bool isCreateMode = false;
			if (q is StaticCallExpression)
			{
				isCreateMode = (q as StaticCallExpression).MethodInfo.IsCreateMethod;
			}
			else if (subjectSentence != null)
			{
				int 要素数 = subjectSentence.ComplementCount;
				if (要素数 == 1)
				{
					if (subjectSentence.TryGetPhrase("を", out var objectPhrase))
					{
						// With a single を complement, a type phrase always means creation;
						// otherwise the verb's overloads decide.
						if (objectPhrase is IPTypeToken || objectPhrase is ParameteredTypePhrase)
						{
							isCreateMode = true;
						}
						else if (q is DynamicCallExpression)
						{
							isCreateMode = (q as DynamicCallExpression).Overloads.GetIsCreateObject();
						}
						else
						{
							isCreateMode = q.Expression.PVerb.Overloads.GetIsCreateObject();
						}
					}
				}
				else if (要素数 == 2)
				{
					// Two complements mean creation only when there is a を plus a という or として
					// naming phrase.
					isCreateMode = subjectSentence.Contains(PParticle.を) && (subjectSentence.Contains("という") || subjectSentence.Contains("として"));
				}
				else if (要素数 == 3)
				{
					if (subjectSentence.TryGetPhrase("へ", out var parentPhrase))
					{
						var ptype = parentPhrase.GetPType();
						if (ptype != null)
						{
							// Three complements mean creation of a child when the へ parent's type
							// allows child creation; an untyped parent leaves it false.
							isCreateMode = ptype.IsChildCreatable;
						}
					}
				}
			}
			if (isCreateMode)
			{
				// 作る系
				var createExpression = new CreateObjectExpression(subjectSentence, q, r);

				// 名前がアンノウンだったら変数型に置き換える
				var namePhrase = createExpression.NamePhrase;

				if (namePhrase != null)
				{
					var ptype = createExpression.GetPType();

					// 名前が二重引用句であれば内部の句を取り出す
					if (namePhrase is DoubleQuotedPhrase)
					{
						// A double-quoted name is unwrapped so that the token inside is the one
						// typed or replaced.
						namePhrase = (namePhrase as DoubleQuotedPhrase).ActualPhrase;
					}

					if (namePhrase is IVariableToken)
					{
						var vp = namePhrase as IVariableToken;
						this.ApplyValueType(vp.Variable, ptype);
					}
					else if (namePhrase is ILiteralPhrase)
					{
						// A literal name is resolved to a variable; it is replaced in the sentence
						// even when no variable came back.
						var v = this.ResolveVariableTarget(namePhrase, null, false, out var ltp, r);
						if (v != null)
						{
							this.ApplyValueType(v, ptype);
						}

						subjectSentence.Replace(namePhrase, ltp);
						if (namePhrase is IUnknownToken)
						{
							// リテラルを上書きした場合は、変数本体を指定しておく
							((IUnknownToken)namePhrase).SetActualVariable(v);
						}
					}
				}

				this.MarkPhraseReferred(r, createExpression);

				return createExpression;
			}

			// null tells ParseStatement that this is not a create call, so it continues with the
			// generic call path.
			return null;
		}

		/// <summary>
		/// 処理して代入する文
		/// </summary>
		private IStatement ParseProcessStatement(PhraseStack q, IPhrase r, PhraseCollection s, IVariableTable t)
		{
			IPhrase src = null;
			IPhrase dest = null;

			// Phrases are popped until one can pair with r. A complement with して, って or で makes
			// its expression the source and r the target; a complement with を reverses this. Other
			// complements end the search with both null, and phrases of other kinds are discarded.
			while (q.Count > 0)
			{
				var ph = q.Pop();
				if (ph is 実補語句)
				{
					var pp = ph as 実補語句;

					switch (pp.Particle.Text)
					{
						case "して":
						case "って":
						case "で":
							src = pp.Expression;
							dest = r;
							break;
						case "を":
							src = r;
							dest = pp.Expression;
							break;
						default:
							break;
					}
					break;
				}

				if (ph is 複文句)
				{
					src = ph as 複文句;
					dest = r;
					break;
				}
				if (ph is ProcedureCallExpression)
				{
					src = ph as ProcedureCallExpression;
					dest = r;
					break;
				}
				if (ph is CreateObjectExpression)
				{
					src = ph as CreateObjectExpression;
					dest = r;
					break;
				}
			}

			return this.BuildProcessAndAssign(s, t, src, dest);
		}

		private IStatement ParseSingleProcessStatement(PhraseStack q, IPhrase r, PhraseCollection s, IVariableTable t)
		{
			IPhrase ai = null;
			IPhrase bi = null;

			// Only the first complement is inspected; unless it uses を, both stay null and
			// BuildProcessAndAssign reports a missing target.
			while (q.Count > 0)
			{
				var ph = q.Pop();
				if (ph is 実補語句)
				{
					var pp = ph as 実補語句;

					if (pp.Particle.Text != "を") {
						break;
					}

					ai = r;
					bi = pp.Expression;
					break;
				}
			}

			return this.BuildProcessAndAssign(s, t, ai, bi);
		}

		private IStatement BuildProcessAndAssign(PhraseCollection q, IVariableTable r, IPhrase s, IPhrase t)
		{
			// A null target means no receiver was found, so the whole phrase collection becomes a
			// PE-15 error.
			if (t == null)
			{
				// 受け手が存在しない、エラー
				return this.CreateParseError("PE-15", ParseErrorPhrase.StatementError, r, q.ToArray());
			}

			t = PPhrase.GetActual(t);

			PVariable vds;

			if (t is IVariableToken)
			{
				vds = (t as IVariableToken).Variable;
			}
			else if (t is IUnknownToken || t is 種類メンバ名字句 || t is メンバ名字句 || t is 名詞手順名字句)
			{
				// 新しい変数を作る
				var s0 = t;
				vds = this.ResolveVariableTarget(t, null, false, out t, r);
				if (vds != null)
				{
					t = new 変数字句(vds, t.Range);
					q.ReplacePhrase(s0, t);
				}
			}
			else
			{
				vds = null;
			}

			if (s != null)
			{
				// The value's type seeds the variable's type before the compatibility check below
				// runs.
				this.ApplyInitialValueType(vds, s);
			}

			if (t is IItReferedPhrase)
			{
				this.MarkPhraseReferred(r, t as IItReferedPhrase);
			}

			if (vds != null)
			{
				this.CheckVariableAssignment(vds, s, r);
			}

			var prcAssignStmt = new ProcessAndAssignStatement(t, s, q.ToArray());
			return prcAssignStmt;
		}

		private void CheckVariableAssignment(PVariable q, IPhrase r, IVariableTable s)
		{
			if (r == null)
			{
				return;
			}
			else if (q.GetTypingMode() == default)
			{
				return;
			}
			var ptypeV = r.GetPType();
			var ptypeP = q.ValueType;

			this.ReportIncompatibleAssignment(r, s, ptypeV, ptypeP);
		}

		/// <summary>
		/// 代入の型チェック
		/// </summary>
		private void CheckAssignablePhrase(IAssignablePhrase q, IPhrase r, IVariableTable s)
		{
			if (r == null)
			{
				return;
			}

			var vtk = q as IVariableToken;
			if (vtk != null)
			{
				this.CheckVariableAssignment(vtk.Variable, r, s);
				return;
			}

			// 値が型トークンならばPType型として扱う
			var srcTp = r.GetPType();
			// A type token as the value is checked as a value of type PType itself, not as the
			// type it names.
			if (r is IPTypeToken)
			{
				srcTp = PluginManager.GetProduireType(typeof(PType));
			}
			var destTp = q.GetPType();

			this.ReportIncompatibleAssignment(r, s, srcTp, destTp);
		}

		private void ReportIncompatibleAssignment(IPhrase q, IVariableTable r, PType s, PType t)
		{
			// An error is raised only if neither side is variant, the target is neither assignable
			// from nor convertible from the source, and the value is not a type token.
			if (!PType.IsVariant(t) && !PType.IsVariant(s) && !t.IsAssignable(s) && !t.CanConvertFrom(s) && !(q is IPTypeToken))
			{
				this.RaiseScriptError("PS-52", s.Name + "型を" + t.Name + "型へ代入できません。", q.Range, r);
			}
		}

		/// <summary>
		/// ライブラリ参照処理
		/// </summary>
		private IStatement ParseImportStatement(Sentence q, IVariableTable r)
		{
			// Without a を complement there is nothing to import, and the plain sentence is
			// returned.
			if (!q.TryGetPhrase("を", out IPhrase pb))
			{
				// ファイル指定なしなので返却
				return q;
			}
			// リソース参照
			if (q.ContainsFormal("素材として"))
			{
				// path and fpath are computed here, but the resource statement is built from the
				// sentence alone.
				var path = (r.CurrentFile().FullPath.Length == 0) ? "" : System.IO.Path.GetDirectoryName(r.CurrentFile().FullPath);
				var fpath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, pb.ActualText));

				return new ImportResourceStatement(q);
			}
			// システム参照
			if (q.ContainsFormal("ネット型として"))
			{
				return new ImportAssemblyStatement(q);
			}
			// モジュールを使用
			PluginReference plugin = r.CurrentFile().Plugins.GetPlugin(pb.ActualText);

			return new ImportStatement(q, plugin);
		}

		/// <summary>
		/// 返す文・抜け出す文
		/// </summary>
		private IStatement ParseReturnOrExit(Sentence q, IDeclarationScope r)
		{
			var rw = q.PVerb as 予約動詞語;

			IStatement stmt = q;
			IPhrase ch = null;
			switch (rw.VerbType)
			{
				case ReservedVerbs.返す:
					// The return value is taken from a single を complement, or else from Former;
					// with no complements the statement returns nothing. Any other shape leaves
					// the sentence unchanged.
					if (q.ComplementCount == 1 && q.TryGetPhrase(PParticle.を, out ch))
					{
						stmt = new 返す文(q, ch);
					}
					else if (q.Former != null)
					{
						ch = q.Former;
						stmt = new 返す文(q, q.Former);
					}
					else if (q.ComplementCount == 0)
					{
						// 補語を省略した場合
						stmt = new 返す文(q, null);
					}

					break;
				case ReservedVerbs.抜ける:
				case ReservedVerbs.抜け出す:
					if (q.ContainsFormal("繰り返しから") || q.ContainsFormal("繰り返しを"))
					{
						stmt = new 抜け出す文(q);
						r.EndScope(ScopeEnds.Breaked);
					}
					else
					{
						// The target name comes from the から complement, or from を when から gives an
						// empty text.
						var particle = q[PParticle.から];
						if (string.IsNullOrEmpty(particle))
						{
							particle = q[PParticle.を];
						}

						switch (particle)
						{
							case "繰り返し":
							case "繰り返せ":
								{
									stmt = new 抜け出す文(q);
									r.EndScope(ScopeEnds.Breaked);
								}
								break;
							case "手順":
								// When exiting the procedure, the return value comes from で, or
								// from を when a から or にして complement is also present.
								if (q.TryGetPhrase("で", out ch) || q.Contains("から") && q.TryGetPhrase("を", out ch) || q.Contains("にして") && q.TryGetPhrase("を", out ch))
								{
									stmt = new 返す文(q, ch);
								}
								else
								{
									// 補語を省略した場合
									stmt = new 返す文(q, null);
								}
								break;
							default:
								if (q.TryGetPhrase("で", out ch) || q.Contains("にして") && q.TryGetPhrase("を", out ch))
								{
									stmt = new 返す文(q, ch);
								}
								else if (q.ContainsFormal("手順を") || q.ContainsFormal("手順から") || q.ComplementCount == 0)
								{
									stmt = new 返す文(q, null);
								}
								else
								{
									stmt = this.CreateParseError(
										"PM-3",
										"抜け出す対象が正しくありません。" + particle,
										r,
										new IPhrase[] { q }
									);
								}

							break;
						}
					}
					break;
			}

			// Only statements that carry a value get here. A void procedure turns the statement
			// into a PM-4 error; otherwise the value's type is declared and the scope ends as
			// returned.
			if (ch != null && r != null)
			{
				IDeclarationScope sb = r;
				if (sb.CurrentProcedure().GetReturnRequestType() == Procedure.ReturnRequestType.Void)
				{
					// 戻り値のない手順なのに、戻り値を指定した
					stmt = this.CreateParseError(
						"PM-4",
						"この手順は戻り値を持たないため、結果を返すことはできません。",
						r,
						new IPhrase[] { q }
					);
				}
				else
				{
					// 返す型
					if (ch != null)
					{
						sb.DeclareType(ch.GetPType());
					}

					r.EndScope(ScopeEnds.ReturnedValue);
				}
			}

			// A new statement has taken the place of the sentence, so its call is removed from the
			// deferred dynamic calls.
			if (stmt != q)
			{
				this.UntrackDynamicCall(q.CallExpression);
			}

			return stmt;
		}

		private void DeclareField(FieldAccessTypes q, Sentence r, ParseScope s)
		{
			PType ptype = null;
			// A である complement gives the field type. With a という complement, the を phrase is used
			// as the type instead, and the という phrase is the field name.
			if (r.TryGetPhrase("である", out IPhrase reg))
			{
				ptype = this.ResolvePType(reg, s.CurrentFile());
			}
			if (r.TryGetPhrase("を", out IPhrase phrase))
			{
				IPhrase np;
				IPhrase dphrase;
				if (r.TryGetPhrase("という", out dphrase))
				{
					np = phrase;
					ptype = this.ResolvePType(np, s.CurrentFile());
				}
				else
				{
					dphrase = phrase;
					np = null;
				}
				// Field names are checked against the construct's existing fields; a duplicate is
				// reported as PD-15 and not added.
				if (!s.Construct().FieldVariables.Contains(dphrase.ActualText))
				{
					var f = new フィールド変数定義(dphrase.Text, ptype, AccessModifiers.Public, q, s.Construct());
					s.Construct().FieldVariables.Add(f);
					if (dphrase != null && reg != null && ptype == null)
					{
						// If a である type was given but could not be resolved yet, its binding is
						// queued in pendingFieldTypes, and the type token itself is queued as
						// well.
						this.pendingFieldTypes.Add(new DeferredTypeBinding(f, reg.ActualText, s));
						if (reg is IPTypeToken)
						{
							this.pendingFieldTypes.Add(new DeferredTypeBinding(reg as IPTypeToken, reg.ActualText, s));
						}
					}
				}
				else
				{
					this.ReportParseError("PD-15", "『" + dphrase.ActualText + "』は、すでに宣言されています。", s, dphrase);
				}
			}
		}

		private IStatement ParseFieldDeclaration(FieldAccessTypes q, Sentence r, ParseScope s)
		{
			if (r.TryGetPhrase("を", out IPhrase phrase))
			{
				IPhrase np;
				IPhrase dphrase;
				if (r.TryGetPhrase("という", out dphrase))
				{
					np = phrase;
				}
				else
				{
					dphrase = phrase;
					np = null;
				}
				PVariable vp;
				if (dphrase is IVariableToken)
				{
					vp = (dphrase as IVariableToken).Variable;
				}
				else
				{
					// A name that is not yet a variable is resolved with declare set to true, and
					// the sentence gets the replacement phrase.
					vp = this.ResolveVariableTarget(dphrase, np, true, out var op, s);
					r.Replace(dphrase, op);
				}
				if (vp != null)
				{
					return new DeclareFieldStatement(vp, null, r.Phrases, false);
				}
			}
			// If there is no を complement or no variable was resolved, the sentence is returned
			// unchanged.
			return r;
		}

		private bool TryParseAccessModifier(TokenCursor q, out AccessModifiers r)
		{
			var tk = q.GetToken();
			// Any modifier keyword returns true; text that matches none of the listed spellings
			// still returns true, with None.
			if (!q.IsKeyword(Keywords.修飾子))
			{
				r = AccessModifiers.None;
				return false;
			}
			switch (tk.Text)
			{
				case "公開の":
				case "パブリックな":
					r = AccessModifiers.Public;
					break;
				case "非公開の":
				case "プライベートな":
					r = AccessModifiers.Private;
					break;
				case "保護された":
				case "プロテクテッドな":
					r = AccessModifiers.Protected;
					break;
				case "内輪の":
				case "インターナルな":
					r = AccessModifiers.Internal;
					break;
				default:
					r = AccessModifiers.None;
					break;
			}
			return true;
		}

		private bool IsEqualityComparison(TokenCursor q)
		{
			return q.GetLookahead().HasToken<等価比較演算子字句>() || HasComplementStart(q);
		}

		private static bool HasComplementStart(TokenCursor q)
		{
			if (!q.GetLookahead().IsKeyword(Keywords.は助詞))
			{
				return false;
			}

			// The lookahead is cloned before MoveNext, so the token after は can be inspected
			// without moving the caller's cursor.
			var f = q.GetLookahead().Clone();
			f.MoveNext();

			// 以下のいずれか
			if (f.IsWhiteSpaceToken() || f.IsPhrase(PhraseTypes.カンマ字句) || f.HasToken<ISymbolToken>() || MatchTokenType<数値字句>(f) || MatchPhraseTypeSequence(f, PhraseTypes.真値字句) || MatchPhraseTypeSequence(f, PhraseTypes.バツ字句) || MatchPhraseTypeSequence(f, PhraseTypes.無字句))
			{
				return true;
			}
			return false;
		}

		private bool TryParseOperator(TokenCursor q, out Token r)
		{
			// An equality operator token is consumed and returned as it is.
			if (q.HasToken<等価比較演算子字句>())
			{
				r = q.GetToken();
				q.MoveNext();
				return true;
			}

			if (q.IsKeyword(Keywords.は助詞))
			{
				var nc = new PhraseCollection();
				if (this.TryParseTopicParticle(q, nc))
				{
					// A topic particle made of several tokens is merged into one は keyword token
					// holding their joined text.
					if (nc.Count == 1)
					{
						r = nc[0] as Token;
					}
					else
					{
						r = new KeywordToken(PPhrase.ConcatText(nc), Keywords.は助詞);
					}
					return true;
				}
			}

			r = null;
			return false;
		}

		/// <summary>
		/// 補語句を読み取り、句スタックに積みます。
		/// </summary>
		private bool TryParseComplement(TokenCursor q, PhraseStack r, IPhrase s, IVariableTable t)
		{
			// The method stops without consuming anything if the next item begins a new phrase or
			// ends a condition.
			if (IsPhraseStart(q.GetLookahead()) || q.GetLookahead().HasToken<条件末尾字句>())
			{
				return false;
			}

			// A following すべて keyword wraps the phrase in 反復後置句 and is consumed.
			if (q.TryKeyword(Keywords.すべて))
			{
				s = new 反復後置句(s, q.GetToken() as KeywordToken);
				q.MoveNext();
			}

			// Without a particle, only a double-quoted phrase may stand as a bare complement.
			if (!q.GetLookahead().TryToken<助詞字句>())
			{
				if (s is DoubleQuotedPhrase)
				{
					r.Push(s);
					return true;
				}
				return false;
			}

			if (s is IPrototypeExpression)
			{
				// Prototype expressions are turned into procedure calls before they are bound to a
				// particle.
				this.BuildProcedureCall(s as IPrototypeExpression, t);
			}

			PhraseCollection nc;
			// When whitespace comes before the particle, the phrase, the trivia and the particle
			// token are kept together so that the source text can be rebuilt.
			if (q.IsWhiteSpaceToken())
			{
				nc = this.CreatePhraseCollection(new IPhrase[]
				{
					s
				});
				this.TryCollectTrivia(q, nc);
				q.TryToken<助詞字句>();
				nc.Add(q.GetToken());
			}
			else
			{
				nc = null;
			}

			var trpp = q.GetToken() as 助詞字句;
			if (trpp == null)
			{
				return false;
			}

			// A counter-unit particle followed by a main particle is merged into one 助詞字句, and
			// both tokens are consumed.
			if (trpp is 単位数詞字句)
			{
				q.MoveNext();
				if (q.TryToken<主要助詞字句>())
				{
					trpp = new 助詞字句(new IPhrase[]
					{
						trpp,
						q.GetToken()
					});
					q.MoveNext();
				}
			}
			else
			{
				q.MoveNext();
			}

			if (nc != null)
			{
				r.Push(new 実補語句(nc.ToArray(), s, trpp));
			}
			else
			{
				r.Push(new 実補語句(s, trpp));
			}
			return true;
		}

		private void PushPhrase(PhraseStack q, IPhrase r, IVariableTable s)
		{
			if (r is IUnknownToken)
			{
				// An unknown word that names a known variable is pushed as a variable token.
				if (this.TryFindVariable(s, r.ActualText, out var vp))
				{
					q.Push(new 変数字句(vp, r.Range));
					return;
				}

				// Otherwise every phrase on the stack, plus this word, is folded into one PM-5
				// error, so afterwards the stack holds only that error.
				var ph = q.PopAll();
				ph.Add(r);

				q.Push((IPhrase)this.CreateParseError(
					"PM-5",
					r.ActualText + "という動詞はありません。",
					s,
					ph.ToArray()
				));
			}
			else
			{
				q.Push(r);
			}
		}
	}
}
