/*
 * Resolves one parsed procedure call to a single overload, then supplies the receiver, arguments
 * and result for running it. Create evaluates an optional receiver expression and builds the
 * resolver. One of SelectProcedure, TryExecute or InvokeOverload then chooses an overload, fixes
 * receiverValue through BindReceiverFor and records the choice with SetCurrentProcedure.
 * BuildArguments or BuildExternalArguments turns the statement's phrases into argument arrays,
 * TryProduceResult runs the call through the receiver's type, and WriteBackArguments copies
 * by-reference results back into script variables. The slot cache, the pronoun particle and value
 * pair, receiverValue and currentProcedure are shared by every step, so TryProduceResult and
 * WriteBackArguments must run only after a procedure has been recorded.
 */
namespace App.Invocation {
    /// <summary>
    /// Stands in for the parsed expression wherever overload matching asks for phrases, parameter
    /// types or the receiver type. It forwards most of those queries to the expression and adds two
    /// things on top: an omitted particle filled by the pronoun, and argument values that are
    /// already evaluated and cached.
    /// </summary>
    internal sealed class ProcedureCallResolver : Torbetix.TypeModel.IProcedurePrototype, Torbetix.TypeModel.IComplementOwner, Torbetix.TypeModel.IVerbTokenOwner, Torbetix.Ast.IDynamicCall {
        /// <summary>
        /// The parsed call. Most queries are forwarded to it by casting it to IComplementOwner.
        /// </summary>
        private readonly Torbetix.Ast.IPrototypeExpression expression;
        /// <summary>
        /// Holds one cache entry per element phrase for function-style calls, or one per particle
        /// name otherwise. Type matching and argument building both read it, so each argument
        /// phrase is evaluated at most once.
        /// </summary>
        private ParticleSlot[] slots;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Torbetix.IProduireValue? receiverValue;
        internal readonly ScopeBase scope;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Torbetix.TypeModel.手順定義? currentProcedure;
        /// <summary>
        /// A particle the statement leaves out but which is treated as present and bound to
        /// pronounValue. TryGetPhrase, TryGetCachedValue, Contains and BindReceiverFor all give
        /// this particle priority over the statement's own phrases.
        /// </summary>
        private Torbetix.IPParticle pronounParticle;
        private Torbetix.IProduireValue? pronounValue;
        internal ProcedureCallResolver(Torbetix.Ast.IPrototypeExpression prototype, ScopeBase engine, Torbetix.IProduireValue? receiverValue) {
            scope = engine;
            expression = prototype;
            this.receiverValue = receiverValue;
            // Slots are sized here from the same prototype that later queries read. This call must
            // come after expression is assigned, because GetElementPhrases reads that field rather
            // than the parameter.
            this.InitializeSlots(prototype);
        }
        /// <summary>
        /// Element phrases take precedence. When they exist, the slots get no particle names and
        /// are addressed by position, through ISimpleComplement.Index and the loop in
        /// ProduceElementValues. Otherwise there is one named slot per particle: names {を, に} give
        /// two unbound slots named を and に.
        /// </summary>
        private void InitializeSlots(Torbetix.Ast.IPrototypeExpression prototype) {
            Torbetix.Ast.IPhrase[] c = this.GetElementPhrases();
            if (c != null) {
                slots = new ParticleSlot[c.Length];
                return;
            }
            string[]? particleNames = prototype.GetParticleNames();
            if (particleNames == null) {
                // An empty array rather than null, so the lookup loops in TryGetCachedValue and
                // CacheValue simply run zero times.
                slots = new ParticleSlot[0];
                return;
            }
            slots = new ParticleSlot[particleNames.Length];
            for (int index = 0; index < slots.Length; index++) {
                slots[index].ParticleName = particleNames[index];
            }
        }
        /// <summary>
        /// The receiver is evaluated up front only for receiver expressions. If that evaluation
        /// fails, error 119 is reported with the receiver's text and null is returned, so callers
        /// must check for null. Every other expression starts with a null receiver, which
        /// BindReceiverFor resolves later.
        /// </summary>
        internal static ProcedureCallResolver? Create(Torbetix.Ast.IPrototypeExpression statement, ScopeBase engine) {
            if (statement is Torbetix.Ast.IReceiverExpression) {
                Torbetix.Ast.IReceiverExpression rsentence = statement as Torbetix.Ast.IReceiverExpression;
                Torbetix.IProduireValue? receiverValue;
                if (rsentence.Receiver != null) {
                    if (!engine.TryEvaluate(rsentence.Receiver, out receiverValue)) {
                        engine.ReportErrorNumber(119, new object?[] { rsentence.Receiver.Text });
                        return null;
                    }
                }
                else {
                    receiverValue = null;
                }
                var inst = new ProcedureCallResolver(statement, engine, receiverValue);
                return inst;
            }
            return new ProcedureCallResolver(statement, engine, null);
        }
        /// <summary>
        /// Matches each overload against the receiver's runtime type, skipping overloads whose
        /// declaring type is abstract. A single applicant wins outright. Several applicants are
        /// narrowed by FilterBestByInheritance, and if that does not leave exactly one, error 117
        /// lists the candidates. With no applicants, error 118 lists near matches. The method
        /// returns true only when an overload is decided and recorded.
        /// </summary>
        internal bool SelectProcedure(System.Collections.Generic.IList<Torbetix.TypeModel.手順定義> overloads) {
            // receiverValue is dereferenced directly, so this path requires a receiver that is
            // already known, such as one evaluated by Create.
            Torbetix.TypeModel.PType? recType = receiverValue.ProduireType;
            // Holds indices into overloads rather than the procedures themselves, so
            // FormatCandidates and the final lookup index the same list.
            System.Collections.Generic.List<int> applicants = new System.Collections.Generic.List<int>();
            for (int i = 0; i < overloads.Count; i++) {
                if (!overloads[i].DeclaringType.IsAbstract) {
                    if (overloads[i].MatchProcedure(this, recType).IsSuccess) {
                        applicants.Add(i);
                    }
                }
            }
            int decided = -1;
            if (applicants.Count == 1) {
                decided = applicants[0];
            }
            else if (applicants.Count > 1) {
                // For applicants [0,2]: if the filter keeps [2], overload 2 is decided. If it
                // keeps [0,2], the error lists both. If it keeps nothing, the error lists the
                // original applicants 0 and 2.
                System.Collections.Generic.List<int> overs = Torbetix.TypeModel.OverloadCollection.FilterBestByInheritance(overloads, this, null, applicants);
                if (overs.Count == 1) {
                    decided = overs[0];
                }
                else {
                    string text;
                    if (overs.Count == 0) {
                        text = FormatCandidates(applicants, overloads);
                    }
                    else {
                        text = FormatCandidates(overs, overloads);
                    }
                    scope.ReportErrorNumber(117, new object?[] { 動詞字句.ActualText, text });
                }
            }
            else {
                System.Collections.Generic.List<string> aillerons = CollectSelfParticleNames(overloads);
                if (applicants.Count > 1 && aillerons.Count != 0) {
                    string aillerons_text = FormatCandidates(applicants, overloads);
                    scope.ReportErrorNumber(117, new object?[] { 動詞字句.ActualText, aillerons_text });
                }
                else {
                    // Applicants is empty on this path, so the 118 message lists exactly those
                    // overloads whose formal complements match the statement, with no duplicates.
                    // This shows the user procedures the wording nearly fits.
                    for (int i = 0; i < overloads.Count; i++) {
                        if (overloads[i].MatchesFormalComplements(this) && !applicants.Contains(i)) {
                            applicants.Add(i);
                        }
                    }
                    string text = FormatCandidates(applicants, overloads);
                    scope.ReportErrorNumber(118, new object?[] { 動詞字句.ActualText, text });
                }
            }
            // decided stays -1 on both error paths, so an error has already been reported whenever
            // this returns false.
            if (decided == -1)
                return false;
            // Besides storing the procedure, this binds default arguments when the expression is a
            // Sentence.
            this.SetCurrentProcedure(overloads[decided]);
            return true;
        }
        /// <summary>
        /// Resolves against the scope's current type instead of a receiver. Before binding, the
        /// first essential user complement that the statement does not contain is bound as the
        /// pronoun to scope.CurrentValue(), so a statement that leaves out a required particle acts
        /// on the current value. The procedure is recorded only if BindReceiverFor succeeds.
        /// </summary>
        internal bool TryExecute() {
            Torbetix.TypeModel.手順定義? decided = this.FindSingleProcedure();
            if (decided != null) {
                foreach (Torbetix.TypeModel.IComplement complement in decided.Complements) {
                    if (complement is Torbetix.TypeModel.実補語定義) {
                        Torbetix.TypeModel.実補語定義 rc = complement as Torbetix.TypeModel.実補語定義;
                        // Only the first omitted essential complement receives the pronoun; the
                        // break stops the search there.
                        if ((expression as Torbetix.TypeModel.IComplementOwner).Contains(rc) == false && rc.IsEssential) {
                            this.SetPronounReferent(rc.Particle, scope.CurrentValue());
                            break;
                        }
                    }
                }
                if (this.BindReceiverFor(decided)) {
                    this.SetCurrentProcedure(decided);
                    return true;
                }
            }
            else {
                // Passes an empty match result, so ReportNoMatch builds its candidate list from
                // the overloads themselves.
                this.ReportNoMatch(default(Parsing.MatchResult2));
            }
            return false;
        }
        /// <summary>
        /// Unlike SelectProcedure, this has no inheritance tie-break: any second match makes the
        /// call ambiguous and reports 117 at once. With no match, 118 is reported. In both cases
        /// the result is null.
        /// </summary>
        private Torbetix.TypeModel.手順定義? FindSingleProcedure() {
            System.Collections.Generic.List<int> app = Overloads.FindMatchingIndices(this, scope.CurrentType());
            int decided = -1;
            if (app.Count == 1) {
                decided = app[0];
            }
            else if (app.Count > 1) {
                // Overloads is re-read here. The indices in app refer to the same collection,
                // because that property returns the same list while the expression is unchanged.
                string patterns = FormatCandidates(app, Overloads);
                scope.ReportErrorNumber(117, new object?[] { 動詞字句.ActualText, patterns });
                return null;
            }
            else {
                System.Collections.Generic.List<string> aillerons = CollectSelfParticleNames(Overloads);
                if (app.Count > 1 && aillerons.Count != 0) {
                    string aillerons_text = FormatCandidates(app, Overloads);
                    scope.ReportErrorNumber(117, new object?[] { 動詞字句.ActualText, aillerons_text });
                }
                else {
                    string text = FormatCandidates(app, Overloads);
                    scope.ReportErrorNumber(118, new object?[] { 動詞字句.ActualText, text });
                }
                return null;
            }
            if (decided == -1) {
                return null;
            }
            return Overloads[decided];
        }
        internal bool TryProduceResult(bool push_value, out Torbetix.IProduireValue? retValue) {
            if (push_value && !currentProcedure.HasReturnValue) {
                // The message argument joins the verb text and the procedure name, so verb V
                // resolved to procedure N is shown as "V(N)".
                scope.ReportErrorAt((Torbetix.Ast.IStatement)expression, new Torbetix.ProduireException(109, new object?[] { 動詞字句.ActualText + "(" + currentProcedure.Name + ")" }));
                retValue = null;
                return false;
            }
            // push_value false means the call stands as a statement. Function-style phrases are
            // rejected in that position with message PSE-24.
            if (!push_value && expression is Torbetix.Ast.FunctionStyleBasePhrase) {
                scope.ReportMessageAt((Torbetix.Ast.IStatement)expression, "PSE-24", "関数式は手順呼出し文として指定できません。");
                retValue = null;
                return false;
            }
            // The receiver's type performs the evaluation and is handed this resolver as the
            // description of the call.
            retValue = receiverValue.ProduireType.EvaluateSentence(receiverValue, this);
            // In statement form the returned value is not discarded but stored through
            // scope.StoreResult. Procedures without a return value store nothing.
            if (!push_value && currentProcedure.HasReturnValue) {
                scope.StoreResult(retValue);
            }
            return true;
        }
        /// <summary>
        /// Builds the argument array for a script-defined procedure, one entry per parameter. A
        /// parameter list of length zero returns null rather than an empty array. A Stop engine
        /// state or a failed evaluation also returns null. Entries whose parameter kind matches no
        /// branch, or whose phrase is absent, stay null.
        /// </summary>
        internal Torbetix.IProduireValue[]? BuildArguments(Torbetix.Ast.Procedure procedure) {
            Torbetix.Ast.IUserParameter[] p = procedure.Parameters;
            if (p.Length == 0)
                return null;
            Torbetix.IProduireValue[] values = new Torbetix.IProduireValue[p.Length];
            for (int i = 0; i < values.Length; i++) {
                if (scope.GetEngineState() == Torbetix.EngineState.Stop)
                    return null;
                var rp = p[i];
                // Only variable parameters are filled, and the ユーザ主補語定義 kind is excluded; those
                // entries remain null in the result.
                if (rp is Torbetix.Ast.IVariableParameter && rp.PhraseType != Torbetix.PhraseTypes.ユーザ主補語定義) {
                    // The raw phrase is wrapped as a value without being evaluated.
                    if (rp.PhraseType == Torbetix.PhraseTypes.ProcedureExtendParticleParameter) { //手順専用助詞引数
                        var pep = rp as Torbetix.Ast.ProcedureExtendParticleParameter;
                        if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(pep.Particle, out Torbetix.Ast.IPhrase phrase)) {
                            values[i] = Torbetix.PConverter.CreateValue(Torbetix.Ast.PPhrase.GetActual(phrase));
                        }
                    }
                    else if (rp is Torbetix.TypeModel.実補語定義) {
                        Torbetix.TypeModel.実補語定義 rc = rp as Torbetix.TypeModel.実補語定義;
                        System.Type? pt = rc.ManagedValueType;
                        // The argument object is created through the type's parameterless
                        // constructor and then given the phrase together with the scope, so it can
                        // interpret the phrase itself.
                        if (pt != null && typeof(Torbetix.Ast.IPhraseConvertible).IsAssignableFrom(pt)) {
                            if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(rc.Particle, out Torbetix.Ast.IPhrase phrase)) {
                                var li = System.Activator.CreateInstance(pt) as Torbetix.Ast.IPhraseConvertible;
                                li.SetPhrase(Torbetix.Ast.PPhrase.GetActual(phrase), scope);
                                values[i] = Torbetix.PConverter.CreateValue(li);
                            }
                        }
                        else if (pt == Torbetix.WKTypes.文構造定義) {
                            if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(rc.Particle, out Torbetix.Ast.IPhrase phrase)) {
                                values[i] = Torbetix.PConverter.CreateValue(phrase);
                            }
                        }
                        else if (rc.IsByRef) {
                            //参照渡し
                            if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(rc.Particle, out Torbetix.Ast.IPhrase phrase)) {
                                // Wrapping the phrase as a ScriptVariable gives the callee a
                                // handle it can assign through, rather than a copy of the value.
                                values[i] = new ScriptVariable(scope, phrase);
                            }
                        }
                        else if (!this.TryGetParticleValue(rc.Particle, out values[i])) {
                            return null;
                        }
                    }
                    else if (rp is Torbetix.TypeModel.ISimpleComplement) {
                        Torbetix.TypeModel.ISimpleComplement simpleParam = rp as Torbetix.TypeModel.ISimpleComplement;
                        if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(simpleParam, out Torbetix.Ast.IPhrase phrase)) {
                            if (!scope.TryEvaluateOrdinal(phrase, out values[i])) {
                                return null;
                            }
                        }
                    }
                    else if (rp is Torbetix.Ast.ProcedureExtendSingleParameter) {
                        values[i] = Torbetix.PConverter.CreateValue(expression);
                    }
                }
            }
            return values;
        }
        /// <summary>
        /// Builds CLR arguments for an externally implemented procedure by walking its complements
        /// in order, up to the first virtual complement. rlength counts the filled positions, and
        /// the array is trimmed to it at the end. For example, complements [scope, user, virtual,
        /// x] allocate 4 entries, fill 2 and are resized to 2. A ProduceException is reported and
        /// gives null, and so does a stopped engine.
        /// </summary>
        internal object?[]? BuildExternalArguments(Torbetix.TypeModel.外部手順定義 ed) {
            Torbetix.TypeModel.IComplement[] complements = ed.Complements;
            object?[] values = new object?[complements.Length];
            int rlength = 0;
            try {
                for (int ii = 0; ii < complements.Length; ii++) {
                    Torbetix.TypeModel.IComplement pocom = complements[ii];
                    // break, not continue: every complement after a virtual one is dropped, and
                    // WriteBackArguments stops at the same point so that indices line up.
                    if (pocom is Torbetix.TypeModel.IVirtualComplement)
                        break;
                    //特殊助詞
                    if (pocom is Torbetix.TypeModel.PScopeParameter) {
                        // Special parameters take the scope, its host or the current file's
                        // revision instead of a phrase value.
                        values[rlength] = scope;
                    }
                    else if (pocom is Torbetix.TypeModel.IreHostParameter) {
                        values[rlength] = scope.Host;
                    }
                    else if (pocom is Torbetix.TypeModel.RevisionParameter) {
                        values[rlength] = scope.CurrentFile().IreRevision;
                    }
                    else if (pocom is Torbetix.TypeModel.ISimpleComplement) {
                        // Filled only when the expression is a FunctionCallPhrase that carries
                        // this complement. Otherwise the entry stays null, but its position is
                        // still counted.
                        Torbetix.TypeModel.ISimpleComplement simpleParam = pocom as Torbetix.TypeModel.ISimpleComplement;
                        //通常手順呼出句内に助詞の指定がある場合
                        if (expression is Torbetix.Ast.FunctionCallPhrase && (expression as Torbetix.Ast.FunctionCallPhrase).TryGetPhrase(simpleParam, out Torbetix.Ast.IPhrase phrase)) {
                            if (!scope.TryEvaluateOrdinal(phrase, out Torbetix.IProduireValue wi)) {
                                return null;
                            }
                            // The evaluated value is converted to the complement's declared CLR
                            // parameter type.
                            values[rlength] = Torbetix.PConverter.ConvertTo(wi, simpleParam.ParameterType);
                        }
                    }
                    else if (pocom is Torbetix.TypeModel.実補語定義) {
                        //ユーザー定義補語
                        Torbetix.TypeModel.実補語定義 rc = pocom as Torbetix.TypeModel.実補語定義;
                        // Can throw a ProduceException when an essential particle is missing. The
                        // catch below turns that into a reported error and a null result.
                        if (!this.TryBuildArgument(rc, out values[rlength])) {
                            return null;
                        }
                        // Evaluating an argument may stop or pause the engine; anything other than
                        // Running abandons the call.
                        if (scope.GetEngineState() != Torbetix.EngineState.Running)
                            return null;
                    }
                    rlength++;
                }
            }
            catch (Torbetix.ProduireException ex) {
                // Only ProduceException is caught here; exceptions of other types propagate to the
                // caller.
                scope.ReportError(ex);
                return null;
            }
            // Trimming happens only when a virtual complement ended the loop early.
            if (values.Length != rlength) {
                System.Array.Resize(ref values, rlength);
            }
            return values;
        }
        /// <summary>
        /// Walks currentProcedure's complements in the same order as BuildExternalArguments and
        /// stops at the same virtual complement, so pNum indexes the matching argument. Each
        /// by-reference user complement present in the statement has its possibly changed argument
        /// assigned back to its phrase. currentProcedure must therefore be the procedure the array
        /// was built for.
        /// </summary>
        internal void WriteBackArguments(ref object?[] args) {
            int pNum = 0;
            foreach (Torbetix.TypeModel.IComplement pocom in currentProcedure.Complements) {
                if (pocom is Torbetix.TypeModel.IVirtualComplement)
                    break;
                if (pocom is Torbetix.TypeModel.実補語定義) {
                    //ユーザー定義補語
                    Torbetix.TypeModel.実補語定義 rc = pocom as Torbetix.TypeModel.実補語定義;
                    if (rc.IsByRef) {
                        if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(rc.Particle, out Torbetix.Ast.IPhrase phrase)) {
                            scope.AssignValue(phrase, Torbetix.PConverter.CreateValue(args[pNum]));
                        }
                    }
                }
                // Incremented for every complement, whatever its kind, mirroring the rlength
                // counting in BuildExternalArguments.
                pNum++;
            }
        }
        private bool TryGetSelfValue(Torbetix.TypeModel.ISelfComplement com, out Torbetix.IProduireValue? produire) {
            // For an attributive-indicator self complement written as an object access, the
            // receiver is the part before the member. TryEvaluateComplement evaluates the member
            // part separately.
            if (com is Torbetix.TypeModel.SelfAttributiveIndicatorComplement && TryGetPhrase(com.Particle, out Torbetix.Ast.IPhrase phrase)) {
                if (phrase is Torbetix.Ast.ObjectAccessPhrase) {
                    Torbetix.Ast.ObjectAccessPhrase oap = phrase as Torbetix.Ast.ObjectAccessPhrase;
                    return scope.TryEvaluateInner(oap.ReceiverPhrase, out produire);
                }
            }
            return this.TryGetParticleValue(com.Particle, out produire);
        }
        /// <summary>
        /// 文の補語助詞から値を取得する。未完成の場合には手順呼出し文連用修飾部を評価し値を作る。
        /// </summary>
        private bool TryGetParticleValue(Torbetix.IPParticle pp, out Torbetix.IProduireValue? produire) {
            // The cache and the pronoun are consulted first. When the particle is absent from the
            // statement, the method still returns true but produire stays null, so callers must
            // handle a null value.
            if (!this.TryGetCachedValue(pp, out produire)) {
                if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(pp, out Torbetix.Ast.IPhrase phrase)) {
                    // An ordinal phrase is not resolved to its element. Its receiver and index are
                    // kept in a POrdinalReceiver, so each caller can choose the collection, the
                    // index or the element.
                    if (phrase is Torbetix.Ast.主序数詞句) {
                        //序数助詞句の場合
                        Torbetix.Ast.主序数詞句 ord = phrase as Torbetix.Ast.主序数詞句;
                        Torbetix.IProduireValue? recprod, indproc;
                        // Both parts must evaluate; if either fails, nothing is cached and false
                        // is returned.
                        if (scope.TryEvaluateOrdinal(ord.ReceiverPhrase, out recprod) && scope.TryEvaluateOrdinal(ord.Index, out indproc)) {
                            produire = new Torbetix.POrdinalReceiver(recprod, indproc, ord.MeasureWord);
                            this.CacheValue(pp, produire);
                        }
                        else {
                            produire = null;
                            return false;
                        }
                    }
                    else {
                        if (!scope.TryEvaluateInner(phrase, out produire)) {
                            produire = null;
                            return false;
                        }
                        this.CacheValue(pp, produire);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// The pronoun particle is checked before the slots, so it always wins. A slot matches when
        /// it is bound and the particle's Contains accepts the slot's name, which lets one particle
        /// answer to several names. The first match is used.
        /// </summary>
        private bool TryGetCachedValue(Torbetix.IPParticle p3, out Torbetix.IProduireValue? ip) {
            if (p3 == pronounParticle) {
                ip = pronounValue;
                return true;
            }
            int ioerlen = slots.Length;
            for (int i = 0; i < ioerlen; i++) {
                ParticleSlot 各種値 = slots[i];
                if (各種値.IsBound && p3.Contains(各種値.ParticleName)) {
                    ip = 各種値.Value;
                    return true;
                }
            }
            ip = null;
            return false;
        }
        /// <summary>
        /// Binds the first slot whose name the particle contains. When no slot matches, the value
        /// is not cached and the next lookup evaluates the phrase again.
        /// </summary>
        private void CacheValue(Torbetix.IPParticle p3, Torbetix.IProduireValue ip) {
            for (int i = 0; i < slots.Length; i++) {
                if (p3.Contains(slots[i].ParticleName)) {
                    slots[i].IsBound = true;
                    slots[i].Value = ip;
                    return;
                }
            }
        }
        internal void SetCurrentProcedure(Torbetix.TypeModel.手順定義 procedure) {
            currentProcedure = procedure;
            // Binding default arguments applies only to Sentence expressions; other expressions
            // just get the procedure stored.
            if (expression is Torbetix.Ast.Sentence) {
                (expression as Torbetix.Ast.Sentence).BindDefaultArgument(procedure);
            }
        }
        /// <summary>
        /// Only one referent is held at a time; a second call replaces the first.
        /// </summary>
        internal void SetPronounReferent(Torbetix.IPParticle p3, Torbetix.IProduireValue ip) {
            pronounParticle = p3;
            pronounValue = ip;
        }
        /// <summary>
        /// Converts one user complement's phrase into the CLR object the external procedure
        /// expects, choosing the conversion by the complement's managed type. A missing essential
        /// particle throws; a missing optional particle gets the complement's default value. Each
        /// result except null must be assignable to the managed type, or an error is reported and
        /// false is returned.
        /// </summary>
        private bool TryBuildArgument(Torbetix.TypeModel.実補語定義 specific, out object? value) {
            Torbetix.IPParticle pp = specific.Particle;
            if (!this.TryGetPhrase(pp, out Torbetix.Ast.IPhrase argPhrase)) {
                if (specific.IsEssential) {
                    throw new Torbetix.ProduireException("『" + expression.動詞字句.ActualText + "』手順の助詞『" + pp + "』が指定されていません。");
                }
                // Defaults are returned without the assignability check at the end.
                value = specific.GetDefaultValue();
                return true;
            }
            // Without a managed type, the general branch converts the evaluated value to Object.
            System.Type mType = specific.ManagedValueType ?? Torbetix.WKTypes.Object;
            if (mType == typeof(Torbetix.PLiteral)) {
                value = new Torbetix.PLiteral(argPhrase.ActualText);
            }
            else if (typeof(Torbetix.PTarget).IsAssignableFrom(mType)) {
                // Target arguments keep their phrases unevaluated. An object access splits into
                // receiver and member, an ordinal under an ordinal complement splits into receiver
                // and index, and any other phrase becomes a target with no receiver.
                if (argPhrase is Torbetix.Ast.ObjectAccessPhrase oap) {
                    value = new Torbetix.PTargetInternal(scope, oap.ReceiverPhrase, oap.MemberPhrase);
                }
                else if (argPhrase is Torbetix.Ast.主序数詞句 && specific is Torbetix.TypeModel.IOrdinalComplement) {
                    Torbetix.Ast.主序数詞句 ordExp = argPhrase as Torbetix.Ast.主序数詞句;
                    value = new Torbetix.PTargetInternal(scope, ordExp.ReceiverPhrase, ordExp.Index);
                }
                else {
                    value = new Torbetix.PTargetInternal(scope, null, argPhrase);
                }
            }
            else if (mType == typeof(Torbetix.PVariableName)) {
                value = new ScriptVariable(scope, argPhrase);
            }
            else if (mType == typeof(Torbetix.PVariableName[])) {
                // Array phrases and multiplex particles yield one variable per element, skipping
                // null elements, so three elements with one null give two names. Any other phrase
                // gives a one-element array.
                Torbetix.Ast.IPhrase[]? pes;
                if (argPhrase is Torbetix.Ast.配列句) {
                    pes = (argPhrase as Torbetix.Ast.配列句).ActualPhrases;
                }
                else if (argPhrase is Torbetix.Ast.MultiplexParticleDummyPhrase) {
                    pes = (argPhrase as Torbetix.Ast.MultiplexParticleDummyPhrase).Phrases;
                }
                else {
                    pes = null;
                }
                if (pes != null) {
                    System.Collections.Generic.List<Torbetix.PVariableName> vnames = new System.Collections.Generic.List<Torbetix.PVariableName>();
                    for (int ii = 0; ii < pes.Length; ii++) {
                        if (pes[ii] != null) {
                            vnames.Add(new ScriptVariable(scope, pes[ii]));
                        }
                    }
                    value = vnames.ToArray();
                }
                else {
                    value = new Torbetix.PVariableName[] { new ScriptVariable(scope, argPhrase) };
                }
            }
            else if (mType == typeof(Torbetix.PTypeName)) {
                value = new Torbetix.PTypeNameInternal(scope, argPhrase);
            }
            else if (mType == typeof(Torbetix.PDelegate)) {
                // The cast uses as, so a phrase that is not a block reaches the delegate wrapper
                // as null.
                Torbetix.Ast.ブロック句 block = argPhrase as Torbetix.Ast.ブロック句;
                value = new Torbetix.CoreLibrary.匿名手順(scope, new Torbetix.CoreLibrary.CodeBlockDelegate(block, scope));
            }
            else if (mType == typeof(Torbetix.Ast.IPhrase)) {
                //そのままの式を返す
                value = argPhrase;
            }
            else if (mType.IsEnum) {
                //列挙体が適用されているか
                System.Type wType;
                // The script-facing enum type is looked up in the plugin table first, then taken
                // from a 列挙体Attribute on the enum, or the enum itself when the attribute names
                // none. An enum with neither throws a PluginException.
                if (!Torbetix.TypeModel.PluginManager.EnumTable.TryGetValue(mType, out wType)) {
                    Torbetix.列挙体Attribute? pea = Torbetix.TypeModel.PTypePlugin.FindAttribute<Torbetix.列挙体Attribute>(mType);
                    if (pea != null) {
                        wType = pea.EnumType;
                        if (wType == null)
                            wType = mType;
                    }
                    else {
                        throw new Torbetix.PluginException("列挙体属性を含まない列挙体には対応していません。列挙体の関連付けが必要です。", mType);
                    }
                }
                // Name-like and string-constant phrases are parsed from their text without being
                // evaluated. Any other phrase is evaluated, and its value's string form is parsed
                // instead.
                if (argPhrase is Torbetix.Ast.列挙体名字句 || argPhrase is Torbetix.Ast.文字列定数句 || argPhrase is Torbetix.Ast.IPTypeToken) {
                    value = Torbetix.PConverter._EnumFromString(wType, argPhrase.ActualText);
                }
                else if (argPhrase is Torbetix.Ast.メンバ名字句) {
                    Torbetix.Ast.メンバ名字句 vqual = argPhrase as Torbetix.Ast.メンバ名字句;
                    value = Torbetix.PConverter._EnumFromString(wType, vqual.ActualText);
                }
                else {
                    Torbetix.IProduireValue? produire;
                    if (this.TryEvaluateComplement(specific, argPhrase, out produire, scope)) {
                        value = Torbetix.PConverter._EnumFromString(wType, Torbetix.PConverter.ToString(produire));
                    }
                    else {
                        value = null;
                        return false;
                    }
                }
                // The parsed value is converted to the managed enum type mType, which may differ
                // from the wType used for parsing.
                value = System.Enum.ToObject(mType, value);
            }
            else if (mType == Torbetix.WKTypes.IProduireValue) {
                // Unlike the other evaluating branches, a failed evaluation here leaves value null
                // and the method still returns true.
                Torbetix.IProduireValue? produire;
                if (this.TryEvaluateComplement(specific, argPhrase, out produire, scope)) {
                    value = produire;
                }
                else {
                    value = null;
                }
            }
            else if (mType == Torbetix.WKTypes.文構造定義) {
                // Receives the whole call expression rather than this complement's phrase.
                value = Torbetix.PConverter.CreateValue(expression);
            }
            else {
                // Every remaining type is evaluated and converted through PConverter.ConvertTo.
                Torbetix.IProduireValue? prod;
                if (this.TryEvaluateComplement(specific, argPhrase, out prod, scope)) {
                    value = Torbetix.PConverter.ConvertTo(prod, mType);
                }
                else {
                    value = null;
                    return false;
                }
            }
            // A null value skips this check; the message names the actual CLR type and the
            // complement's declared parameter type.
            if (value != null && !mType.IsAssignableFrom(value.GetType())) {
                scope.ReportError(new Torbetix.ProduireException("『" + expression.動詞字句.ActualText + "』手順の助詞『" + specific.Particle.Text + "』は、情報の形式が異なります。\n" + value.GetType().Name + "から" + specific.ParamType.Name + "へは変換できません。"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// An ordinal phrase goes to EvaluateOrdinal, and that branch returns true whatever
        /// EvaluateOrdinal yields, so prod may be null. An attributive-indicator complement written
        /// as an object access evaluates only the member part. Otherwise a cached value is
        /// preferred over evaluating the phrase again.
        /// </summary>
        private bool TryEvaluateComplement(Torbetix.TypeModel.実補語定義 rc, Torbetix.Ast.IPhrase phrase, out Torbetix.IProduireValue? prod, ScopeBase engine) {
            if (phrase is Torbetix.Ast.主序数詞句) {
                prod = this.EvaluateOrdinal(phrase as Torbetix.Ast.主序数詞句, rc, engine);
            }
            else {
                if (rc is Torbetix.TypeModel.SelfAttributiveIndicatorComplement && phrase is Torbetix.Ast.ObjectAccessPhrase) {
                    return engine.TryEvaluateInner((phrase as Torbetix.Ast.ObjectAccessPhrase).MemberPhrase, out prod);
                }
                if (!this.TryGetCachedValue(rc.Particle, out prod)) {
                    return engine.TryEvaluateInner(phrase, out prod);
                }
            }
            return true;
        }
        /// <summary>
        /// Reuses the receiver and index from a cached POrdinalReceiver so they are not evaluated
        /// twice, and evaluates only the missing parts. A self-ordinal complement receives just the
        /// index; any other complement receives the element at receiver[index], resolved and
        /// wrapped.
        /// </summary>
        private Torbetix.IProduireValue? EvaluateOrdinal(Torbetix.Ast.主序数詞句 ord, Torbetix.TypeModel.実補語定義 rc, ScopeBase engine) {
            Torbetix.IProduireValue receiver = null, indexer = null, prod;
            if (this.TryGetCachedValue(rc.Particle, out prod) && prod is Torbetix.POrdinalReceiver) {
                Torbetix.POrdinalReceiver ordProd = prod as Torbetix.POrdinalReceiver;
                receiver = ordProd.Receiver;
                indexer = ordProd.Indexer;
            }
            if (indexer == null) {
                if (!engine.TryEvaluateOrdinal(ord.Index, out indexer)) {
                    return null;
                }
            }
            if (receiver == null) {
                if (!engine.TryEvaluateOrdinal(ord.ReceiverPhrase, out receiver)) {
                    return null;
                }
            }
            if (rc is Torbetix.TypeModel.SelfOrdinalComplement) {
                //自序数補語の場合
                prod = indexer;
            }
            else {
                Torbetix.POrdinalReceiver obj = new Torbetix.POrdinalReceiver(receiver, indexer, ord.MeasureWord);
                prod = Torbetix.PConverter.CreateValue(obj.ResolveValue());
            }
            return prod;
        }
        /// <summary>
        /// Decides receiverValue for the candidate in this order. A receiver-call expression keeps
        /// the receiver from Create. A self particle equal to the pronoun takes the pronoun value.
        /// A self complement present in the statement is evaluated and, when needed, converted to
        /// the declaring type. With no receiver yet, the declaring object in scope is used, or the
        /// root object for static types. When none of these applies, an existing receiverValue is
        /// kept.
        /// </summary>
        internal bool BindReceiverFor(Torbetix.TypeModel.手順定義 candidate) {
            Torbetix.TypeModel.ISelfComplement 自 = candidate.GetReceiverComplement();
            if (expression is Torbetix.Ast.レシーバ呼出句) {
                //受け手付き手順呼出式
                return true;
            }
            else if (自 != null && 自.Particle == pronounParticle) {
                // The pronoun stands in for the self particle the statement omitted, set earlier
                // by TryExecute.
                receiverValue = pronounValue;
            }
            else if (自 != null && ((expression as Torbetix.TypeModel.IComplementOwner).Contains(自))) {
                if (this.TryGetSelfValue(自, out Torbetix.IProduireValue? selfValue)) {
                    // For an ordinal such as an element of a list, a self-ordinal complement takes
                    // the collection itself, while other self complements take the element.
                    if (selfValue is Torbetix.POrdinalReceiver) {
                        if (自 is Torbetix.TypeModel.SelfOrdinalComplement) {
                            receiverValue = (selfValue as Torbetix.POrdinalReceiver).Receiver;
                        }
                        else {
                            receiverValue = Torbetix.PConverter.CreateValue((selfValue as Torbetix.POrdinalReceiver).ResolveValue());
                        }
                    }
                    else if (selfValue != null) {
                        //自分自身を値とする。
                        if (selfValue.ProduireType.IsAssignable(candidate.DeclaringType)) {
                            //そのままで代入可能な場合
                            receiverValue = selfValue;
                        }
                        else {
                            // If the conversion fails, the unconverted value is kept, so binding
                            // still succeeds.
                            if (Torbetix.PConverter._ConvertTo(candidate.DeclaringType, selfValue, out Torbetix.IProduireValue prod)) {
                                receiverValue = prod;
                            }
                            else {
                                receiverValue = selfValue;
                            }
                        }
                    }
                }
                else {
                    receiverValue = null;
                }
                // Null here means the self value was missing or could not be evaluated. Error 310
                // is reported naming the self particle, or 311 when the candidate has no self
                // complement.
                if (receiverValue == null) {
                    //解析失敗
                    string sigName = candidate.Name;
                    // When there are several verbs, they are appended so the message identifies
                    // the sub-overload.
                    if (candidate.Verbs.Length > 1)
                        //サブ・オーバーロード
                        sigName += "(" + candidate.Verbs.ToString() + ")";
                    if (candidate.GetReceiverComplement() != null)
                        scope.ReportErrorNumber(310, new object?[] { candidate.GetReceiverComplement().Particle.Text, sigName }); //対象助詞
                    else
                        scope.ReportErrorNumber(311, new object?[] { candidate.Name });
                    return false;
                }
            }
            else if (receiverValue == null) {
                //候補者を暗黙の変数として使用する。
                receiverValue = scope.FindDeclaringObject(candidate);
                // A static declaring type falls back to its root object. If that is also missing,
                // an InvalidOperationException is thrown rather than an error being reported.
                if (receiverValue == null && candidate.DeclaringType.IsStatic) {
                    receiverValue = scope.GetRootObject(candidate.DeclaringType);
                    if (receiverValue == null) {
                        throw new System.InvalidOperationException("この有効範囲内に適切な『" + candidate.Name + "』手順がありません。");
                    }
                }
                else if (receiverValue == null) {
                    // A non-static procedure with no declaring object in scope cannot be bound, so
                    // this branch reports and fails.
                    if (candidate.GetReceiverComplement() != null)
                        scope.ReportErrorNumber(310, new object?[] { candidate.GetReceiverComplement().Particle.Text, candidate.Name }); //対象助詞
                    else
                        scope.ReportErrorNumber(311, new object?[] { candidate.Name });
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The pronoun particle is answered with a fresh それ代名詞字句, so matching sees the omitted
        /// particle as present.
        /// </summary>
        public bool TryGetPhrase(Torbetix.IPParticle particle, out Torbetix.Ast.IPhrase phrase) {
            if (particle == pronounParticle) {
                phrase = new Torbetix.Ast.それ代名詞字句();
                return true;
            }
            return (expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(particle, out phrase);
        }

        /// <summary>
        /// This overload does not apply the pronoun substitution; it forwards directly to the
        /// expression.
        /// </summary>
        public bool TryGetPhrase(Torbetix.TypeModel.IComplement complement, out Torbetix.Ast.IPhrase phrase) {
            return (expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(complement, out phrase);
        }

        /// <summary>
        /// Also counts a user complement whose particle is the pronoun particle, so overloads that
        /// need the omitted particle still match. The particle overload below has no such rule.
        /// </summary>
        public bool Contains(Torbetix.TypeModel.IComplement complement) {
            if ((expression as Torbetix.TypeModel.IComplementOwner).Contains(complement))
                return true;
            return complement is Torbetix.TypeModel.実補語定義型 && (complement as Torbetix.TypeModel.実補語定義型).Particle == pronounParticle;
        }

        public bool Contains(Torbetix.IPParticle particle) {
            return (expression as Torbetix.TypeModel.IComplementOwner).Contains(particle);
        }

        public Torbetix.TypeModel.PType? GetParameterType(Torbetix.TypeModel.IComplement complement) {
            // A user complement's type comes from its evaluated value, which also caches that
            // value for argument building.
            if (complement is Torbetix.TypeModel.実補語定義型) {
                return this.GetComplementType(complement as Torbetix.TypeModel.実補語定義型);
            }
            else if (complement is Torbetix.TypeModel.ISimpleComplement) {
                Torbetix.TypeModel.ISimpleComplement param = complement as Torbetix.TypeModel.ISimpleComplement;
                // Forces evaluation of every element phrase and then reads the slot at the
                // complement's positional index. When evaluation fails, the slot can stay unbound,
                // and null is returned.
                this.ProduceElementValues();
                Torbetix.IProduireValue? value = slots[param.Index].Value;
                if (value != null)
                    return value.ProduireType;
            }
            return null;
        }
        /// <summary>
        /// Evaluates the particle and reports the type of its value. An absent particle gives null.
        /// A POrdinal value gives its index's type under an ordinal complement and null under any
        /// other complement.
        /// </summary>
        public Torbetix.TypeModel.PType? GetComplementType(Torbetix.TypeModel.実補語定義型 complement) {
            if (this.TryGetParticleValue(complement.Particle, out Torbetix.IProduireValue? value)) {
                if (value is Torbetix.POrdinal) {
                    if (complement is Torbetix.TypeModel.IOrdinalComplement) {
                        value = (value as Torbetix.POrdinal).Indexer;
                    }
                    else {
                        value = null; // 序数ではダメな場合
                    }
                }
                if (value == null)
                    return null;
                return value.ProduireType;
            }
            return null;
        }
        /// <summary>
        /// A known receiver type wins. For an attributive-indicator object access, the static type
        /// of the receiver phrase is used without any evaluation. Otherwise the self value is
        /// evaluated. An ordinal receiver gives the collection's type for self-ordinal complements;
        /// for other complements it gives the element's type only when HasRuntimeBoundBase holds,
        /// and null otherwise.
        /// </summary>
        public Torbetix.TypeModel.PType? GetReceiverType(Torbetix.TypeModel.ISelfComplement complement) {
            if (this.ReceiverType != null)
                return this.ReceiverType;
            if ((expression as Torbetix.TypeModel.IComplementOwner).TryGetPhrase(complement.Particle, out Torbetix.Ast.IPhrase phrase)) {
                if (complement is Torbetix.TypeModel.SelfAttributiveIndicatorComplement) {
                    if (phrase is Torbetix.Ast.ObjectAccessPhrase) {
                        return (phrase as Torbetix.Ast.ObjectAccessPhrase).ReceiverPhrase.GetPType();
                    }
                }
            }
            if (this.TryGetSelfValue(complement, out Torbetix.IProduireValue? produire)) {
                if (produire is Torbetix.POrdinalReceiver) {
                    Torbetix.POrdinalReceiver ordproc = produire as Torbetix.POrdinalReceiver;
                    if (complement is Torbetix.TypeModel.SelfOrdinalComplement) {
                        produire = ordproc.Receiver;
                    }
                    else {
                        if (ordproc.Receiver.ProduireType.HasRuntimeBoundBase()) {
                            produire = Torbetix.PConverter.CreateValue(ordproc.ResolveValue());
                        }
                        else {
                            produire = null;
                        }
                    }
                }
                if (produire == null)
                    return null;
                return produire.ProduireType;
            }
            return null;
        }
        public string[] GetParticleNames() {
            return expression.GetParticleNames();
        }
        /// <summary>
        /// Static until a receiver value exists, after which the runtime type of that value is
        /// used.
        /// </summary>
        public Torbetix.TypeModel.PType? ReceiverType {
            get {
                if (receiverValue == null) {
                    return expression.ReceiverType;
                }
                return receiverValue.ProduireType;
            }
        }
        public int ComplementCount {
            get {
                return expression.ComplementCount;
            }
        }
        public int FormalComplementCount {
            get {
                return expression.FormalComplementCount;
            }
        }
        public Torbetix.Ast.動詞字句 動詞字句 {
            get {
                return expression.動詞字句;
            }
        }
        public Torbetix.TypeModel.動詞語 PVerb {
            get {
                return expression.PVerb;
            }
        }
        /// <summary>
        /// Calls scope.Construct() on every read; the result is not stored.
        /// </summary>
        public Torbetix.TypeModel.PType ScopeType {
            get {
                return scope.Construct();
            }
        }
        internal Torbetix.IProduireValue? GetReceiver() {
            return receiverValue;
        }
        /// <summary>
        /// The expression's own dynamic overloads are used when there are any; otherwise the verb's
        /// overloads are used.
        /// </summary>
        public Torbetix.TypeModel.OverloadCollection Overloads {
            get {
                if (expression is Torbetix.Ast.IDynamicCall) {
                    Torbetix.TypeModel.OverloadCollection over = (expression as Torbetix.Ast.IDynamicCall).Overloads;
                    if (over.Count > 0)
                        return over;
                }
                return expression.PVerb.Overloads;
            }
        }
        public Torbetix.TypeModel.手順定義 GetCurrentProcedure() {
            return currentProcedure;
        }
        public Torbetix.Ast.IPrototypeExpression GetPrototype() {
            return expression;
        }
        /// <summary>
        /// Always false for expressions that are not sentences.
        /// </summary>
        public bool UseReturnValue { 
            get {
                Torbetix.Ast.Sentence? sen = expression as Torbetix.Ast.Sentence;
                if (sen == null) {
                    return false;
                }
                return sen.UseReturnValue;
            } 
        }

        /// <summary>
        /// Constant true.
        /// </summary>
        public bool ForRuntime => true;

        public Torbetix.Ast.Sentence? BaseSentence {
            get {
                return expression.BaseSentence;
            }
        }
        /// <summary>
        /// A mutable struct stored in an array. Updates must go through slots[i] or be copied back
        /// into the array; a change made only to a local copy is lost.
        /// </summary>
        private struct ParticleSlot {
            public string ParticleName;
            public Torbetix.IProduireValue? Value;
            public bool IsBound;
        }
        /// <summary>
        /// Function-style elements are found either on the expression itself or on the prototype
        /// inside a receiver-call phrase; any other shape yields null.
        /// </summary>
        internal Torbetix.Ast.IPhrase[]? GetElementPhrases() {
            if (expression is Torbetix.Ast.FunctionStyleBasePhrase) {
                return (expression as Torbetix.Ast.FunctionStyleBasePhrase).GetElements();
            }
            else if (expression is Torbetix.Ast.レシーバ呼出句) {
                Torbetix.Ast.IPrototypeExpression proto = (expression as Torbetix.Ast.レシーバ呼出句).Prototype;
                if (proto is Torbetix.Ast.FunctionStyleBasePhrase) {
                    return (proto as Torbetix.Ast.FunctionStyleBasePhrase).GetElements();
                }
            }
            return null;
        }
        /// <summary>
        /// Evaluates each element phrase once, in order, and caches the result by position.
        /// Evaluation failure, or an engine state other than Running, returns null, but the values
        /// evaluated so far stay cached. The slots must have been sized from this same element
        /// list, which the constructor does.
        /// </summary>
        internal Torbetix.IProduireValue[]? ProduceElementValues() {
            Torbetix.Ast.IPhrase[]? phrases = this.GetElementPhrases();
            int plen = phrases != null ? phrases.Length : 0;
            Torbetix.IProduireValue[] produces = new Torbetix.IProduireValue[plen];
            for (int ii = 0; ii < plen; ii++) {
                // Copied out of the array, so the write-back below is what updates the cache.
                ParticleSlot v = slots[ii];
                if (!v.IsBound) {
                    if (!scope.TryEvaluateInner(phrases[ii], out Torbetix.IProduireValue pro)) {
                        return null;
                    }
                    v.Value = pro;
                    v.IsBound = true;
                    slots[ii] = v;
                }
                produces[ii] = v.Value;
                if (scope.GetEngineState() != Torbetix.EngineState.Running)
                    return null;
            }
            return produces;
        }
        /// <summary>
        /// Builds the candidate list from the match result's procedures when present. Otherwise it
        /// lists the overloads that FilterApplicable accepts, and failing that, all overloads, one
        /// per line. Fewer than two candidates report 118 with a typed description of the
        /// statement; two or more report 117 with the verb text.
        /// </summary>
        private void ReportNoMatch(Parsing.MatchResult2 procedure) {
            System.Text.StringBuilder candid = new System.Text.StringBuilder();
            int count;
            if (procedure.Procedures != null) {
                Torbetix.TypeModel.手順定義[] procline = procedure.Procedures;
                count = procline.Length;
                foreach (var over in procline) {
                    if (candid.Length > 0) {
                        candid.AppendLine();
                    }
                    candid.Append(over.GetDisplayString());
                }
            }
            else {
                Torbetix.TypeModel.OverloadCollection cpro = Overloads.FilterApplicable(expression);
                count = cpro.Count;
                if (count > 0) {
                    for (int ii = 0; ii < count; ii++) {
                        if (candid.Length > 0) {
                            candid.AppendLine();
                        }
                        candid.Append(cpro[ii].GetDisplayString());
                    }
                }
                else {
                    foreach (var over in Overloads) {
                        if (candid.Length > 0) {
                            candid.AppendLine();
                        }
                        candid.Append(over.GetDisplayString());
                    }
                }
            }
            if (count < 2) { //オーバーロードにマッチしない
                scope.ReportError(new Torbetix.ProduireException(118, new object?[] { DescribeStatement(expression), candid.ToString() }));
            }
            else {
                scope.ReportError(new Torbetix.ProduireException(117, new object?[] { expression.動詞字句.ActualText, candid.ToString() }));
            }
        }
        /// <summary>
        /// On a successful match the receiver is bound and the procedure recorded. If the match
        /// fails but the receiver type is PTypeManaged, the method returns true without recording
        /// anything, leaving the choice to dispatch at run time. Other failures report only when
        /// query is true.
        /// </summary>
        internal bool InvokeOverload(bool query) {
            Parsing.MatchResult2 pron = Overloads.Resolve(this, out Torbetix.TypeModel.手順定義 sub);
            if (Parsing.MatchResult.IsSuccessState(pron.State)) {
                if (this.BindReceiverFor(sub)) {
                    this.SetCurrentProcedure(sub);
                    return true;
                }
                return false;
            }
            else if (this.ReceiverType is Torbetix.TypeModel.PTypeManaged) {
                //動的なオーバーロード
                return true;
            }
            else {
                if (query)
                    this.ReportNoMatch(pron);
                return false;
            }
        }
        /// <summary>
        /// Collects the particle names of the first self complement of each overload, so an
        /// overload contributes at most one particle's names. Duplicates across overloads are kept.
        /// </summary>
        private static System.Collections.Generic.List<string> CollectSelfParticleNames(System.Collections.Generic.IList<Torbetix.TypeModel.手順定義> overloads) {
            System.Collections.Generic.List<string> aillerons = new System.Collections.Generic.List<string>();
            foreach (Torbetix.TypeModel.手順定義 sub in overloads) {
                Torbetix.TypeModel.IComplement[] complem = sub.Complements;
                for (int ii = 0; ii < complem.Length; ii++) {
                    if (complem[ii] is Torbetix.TypeModel.ISelfComplement) {
                        (complem[ii] as Torbetix.TypeModel.ISelfComplement).Particle.AddNamesTo(aillerons);
                        break;
                    }
                }
            }
            return aillerons;
        }
        /// <summary>
        /// Renders the overloads at the given indices in index-list order, one per line. Indices
        /// [2,0] give the display string of overs[2], then that of overs[0].
        /// </summary>
        private static string FormatCandidates(System.Collections.Generic.List<int> app, System.Collections.Generic.IList<Torbetix.TypeModel.手順定義> overs) {
            string[] patterns = new string[app.Count];
            for (int i = 0; i < app.Count; i++) {
                Torbetix.TypeModel.手順定義 currentProcedure = overs[app[i]];
                patterns[i] = currentProcedure.GetDisplayString();
            }
            return string.Join(System.Environment.NewLine, patterns);
        }

        /// <summary>
        /// A sentence is rendered as "[Type]particle" for each user complement, with "[無]" when the
        /// type is unknown, plus the text of any formal complements, then the verb's display name.
        /// Complements of types A and B with particles を and に give "[A]を[B]に" followed by the
        /// verb. Non-sentences yield only the verb text.
        /// </summary>
        private static string DescribeStatement(Torbetix.Ast.IPrototypeExpression statement) {
            if (statement is Torbetix.Ast.Sentence) {
                Torbetix.Ast.Sentence sen = statement as Torbetix.Ast.Sentence;
                System.Text.StringBuilder resultText = new System.Text.StringBuilder();
                foreach (Torbetix.Ast.IPhrase phrase in sen.Phrases) {
                    if (phrase is Torbetix.Ast.実補語句) {
                        Torbetix.Ast.実補語句 attr = phrase as Torbetix.Ast.実補語句;
                        Torbetix.TypeModel.PType? ptyp = attr.Expression.GetPType();
                        if (ptyp != null) {
                            resultText.Append("[" + ptyp.Name + "]");
                        }
                        else {
                            resultText.Append("[無]");
                        }
                        resultText.Append(attr.Particle.ActualText);
                    }
                    else if (phrase is Torbetix.Ast.形式補語字句) {
                        resultText.Append(phrase.ActualText);
                    }
                }
                resultText.Append(statement.PVerb.DisplayName);
                return resultText.ToString();
            }
            else {
                return statement.動詞字句.ActualText;
            }
        }
    }
}
