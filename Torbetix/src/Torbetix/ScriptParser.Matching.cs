/*
 * Provides the script parser's lookahead predicates, error placeholders and type-name resolution.
 * Most Match helpers clone the cursor to peek at the next token and test whether an argument,
 * statement or condition ends there. The Consume variants copy the matched position back into the
 * caller's cursor only on success; the others leave it where it was. Error placeholders gather
 * tokens up to a line or sentence end and report through RaiseScriptError. A report is skipped
 * when the scope is fixed or the tokens already hold a parse error. Type names are resolved with
 * array and .NET suffixes, and unresolved ones are queued in pendingFieldTypes when that list
 * exists.
 */
using Parsing;
using App.Invocation;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;
using System.Text;

namespace Torbetix
{
	public sealed partial class ScriptParser
	{
		/// <summary>
		/// 構文解析エラーを受け取るハンドラを登録・解除します。
		/// </summary>
		public event ScriptErrorHandler ScriptError
		{
			// Handlers are stored in errorHandler, which RaiseScriptError invokes.
			add { errorHandler += value; }
			remove { errorHandler -= value; }
		}

		/// <summary>
		/// 現在のトークンが文末の区切りであるかを判定します。
		/// </summary>
		private static bool IsTerminatorPhrase(TokenCursor q)
		{
			// At end of input nothing counts as a terminator.
			if (q.IsEnd())
			{
				return false;
			}
			return
				q.IsSymbolKind(ParseStage.Finish) ||
				q.IsSymbolKind(ParseStage.Pending) ||
				q.IsSymbolKind(ParseStage.Close) ||
				q.GetToken().Text == "になるまで" ||
				q.GetToken().Text == "限り" ||
				q.HasToken<ICompareOperator>() ||
				q.HasToken<接続詞字句>() ||
				IsBetweenPhrase(q) ||
				IsUntilPhrase(q);
		}

