/*
 * Splits a call's phrase sequence into particle-keyed arguments. The constructor walks the phrases
 * once: real complements go into argumentTable under their particle, and runs of 「と」 are gathered
 * into a MultiplexParticleDummyPhrase. Bare particles are registered without a value, formal
 * complements are only counted, and the first other phrase ends the region. What follows, up to a
 * 連体詞の字句, becomes DefaultArgument, also reachable as 「の」. Lookups, type queries and matching
 * against complement definitions read the table, while formal-complement checks, particle names
 * and text rescan the raw phrases array.
 */
using System;
using System.Collections.Generic;
using Fragments;
using Torbetix.TypeModel;
using System.Text;

namespace Torbetix.Ast
{
    /// <summary>
    /// 助詞テーブルを持つ複合字句を表現します。
    /// </summary>
    public class ComplementContainer : PhraseContainer, IComplementOwner
    {
        /// <summary>
        /// The original array is kept as given, including phrases after the argument region.
        /// </summary>
        protected IPhrase[] phrases;
        /// <summary>
        /// Maps each particle to its argument phrase. A value can be null for a bare particle, or a
        /// MultiplexParticleDummyPhrase holding a 「と」 group.
        /// </summary>
        protected ParticleTable<IPhrase> argumentTable = new ParticleTable<IPhrase>();
        /// <summary>
        /// Null when nothing is left after the complement region, or when the first phrase left is
        /// a 連体詞の字句.
        /// </summary>
        public readonly IPhrase DefaultArgument;
        /// <summary>
        /// Formal complements never enter argumentTable, so ComplementCount adds this count
        /// separately.
        /// </summary>
        int formmalComplementCount;

