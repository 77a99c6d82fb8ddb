/*
 * Parses the expression layer of a script as a recursive descent in which each precedence level
 * parses its operands with the next tighter level, then folds any following operators of its own
 * level into left-nested phrases through ParseBinaryChain. From loosest to tightest the levels are
 * range (～), shift, additive and ampersand, multiplicative, power, unary and postfix (! and an
 * undirected arrow cast). Below them the primary chain handles の access, bracketed arguments, #
 * indexers and すべて suffixes on top of ParseOperand. Every level shares one TokenCursor, a
 * PhraseStack of pending complements and the IVariableTable, and ProdelRevision decides which
 * operators each level accepts. Receiver-colon procedure calls are resolved through
 * ProcedureCallExpression.CreateCall, then passed to RegisterArrayReturnVerbs and
 * TrackDynamicCall.
 */
using Torbetix.Ast;
using Torbetix.TypeModel;
using Parsing;
using App.Invocation;
using Fragments;

namespace Torbetix
{
    public sealed partial class ScriptParser
    {
        /// <summary>
        /// First gathers, across every overload of the dynamic call, each particle whose complement
        /// definition has a managed type assignable to PVariableName. Then, for each such particle
        /// whose phrase in the call is a literal and not already a variable token, it resolves a
        /// variable target. The literal is swapped for the returned replacement in the base
        /// sentence, and an unknown token is also bound to that variable. A particle shared by
        /// several overloads is processed once.
        /// </summary>
        private void BindVariableComplements(Torbetix.Ast.DynamicCallExpression call, IVariableTable table)
        {
            // Used as a set: the value is always true and only the keys are read by the second
            // loop.
            var particles = new System.Collections.Generic.Dictionary<IPParticle, bool>();
            foreach (Torbetix.TypeModel.手順定義 overload in call.Overloads)
            {
                foreach (Torbetix.TypeModel.IComplement complement in overload.Complements)
                {
                    if (complement is Torbetix.TypeModel.実補語定義 definition)
                    {
                        if (typeof(PVariableName).IsAssignableFrom(definition.ManagedValueType) && !particles.ContainsKey(definition.Particle))
                        {
                            particles[definition.Particle] = true;
                        }
                    }
                }
            }
            foreach (var entry in particles)
            {
                // call.Expression must implement IComplementOwner, because the explicit cast
                // throws InvalidCastException otherwise. Particles the call never filled are
                // skipped by TryGetPhrase.
                if (((Torbetix.TypeModel.IComplementOwner)call.Expression).TryGetPhrase(entry.Key, out IPhrase phrase) && phrase is Torbetix.Ast.ILiteralPhrase && !(phrase is Torbetix.Ast.IVariableToken))
                {
                    Torbetix.Ast.PVariable variable = ResolveVariableTarget(phrase, null, false, out IPhrase? replacement, table);
                    // ResolveVariableTarget hands back the replacement phrase together with the
                    // variable, and only a non-null variable triggers the rewrite.
                    if (variable is not null)
                    {
                        Torbetix.Ast.Sentence? baseSentence = call.Expression.BaseSentence;
                        // Without a base sentence the source phrase stays in place, but an unknown
                        // token is still bound to the variable below.
                        if (baseSentence is not null)
                        {
                            baseSentence.Replace(phrase, replacement);
                        }
                        if (phrase is Torbetix.Ast.IUnknownToken unknown)
                        {
                            unknown.SetActualVariable(variable);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Looks at the token under the cursor as a possible member name of the phrase's type. It
        /// prefers the PropertyInfo carried by a property-name token and falls back to a lookup by
        /// the token's ActualText. On a match, or when the token text is 物 or 結果, it wraps the
        /// phrase in 過去後置アクセス句 and consumes the token. Otherwise both the cursor and the phrase are
        /// left unchanged.
        /// </summary>
        private IPhrase WrapPastAccessPhrase(TokenCursor cursor, IPhrase phrase)
        {
            Torbetix.Ast.Token token = cursor.GetToken();
            Torbetix.TypeModel.PType? type = phrase.GetPType();
            Torbetix.TypeModel.IPPropertyInfo? property = null;
            if (type is not null)
            {
                if (cursor.GetToken() is Torbetix.Ast.設定項目名字句 propertyName)
                {
                    property = propertyName.PropertyInfo;
                    // A property declared on a type that the phrase's type does not inherit is
                    // discarded, so that the lookup by name below gets its chance.
                    if (!type.IsInherit(property.DeclaringType))
                    {
                        property = null;
                    }
                }
                if (property is null)
                {
                    type.TryGetPropertyInfo(token.ActualText, out property);
                }
            }
            // 物 and 結果 are accepted even when the phrase has no type or the type has no property
            // of that name.
            if (property is not null || token.Text == "物" || token.Text == "結果")
            {
                phrase = new Torbetix.Ast.過去後置アクセス句(phrase, token);
                cursor.MoveNext();
            }
            return phrase;
        }
        /// <summary>
        /// Unwraps at most one 複文句 and then at most one ProcedureCallExpression, in that order, to
        /// reach a Sentence and set its use-return-value flag. Any other phrase kind is silently
        /// left untouched.
        /// </summary>
        private void ApplyFlagToSentence(IPhrase phrase, bool useReturnValue)
        {
            if (phrase is Torbetix.Ast.複文句)
            {
                phrase = (phrase as Torbetix.Ast.複文句).Expression;
            }
            if (phrase is Torbetix.Ast.ProcedureCallExpression)
            {
                phrase = (phrase as Torbetix.Ast.ProcedureCallExpression).Expression;
            }
            if (phrase is Torbetix.Ast.Sentence sentence)
            {
                sentence.SetUseReturnValue(useReturnValue);
            }
        }
        /// <summary>
        /// Walks the stack's phrases and counts those the verb accepts. An unaccepted 実補語句 only
        /// ends the scan, while an unaccepted form complement, quoted phrase or ordinal makes the
        /// match fail. A 複文句 counts once and ends the scan, and other phrase kinds are passed over.
        /// For example, an accepted 実補語句 followed by a 序数詞句 whose measure word the verb lacks gives
        /// matchedCount 1 and returns false.
        /// </summary>
        private bool MatchVerbComplements(PhraseStack stack, Torbetix.TypeModel.動詞語 verb, IVariableTable table, out int matchedCount)
        {
            var phrases = stack.ToArray();
            bool matched = true;
            matchedCount = 0;
            for (int index = 0; index < phrases.Length; index++)
            {
                IPhrase phrase = phrases[index];
                if (phrase is Torbetix.Ast.実補語句 complement)
                {
                    // A ToParticleToken complement the verb does not name is still counted, but
                    // only once at least one earlier phrase has matched, so it cannot start a
                    // match.
                    if (!verb.ContainsParticle(complement.Particle.Text) && !verb.HasFormComplement(complement.Text) && ((matchedCount <= 0 || !(complement.Particle is ToParticleToken))))
                    {
                        break;
                    }
                    matchedCount++;
                }
                else if (phrase is Torbetix.Ast.形式補語字句 formComplement)
                {
                    if (!verb.HasFormComplement(formComplement.Text))
                    {
                        matched = false;
                        break;
                    }
                    matchedCount++;
                }
                else if (phrase is Torbetix.Ast.DoubleQuotedPhrase quoted)
                {
                    if (!(quoted.ActualPhrase is Torbetix.Ast.動詞字句) && !verb.HasFormComplement(quoted.ActualText))
                    {
                        matched = false;
                        break;
                    }
                    matchedCount++;
                }
                else if (phrase is Torbetix.Ast.序数詞句 ordinal)
                {
                    if (!verb.ContainsParticle(ordinal.MeasureWord))
                    {
                        matched = false;
                        break;
                    }
                    matchedCount++;
                }
                else if (phrase is Torbetix.Ast.複文句)
                {
                    // A compound sentence phrase closes the complement list, and the phrases after
                    // it are never examined.
                    matchedCount++;
                    break;
                }
                else if (phrase is Torbetix.Ast.WhileSuffixPhrase && verb.IsReservedVerb(ReservedVerbs.繰り返す))
                {
                    matchedCount++;
                }
            }
            // A 名詞手順語 needs at least one matched complement, so an empty match is rejected even
            // when matched is still true.
            if (verb is Torbetix.TypeModel.名詞手順語 && matchedCount == 0)
            {
                return false;
            }
            return matched;
        }
        /// <summary>
        /// Parses the receiver-colon call form. It returns false only when the stack holds no
        /// leading receiver, and in every other case result carries a phrase, which may be an error
        /// phrase. After the colon, the remainder of the statement is parsed on a fresh stack and
        /// classified into a prototype. That prototype is then wrapped in a レシーバ呼出句 and resolved
        /// with CreateCall.
        /// </summary>
        private bool ParseProcedureCall(TokenCursor cursor, PhraseStack stack, out IPhrase result, bool allowCall, IVariableTable table)
        {
            Torbetix.Ast.PhraseCollection phrases = NewPhraseCollection();
            IPhrase? receiver = TakeLeadingPhrase(stack, phrases);
            if (receiver is null)
            {
                result = null!;
                return false;
            }
            ColonToken colon = cursor.GetToken() as ColonToken;
            phrases.Add((IPhrase)colon);
            cursor.MoveNext();
            TryCollectTrivia(cursor, phrases);
            // A receiver and colon with nothing after them are returned as a single combined
            // phrase without any call.
            if (IsStatementEnd(cursor))
            {
                result = phrases.GetSinglePhrase();
                return true;
            }
            PhraseStack innerStack = NewPhraseStack();
            IPhrase? callPhrase;
            // Phrases left on the inner stack mean some complement found no verb, which is treated
            // the same as a failed parse.
            if (!ParsePhraseSequence(cursor, innerStack, out callPhrase, table, allowCall, false, false) || innerStack.Count != 0)
            {
                // The leftovers and the partial phrase go into the error phrase so that its source
                // range still covers the whole statement.
                phrases.AddRange(innerStack.PopToArray());
                if (callPhrase is not null)
                {
                    phrases.Add(callPhrase);
                }
                result = CreateParseError("PE-06", "手順呼出し文として解釈できませんでした。呼び出す手順の動詞と動詞に係る助詞が合致していません。", table, phrases.ToArray());
                return true;
            }
            Torbetix.Ast.IPrototypeExpression prototype;
            if (callPhrase is Torbetix.Ast.ProcedureCallExpression procedureCall)
            {
                prototype = procedureCall.Expression;
            }
            else if (callPhrase is Torbetix.Ast.動詞字句 verbPhrase)
            {
                // A bare verb with no complements becomes a no-argument prototype.
                prototype = new Torbetix.Ast.NoArgsPrototypePhrase(verbPhrase, table.Construct());
            }
            else if (callPhrase is Torbetix.Ast.FunctionStyleBasePhrase functionPhrase)
            {
                IPhrase functionName = functionPhrase.FunctionName;
                Torbetix.Ast.動詞字句? functionVerb;
                if (functionPhrase.FunctionName is Torbetix.Ast.動詞字句 namedVerb)
                {
                    functionVerb = namedVerb;
                }
                else
                {
                    // A function name that is not yet a verb token is looked up by its text, using
                    // the table as the procedure resolver.
                    if (((IProcedureResolver)table).TryResolveVerb(functionName.ActualText, out Torbetix.TypeModel.動詞語? verb))
                    {
                        functionVerb = new Torbetix.Ast.動詞字句(functionName, verb);
                    }
                    else
                    {
                        functionVerb = null;
                    }
                }
                if (functionVerb is not null)
                {
                    // Works on a copy of the function phrase's parts with the name replaced by the
                    // verb token, so the new FunctionCallPhrase still covers the same source
                    // tokens.
                    Torbetix.Ast.PhraseCollection functionPhrases = new Torbetix.Ast.PhraseCollection(functionPhrase.Phrases);
                    functionPhrases.ReplacePhrase(functionPhrase.FunctionName, functionVerb);
                    prototype = new Torbetix.Ast.FunctionCallPhrase(functionVerb, functionPhrase.ParameterPhrase, functionPhrases.ToArray(), table.Construct());
                }
                else
                {
                    phrases.AddRange(functionPhrase.Phrases);
                    // When no verb is found, a receiver of managed type gets a .NET-style method
                    // call and any other receiver gets the typical receiver form. Both return
                    // early without calling CreateCall.
                    if (receiver.GetPType() is Torbetix.TypeModel.PTypeManaged)
                    {
                        result = CreateDotNetClassicCall(receiver, functionPhrase.FunctionName, functionPhrase.ParameterPhrase, phrases.ToArray());
                    }
                    else
                    {
                        result = new Torbetix.Ast.TypicalReceiverFunctionStylePhrase(receiver, functionPhrase.FunctionName, functionPhrase.ParameterPhrase, phrases.ToArray());
                    }
                    return true;
                }
            }
            else if (callPhrase is Torbetix.Ast.IPrototypeExpression prototypePhrase)
            {
                prototype = prototypePhrase;
            }
            else if (callPhrase is Torbetix.Ast.SpecialStatement specialStatement)
            {
                prototype = specialStatement.Sentence;
            }
            else
            {
                // Any other phrase kind leaves the prototype null, which leads to the PE-07 error
                // below.
                prototype = null!;
            }
            if (prototype is null)
            {
                phrases.Add(callPhrase);
                IPhrase error = CreateParseError("PE-07", "手順呼出し文として解釈できませんでした。呼び出す手順の動詞と動詞に係る助詞が合致していません。", table, phrases.ToArray());
                phrases.SetSingle(error);
                result = phrases.GetSinglePhrase();
                return true;
            }
            phrases.Add((IPhrase)prototype);
            Torbetix.Ast.レシーバ呼出句 receiverCall = new Torbetix.Ast.レシーバ呼出句(receiver, prototype, phrases.ToArray(), table.Construct());
            // CreateCall may return null. In that case the unresolved レシーバ呼出句 itself becomes the
            // result, and neither registration nor tracking takes place.
            Torbetix.Ast.ProcedureCallExpression? createdCall = Torbetix.Ast.ProcedureCallExpression.CreateCall(receiverCall, (IProcedureResolver)table);
            if (createdCall is not null)
            {
                RegisterArrayReturnVerbs(createdCall.MethodInfo, table);
                receiverCall.SetCallExpression(createdCall);
                // A Sentence call phrase is also pointed at the created call, in addition to the
                // receiver call.
                if (callPhrase is Torbetix.Ast.Sentence)
                {
                    (callPhrase as Torbetix.Ast.Sentence)!.CallExpression = createdCall;
                }
                this.TrackDynamicCall(createdCall, table);
                result = createdCall;
            }
            else
            {
                result = receiverCall;
            }
            return true;
        }
        /// <summary>
        /// Builds a DotNetClassicStylePhrase and tries to preselect an overload by name and
        /// parameters. The call counts as static only when the receiver is a 静的変数式 wrapping a type
        /// token, which is the shape ParsePostfixLevel produces for a type followed by !. Selected
        /// stays null when the type has no overloads under that name.
        /// </summary>
        private IPhrase CreateDotNetClassicCall(IPhrase receiver, IPhrase functionName, IPhrase? parameter, IPhrase[] phrases)
        {
            bool isStatic = false;
            Torbetix.TypeModel.PType type;
            if (receiver is Torbetix.Ast.静的変数式 staticExpression && staticExpression.Inner is Torbetix.Ast.IPTypeToken typeToken)
            {
                type = typeToken.ProduireType;
                isStatic = true;
            }
            else
            {
                type = receiver.GetPType();
            }
            var classicCall = new Torbetix.Ast.DotNetClassicStylePhrase(receiver, functionName, parameter, phrases);
            if (type.TryGetPhraseOverloads(functionName, out Torbetix.TypeModel.手順定義[]? overloads))
            {
                // The outcome of TryGetMethodInfoSimple is not checked, so Selected receives
                // whatever it returns, including null.
                Torbetix.TypeModel.OverloadCollection.TryGetMethodInfoSimple(overloads, classicCall.Parameters, isStatic, out Torbetix.TypeModel.手順定義? selected);
                classicCall.Selected = selected;
            }
            return classicCall;
        }
        /// <summary>
        /// Wraps the call in a 反復句 when one of its complements holds a 反復後置句. Only the first such
        /// complement is used. Without one, the call is returned unchanged.
        /// </summary>
        private IPhrase WrapRepeatPhrase(Torbetix.Ast.ProcedureCallExpression call)
        {
            Torbetix.Ast.反復後置句? repeatSuffix = null;
            foreach (IPhrase phrase in call.Phrases)
            {
                if (phrase is Torbetix.Ast.実補語句 complement)
                {
                    if (complement.Expression is Torbetix.Ast.反復後置句 suffix)
                    {
                        repeatSuffix = suffix;
                        break;
                    }
                }
            }
            if (repeatSuffix is null)
            {
                return call;
            }
            return new Torbetix.Ast.反復句(call, repeatSuffix);
        }
        /// <summary>
        /// On entry, phrases holds the source of the cast and the cursor sits on the arrow. When
        /// the statement ends right after the arrow and its trivia, the arrow is only appended and
        /// no cast is built. Otherwise the target is parsed with ParseCallPhrase, and phrases is
        /// replaced by one キャスト句.
        /// </summary>
        internal void ParseCastPhrase(TokenCursor cursor, Torbetix.Ast.PhraseCollection phrases, IVariableTable table)
        {
            ArrowToken arrow = cursor.GetToken() as ArrowToken;
            cursor.MoveNext();
            TryCollectTrivia(cursor, phrases);
            if (IsStatementEnd(cursor))
            {
                phrases.Add((IPhrase)arrow);
                return;
            }
            // The source is combined from everything in phrases, including trivia collected after
            // the arrow.
            IPhrase source = Torbetix.Ast.PPhrase.SingleOrCombined(phrases);
            IPhrase? target;
            if (IsStatementEnd(cursor))
            {
                target = null;
            }
            else
            {
                ParseCallPhrase(cursor, out target, table, false);
            }
            // Clearing before adding leaves the キャスト句 as the only entry, which ParsePostfixLevel
            // then reads back with GetSinglePhrase.
            phrases.Clear();
            phrases.Add(new Torbetix.Ast.キャスト句(source, arrow, target));
        }
        /// <summary>
        /// Dispatches on the token under the cursor. Symbol-ref kind Middle goes to a quoted block
        /// and kind Fail goes to a variable declaration. Keyword tokens other than は助詞, commas and
        /// closing brackets are returned as they are and consumed. Everything else goes to
        /// ParseSuffixedPhrase.
        /// </summary>
        private bool ParseSimplePhrase(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            if (cursor.IsSymbolRefKind(ParseStage.Middle))
            {
                return this.ParseQuotedBlock(cursor, out result, table);
            }
            else if (cursor.IsSymbolRefKind(ParseStage.Fail))
            {
                return this.ParseVariableDeclarationPhrase(cursor, out result, table, false);
            }
            else if (!cursor.IsKeyword(Keywords.は助詞) && (cursor.HasToken<IKeywordToken>() || cursor.IsPhrase(PhraseTypes.カンマ字句) || cursor.HasToken<CloseBracketToken>()))
            {
                result = cursor.GetToken();
                cursor.MoveNext();
                return true;
            }
            return this.ParseSuffixedPhrase(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
        }
        /// <summary>
        /// Parses left～right on top of the shift level. Every level below repeats the same three
        /// early exits: a failed operand, the end of the statement, and a verb pending on the stack
        /// (HasPendingVerbPhrase), which must keep its complements instead of having them folded
        /// into an operator.
        /// </summary>
        private bool ParseRangeSuffixPhrase(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = this.ParseShiftPhrase(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || this.HasPendingVerbPhrase(stack, result))
            {
                return parsed;
            }
            if (cursor.GetLookahead().HasToken<TildeToken>())
            {
                IPhrase left = result;
                // Whitespace before the tilde is skipped here rather than kept as trivia.
                if (cursor.IsWhiteSpaceToken())
                {
                    SkipTrivia(cursor);
                }
                TildeToken tilde = (cursor.GetToken() as TildeToken)!;
                result = null!;
                // The right side is parsed on a fresh stack with clauses disallowed, so it cannot
                // consume the caller's pending complements.
                if (cursor.MoveNext() && this.ParseShiftPhrase(cursor, out IPhrase? right, this.NewPhraseStack(), table, allowCall, false, false))
                {
                    result = new Torbetix.Ast.範囲句(left, tilde, right);
                }
                // For input such as 1～ with nothing parseable after the tilde, the result becomes
                // a PE-31 error holding the left side and the tilde. The method still returns
                // true, because parsed reflects the left side.
                if (result is null)
                {
                    result = this.CreateParseError("PE-31", "～の右側が指定されていません。", table, new IPhrase[] { left, tilde });
                }
            }
            return parsed;
        }
        /// <summary>
        /// Folds shift operators over additive-level operands. The operators come in two forms,
        /// operator tokens and operator phrases, and the token form is tried first. Each form gets
        /// its own ParseBinaryChain pass over the same result.
        /// </summary>
        private bool ParseShiftPhrase(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = this.ParseAdditiveLevel(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || this.HasPendingVerbPhrase(stack, result))
            {
                return parsed;
            }
            TokenCursor lookahead = cursor.GetLookahead();
            if (lookahead.IsPhrase(PhraseTypes.左シフト演算子) || lookahead.IsPhrase(PhraseTypes.右シフト演算子))
            {
                this.ParseBinaryChain<Torbetix.Ast.シフト演算子字句>(cursor, ref result, table, this.ParseAdditiveLevel);
            }
            if (lookahead.IsPhrase(PhraseTypes.左シフト演算子句) || lookahead.IsPhrase(PhraseTypes.右シフト演算子句))
            {
                this.ParseBinaryChain<Torbetix.Ast.シフト演算子句>(cursor, ref result, table, this.ParseAdditiveLevel);
            }
            return parsed;
        }
        /// <summary>
        /// Handles an optional leading + or - before an operand parsed with the given function. A
        /// number literal is negated in place using the text of the collected sign phrases, and any
        /// other operand is wrapped in 符号付き句. The additive or ampersand operators that follow are
        /// then folded, always with ParseMultiplicativeLevel operands, whichever parse was passed
        /// in.
        /// </summary>
        private bool ParseAdditiveOperand(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction, PhraseParseFunc parse)
        {
            bool parsed = true;
            if (cursor.HasToken<Torbetix.Ast.加減演算子字句>())
            {
                Torbetix.Ast.加減演算子字句 sign = (cursor.GetToken() as Torbetix.Ast.加減演算子字句)!;
                TokenCursor start = cursor.Clone();
                // A sign that is the last token cannot be followed by an operand, so a PE-32 error
                // is produced from the saved start position.
                if (cursor.MoveNext())
                {
                    Torbetix.Ast.PhraseCollection signPhrases = this.NewPhraseCollection();
                    signPhrases.Add(sign);
                    if (cursor.IsWhiteSpaceToken())
                    {
                        this.TryCollectTrivia(cursor, signPhrases);
                    }
                    // The operand gets a fresh stack with clauses disallowed, so that the sign
                    // binds only to the operand itself.
                    if (parse(cursor, out result, this.NewPhraseStack(), table, allowCall, false, false))
                    {
                        signPhrases.Add(result);
                        if (result is Torbetix.Ast.数値字句 number)
                        {
                            result = Torbetix.Ast.数値字句.Negate(number, signPhrases.ToString());
                        }
                        else
                        {
                            result = new Torbetix.Ast.符号付き句(sign, result, signPhrases.ToArray());
                        }
                    }
                    else
                    {
                        // When no operand parses, the result is the sign and its trivia alone, and
                        // parsed stays true.
                        result = signPhrases.GetSinglePhrase();
                    }
                }
                else
                {
                    result = this.ParseErrorToBoundary(cursor, start, "PE-32", "数値として解釈できませんでした。", table);
                }
            }
            else
            {
                parsed = parse(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            }
            if (!parsed || IsStatementEnd(cursor.GetLookahead()))
            {
                return parsed;
            }
            if (cursor.GetLookahead().HasToken<Torbetix.Ast.加減演算子字句>())
            {
                this.ParseBinaryChain<Torbetix.Ast.加減演算子字句>(cursor, ref result, table, this.ParseMultiplicativeLevel);
            }
            else if (cursor.GetLookahead().HasToken<Torbetix.Ast.アンパサンド字句>())
            {
                this.ParseBinaryChain<Torbetix.Ast.アンパサンド字句>(cursor, ref result, table, this.ParseMultiplicativeLevel);
            }
            return parsed;
        }
        /// <summary>
        /// With ProdelRevision at 1335 or above, a leading sign is parsed by ParseUnaryLevel, so
        /// here the operand is simply a multiplicative level. Below 1335 the sign is handled at
        /// this level through ParseAdditiveOperand. After the operand, + and - are folded into
        /// binary phrases. Ampersands are folded here only below revision 1337, through
        /// ParseAmpersandChain.
        /// </summary>
        private bool ParseAdditiveLevel(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed;
            if (ProdelRevision >= 1335 || !cursor.HasToken<Torbetix.Ast.加減演算子字句>())
            {
                parsed = this.ParseMultiplicativeLevel(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            }
            else
            {
                parsed = this.ParseAdditiveOperand(cursor, out result, stack, table, allowCall, allowClause, afterConjunction, this.ParseMultiplicativeLevel);
            }
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || this.HasPendingVerbPhrase(stack, result))
            {
                return parsed;
            }
            if (cursor.GetLookahead().HasToken<Torbetix.Ast.加減演算子字句>())
            {
                this.ParseBinaryChain<Torbetix.Ast.加減演算子字句>(cursor, ref result, table, this.ParseMultiplicativeLevel);
            }
            else if (ProdelRevision < 1337 && cursor.GetLookahead().IsPhrase(PhraseTypes.アンパサンド字句))
            {
                parsed = this.ParseAmpersandChain(cursor, ref result, table, allowCall, this.ParseMultiplicativeLevel);
            }
            return parsed;
        }
        /// <summary>
        /// Builds one flat 連結文字列句 instead of nested binary phrases. For example, a &amp; b &amp; c
        /// yields a single phrase whose parts are a, &amp;, b, &amp;, c plus any trivia. The result
        /// is replaced by a 連結文字列句 even when no ampersand is accepted.
        /// </summary>
        private bool ParseAmpersandChain(TokenCursor cursor, ref IPhrase result, IVariableTable table, bool allowCall, PhraseParseFunc parse)
        {
            bool parsed = true;
            Torbetix.Ast.PhraseCollection parts = this.CreatePhraseCollection(new IPhrase[] { result });
            while (this.TryAcceptToken<Torbetix.Ast.アンパサンド字句>(cursor, parts, out IPhrase ampersand))
            {
                PhraseStack operandStack = this.NewPhraseStack();
                // Each operand is parsed on its own stack. Any leftover complements are reported
                // through AddCallError into the parts, so the operand still joins the
                // concatenation.
                parsed = parse(cursor, out IPhrase operand, operandStack, table, allowCall, false, false);
                if (operandStack.Count > 0)
                {
                    this.AddCallError(parts, operandStack, table);
                }
                // On a failed operand the loop stops and false is returned. The parts gathered so
                // far are still wrapped.
                if (!parsed)
                {
                    break;
                }
                parts.Add(operand);
            }
            result = new Torbetix.Ast.連結文字列句(parts);
            return parsed;
        }
        /// <summary>
        /// Folds a run of TOperator operators to the left. After each operand the new 二項演算式 becomes
        /// the only entry in phrases, so the next operator nests on top of it. For example, 1 - 2 -
        /// 3 becomes ((1 - 2) - 3), and the same applies to the power level, so 2 ^ 3 ^ 2 becomes
        /// ((2 ^ 3) ^ 2). It returns false as soon as an operand fails to parse, and result then
        /// keeps the last completed fold.
        /// </summary>
        private bool ParseBinaryChain<TOperator>(TokenCursor cursor, ref IPhrase result, IVariableTable table, PhraseParseFunc parse) where TOperator : Torbetix.Ast.IToken
        {
            Torbetix.Ast.PhraseCollection phrases = this.CreatePhraseCollection(new IPhrase[] { result });
            // Conjunction operators may have separators and line breaks around them, which are
            // kept as trivia inside the binary phrase.
            bool isConjunction = typeof(Torbetix.Ast.接続詞字句).IsAssignableFrom(typeof(TOperator));
            bool parsed = true;
            if (isConjunction)
            {
                this.CollectSeparators(cursor, phrases);
            }
            while (this.TryAcceptToken<TOperator>(cursor, phrases, out IPhrase operatorPhrase))
            {
                if (isConjunction)
                {
                    this.CollectSeparators(cursor, phrases);
                }
                PhraseStack operandStack = this.NewPhraseStack();
                // Operands are always parsed with calls allowed and clauses disallowed, and are
                // flagged as coming after a conjunction only for conjunction operators.
                parsed = parse(cursor, out IPhrase operand, operandStack, table, true, false, isConjunction);
                if (!parsed)
                {
                    break;
                }
                bool isHypothetical = false;
                // An operand that is a comparison call with a 仮定形動詞字句 verb ends the chain. The
                // result is then wrapped in 判断冒頭句, and the separators after it are left on the
                // cursor for the caller.
                if (operand is Torbetix.Ast.CompareCallExpression compare)
                {
                    if (compare.動詞字句 is Torbetix.Ast.仮定形動詞字句)
                    {
                        isHypothetical = true;
                    }
                }
                phrases.Add(operand);
                if (!isHypothetical)
                {
                    if (isConjunction)
                    {
                        this.CollectSeparators(cursor, phrases);
                        this.CollectPhrasesUntilSeparator(cursor, phrases);
                    }
                }
                result = new Torbetix.Ast.二項演算式(result, operatorPhrase, operand, phrases.ToArray());
                if (isHypothetical)
                {
                    result = new Torbetix.Ast.判断冒頭句(result);
                    break;
                }
                phrases.Clear();
                phrases.Add(result);
            }
            return parsed;
        }
        /// <summary>
        /// Resolves a prototype into a procedure call. On success it follows the same registration
        /// steps as ParseProcedureCall. When CreateCall returns null, the prototype is returned
        /// unchanged.
        /// </summary>
        private IPhrase BuildProcedureCall(IPrototypeExpression prototype, IVariableTable table)
        {
            Torbetix.Ast.ProcedureCallExpression? call = Torbetix.Ast.ProcedureCallExpression.CreateCall(prototype, (IProcedureResolver)table);
            if (call is not null)
            {
                RegisterArrayReturnVerbs(call.MethodInfo, table);
                this.TrackDynamicCall(call, table);
                return call;
            }
            return prototype;
        }
        /// <summary>
        /// Accepts a TToken only when it is the next meaningful token before the statement end.
        /// Whitespace before the token goes into phrases, so the source text is kept. After the
        /// token, newlines and trivia are collected as a line continuation. A false return with a
        /// non-null token means the input ended inside that continuation, after the operator was
        /// already consumed.
        /// </summary>
        private bool TryAcceptToken<TToken>(TokenCursor cursor, Torbetix.Ast.PhraseCollection phrases, out IPhrase token) where TToken : Torbetix.Ast.IToken
        {
            if (IsStatementEnd(cursor.GetLookahead()))
            {
                token = null!;
                return false;
            }
            else if (cursor.GetLookahead().HasToken<TToken>())
            {
                if (cursor.IsWhiteSpaceToken())
                {
                    this.TryCollectTrivia(cursor, phrases);
                }
                token = cursor.GetToken();
                phrases.Add(token);
                cursor.MoveNext();
                return this.CollectPhrasesUntilSeparator(cursor, phrases);
            }
            else
            {
                token = null!;
                return false;
            }
        }
        /// <summary>
        /// Checks whether TToken comes next, looking past a single comma and any separator trivia
        /// after it. Scanning happens on a clone, so the caller's cursor never moves. When no comma
        /// comes first, the original cursor's lookahead is inspected directly.
        /// </summary>
        private bool PeekTokenAfterComma<TToken>(TokenCursor cursor) where TToken : Torbetix.Ast.IToken
        {
            if (IsStatementEnd(cursor.GetLookahead()))
            {
                return false;
            }
            TokenCursor probe = cursor;
            if (probe.GetLookahead().IsPhrase(PhraseTypes.カンマ字句))
            {
                probe = cursor.Clone();
                do { probe.MoveNext(); } while (IsSeparatorTrivia(probe));
            }
            return probe.GetLookahead().HasToken<TToken>();
        }
        /// <summary>
        /// Appends trivia and any run of newline tokens, each followed by its trivia, so that an
        /// expression may continue on the next line. It returns false only when the cursor cannot
        /// advance past a newline, meaning the input has ended.
        /// </summary>
        private bool CollectPhrasesUntilSeparator(TokenCursor cursor, Torbetix.Ast.PhraseCollection phrases)
        {
            this.TryCollectTrivia(cursor, phrases);
            while (cursor.IsNewLineToken())
            {
                phrases.Add(cursor.GetToken());
                if (!cursor.MoveNext())
                {
                    return false;
                }
                this.TryCollectTrivia(cursor, phrases);
            }
            return true;
        }
        /// <summary>
        /// Works like CollectPhrasesUntilSeparator but pushes the trivia and newlines onto the
        /// stack, so they stay in order with the complements already pushed there.
        /// </summary>
        private bool PushPhrasesToStack(TokenCursor cursor, PhraseStack stack)
        {
            this.CollectTriviaToStack(cursor, stack);
            while (cursor.IsNewLineToken())
            {
                stack.Push(cursor.GetToken());
                if (!cursor.MoveNext())
                {
                    return false;
                }
                this.CollectTriviaToStack(cursor, stack);
            }
            return true;
        }
        /// <summary>
        /// Folds multiplicative operators over power-level operands. The operator interface depends
        /// on the revision: above 1332 it is IMultiDivideOperator, otherwise
        /// IMultiDivideRemainOperator. The chain's status is returned, so a failed right operand
        /// surfaces as false.
        /// </summary>
        private bool ParseMultiplicativeLevel(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = this.ParsePowerLevel(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || this.HasPendingVerbPhrase(stack, result))
            {
                return parsed;
            }
            if (ProdelRevision > 1332)
            {
                if (cursor.GetLookahead().HasToken<Torbetix.Ast.IMultiDivideOperator>())
                {
                    parsed = this.ParseBinaryChain<Torbetix.Ast.IMultiDivideOperator>(cursor, ref result, table, this.ParsePowerLevel);
                }
            }
            else if (cursor.GetLookahead().HasToken<Torbetix.Ast.IMultiDivideRemainOperator>())
            {
                parsed = this.ParseBinaryChain<Torbetix.Ast.IMultiDivideRemainOperator>(cursor, ref result, table, this.ParsePowerLevel);
            }
            return parsed;
        }
        /// <summary>
        /// Folds power operators over unary-level operands. Above revision 1332 only 冪乗算演算子 is
        /// accepted, otherwise any IRemainPowerOperator. The chain's own status is not returned, so
        /// the result reflects the first operand only.
        /// </summary>
        private bool ParsePowerLevel(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = this.ParseUnaryLevel(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || this.HasPendingVerbPhrase(stack, result))
            {
                return parsed;
            }
            if (ProdelRevision > 1332)
            {
                if (cursor.GetLookahead().HasToken<Torbetix.Ast.冪乗算演算子>())
                {
                    this.ParseBinaryChain<Torbetix.Ast.冪乗算演算子>(cursor, ref result, table, this.ParseUnaryLevel);
                }
            }
            else if (cursor.GetLookahead().HasToken<Torbetix.Ast.IRemainPowerOperator>())
            {
                this.ParseBinaryChain<Torbetix.Ast.IRemainPowerOperator>(cursor, ref result, table, this.ParseUnaryLevel);
            }
            return parsed;
        }
        private bool ParseUnaryLevel(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = true;
            // From revision 1335 a leading sign is parsed here, binding tighter than the binary
            // operators, with the postfix level as its operand parser.
            if (ProdelRevision >= 1335 && cursor.HasToken<Torbetix.Ast.加減演算子字句>())
            {
                parsed = this.ParseAdditiveOperand(cursor, out result, stack, table, allowCall, allowClause, afterConjunction, this.ParsePostfixLevel);
            }
            else if (cursor.IsPhrase(PhraseTypes.否定論理演算子) || cursor.IsPhrase(PhraseTypes.波字句))
            {
                Torbetix.Ast.Token unaryOperator = cursor.GetToken();
                cursor.MoveNext();
                parsed = this.ParsePostfixLevel(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
                result = new Torbetix.Ast.符号付き句(unaryOperator, result, new IPhrase[] { unaryOperator, result });
            }
            else
            {
                parsed = this.ParsePostfixLevel(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            }
            return parsed;
        }
        /// <summary>
        /// Applies at most one postfix form after the primary chain. An exclamation mark turns the
        /// operand into a 静的変数式 after resolving it to a global variable or a type. An arrow without
        /// a direction starts a cast. Arrows with a direction are left for the caller.
        /// </summary>
        private bool ParsePostfixLevel(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = this.ParsePrimaryChain(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || this.HasPendingVerbPhrase(stack, result))
            {
                return parsed;
            }

            // The exclamation mark is checked at the cursor itself, while the exits above inspect
            // the lookahead.
            if (cursor.HasToken<ExclamationToken>())
            {
                this.ResolveIdentifierPhrase(ref result, table);
                result = new Torbetix.Ast.静的変数式(result, (cursor.GetToken() as ExclamationToken)!);
                cursor.MoveNext();
            }
            else if (cursor.IsPhrase(PhraseTypes.矢印字句))
            {
                if ((cursor.GetToken() as ArrowToken)!.GetDirection() == default)
                {
                    Torbetix.Ast.PhraseCollection castPhrases = this.CreatePhraseCollection(new IPhrase[] { result });
                    this.ParseCastPhrase(cursor, castPhrases, table);
                    result = castPhrases.GetSinglePhrase();
                }
            }
            return parsed;
        }
        /// <summary>
        /// Replaces an identifier phrase with a variable token when the current file's global scope
        /// has a variable of that name. Otherwise it uses a type token when the file's references
        /// know a type by that name. A variable wins when both exist, and with neither the phrase
        /// is unchanged.
        /// </summary>
        private void ResolveIdentifierPhrase(ref IPhrase phrase, IVariableTable table)
        {
            if (table.CurrentFile().Global.TryGetVariable(phrase.ActualText, out Torbetix.Ast.PVariable? variable))
            {
                phrase = new Torbetix.Ast.変数字句(variable, phrase.ActualText, phrase.Range);
            }
            else
            {
                Torbetix.TypeModel.PType? type = table.CurrentFile().References.GetProduireType(phrase.ActualText);
                if (type is not null)
                {
                    phrase = new Torbetix.Ast.種類字句(phrase.Text, phrase.Range, type);
                }
            }
        }
        /// <summary>
        /// Parses an operand, then keeps extending it with postfix constructs until none applies.
        /// These are すべて repeat suffixes, の member or object access, bracketed arguments and #
        /// indexers. saved marks the cursor before each attempt, so a construct that does not apply
        /// rolls the cursor back and ends the loop. A 複文句 operand is returned without extension.
        /// </summary>
        private bool ParsePrimaryChain(TokenCursor cursor, out IPhrase result, PhraseStack stack, IVariableTable table, bool allowCall, bool allowClause, bool afterConjunction)
        {
            bool parsed = this.ParseOperand(cursor, out result, stack, table, allowCall, allowClause, afterConjunction);
            if (!parsed || IsStatementEnd(cursor.GetLookahead()) || result is Torbetix.Ast.複文句)
            {
                return parsed;
            }
            // hasPendingVerb is fixed once for the whole chain. While it holds, すべて and の access
            // are not tried, and bracketed arguments are tried only when the operand is a noun
            // procedure name.
            bool hasPendingVerb = this.HasPendingVerbPhrase(stack, result), isNounProcedure = result is Torbetix.Ast.名詞手順名字句;
            Torbetix.Ast.PhraseCollection phrases = this.CreatePhraseCollection(new IPhrase[] { result });
            TokenCursor saved = cursor.Clone();
            Torbetix.Ast.反復後置句? repeatSuffix = null;
            while (!IsStatementEnd(cursor.GetLookahead()))
            {
                // Before wrapping, と-complements waiting on the stack are merged with the current
                // phrase, so that A と B すべて repeats over both.
                if (!hasPendingVerb && cursor.GetLookahead().TryKeyword(Keywords.すべて))
                {
                    if (stack.Count > 0)
                    {
                        this.ParseMultiplexParticles(stack, phrases, table);
                    }
                    result = new Torbetix.Ast.反復後置句(PPhrase.SingleOrCombined(phrases), (cursor.GetToken() as Torbetix.KeywordToken)!);
                    phrases.SetSingle(result);
                    repeatSuffix = result as Torbetix.Ast.反復後置句;
                    cursor.MoveNext();
                }
                // The snapshot is taken after すべて is consumed, so a later rollback keeps the
                // repeat suffix.
                saved.CopyFrom(cursor);
                if (IsBetweenPhrase(cursor))
                {
                    break;
                }
                if (!hasPendingVerb && cursor.GetLookahead().IsPhrase(PhraseTypes.連体詞の字句))
                {
                    IPhrase owner = Torbetix.Ast.PPhrase.SingleOrCombined(phrases);
                    PType ownerType = phrases.GetCombinedPType();
                    if (cursor.IsWhiteSpaceToken())
                    {
                        this.TryCollectTrivia(cursor, phrases);
                    }
                    Torbetix.Ast.連体詞の字句 genitive = (cursor.GetToken() as Torbetix.Ast.連体詞の字句)!;
                    phrases.Add(genitive);
                    TokenCursor afterGenitive = cursor.Clone();
                    // Typed member access is tried first, unless the owner's type is variant. Its
                    // success needs no further step here, and object access is tried only when it
                    // fails.
                    if (!Torbetix.TypeModel.PType.IsVariant(ownerType) && this.TryParseTypeMemberAccess(cursor, ownerType, owner, phrases, afterGenitive, table))
                    {
                    }
                    else if (this.ParseObjectAccess(cursor, stack, table, phrases, owner, out IPhrase? access))
                    {
                        phrases.SetSingle(access!);
                    }
                    else
                    {
                        cursor.CopyFrom(saved);
                        break;
                    }
                }
                else if ((isNounProcedure || !hasPendingVerb) && cursor.GetLookahead().IsSymbolRefKind(ParseStage.Finish))
                {
                    this.ParseBracketedArguments(cursor, table, phrases);
                }
                else if (cursor.GetLookahead().IsPhrase(PhraseTypes.シャープ字句))
                {
                    this.ParseSharpSuffix(cursor, table, phrases);
                }
                else
                {
                    cursor.CopyFrom(saved);
                    break;
                }
                result = Torbetix.Ast.PPhrase.SingleOrCombined(phrases);
                // A pending repeat suffix is applied to the phrase built by the following
                // construct, then cleared, so each すべて wraps exactly one step of the chain.
                if (repeatSuffix is not null)
                {
                    result = new Torbetix.Ast.反復句(result, repeatSuffix);
                    phrases.SetSingle(result);
                    repeatSuffix = null;
                }
            }
            return parsed;
        }
        /// <summary>
        /// Parses a # indexer on the phrase built so far. Index operands are read one at a time,
        /// with commas between them and line breaks allowed after each comma. For x # 1, 2 the
        /// indexer is a カンマ列挙句 of 1 , 2, while a single index is used directly. The 零インデクサアクセス句
        /// replaces phrases only when parsing stops at an argument end or the statement end.
        /// </summary>
        private void ParseSharpSuffix(TokenCursor cursor, IVariableTable table, Torbetix.Ast.PhraseCollection phrases)
        {
            IPhrase target = PPhrase.SingleOrCombined(phrases);
            if (cursor.IsWhiteSpaceToken())
            {
                this.TryCollectTrivia(cursor, phrases);
            }
            phrases.Add(cursor.GetToken());
            cursor.MoveNext();
            Torbetix.Ast.PhraseCollection indexPhrases = this.NewPhraseCollection();
            TokenCursor start = cursor.Clone();
            bool isList = false;
            while (!IsStatementEnd(cursor))
            {
                // start is moved to each index item, so that recovery after a comma resumes from
                // the current item.
                start.CopyFrom(cursor);
                PhraseStack operandStack = new PhraseStack();
                bool parsed;
                IPhrase index;
                // Up to revision 1332 an index may carry a unary prefix. Later revisions parse a
                // bare operand and skip every operator level.
                if (ProdelRevision <= 1332)
                {
                    parsed = this.ParseUnaryLevel(cursor, out index, operandStack, table, true, false, false);
                }
                else
                {
                    parsed = this.ParseOperand(cursor, out index, operandStack, table, true, false, false);
                }
                if (parsed)
                {
                    if (operandStack.Count > 0)
                    {
                        this.AddCallError(indexPhrases, operandStack, table);
                    }
                    indexPhrases.Add(index);
                    if (cursor.IsPhrase(PhraseTypes.カンマ字句))
                    {
                        indexPhrases.Add(cursor.GetToken());
                        cursor.MoveNext();
                        if (!this.CollectPhrasesUntilSeparator(cursor, indexPhrases))
                        {
                            // When the input runs out after a comma, recovery scans for the next
                            // comma from the item's start and appends what it passes to the index
                            // phrases.
                            this.RecoverUntilPhraseType(cursor, start, indexPhrases, table, null, null, PhraseTypes.カンマ字句, false);
                        }
                        isList = true;
                    }
                    else if (IsArgumentEnd(cursor))
                    {
                        break;
                    }
                }
            }
            IPhrase indexer;
            if (IsArgumentEnd(cursor) || IsStatementEnd(cursor))
            {
                if (isList)
                {
                    IPhrase list = new Torbetix.Ast.カンマ列挙句(indexPhrases.ToArray());
                    indexer = list;
                }
                else
                {
                    indexer = indexPhrases.GetSinglePhrase();
                }
                phrases.Add(indexer);
                phrases.SetSingle(new Torbetix.Ast.零インデクサアクセス句(target, indexer, phrases.ToArray()));
            }
        }
        /// <summary>
        /// Pops from the top of the stack the run of ToParticleToken complements and the commas
        /// between them, inserting each at the front so that source order is kept. When at least
        /// one complement is taken, the taken phrases and the current phrases become one
        /// MultiplexParticleDummyPhrase. Its Elements are the complement expressions followed by
        /// the current phrase, so A と B と C gives A, B, C. When no complement is taken, the popped
        /// commas are pushed back in their original order.
        /// </summary>
        private void ParseMultiplexParticles(PhraseStack stack, PhraseCollection phrases, IVariableTable table)
        {
            Torbetix.Ast.PhraseCollection taken = [];
            Torbetix.Ast.PhraseCollection elements = [];
            int particleCount = 0;
            while (stack.Count > 0)
            {
                IPhrase top = stack.Peek();
                if (top is Torbetix.Ast.実補語句 complement)
                {
                    // A complement with any other particle ends the run and stays on the stack.
                    if (!(complement.Particle is ToParticleToken))
                    {
                        break;
                    }
                    taken.Insert(0, stack.Pop());
                    elements.Insert(0, complement.Expression);
                    particleCount++;
                }
                else if (top is Torbetix.Ast.カンマ字句)
                {
                    taken.Insert(0, stack.Pop());
                }
                else
                {
                    break;
                }
            }
            if (particleCount > 0)
            {
                taken.AddRange(phrases);
                elements.Add(Torbetix.Ast.PPhrase.SingleOrCombined(phrases));
                Torbetix.Ast.MultiplexParticleDummyPhrase multiplex = new Torbetix.Ast.MultiplexParticleDummyPhrase(taken.ToArray());
                multiplex.Elements.AddRange(elements);
                phrases.SetSingle(multiplex);
            }
            else
            {
                foreach (IPhrase phrase in taken)
                {
                    stack.Push(phrase);
                }
            }
        }
    }
}