		/// <summary>
		/// 連体詞の後に「間」が続いているかを判定します。
		/// </summary>
		private static bool IsBetweenPhrase(TokenCursor q)
		{
			if (q.HasToken<連体詞の字句>())
			{
				// The clone lets the method peek at the following token without moving the
				// caller's cursor.
				var lookahead = q.Clone();
				lookahead.MoveNext();
				if (lookahead.TryMatchText("間"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定したトークンが条件の「になるまで」、「限り」であるかを判定します。
		/// </summary>
		private static bool IsUntilPhrase(TokenCursor q)
		{
			if (q.TryMatchText("になるまで") ||
				q.TryMatchText("限り"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// カーソル位置にメンバ名、設定項目名、「物」、「結果」が現れるかを判定します。
		/// </summary>
		private bool IsMemberOrSettingPhrase(TokenCursor q)
		{
			var lookahead = q.Clone();
			// A token 時 that ends an argument or statement rules out a member phrase.
			// MatchAndConsumeInterface advances lookahead onto a matched name, while
			// MatchWordFollowed leaves it in place.
			if (!MatchWordFollowed(lookahead, "時"))
			{
				if (MatchAndConsumeInterface<メンバ名字句>(lookahead) ||
					MatchAndConsumeInterface<設定項目名字句>(lookahead) ||
					MatchWordFollowed(lookahead, "物") ||
					MatchWordFollowed(lookahead, "結果"))
				{
					// The caller's cursor is advanced only when the method returns true.
					var saved = lookahead.Clone();
					if (!lookahead.MoveNext())
					{
						q.CopyFrom(saved);
						return true;
					}
					// A name followed by とする or にする is rejected, leaving q unchanged. A name
					// followed by any other token, or by nothing, is accepted.
					if (!lookahead.IsKeyword(Keywords.とする) && !lookahead.IsKeyword(Keywords.にする))
					{
						q.CopyFrom(saved);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 指定したキーワードの後で文が終わっているかを判定します。
		/// </summary>
		private static bool MatchKeywordSequence(TokenCursor q, Keywords keyword)
		{
			var matched = q.IsKeyword(keyword);
			if (!matched)
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				// A keyword that is the last token counts as ending the statement.
				return matched;
			}
			matched = IsStatementEnd(lookahead.GetLookahead());
			return matched;
		}

		/// <summary>
		/// 指定した字句の種類の後で文が終わっているかを判定します。
		/// </summary>
		private static bool MatchPhraseTypeSequence(TokenCursor q, PhraseTypes r)
		{
			var s = q.IsPhrase(r);
			if (!s)
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				return s;
			}
			s = IsStatementEnd(lookahead.GetLookahead());
			return s;
		}

		private static bool MatchTokenType<TToken>(TokenCursor q) where TToken : Token
		{
			var matched = q.GetToken() is TToken;
			if (!matched)
			{
				return false;
			}
			TokenCursor b = q.Clone();
			if (!b.MoveNext())
			{
				return matched;
			}
			matched = IsStatementEnd(b.GetLookahead());
			return matched;
		}

		/// <summary>
		/// 指定したトークンの後で文が終わっていれば、そのトークンまで読み進めます。
		/// </summary>
		private bool MatchTokenAndConsume<TToken>(TokenCursor q) where TToken : Token
		{
			// TakeToken gives a cursor at the token, or null when the current token is not TToken.
			var saved = q.TakeToken<TToken>();
			if (saved == null)
			{
				return false;
			}
			TokenCursor lookahead = saved.Clone();
			if (!lookahead.MoveNext())
			{
				q.CopyFrom(saved);
				return true;
			}
			var s = IsStatementEnd(lookahead.GetLookahead());
			if (s)
			{
				// The cursor moves to the token when it is last or the statement ends after it.
				q.CopyFrom(saved);
			}
			return s;
		}

		private bool MatchTokenLookahead<TToken>(TokenCursor q) where TToken : Token
		{
			// Returns true when the next token is TToken and either nothing follows it or the
			// statement ends after it.
			if (!q.PeekToken<TToken>())
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				return true;
			}
			var s = IsStatementEnd(lookahead.GetLookahead());
			if (s)
			{
				q.CopyFrom(q);
			}
			return s;
		}

		/// <summary>
		/// 指定した字句の種類の後に引数、文末、条件の区切りが続いているかを判定します。
		/// </summary>
		private bool MatchPhraseTypeFollowed(TokenCursor q, PhraseTypes r)
		{
			if (!q.IsPhrase(r))
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				return true;
			}
			// These Followed variants accept an argument, statement or condition end after the
			// token. That is broader than the Sequence variants, which require a statement end.
			return IsArgumentEnd(lookahead) || IsStatementEnd(lookahead) || IsConditionEnd(lookahead);
		}

		/// <summary>
		/// 指定したキーワードの後に引数、文末、条件の区切りが続いているかを判定します。
		/// </summary>
		private bool MatchKeywordFollowed(TokenCursor q, Keywords r)
		{
			if (!q.IsKeyword(r))
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				return true;
			}
			return IsArgumentEnd(lookahead) || IsStatementEnd(lookahead) || IsConditionEnd(lookahead);
		}

		/// <summary>
		/// 指定した種類のトークンの後に引数、文末、条件の区切りが続いているかを判定します。
		/// </summary>
		private bool MatchTokenInterface<TToken>(TokenCursor q) where TToken : IToken
		{
			if (!q.HasToken<TToken>())
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				return true;
			}
			return IsArgumentEnd(lookahead) || IsStatementEnd(lookahead) || IsConditionEnd(lookahead);
		}

		/// <summary>
		/// 続くトークンが指定した文字列を構成し、その後で文が終わっているかを判定します。
		/// </summary>
		private bool MatchWordSequence(TokenCursor q, string s)
		{
			if (q.IsEnd())
			{
				return false;
			}
			// lookahead starts as q itself and is cloned just before the first MoveNext, so q is
			// never moved.
			TokenCursor lookahead = q;
			bool matched = false;
			for (int n = 0; n < s.Length;)
			{
				string tokenText = lookahead.GetToken().Text;
				// Compares the part of s from offset n with the whole token text. For s "ABC"
				// split into tokens "A" and "BC", n goes 0, 1, 3 and the loop ends.
				matched = String.Compare(s, n, tokenText, 0, tokenText.Length) == 0;
				if (!matched)
				{
					break;
				}
				n += tokenText.Length;
				if (lookahead == q)
				{
					lookahead = q.Clone();
				}
				if (!lookahead.MoveNext())
				{
					break;
				}
			}
			// An empty s, a differing token, or running out of tokens gives false.
			if (!matched || lookahead.IsEnd())
			{
				return false;
			}
			matched = IsStatementEnd(lookahead.GetLookahead());
			return matched;
		}

		/// <summary>
		/// 指定した文字列のトークンの後に引数または文末の区切りが続いているかを判定します。
		/// </summary>
		private bool MatchWordFollowed(TokenCursor q, string s)
		{
			if (q.IsEnd())
			{
				return false;
			}
			// The token must equal s exactly, unlike MatchWordSequence, which may span several
			// tokens.
			if (q.GetToken().Text != s)
			{
				return false;
			}
			TokenCursor lookahead = q.Clone();
			if (!lookahead.MoveNext())
			{
				return true;
			}
			// Only an argument or statement end is accepted here, not a condition end.
			return IsArgumentEnd(lookahead) || IsStatementEnd(lookahead);
		}

		/// <summary>
		/// 指定した種類のトークンの後に区切りが続いていれば、そのトークンまで読み進めます。
		/// </summary>
		private bool MatchAndConsumeInterface<TToken>(TokenCursor q) where TToken : IToken
		{
			TokenCursor r = q.TakeToken<TToken>();
			if (r == null)
			{
				return false;
			}
			TokenCursor lookahead = r.Clone();
			if (!lookahead.MoveNext())
			{
				q.CopyFrom(r);
				return true;
			}
			var matched = IsArgumentEnd(lookahead) || IsStatementEnd(lookahead) || IsConditionEnd(lookahead);
			if (matched)
			{
				q.CopyFrom(r);
			}
			return matched;
		}

		/// <summary>
		/// キーワードの後に区切りが続いているかを判定します。
		/// </summary>
		private bool MatchKeywordThenNext(TokenCursor q, Keywords r)
		{
			TokenCursor s = q.Clone();
			if (!q.TryKeyword(r))
			{
				return false;
			}
			// lookahead starts from s, the position saved before TryKeyword, and on success q is
			// set back to s.
			TokenCursor lookahead = s.Clone();
			if (!lookahead.MoveNext())
			{
				q.CopyFrom(s);
				return true;
			}
			var matched = IsArgumentEnd(lookahead) || IsStatementEnd(lookahead) || IsConditionEnd(lookahead);
			if (matched)
			{
				q.CopyFrom(s);
			}
			return matched;
		}

		/// <summary>
		/// 文のエラー状態を表すプレースホルダを生成します。
		/// </summary>
		private IStatement ReadErrorStatement(TokenCursor q, string s, string reason, IVariableTable scope)
		{
			// Set when the collected tokens already include a parse error, so the same problem is
			// not reported twice.
			bool sÆrr = false;
			var sPhraseCollection = new PhraseCollection();
			while (!q.IsEnd())
			{
				// Collection stops at a newline or separator, leaving q on that token.
				if (q.IsNewLineToken() || this.IsSeparator(q))
				{
					break;
				}
				if (q.GetToken().PhraseType == PhraseTypes.ParseError)
				{
					sÆrr = true;
				}
				sPhraseCollection.Add((IPhrase)q.GetToken());
				q.MoveNext();
			}
			var sParseError = new ParseErrorPhrase(s, reason, sPhraseCollection.ToArray());
			if (!sÆrr)
			{
				// In a fixed scope the placeholder is still built, but no error is raised.
				if (!scope.IsFixed())
				{
					this.RaiseScriptError(s, reason, sParseError.Range, scope);
				}
			}
			return sParseError;
		}

		/// <summary>
		/// 引数のエラー状態を表すプレースホルダを生成します。
		/// </summary>
		private ParseErrorPhrase ReadErrorPhrase(TokenCursor q, TokenCursor r, IVariableTable scope, string sT, string reason)
		{
			// Collection restarts from r and stops at a newline or sentence end, a different stop
			// test from ReadErrorStatement.
			q.CopyFrom(r);
			var sPhraseCollection = new PhraseCollection();
			while (!q.IsEnd())
			{
				if (q.IsNewLineToken() || this.IsSentenceEnd(q))
				{
					break;
				}
				sPhraseCollection.Add((IPhrase)q.GetToken());
				q.MoveNext();
			}
			return this.CreateParseError(sT, reason, scope, sPhraseCollection.ToArray());
		}

		/// <summary>
		/// 型名からネット型、配列型を考慮した型情報を取得します。
		/// </summary>
		private IPTypeToken ResolveTypeToken(IdentName q, IVariableTable r)
		{
			if (q == null)
			{
				return null;
			}
			var s = q.Name;
			var t = q.Range;
			if (s.EndsWith("のネット型"))
			{
				// "のネット型" is 5 characters, so "Xのネット型" looks up "X" through the plugins. An
				// unresolved name gives a token with a null type and is not deferred.
				var v = s.Substring(0, s.Length - 5).Trim();
				var v2 = r.Plugins().ResolveType(v);
				PType pt;
				if (v2 != null)
				{
					pt = PTypeManaged.GetInstance(v2);
				}
				else
				{
					pt = null;
				}
				return new 種類字句(q.Text, t, pt);
			}
			string 確定が必要な型;
			PType pt2;
			if (s.EndsWith("の配列"))
			{
				var v1 = s.Substring(0, s.Length - 3).Trim();
				var v2 = this.ResolveTypeName(v1, r.CurrentFile());
				pt2 = PTypeArray.Create(v2, PTypeArray.ArrayKind.Flex);
				// An unresolved element type is queued for later binding only while
				// pendingFieldTypes exists.
				if (pendingFieldTypes != null && v2 == null)
				{
					確定が必要な型 = v1;
				}
				else
				{
					確定が必要な型 = null;
				}
			}
			else if (s.EndsWith("の固定配列") || s.EndsWith("の固定長配列"))
			{
				// The two suffixes differ in length: "の固定長配列" is 6 characters and "の固定配列" is 5.
				var v1 = s.EndsWith("の固定長配列") ? s.Substring(0, s.Length - 6).Trim() : s.Substring(0, s.Length - 5).Trim();
				var v2 = this.ResolveTypeName(v1, r.CurrentFile());
				pt2 = PTypeArray.Create(v2, PTypeArray.ArrayKind.Fixed);
				if (pendingFieldTypes != null && v2 == null)
				{
					確定が必要な型 = v1;
				}
				else
				{
					確定が必要な型 = null;
				}
			}
			else
			{
				pt2 = this.ResolveTypeName(s, r.CurrentFile());
				// A plain name is deferred when it resolves to a variant type rather than to null.
				if (pendingFieldTypes != null && PType.IsVariant(pt2))
				{
					確定が必要な型 = s;
				}
				else
				{
					確定が必要な型 = null;
				}
			}
			var sVariantOrNativeType = new 種類字句(q.Text, t, pt2);
			if (確定が必要な型 != null)
			{
				// The token itself is stored as the IPendingType together with the name and the
				// scope.
				pendingFieldTypes.Add(new DeferredTypeBinding(sVariantOrNativeType, 確定が必要な型, r));
			}
			return sVariantOrNativeType;
		}

		/// <summary>
		/// 字句からProduire型を取得します。
		/// </summary>
		private PType ResolvePType(IPhrase q, ProduireFile r)
		{
			// The word 変数 means no declared type, so null is returned.
			if (q == null || q.ActualText == "変数")
			{
				return null;
			}
			if (q is IPTypeToken 型指標)
			{
				return (型指標 as IPTypeToken).ProduireType;
			}
			return this.ResolveTypeName(q.ActualText, r);
		}

		/// <summary>
		/// 型名の文字列からProduire型を取得します。
		/// </summary>
		private PType ResolveTypeName(string q, ProduireFile r)
		{
			if (q == null)
			{
				return null;
			}
			PType aType;
			// Constructs in the file shadow referenced types of the same name.
			if (!r.Constructs.TryGetValue(q, out aType))
			{
				return r.References.GetProduireType(q);
			}
			return aType;
		}

		/// <summary>
		/// 字句のエラー状態を表すプレースホルダを生成します。
		/// </summary>
		private ParseErrorPhrase CreateParseError(string id, string s, IVariableTable scope, params IPhrase[] phrases)
		{
			// A single existing error phrase is returned as is, with no new wrapper and no report.
			if (phrases.Length == 1 && phrases[0] is ParseErrorPhrase)
			{
				return phrases[0] as ParseErrorPhrase;
			}
			var sParseError = new ParseErrorPhrase(id, s, phrases);
			if (!scope.IsFixed())
			{
				bool sTÆrr = false;
				for (int n = 0; n < phrases.Length; n++)
				{
					if (phrases[n].PhraseType == PhraseTypes.ParseError)
					{
						sTÆrr = true;
						break;
					}
				}
				if (!sTÆrr)
				{
					this.RaiseScriptError(id, s, sParseError.Range, scope);
				}
			}
			return sParseError;
		}

		/// <summary>
		/// 文の範囲に対して構文解析エラーを通知します。
		/// </summary>
		private bool ReportParseError(string id, string s, IVariableTable scope, IStatement statement)
		{
			return this.RaiseScriptError(id, s, statement.Range, scope);
		}

		/// <summary>
		/// 指定した範囲に対して構文解析エラーを通知します。
		/// </summary>
		private bool RaiseScriptError(string id, string s, CodeRange range, IVariableTable scope)
		{
			// With no handler the result is true; otherwise the handler's return value is passed
			// back.
			if (errorHandler != null)
			{
				var sBreakPoint = new BreakPoint(scope, range);
				var message = new StringBuilder(s);
				if (!String.IsNullOrEmpty(id))
				{
					// A non-empty id is prefixed as "id:". Line ends are then normalised, so
					// "a\r\nb" becomes "a\nb" and then "a\r\nb".
					message.Insert(0, id + ":");
				}
				message.Replace("\r", "").Replace("\n", "\r\n");
				return errorHandler(id, message.ToString(), sBreakPoint);
			}
			return true;
		}

		/// <summary>
		/// 解析を行いプログラムファイルを取得します。
		/// </summary>
		public ProduireFile ParseFrom(string fullPath)
		{
			TypeModel.PluginManager pm = new TypeModel.PluginManager();
			// Plugins are searched in the script's directory and in libs under the startup path.
			pm.AddPluginPath(FileUtils.OnlyDirectory(fullPath));
			pm.AddPluginPath(System.IO.Path.Combine(TypeModel.PluginManager.StartupPath, "libs"));
			var source = global::Parsing.ParseSource.Open(fullPath);
			if (source == null)
			{
				return null;
			}
			if (this.ParseSource(source, pm))
			{
				return source.SourceFile;
			}
			return null;
		}

		/// <summary>
		/// 解析を行いプログラムファイルを取得します。
		/// </summary>
		public ProduireFile ParseFrom(string fullPath, PluginManager pluginManager)
		{
			var sFileParser = global::Parsing.ParseSource.Open(fullPath);
			if (this.ParseSource(sFileParser, pluginManager))
			{
				return sFileParser.SourceFile;
			}
			return null;
		}

		private bool TryFindVariable(IVariableTable table, string name, out PVariable rv)
		{
			if (table.TryGetVariable3(name, out rv))
			{
				return true;
			}

			//参照名前空間の変数を探す
			foreach (var sItem in table.CurrentFile().References.Namespaces.Values)
			{
				if (sItem is ProduireFile)
				{
					var sFile = sItem as ProduireFile;
					// The comparison is by reference and skips the current file, which the table
					// lookup has already covered.
					if ((object)sFile != (object)table.CurrentFile())
					{
						if (sFile.Global.TryGetVariable(name, out rv))
						{
							return true;
						}
					}
				}
			}
			rv = null;
			return false;
		}

		private TypeKindFactory GetTypeWrapper(PType pt)
		{
			TypeKindFactory r;
			// One factory is cached per type and reused on later calls.
			if (!typeMap.TryGetValue(pt, out r))
			{
				r = new TypeKindFactory(pt);
				typeMap[pt] = r;
			}
			return r;
		}

		private SettingItemFactory GetPropertyWrapper(IPPropertyInfo pi)
		{
			SettingItemFactory r;
			if (!propertyMap.TryGetValue(pi, out r))
			{
				r = new SettingItemFactory(pi);
				propertyMap[pi] = r;
			}
			return r;
		}

		/// <summary>
		/// スタックの先頭から連続した空白を取り出し、最初に現れた空白でない字句を取り出して返します。
		/// </summary>
		private IPhrase TakeLeadingPhrase(PhraseStack q, PhraseCollection r)
		{
			// Whitespace popped from the stack is inserted at the front of r. Popping space1,
			// space2 and then word X leaves r as X, space2, space1. An empty or all-whitespace
			// stack returns null.
			IPhrase s = null;
			while (q.Count > 0)
			{
				if (!PPhrase.IsWhiteSpace(q.Peek()))
				{
					s = q.PopLastWord();
					r.Insert(0, s);
					break;
				}
				else
				{
					r.Insert(0, q.Pop());
				}
			}
			return s;
		}

		/// <summary>
		/// Records a type name that could not be resolved yet, with the token awaiting it and the
		/// scope to resolve it in.
		/// </summary>
		private struct DeferredTypeBinding
		{
			internal string TypeName;
			internal IPendingType pendingType;
			internal IVariableTable context;

			public DeferredTypeBinding(IPendingType pendingType, string typeName, IVariableTable context)
			{
				this.TypeName = typeName;
				this.pendingType = pendingType;
				this.context = context;
			}
		}

		/// <summary>
		/// 解析の終わりまで解決を待つ項目の目印です。
		/// </summary>
		internal interface IDeferredItem
		{
		}

		/// <summary>
		/// Records an unknown token with the scope it appeared in.
		/// </summary>
		internal struct DeferredUnknownItem : IDeferredItem
		{
			internal IUnknownToken Token;
			internal IVariableTable context;

			public DeferredUnknownItem(IUnknownToken token, IVariableTable context)
			{
				this.Token = token;
				this.context = context;
			}

			public override string ToString()
			{
				return string.Format("{0}({1})", this.Token.Text, this.GetType().Name);
			}
		}

		/// <summary>
		/// Records a dynamic call with the scope it appeared in.
		/// </summary>
		private struct DynamicCallEntry : IDeferredItem
		{
			internal readonly DynamicCallExpression Call;
			internal readonly IVariableTable context;

			public DynamicCallEntry(DynamicCallExpression call, IVariableTable context)
			{
				this.Call = call;
				this.context = context;
			}
		}

		/// <summary>
		/// Shared signature for phrase readers, which return the phrase through an out parameter
		/// and take the stack, the scope and three flags.
		/// </summary>
		private delegate bool PhraseParseFunc(TokenCursor cursor, out IPhrase phrase, PhraseStack stack, IVariableTable scope, bool option1, bool option2, bool option3);
	}
}