        /// <summary>
        /// <see cref="ComplementContainer"/>クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="phrases">補語字句シーケンス</param>
        /// <param name="verb">関連付けられる動詞</param>
        public ComplementContainer(IPhrase[] phrases, 動詞語 verb)
        {
            // フラグを初期化
            bool isReductLPos = verb != null && verb.ContainsParticle("と");
            // Same 「と」 grouping rules as Sentence.SetPhrases, without parse errors or complement
            // counting.
            var multiplexParticleDummy = default(MultiplexParticleDummyPhrase);

            int i = 0;
            // A null phrases array throws NullReferenceException here. A null verb is allowed and
            // only turns off the separate 「と」 rule.
            for (; i < phrases.Length; i++)
            {
                var phrase = phrases[i];
                if (phrase is 実補語句 ce)
                {
                    string particleText = ce.Particle.Text;
                    var ohs = ce.Expression;
                    // Worked example for "Aと Bと Cを" with a verb that has no 「と」: the first と
                    // creates the dummy holding [A], the second adds B, and を adds C and maps を to
                    // the dummy, so the table has only を. If the verb takes 「と」, the first と maps
                    // と to A itself, the second remaps と to the dummy [A, B], and を maps to C
                    // alone.
                    if (ce.Particle is ToParticleToken aptkn)
                    {
                        if (multiplexParticleDummy == null)
                        {
                            multiplexParticleDummy = new MultiplexParticleDummyPhrase();
                            if (isReductLPos)
                            {
                                this.argumentTable[particleText] = ohs;
                            }
                        }
                        else if (isReductLPos)
                        {
                            this.argumentTable[particleText] = multiplexParticleDummy;
                        }
                        multiplexParticleDummy.Elements.Add(ohs);
                    }
                    else
                    {
                        // A non-と complement ends the current 「と」 run. When the verb has no 「と」
                        // parameter, the run joins this complement's argument; otherwise the run
                        // stays under と and this particle gets only its own expression.
                        if (multiplexParticleDummy != null)
                        {
                            if (!isReductLPos)
                            {
                                multiplexParticleDummy.Elements.Add(ohs);
                                this.argumentTable[particleText] = multiplexParticleDummy;
                            }
                            else
                            {
                                this.argumentTable[particleText] = ohs;
                            }
                        }
                        else
                        {
                            this.argumentTable[particleText] = ohs;
                        }

                        // Resetting here means a later 「と」 starts a new group instead of extending
                        // this one.
                        multiplexParticleDummy = null;
                    }
                }
                else if (phrase is 形式補語字句)
                {// 形式補語
                    formmalComplementCount++;
                }
                else if (phrase is 助詞字句)
                {
                    IPParticle particle = ((助詞字句)phrase).ToParticle();
                    // A bare particle is registered with a null value. Lookups that find it yield
                    // null, and GetParameterType and GetReceiverType treat it like a missing
                    // particle.
                    this.argumentTable.AssignMatching(particle, null);
                }
                else if (!PPhrase.IsWhiteSpaceNewLine(phrase)
                    && phrase.PhraseType != PhraseTypes.カンマ字句)
                {// それ以外の字句が出現した場合は探索終了
                    // The complement region ends at the first phrase that is not whitespace, a
                    // comma or a complement; i keeps that position for the next loop.
                    break;
                }
            }

            // The phrases from there up to the first 連体詞の字句 form one default argument.
            PhraseCollection res = new PhraseCollection();
            // This continues from the index where the first loop stopped and takes every phrase,
            // whitespace and later complements included.
            for (; i < phrases.Length; i++)
            {
                var phrase = phrases[i];

                // 連体詞未満の部分を処理
                if (phrase is 連体詞の字句)
                    break;

                res.Add(phrase);
            }
            if (res.Count > 0)
            {
                var ohs = res.GetSinglePhrase();

                // 多重代入フラグが立っている場合
                if (multiplexParticleDummy != null
                     && isReductLPos == false)
                {
                    // A 「と」 run left open by the first loop, for a verb without 「と」, absorbs the
                    // default argument. For "Aと B", DefaultArgument becomes the dummy [A, B].
                    multiplexParticleDummy.Elements.Add(ohs);
                    this.DefaultArgument = multiplexParticleDummy;
                }
                else
                {
                    this.DefaultArgument = ohs;
                }

                // The default argument is reachable by 「の」 only when no explicit 「の」 complement
                // exists.
                if (!this.argumentTable.ContainsKey(PParticle.の))
                {
                    this.argumentTable.AssignMatching(PParticle.の, this.DefaultArgument);
                }
            }
            // Formal-complement scans, GetParticleNames, GetComplementStrings and ActualText read
            // this array, not the table.
            this.phrases = phrases;
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="particle">助詞を表す文字列</param>
        /// <returns></returns>
        public IPhrase GetPhrase(String particle)
        {
            // Builds a fresh PParticle from the text on each call. It returns null both when
            // nothing is found and when the stored phrase is null.
            return this.GetPhrase(PParticle.Create(particle));
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns></returns>
        public IPhrase GetPhrase(IPParticle particle)
        {
            if (this.argumentTable.TryGetMatching(particle, out IPhrase result))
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
            return this.argumentTable.TryGetMatching(particle, out phrase);
        }

        /// <summary>
        /// 引数リストを取得します。
        /// </summary>
        /// <param name="complement">補語定義</param>
        /// <param name="phrase">引数リストを受け取る変数</param>
        /// <returns></returns>
        public bool TryGetPhrase(IComplement complement, out IPhrase phrase)
        {
            // Only real complement definitions carry a particle, so any other IComplement, formal
            // ones included, gives false with phrase set to null.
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
            return this.argumentTable.ContainsKey(PParticle.Create(particleString));
        }

        /// <summary>
        /// 助詞によるマッチの判定を行います。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns></returns>
        public bool Contains(IPParticle particle)
        {
            return this.argumentTable.ContainsKey(particle);
        }

        /// <summary>
        /// 要素のマッチの判定を行います。
        /// </summary>
        /// <param name="complement">補語</param>
        /// <returns></returns>
        public bool Contains(IComplement complement)
        {
            // The branches are tried in order, so a complement that fits several of these types is
            // judged by the first. Formal complements are found by exact, case-sensitive
            // comparison of NamePart with each 形式補語字句's ActualText, not through the table.
            if (complement is 形式補語定義 dc)
            {
                for (int i = 0; i < this.phrases.Length; i++)
                {
                    var phrase = this.phrases[i];
                    if (phrase is 形式補語字句 par)
                    {

                        if (dc.NamePart == par.ActualText)
                            return true;
                    }
                }
                return false;
            }
            if (complement is SelfOrdinalComplement osd)
            {
                // ParticleTokenの検索メソッドを呼出す
                if (!this.argumentTable.TryGetMatching(osd.Particle, out IPhrase phrase))
                {
                    return false;
                }
                // The entry must be a 主序数詞句 that osd.Match accepts; any other phrase kind under
                // that particle fails.
                if (phrase is 主序数詞句 columnPhrase)
                {
                    return osd.Match(columnPhrase);
                }
                return false;
            }

            // Attributive indicator complements are never matched by this container.
            if (complement is SelfAttributiveIndicatorComplement)
            {
                return false;
            }

            // Ordinary ordinal complements look the phrase up through OrdinalParticle.Particle and
            // need a 序数詞句 that mc.Match accepts.
            if (complement is IOrdinalComplement mc)
            {
                // ParticleTokenの検索メソッドを呼出す
                if (!this.argumentTable.TryGetMatching(mc.OrdinalParticle.Particle, out IPhrase phrase))
                {
                    return false;
                }
                if (phrase is 序数詞句 columnPhrase)
                {
                    return mc.Match(columnPhrase);
                }
                return false;
            }

            if (complement is 実補語定義 sc)
            {
                if (!this.argumentTable.TryGetMatching(sc.Particle, out IPhrase phrase))
                {
                    return false;
                }
                // An explicit real complement rejects an ordinal phrase unless it is a 主序数詞句.
                if (phrase is 主序数詞句 == false && phrase is 序数詞句)
                {
                    return false;
                }
                return true;
            }

            // Complement kinds not handled above never match.
            return false;
        }

        /// <summary>
        /// 形式補語の名前によるマッチの判定を行います。
        /// </summary>
        /// <param name="namePart">名前</param>
        /// <returns></returns>
        public bool ContainsFormal(string namePart)
        {
            // Runs the same scan as the formal branch of Contains, keyed by a plain name string.
            // It stops at the first 形式補語字句 whose ActualText equals namePart, and gives false for
            // an empty array.
            bool result = false;
            for (int i = 0; i < this.phrases.Length; i++)
            {
                var phrase = this.phrases[i];
                if (phrase is 形式補語字句 fc)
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
            if (complement is 実補語定義型 ec)
            {
                // Non-real complements have no particle to look up, so they get null.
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
            // A missing particle and a null entry both give null, so a bare particle has no
            // parameter type.
            if (this.argumentTable.TryGetMatching(complement.Particle, out var phrase) && phrase != null)
            {
                // 序数型指定の場合
                if (complement is IOrdinalComplement ms
                        && phrase is 序数詞句 numberPhrase)
                {
                    // For an ordinal complement over a 序数詞句, the type comes from the ordinal's
                    // Index phrase, not the whole phrase. A 序数詞句 under a non-ordinal complement
                    // gets its own type.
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
            // As in GetParameterType, a missing particle or a null entry gives null.
            if (this.argumentTable.TryGetMatching(complement.Particle, out var vttr)
                && vttr != null)
            {
                if (complement is SelfOrdinalComplement columnComplement && vttr is 主序数詞句 columnPhrase)
                {
                    if (columnComplement.Match(columnPhrase))
                        return columnPhrase.ReceiverPhrase.GetPType();
                }

                // A 主序数詞句 that does not match falls through to its own type, unlike Sentence,
                // which returns null.
                return vttr.GetPType();
            }
            return null;
        }

        /// <summary>
        /// 助詞のリストを取得します。
        /// </summary>
        /// <returns></returns>
        public string[] GetParticleNames()
        {
            // Built once from the particle tokens in order and not refreshed if the table is
            // changed through the indexer.
            if (this.particleNames == null)
            {
                // Names come from 助詞字句 and 実補語句 only, in source order across the whole array, with
                // duplicates kept. Formal complements and the 「の」 added for DefaultArgument are
                // absent. For "Aと Bと Cを" the result is と, と, を.
                List<string> result = new List<string>();

                for (int i = 0; i < phrases.Length; i++)
                {
                    var complem = phrases[i];
                    if (complem is 助詞字句 particleToken)
                    {
                        result.Add(particleToken.ActualText);
                    }
                    else if (complem is 実補語句 rsc)
                    {
                        result.Add(rsc.Particle.ActualText);
                    }
                }
                particleNames = result.ToArray();
            }
            return particleNames;
        }

        /// <summary>
        /// Null until GetParticleNames first runs.
        /// </summary>
        private string[] particleNames;

        /// <summary>
        /// 指定した助詞に対応する字句を取得または設定します。
        /// </summary>
        /// <param name="particleString">助詞</param>
        /// <returns>助詞に対応する引数</returns>
        public IPhrase this[String particleString]
        {
            get
            {
                // Creates a new PParticle from the text on every access, then uses the IPParticle
                // indexer.
                var particle = PParticle.Create(particleString);
                return this[particle];
            }
            set
            {
                var particle = PParticle.Create(particleString);
                this[particle] = value;
            }
        }

        /// <summary>
        /// 指定した助詞に対応する字句を取得または設定します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns>助詞に対応する引数</returns>
        public IPhrase this[IPParticle particle]
        {
            get
            {
                // Returns null when no phrase is found or when the stored phrase is null.
                if (this.argumentTable.TryGetMatching(particle, out var result))
                {
                    return result;
                }
                return null;
            }
            set
            {
                // Writes only through SetMatching, so DefaultArgument and formmalComplementCount
                // keep their values.
                this.argumentTable.SetMatching(particle, value);
            }
        }

        /// <summary>
        /// 補語字句の一覧を取得します。
        /// </summary>
        public override IPhrase[] Phrases
        {
            get { return this.phrases; }
        }

        /// <summary>
        /// 補語の数を取得します。
        /// </summary>
        public int ComplementCount
        {
            // Worked example for a verb without 「と」: "Aと Bを" yields one を entry holding the dummy
            // [A, B], so the count is 1, not 2.
            get
            {
                // Counts table keys, including a 「の」 added for the default argument and particles
                // set with null.
                return this.argumentTable.Count + this.formmalComplementCount;
            }
        }

        /// <summary>
        /// 形式補語の数を取得します。
        /// </summary>
        public int FormalComplementCount
        {
            get
            {
                return this.formmalComplementCount;
            }
        }

        /// <summary>
        /// 補語の内容を文字列のシーケンスとして取得します。
        /// </summary>
        /// <returns></returns>
        public string[] GetComplementStrings()
        {
            // Collects the Text of each formal and real complement in source order. Bare
            // particles, the default argument and other phrases are left out, so the length can
            // differ from ComplementCount.
            List<string> list = new List<string>();
            for (int i = 0; i < this.phrases.Length; i++)
            {
                var phrase = this.phrases[i];
                if (phrase is 形式補語字句)
                {
                    list.Add(phrase.Text);
                }
                else if (phrase is 実補語句 rc)
                {
                    list.Add(phrase.Text);
                }

                // 連体詞型は格納しない
            }
            return list.ToArray();
        }

        /// <summary>
        /// 実行時に実際に発生するテキストを取得します。
        /// 文字列は正規化されない場合があります。
        /// </summary>
        public override string ActualText
        {
            get
            {
                // Joins the ActualText of every non-whitespace phrase across the whole array,
                // including the default argument and anything after it. An empty array gives an
                // empty string.
                StringBuilder buffer = new StringBuilder();
                for (int i = 0; i < phrases.Length; i++)
                {
                    var phrase = phrases[i];
                    if (!PPhrase.IsWhiteSpaceNewLine(phrase))
                    {
                        buffer.Append(phrase.ActualText);
                    }
                }
                return buffer.ToString();
            }
        }

        /// <summary>
        /// 字句の種類を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.ComplementContainer;
            }
        }

        // 文字列
        public override string ToString()
        {
            // Combines Text, the runtime type name (so subclasses show their own name) and the
            // start line number of Range.
            return $"{Text}({GetType().Name}):{this.Range.Start.LineNo}";
        }
    }
}
