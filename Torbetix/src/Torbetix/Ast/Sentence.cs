/*
 * Sentence holds one statement as its phrase list plus a table from particle to argument phrase.
 * CollectArguments pops the phrases before a verb phrase off a PhraseStack and passes them, verb
 * last, to CreateFromPhrases. CreateFromPhrases scans backwards for the verb, records a 複文句 as the
 * former clause, and returns null on a 未知語字句, a 種類字句 or a verb it cannot resolve. SetPhrases then
 * rebuilds the phrase array and fills lastComplementDictionary, which the GetPhrase, TryGetPhrase,
 * Contains and GetParameterType lookups read. MarkMissingParticle, BindDefaultArgument and Replace
 * change that table afterwards.
 */
namespace Torbetix.Ast
{
    using App.Invocation;
    using Fragments;
    using Parsing;
    using Torbetix.TypeModel;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Sumireコードの文を表します。
    /// </summary>
    public sealed class Sentence : PhraseContainer , IPrototypeSentence, IProcedurePrototype, IComplementOwner, IVerbTokenOwner
    {
        /// <summary>
        /// Phrase array as rebuilt by SetPhrases. Unsupported 実補語句 items are swapped for
        /// ParseErrorPhrase, and quoted form complements are swapped for 形式補語字句.
        /// </summary>
        IPhrase[] phrases;
        /// <summary>
        /// Maps particle text to its argument phrase, and a later argument with the same particle
        /// overwrites an earlier one. A bare 助詞字句 stores its particle with a null value.
        /// </summary>
        ParticleTable<IPhrase> lastComplementDictionary = new ParticleTable<IPhrase>();
        動詞語 verb;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IPhrase verbPhrase;
        /// <summary>
        /// Assigned from outside through CallExpression. It is read by GetMethodInfo and Overloads.
        /// </summary>
        ProcedureCallExpression callExpression;
        PType scopeType;
        /// <summary>
        /// Incremented only in SetPhrases, so it reflects the phrases as first built, not later
        /// Replace or BindDefaultArgument changes.
        /// </summary>
        int complementCount;
        /// <summary>
        /// The 複文句 with the lowest index in the input list, because the backward scan lets each
        /// later-visited one overwrite the field.
        /// </summary>
        複文句 former;
        /// <summary>
        /// Defaults to true and changes only through SetUseReturnValue.
        /// </summary>
        bool useReturnValue = true;
        /// <summary>
        /// Cache for GetParticleNames, rebuilt whenever it is null or its length differs from the
        /// table count.
        /// </summary>
        string[] particleNames;
        /// <summary>
        /// Set by MarkMissingParticle. When it matches a requested particle, GetPhrase and
        /// TryGetPhrase return former instead of reading the table.
        /// </summary>
        IPParticle restrictedParticle;

        /// <summary>
        /// Private, so instances come only from CreateFromPhrases.
        /// </summary>
        private Sentence()
        {
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="particle">助詞を表す文字列</param>
        /// <returns></returns>
        public IPhrase GetPhrase(String particle)
        {
            // The string is turned into a particle with PParticle.Create, so both overloads share
            // one lookup path.
            return this.GetPhrase(PParticle.Create(particle));
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns></returns>
        public IPhrase GetPhrase(IPParticle particle)
        {
            // The restricted-particle redirect is checked before the table. former is returned
            // even when it is null.
            if (this.restrictedParticle != null
                && this.restrictedParticle.Contains(particle))
            {
                return this.former;
            }

            // Matching goes through TryGetMatching rather than an exact key, and a bare particle
            // yields a null phrase.
            if (this.lastComplementDictionary.TryGetMatching(particle, out IPhrase result))
                return result;

            return null;
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="particle">助詞を表す文字列</param>
        /// <param name="phrase">引数リストを受け取る変数</param>
        /// <returns></returns>
        public bool TryGetPhrase(String particle, out IPhrase phrase)
        {
            return this.TryGetPhrase(PParticle.Create(particle), out phrase);
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <param name="phrase">引数リストを受け取る変数</param>
        /// <returns></returns>
        public bool TryGetPhrase(IPParticle particle, out IPhrase phrase)
        {
            // Reports true together with former, even when no 複文句 was recorded and the phrase is
            // null.
            if (this.restrictedParticle != null
                && this.restrictedParticle.Contains(particle))
            {
                phrase = this.former;
                return true;
            }

            return this.lastComplementDictionary.TryGetMatching(particle, out phrase);
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="complement">補語定義</param>
        /// <param name="phrase">引数リストを受け取る変数</param>
        /// <returns></returns>
        public bool TryGetPhrase(IComplement complement, out IPhrase phrase)
        {
            // Only 実補語定義型 complements carry a particle to look up. Any other complement reports
            // false with a null phrase.
            if (complement is 実補語定義型 rc)
            {
                return this.TryGetPhrase(rc.Particle, out phrase);
            }

            phrase = null;
            return false;
        }

        /// <summary>
        /// 助詞による引数のマッチの判定を行います。
        /// </summary>
        /// <param name="particleString"></param>
        /// <returns></returns>
        public bool Contains(String particleString)
        {
            // Unlike GetPhrase, the Contains overloads use ContainsKey and ignore
            // restrictedParticle.
            return this.lastComplementDictionary.ContainsKey(PParticle.Create(particleString));
        }

        /// <summary>
        /// 助詞によるマッチの判定を行います。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns></returns>
        public bool Contains(IPParticle particle)
        {
            return this.lastComplementDictionary.ContainsKey(particle);
        }

        /// <summary>
        /// 要素のマッチの判定を行います。
        /// </summary>
        /// <param name="complement">補語</param>
        /// <returns></returns>
        public bool Contains(IComplement complement)
        {
            // The type checks run in this order and the first one that matches decides the result.
            // Ordinal and attributive complements also require the found phrase to be of the
            // expected phrase type.
            bool result = false;

            if (complement is 形式補語定義 dc)
            {
                return this.ContainsFormal(dc.NamePart);
            }
            if (complement is SelfOrdinalComplement osd)
            {
                // The complement matches only when its particle maps to a 主序数詞句 that osd.Match
                // accepts. Any other phrase type gives false.
                if(lastComplementDictionary.TryGetMatching(osd.Particle, out IPhrase phrase)
                    && phrase is 主序数詞句 columnPhrase)
                {
                    result = osd.Match(columnPhrase);
                }
                return result;
            }

            if (complement is SelfAttributiveIndicatorComplement sac)
            {
                // The argument must be an ObjectAccessPhrase whose member the complement accepts.
                if (lastComplementDictionary.TryGetMatching(sac.Particle, out IPhrase phrase)
                    && phrase is ObjectAccessPhrase objPhrase)
                {
                    result = sac.IsAcceptableMember(objPhrase);
                }
                return result;
            }

            if (complement is IOrdinalComplement mc)
            {
                if (lastComplementDictionary.TryGetMatching(mc.OrdinalParticle, out IPhrase phrase)
                    && phrase is 序数詞句 columnPhrase)
                {
                    result = mc.Match(columnPhrase);
                }
                return result;
            }

            // For a plain 実補語定義 the particle lookup alone decides the result, and the stored value
            // is not inspected.
            if(complement is 実補語定義 sc)
            {
                result = this.lastComplementDictionary.TryGetMatching(sc.Particle, out var val);
            }

            return result;
        }

        /// <summary>
        /// 形式補語の名前によるマッチの判定を行います。
        /// </summary>
        /// <param name="namePart">名前</param>
        /// <returns></returns>
        public bool ContainsFormal(string namePart)
        {
            // Compares namePart by exact string equality with the ActualText of each 形式補語字句 in
            // phrases. The table is not consulted.
            bool result = false;
            foreach (var item in phrases)
            {
                if (item is 形式補語字句 fc)
                {
                    if (namePart == fc.ActualText)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 指定した要素の型を取得します。取得できない場合はnullを返します。
        /// </summary>
        /// <param name="complement">補語定義</param>
        /// <returns></returns>
        public PType GetParameterType(IComplement complement)
        {
            // Only 実補語定義型 complements are typed through the table. Every other complement yields
            // null.
            if(complement is 実補語定義型 ec)
            {
                return GetParameterType(ec);
            }
            return null;
        }

        /// <summary>
        /// 指定した要素の型を取得します。取得できない場合はnullを返します。
        /// </summary>
        /// <param name="complement">補語定義</param>
        /// <returns></returns>
        public PType GetParameterType(実補語定義型 complement)
        {
            // A missing particle or a bare particle with a null value yields null.
            if (this.lastComplementDictionary.TryGetMatching(complement.Particle, out var phrase)
             && phrase != null)
            {
                // 序数型指定の場合
                if(complement is IOrdinalComplement ms
                    && phrase is 序数詞句 numberPhrase)
                {
                    return numberPhrase.Index.GetPType();
                }

                return phrase.GetPType();
            }
            return null;
        }

        /// <summary>
        /// 指定した要素の型を取得します。取得できない場合はnullを返します。
        /// </summary>
        /// <param name="complement">補語定義</param>
        /// <returns></returns>
        public PType GetReceiverType(ISelfComplement complement)
        {
            // The lookup is keyed by the complement's own particle, and a null value yields null.
            if (this.lastComplementDictionary.TryGetMatching(complement.Particle, out var vttr)
                && vttr != null)
            {
                var columnComplement = complement as SelfOrdinalComplement;

                // A 主序数詞句 yields its receiver's type only for a matching SelfOrdinalComplement.
                // Otherwise it yields null, with no fallback to the phrase's own type.
                if (vttr is 主序数詞句 columnPhrase)
                {
                    if (columnComplement != null && columnComplement.Match(columnPhrase))
                        return columnPhrase.ReceiverPhrase.GetPType();
                }
                else
                {
                    return vttr.GetPType();
                }
            }

            return null;
        }

        // 助詞のリストを取得
        public String[] GetParticleNames()
        {
            // Keys are copied in the table's enumeration order. The array is rebuilt only when the
            // entry count changes.
            if(this.particleNames == null || this.particleNames.Length != lastComplementDictionary.Count)
            {
                particleNames = new string[lastComplementDictionary.Count];
                int i = 0;
                foreach (var item in lastComplementDictionary)
                {
                    particleNames[i++] = item.Key;
                }
            }
            return particleNames;
        }

        /// <summary>
        /// 型
        /// </summary>
        public PType ReceiverType
        {
            get 
            {
                // Always null for a Sentence.
                return null;
            }
        }

        #region 実行時に必要な処理

        /// <summary>
        /// Binds the method's DefaultParticle to an argument written without a particle. It does
        /// nothing when the method defines no default particle.
        /// </summary>
        internal void BindDefaultArgument(手順定義 methodInfo)
        {
            if (methodInfo.DefaultParticle == null)
                return;

            // A verbless single-phrase sentence binds that phrase directly.
            if (this.phrases.Length == 1 && this.verb == null)
            {
                ApplyDefaultParticle(methodInfo.DefaultParticle, this.phrases[0]);
            }
            else
            {
                PhraseCollection table = new PhraseCollection();
                // Scans every phrase except the last, skipping whitespace and commas. Any
                // particle-bearing phrase clears the run, so only the unparticled phrases after
                // the final particle remain. For example, [A, を, B, C, verb] leaves B and C.
                for (int i = 0; i < phrases.Length - 1; i++)
                {
                    var ohs = phrases[i];
                    if (!PPhrase.IsWhiteSpace(ohs)
                        && ohs.PhraseType != PhraseTypes.カンマ字句)
                    {
                        if (ohs is 助詞字句
                            || ohs is 実補語句
                            || ohs is 連体詞の字句)
                        {
                            table.Clear();
                        }
                        else
                        {
                            table.Add(ohs);
                        }
                    }
                }
                // An empty run leaves the table unchanged.
                if (table.Count > 0)
                {
                    ApplyDefaultParticle(methodInfo.DefaultParticle, table.GetSinglePhrase());
                }
            }
        }

        private void ApplyDefaultParticle(IPParticle particle, IPhrase phrase)
        {
            // A null phrase removes the matching entries instead of storing null.
            if (phrase != null)
            {
                // Writes under particle.Text, replacing any existing entry for that exact text.
                this.lastComplementDictionary[particle.Text] = phrase;
            }
            else
            {
                this.lastComplementDictionary.RemoveMatching(particle);
            }
        }

        #endregion

        /// <summary>
        /// 文オブジェクトを構成する字句オブジェクトを置換えます。
        /// </summary>
        /// <param name="oldPhrase">置換えたい字句</param>
        /// <param name="newPhrase">新しい字句</param>
        public override void Replace(IPhrase oldPhrase, IPhrase newPhrase)
        {
            // Identical references need no work.
            if (oldPhrase == newPhrase)
                return;

            base.Replace(oldPhrase, newPhrase);

            // Direct replacements are collected here and written after the loop, so the table is
            // not modified while it is being enumerated.
            ParticleTable<IPhrase> tbl2 = new ParticleTable<IPhrase>();

            foreach (var item in this.lastComplementDictionary)
            {
                var val = item.Value;
                if (val == oldPhrase)
                {
                    tbl2[item.Key] = newPhrase;
                }
                else if (val is ProcedureCallExpression pcep
                    && pcep.Expression == oldPhrase)
                {
                    tbl2[item.Key] = newPhrase;
                }
                else if (val is IRefactorableElement re)
                {
                    // Nested refactorable values and phrase containers are updated in place and
                    // keep their table entry.
                    re.Replace(oldPhrase, newPhrase);
                }
                else if (val is IPhraseContainer vpcr)
                {
                    PPhrase.Replace(vpcr.Phrases, oldPhrase, newPhrase);
                }
            }

            if (tbl2.Count == 0)
                return;

            foreach (var item in tbl2)
            {
                this.lastComplementDictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// 指定した助詞に対応する文字列を取得または設定します。
        /// </summary>
        /// <param name="particleString">助詞</param>
        /// <returns>助詞に対応する文字列</returns>
        public String this[String particleString]
        {
            get
            {
                // Returns the argument's ActualText, or null for an unknown particle or a bare
                // particle.
                var particle = PParticle.Create(particleString);
                return this[particle];
            }
        }

        /// <summary>
        /// 指定した助詞に対応する文字列を取得または設定します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns>助詞に対応する文字列</returns>
        public String this[IPParticle particle]
        {
            get
            {
                // A null particle returns null before any lookup.
                if (particle == null)
                    return null;

                if (this.lastComplementDictionary.TryGetMatching(particle, out IPhrase result))
                    return result?.ActualText;
                else
                    return null;
            }
        }

        /// <summary>
        /// 文に含まれるすべての字句のリストを取得します。
        /// </summary>
        public override IPhrase[] Phrases
        {
            get { return this.phrases; }
        }

        /// <summary>
        /// Filled on the first read of Text and then reused for later reads.
        /// </summary>
        string textCache;

        /// <summary>
        /// 文に含まれる字句の文字列を取得します。
        /// </summary>
        public override String Text
        {
            get
            {
                if (this.textCache == null)
                {
                    // Joins every phrase, whitespace included, unlike ActualText, which drops
                    // whitespace and newlines.
                    this.textCache = PPhrase.JoinText(phrases);
                }
                return this.textCache;
            }
        }

        /// <summary>
        /// 引数の一覧を取得します。
        /// </summary>
        public int ComplementCount
        {
            get 
            {
                return this.complementCount;
            }
        }

        /// <summary>
        /// 形式補語の数を取得します。
        /// </summary>
        public int FormalComplementCount
        {
            get
            {
                // Recounted on every call, so it includes 形式補語字句 created while phrases was
                // rebuilt.
                int result = 0;
                for (int i = 0; i < this.phrases.Length; i++)
                {
                    if (this.phrases[i] is 形式補語字句)
                        result++;
                }
                return result;
            }
        }

        /// <summary>
        /// 補語の内容を文字列のシーケンスとして取得します。
        /// </summary>
        /// <returns></returns>
        public string[] GetComplementStrings()
        {
            List<string> list = new List<string>();
            for (int i = 0; i < this.phrases.Length; i++)
            {
                var phrase = this.phrases[i];
                // Form complements and real complements are kept in source order, and every other
                // phrase type is skipped.
                if (phrase is 形式補語字句)
                {
                    list.Add(phrase.Text);
                }
                else if (phrase is 実補語句)
                {
                    list.Add(phrase.Text);
                }

                // 連体詞型は格納しない
            }
            return list.ToArray();
        }

        /// <summary>
        /// 動詞を取得します。
        /// </summary>
        public 動詞語 PVerb { get { return this.verb; } }

        /// <summary>
        /// 呼び出し式を取得または設定します。
        /// </summary>
        public ProcedureCallExpression CallExpression
        {
            get { return this.callExpression; }
            set { this.callExpression = value; }
        }

        /// <summary>
        /// 手順呼出しを行う場合に、動作の最後に実行される字句を取得します。
        /// これは動詞(ID)字句または、DoubleQuotedPhrase(GroupValue)字句です。
        /// </summary>
        public IPhrase VerbPhrase
        {
            get
            {
                return verbPhrase;
            }
        }

        /// <summary>
        /// 動詞を含む字句を取得します。
        /// </summary>
        public 動詞字句 動詞字句 => this.verbPhrase as 動詞字句;

        /// <summary>
        /// フレーズの種類を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.Sentence;
            }
        }

        /// <summary>
        /// 文が参照できる変数が格納されている型定義情報を取得します。
        /// </summary>
        public PType ScopeType
        {
            get
            {
                return this.scopeType;
            }
        }

        /// <summary>
        /// この値が参照するプロトタイプが実行時に用いられることを表す値を取得します。
        /// </summary>
        public bool ForRuntime => false;

        /// <summary>
        /// 自分自身を取得します。
        /// </summary>
        public Sentence BaseSentence => this;

        /// <summary>
        /// 引数の助詞文字列を取得します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns>助詞文字列</returns>
        public string GetParticleString(IPParticle particle)
        {
            // 連体修飾用の助詞「の」はそのまま戻す
            if (particle.Text == "の")
                return particle.Text;

            // Returns the particle text of the first 実補語句 or 助詞字句 in source order that the given
            // particle contains. It returns null when none does.
            string result = null;
            for (int i = 0; i < this.phrases.Length; i++)
            {
                var complement = this.phrases[i];
                if (complement is 実補語句 rexpr)
                {
                    if (particle.Contains(rexpr.Particle.Text))
                    {
                        result = rexpr.Particle.Text;
                        break;
                    }
                }
                else if (complement is 助詞字句 particleToken)
                {
                    if (particle.Contains(particleToken.Text))
                    {
                        result = particleToken.Text;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 複文部分を取得します。
        /// </summary>
        public 複文句 Former => this.former;

        #region IActualText メンバ
        /// <summary>
        /// 実行時に実際に発生するテキストを取得します。
        /// 文字列は正規化されない場合があります。
        /// </summary>
        public override string ActualText
        {
            get
            {
                StringBuilder buffer = new StringBuilder();
                for (int i = 0; i < phrases.Length; i++)
                {
                    var phrase = phrases[i];
                    // Whitespace and newline phrases are dropped here, unlike Text.
                    if (!PPhrase.IsWhiteSpaceNewLine(phrase))
                    {
                        buffer.Append(phrase.ActualText);
                    }
                }
                return buffer.ToString();
            }
        }
        #endregion IActualText メンバ

        /// <summary>
        /// 返値を使用するかどうかを取得します
        /// </summary>
        public bool UseReturnValue => this.useReturnValue;

        /// <summary>
        /// この値が動詞の候補を含む場合はそれを返し、それ以外の場合は、動詞のオーバーロードを返します。
        /// </summary>
        public OverloadCollection Overloads
        {
            get
            {
                // Candidates held by a dynamic call take precedence only when there is at least
                // one. Otherwise the verb's own overloads are used.
                if (this.callExpression is DynamicCallExpression dce)
                {
                    OverloadCollection result = dce.Overloads;
                    if (result.Count > 0)
                        return result;
                }

                return this.PVerb.Overloads;
            }
        }

        /// <summary>
        /// 返値を使用するかどうかを設定します
        /// </summary>
        internal void SetUseReturnValue(bool value)
        {
            this.useReturnValue = value;
        }

        /// <summary>
        /// Rebuilds phrases and fills the table and complementCount. It must run after verb is set,
        /// because the particle checks and the と handling read it.
        /// </summary>
        private void SetPhrases(IList<IPhrase> phrases)
        {
            // 文として使用する要素の数分のサイズを持つリストを作成
            PhraseCollection tokens = new PhraseCollection(phrases.Count);

            // マルチプレックス補語のためのフラグ
            bool isReductLPos = this.verb != null && this.verb.ContainsParticle("と");
            MultiplexParticleDummyPhrase multiplexParticleDummy = null;

            for (int i = 0; i < phrases.Count; i++)
            {
                var item = phrases[i];

                if (item is 実補語句 ce)
                {// 実名補語
                    string particleText = ce.Particle.Text;
                    if (this.verb != null)
                    {
                        // With a verb present, a particle it does not accept turns the complement
                        // into a ParseErrorPhrase. That error phrase is neither counted nor
                        // stored. と is exempt from this check.
                        if (!verb.ContainsParticle(particleText)
                            && !(ce.Particle is ToParticleToken))
                        {
                            tokens.Add(new ParseErrorPhrase("PE-61", "動詞『" + verb.Name + "』に対応しない形式補語です", ce.Phrases));
                            continue;
                        }
                    }

                    var ohs = ce.Expression;
                    // と arguments accumulate in multiplexParticleDummy. When the verb has no と,
                    // "AとBとCを" maps を to a dummy holding A, B and C and counts one complement.
                    // When the verb has と, "AとBを" maps と to A and を to B and counts two.
                    if (ce.Particle is ToParticleToken aptkn)
                    {
                        if (multiplexParticleDummy == null)
                        {
                            multiplexParticleDummy = new MultiplexParticleDummyPhrase();
                            if (isReductLPos)
                            {
                                // The first と argument is stored directly and counted once.
                                this.lastComplementDictionary[particleText] = ohs;
                                this.complementCount++;
                            }
                        }
                        else if (isReductLPos)
                        {
                            // From the second と argument on, the と entry points at the dummy, so
                            // "AとBとCを" maps と to {A, B}.
                            this.lastComplementDictionary[particleText] = multiplexParticleDummy;
                        }
                        multiplexParticleDummy.Elements.Add(ohs);
                    }
                    else
                    {
                        if (multiplexParticleDummy != null)
                        {
                            // When the verb has no と, the argument that closes the run joins the
                            // dummy, and its particle maps to the whole group.
                            if (!isReductLPos)
                            {
                                multiplexParticleDummy.Elements.Add(ohs);
                                this.lastComplementDictionary[particleText] = multiplexParticleDummy;
                            }
                            else
                            {
                                this.lastComplementDictionary[particleText] = ohs;
                            }
                        }
                        else
                        {
                            this.lastComplementDictionary[particleText] = ohs;
                        }

                        // Any non-と complement ends the current と run, so the next と starts a new
                        // dummy.
                        multiplexParticleDummy = null;
                        this.complementCount++;
                    }
                    tokens.Add(ce);
                }
                else if (item is DoubleQuotedPhrase psOperator)
                {
                    // 表記上、実名補語にしか見えないが、
                    // これを動詞の区切りとして扱う場合
                    if (this.verb != null
                        && psOperator.ActualPhrase != null
                        && this.verb.HasFormComplement(psOperator.ActualPhrase.Text))
                    {
                        tokens.Add(new 形式補語字句(psOperator, this));
                    }
                    else
                    {
                        tokens.Add(item);
                    }
                }
                else if (item is 形式補語字句 pfi)
                {// 形式補語
                    // Existing form complements are attached to this sentence and counted.
                    pfi.ParentSentence = this;
                    tokens.Add(item);
                    this.complementCount++;
                }
                else if (item is 助詞字句)
                {
                    IPParticle particle = ((助詞字句)item).ToParticle();
                    // A bare particle is recorded with a null argument, so Contains sees it as
                    // present.
                    this.lastComplementDictionary.SetMatching(particle, null);
                    tokens.Add(item);
                }
                else
                {
                    tokens.Add(item);
                }
            }

            this.phrases = tokens.ToArray();
        }

        /// <summary>
        /// 手順定義を取得します。
        /// </summary>
        /// <returns></returns>
        public 手順定義 GetMethodInfo()
        {
            // Resolution order is the bound call's MethodInfo, then the only overload, then the
            // single overload that FilterApplicable accepts for this sentence. Otherwise the
            // result is null.
            if (this.callExpression != null
                && this.callExpression.MethodInfo != null)
                return this.callExpression.MethodInfo;

            if (this.verb.Overloads.Count == 1)
                return this.verb.Overloads.FirstItem;

            // 適用可能なオーバーロードが一つだけの場合はそれを取り出す
            var targets = this.verb.Overloads.FilterApplicable(this);
            if (targets.Count == 1)
                return targets[0];

            return null;
        }

        public override string ToString()
        {
            return $"{Text}({GetType().Name}):{this.Range.Start.LineNo}";
        }

        internal static Sentence CreateFromPhrases(IList<IPhrase> phrases, IVariableTable body)
        {
            // An empty list throws ArgumentException.
            if (phrases.Count == 0)
                throw new ArgumentException(nameof(phrases));

            Sentence result = new Sentence();

            bool stopConj = false;
            IPhrase verbPhrase = null;

            // Scans from the end because the verb comes last. The first verb-like phrase met
            // becomes the verb, and verb-like phrases further left are ignored.
            for (int i = phrases.Count - 1; i > -1; i--)
            {
                var phrase = phrases[i];

                if (PPhrase.IsWhiteSpaceNewLine(phrase))
                    continue;

                if (phrase is 動詞字句 verbKind && verbPhrase == null)
                {
                    verbPhrase = phrase;
                    verbKind.ParentSentence = result;
                    result.verb = verbKind.Verb;
                    continue;
                }

                // Before a verb is found, every quoted phrase is consumed here. It becomes the
                // verb if it wraps a 動詞字句 or if its text resolves through body. Otherwise it is
                // skipped and the scan goes on.
                if (phrase is DoubleQuotedPhrase qph
                    && verbPhrase == null)
                {
                    // 二重引用符でくくられる場合、用言として使用された場合
                    // 文字列、数値等のリテラルは動詞ではないので除外
                    if (qph.ActualPhrase is 動詞字句)
                    {
                        result.verb = ((動詞字句)qph.ActualPhrase).Verb;
                        verbPhrase = qph;
                        continue;
                    }

                    // 二重引用符でくくられる場合、名前として戻した場合
                    if (body.TryResolveVerb(qph.ActualText, out result.verb))
                    {
                        verbPhrase = phrase;
                    }
                    continue;
                }

                // 動詞より前の字句はすべて「複文中の文」の識別文字。
                if (phrase.PhraseType == PhraseTypes.複文句)
                {
                    複文句 sentenceGroup = phrase as 複文句;
                    result.former = sentenceGroup;
                }
                else if (phrase is 未知語字句 || phrase is 種類字句)
                {
                    // Any 未知語字句 or 種類字句 makes the whole list fail to form a sentence.
                    stopConj = true;
                }
                else if (verbPhrase == null && phrase is IVerbTokenOwner vbo)
                {
                    verbPhrase = vbo.動詞字句;
                    result.verb = vbo.PVerb;
                }
            }

            if (verbPhrase != null)
            {
                // A verb phrase without a resolved verb is looked up by its ActualText, and null
                // is returned if that also fails. When no verb phrase exists, the sentence is
                // built with a null verb.
                if(result.verb == null && !body.TryResolveVerb(verbPhrase.ActualText, out result.verb))
                {
                    return null;
                }

                result.verbPhrase = verbPhrase;
            }

            // Checked after verb resolution, so either failure returns null.
            if (stopConj)
            {
                return null;
            }

            result.SetPhrases(phrases);

            // The scope type comes from body.Construct() and is captured once at creation.
            result.scopeType = body.Construct();

            return result;
        }

        /// <summary>
        /// Pops phrases from the top of the scanner that belong to verb and places them before
        /// phrase in source order. pars counts complement-like phrases, and rev above zero stops
        /// after that many. For example, with rev 1 the loop stops once the first complement is
        /// taken.
        /// </summary>
        internal static IPhrase CollectArguments(PhraseStack scanner, IPhrase phrase, 動詞語 verb, IVariableTable body, int rev)
        {
            int pars = 0;

            PhraseCollection phraseList = new PhraseCollection();

            while (scanner.Count > 0)
            {
                IPhrase currentPhrase = scanner.Peek();

                if(currentPhrase is 実補語句 ce)
                {
                    // An accepted particle is taken as-is. A particle text that names a form
                    // complement is turned into a 形式補語字句.
                    if (verb.ContainsParticle(ce.Particle.Text))
                    {
                        phraseList.Insert(0, scanner.Pop());
                    }
                    else if (verb.HasFormComplement(ce.Text))
                    {
                        phraseList.Insert(0, new 形式補語字句(ce.Text, ce.Range));
                        scanner.Pop();
                    }
                    else
                    {
                        // この場合、検索された名前未満の補語を全て消費するのは
                        // 多くの場合間違いであるのでここでは処理しない
                        if (pars > 0 && ce.Particle is ToParticleToken)
                        {
                            phraseList.Insert(0, scanner.Pop());
                        }
                        else
                        {
                            break;
                        }
                    }
                    ++pars;
                }
                else if (currentPhrase is 形式補語字句 ps)
                {// 形式補語
                    // An unaccepted form complement returns only the collected phrases combined,
                    // without phrase and without building a sentence.
                    if (verb.HasFormComplement(ps.Text))
                    {
                        phraseList.Insert(0, scanner.Pop());
                    }
                    else
                    {
                        return phraseList.GetSinglePhrase();
                    }
                    ++pars;
                }
                else if (currentPhrase is DoubleQuotedPhrase ps2)
                {// 二重引用符
                    if (ps2.ActualPhrase is 動詞字句)
                    {
                        // A quoted verb is taken as an argument. A quoted form-complement name is
                        // converted, and any other quoted phrase ends collection the same way as
                        // an unaccepted form complement.
                        phraseList.Insert(0, scanner.Pop());
                    }
                    else if (verb.HasFormComplement(ps2.ActualText))
                    {
                        phraseList.Insert(0, new 形式補語字句(ps2, null));
                        scanner.Pop();
                    }
                    else
                    {
                        return phraseList.GetSinglePhrase();
                    }
                    ++pars;
                }
                else if (currentPhrase is 複文句 sntn)
                {
                    // A 複文句 is taken and always ends the scan, since nothing earlier can belong to
                    // this verb.
                    scanner.Pop();
                    phraseList.Insert(0, currentPhrase);
                    ++pars;
                    break;
                }
                else if(currentPhrase is WhileSuffixPhrase)
                {
                    // 巻戻しが発生し、引数の部分に繰り返すを認める
                    // 「繰り返す」と対になる「条件(限定)」は二つの節の文頭であるため
                    // 二つ先読みする必要があると考えられる。
                    // かなり複雑な実装になるので、ここでは確保しない
                    if (verb.IsReservedVerb(ReservedVerbs.繰り返す))
                    {
                        phraseList.Insert(0, scanner.Pop());
                        ++pars;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // Phrases of other kinds are taken but not counted toward rev.
                    phraseList.Insert(0, scanner.Pop());
                }

                if (rev > 0 && pars == rev)
                    break;
            }

            // With nothing collected, a verb that needs complements returns phrase unchanged, and
            // a bare 動詞字句 becomes a NoArgsPrototypePhrase.
            if (phraseList.Count == 0)
            {
                if (verb.MinimumComplementCount > 0)// 動詞『{verb.Name}』は処理対象を指定する引数が必要です。
                    return phrase;
                if (phrase is 動詞字句 == false)
                    phraseList.Add(phrase);
                else
                    return new NoArgsPrototypePhrase((動詞字句)phrase, body.Construct());
            }
            else
            {
                // phrase goes last, so the backward scan in CreateFromPhrases meets it first.
                phraseList.Add(phrase);
            }

            // When no sentence forms, the popped phrases are returned combined by GetSinglePhrase
            // rather than pushed back onto the scanner.
            var sntc = CreateFromPhrases(phraseList, body);

            if (sntc != null)
            {
                return sntc;
            }

            return phraseList.GetSinglePhrase();
        }

        internal void MarkMissingParticle(params IPParticle[] particles)
        {
            // Counts the requested particles that are absent from the table. Exactly one absent
            // particle becomes restrictedParticle, two or more clear it, and none leaves it
            // unchanged.
            int numOfAcces = 0;
            for (int i = 0; i < particles.Length; i++)
            {
                if (!Contains(particles[i]))
                {
                    if (numOfAcces == 0)
                    {
                        this.restrictedParticle = particles[i];
                    }
                    else
                    {
                        this.restrictedParticle = null;
                    }
                    numOfAcces++;
                }
            }
        }
    }
}
