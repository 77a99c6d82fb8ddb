/*
 * Describes a callable procedure for the type model. Subclasses supply the complements, verb,
 * return-value facts and declaring type, and this base class derives signature, display and
 * declaration strings and particle lists from them. It also scores how well a call prototype fits
 * the procedure, returning a MatchResult whose State, Distance and Depth let the caller rank
 * candidates. The only state held here is the two signature caches. They are filled on first use
 * and never cleared, so Complements, UniqueName and HasReturnValue must not change once a
 * signature has been requested.
 */
using App.Invocation;
using Parsing;
using Torbetix.Ast;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// Every derived string and match result reads the abstract getters again on each call, so
	/// subclasses should return the same values each time they are read.
	/// </summary>
	[種類("手順定義", DocUrl = "/core/reflection/defprocedure.htm")]
	public abstract class 手順定義 : IPMemberInfo, IProduireClass
	{
		public abstract AccessModifiers Modifier
		{
			get;
		}

		public abstract IComplement[] Complements
		{
			get;
		}

		public abstract bool HasReturnValue
		{
			get;
		}

		public abstract PType ReturnValueType
		{
			get;
		}

		public abstract bool MustUseReturnValue
		{
			get;
		}

		public abstract PType DeclaringType
		{
			get;
		}


		public abstract string Verb
		{
			get;
		}
			
		/// <summary>
		/// Cache for GetSignature(false). It stays null until the first call and is never reset
		/// afterwards.
		/// </summary>
		private string ou;
		/// <summary>
		/// Cache for GetSignature(true). It is kept apart from ou because the receiver is written
		/// differently in interface form.
		/// </summary>
		private string ouForInterface;

		public abstract IPName Verbs
		{
			get;
		}

		/// <summary>
		/// 規定の助詞。
		/// </summary>
		public abstract IPParticle DefaultParticle { get; }

		public abstract bool IsNounForm { get; }

		/// <summary>
		/// この手順定義のシグネチャ文字列を取得します。
		/// </summary>
		public string GetSignature(bool forInterface)
		{
			// Built once per flag and kept in ou or ouForInterface, so later calls return the stored text.
			string cached = forInterface ? ouForInterface : ou;
			if (cached == null)
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				IComplement[] cs = Complements;
				if (cs != null && cs.Length > 0)
				{
					// The per-complement strings go through SortedArrayList before they are
					// joined. Their order in the text is therefore whatever that collection
					// enumerates, not necessarily the order of declaration.
					SortedArrayList<string> si = new SortedArrayList<string>();
					for (int i = 0; i < cs.Length; i++)
					{
						IComplement c = cs[i];
						if (c is ISelfComplement)
						{
							ISelfComplement sc = c as ISelfComplement;
							if (forInterface)
							{
								// In interface form the receiver is written with the fixed "[自分]"
								// prefix instead of the declaring type's full name, so the text
								// does not depend on which type declares the procedure.
								si.Add("[自分]" + sc.Particle.Text);
							}
							else
							{
								si.Add("[" + DeclaringType.FullName + "]" + sc.Particle.Text);
							}
						}
						else if (c is 実補語定義)
						{
							実補語定義 mc = c as 実補語定義;
							if (mc.ParamType == null)
							{
								si.Add(mc.Particle.Text);
							}
							else
							{
								si.Add("[" + mc.ParamType.FullName + "]" + mc.Particle.Text);
							}
						}
						else if (c is UserSingleParameter)
						{
							// A UserSingleParameter contributes only its index. Moving it to
							// another position therefore changes the signature.
							si.Add(i.ToString());
						}
					}
					foreach (string s in si)
					{
						builder.Append(s);
						builder.Append(",");
					}
				}
				// Formal complements do not appear in the list above. They reach the signature
				// through UniqueName, which is followed by ":" when the procedure returns a value,
				// as in "[T]に,Name:".
				builder.Append(UniqueName);
				if (HasReturnValue)
				{
					builder.Append(":");
				}
				cached = builder.ToString();
				if (forInterface)
				{
					ouForInterface = cached;
				}
				else
				{
					ou = cached;
				}
			}
			return cached;
		}

		public string[] GetParticles()
		{
			IComplement[] cs = Complements;
			// Unlike most members here, this method reads Complements.Length without a null check,
			// so it requires a non-null array.
			List<string> o = new List<string>(cs.Length);
			for (int i = 0; i < cs.Length; i++)
			{
				IComplement c = cs[i];
				// Attributive real complements are left out. A particle may add several names
				// through AddNamesTo, while a formal complement adds exactly one NamePart.
				if (c is 実補語定義 && !(c is IAttributiveComplement))
				{
					(c as 実補語定義).Particle.AddNamesTo(o);
				}
				else if (c is 形式補語定義)
				{
					形式補語定義 h = c as 形式補語定義;
					o.Add(h.NamePart);
				}
			}
			return o.ToArray();
		}

		internal MatchResult MatchProcedure(IProcedurePrototype seq, PType useType)
		{
			// Matches without a type check and with no receiver type supplied. Match may still
			// derive a preceding value from the prototype's sentence.
			return Match(seq, useType, false, false, null);
		}

		internal MatchResult MatchWithReceiverType(IProcedurePrototype seq, PType useType, PType left)
		{
			// Enables the type check and supplies the type of the preceding value directly, so the
			// sentence is not consulted.
			return Match(seq, useType, true, true, left);
		}

		internal MatchResult MatchForCall(IProcedurePrototype seq, PType useType)
		{
			// Enables the type check but lets Match derive the preceding value from the sentence.
			return Match(seq, useType, true, false, null);
		}

		private MatchResult Match(IProcedurePrototype seq, PType useType, bool typeMatch, bool left, PType leftType)
		{
			bool isSelfComplemented = false;

			MatchResult mo = new MatchResult();
			// Matching starts at PerfectMatch and can only be lowered: to Match by weaker levels,
			// or to Mismatch.
			mo.State = MatchState.PerfectMatch;
			mo.IsPrecise = DeclaringType.IsGlobalClass;

			int matchCount = 0;
			int midCount = 0;

			Sentence s = seq.BaseSentence;
			// When no receiver type is supplied, a Former on the base sentence counts as a
			// preceding value. That value can then fill exactly one complement the call omits.
			if (left == false)
			{
				if (s != null)
				{
					if (s.Former != null)
					{
						leftType = s.Former.GetPType();
						left = true;
					}
				}
			}
			foreach (IComplement c in Complements)
			{
				// A ProcedureExtendSingleParameter anywhere ends matching at once with State
				// Match. Distance and Depth keep what was accumulated so far, and the
				// return-value, receiver and count checks below are skipped.
				if (c is ProcedureExtendSingleParameter)
				{
					mo.State = MatchState.Match;
					return mo;
				}
                if (c is ISimpleComplement)
                {
                    // A simple complement must appear in the prototype. Perfect adds 1 to
                    // Distance, and Matched and Positive only count. Any other level is not
                    // counted, so the final count check fails later.
                    if (((IComplementOwner)seq).Contains(c) == false)
                    {
                        mo.State = MatchState.Mismatch;
                        break;
                    }
                    PType pt = seq.GetParameterType(c);
                    MatchLevels ml = ((ISimpleComplement)c).MatchType(pt);
                    if (ml == MatchLevels.Matched)
                    {
                        matchCount++;
                    }
                    else if (ml == MatchLevels.Perfect)
                    {
                        matchCount++;
                        mo.Distance += 1;
                    }
                    else if (ml == MatchLevels.Positive)
                    {
                        matchCount++;
                    }
                }
				else if (!(c is ExtendParameter))
				{
                    // Once a Missing branch has set Mismatch without breaking, the loop keeps
                    // running but skips every remaining non-simple complement.
                    if (mo.State != MatchState.Mismatch)
                    {
                        if (c is ISelfComplement)
                        {
                            isSelfComplemented = true;
                        }
                        MatchLevels ml;
                        if (c is IComplementMatch)
                        {
                            ml = ((IComplementMatch)c).Match(seq, useType, typeMatch);
                        }
                        else
                        {
                            // A complement without IComplementMatch passes without being counted,
                            // so it does not help meet seq.ComplementCount.
                            ml = MatchLevels.Passed;
                        }

                        if (ml == MatchLevels.Matched)
                        {
                            matchCount++;
                            if (c is ISelfComplement)
                            {
                                mo.IsVariantMatch = true;
                            }
                        }
                        else if (ml == MatchLevels.Perfect)
                        {
                            matchCount++;
                            if (c is ISelfComplement)
                            {
                                mo.IsVariantMatch = true;
                            }
                            mo.Distance += 1;
                        }
                        else if (ml == MatchLevels.ReceiverPassed)
                        {
                            mo.IsVariantMatch = true;
                        }
                        else if (ml == MatchLevels.Positive)
                        {
                            matchCount++;
                            mo.State = MatchState.Match;
                        }
                        else if (ml == MatchLevels.Mismatched)
                        {
                            mo.State = MatchState.Mismatch;
                            break;
                        }
                        else if (ml == MatchLevels.Missing)
                        {
                            midCount++;
                            if (left == false || midCount > 1)
                            {
                                mo.State = MatchState.Mismatch;
                            }
                            else
                            {
                                実補語定義 li = c as 実補語定義;
                                if (li.IsLiteral)
                                {
                                    // A literal complement filled from the preceding value must
                                    // satisfy MatchLiteral. If it does, the match is lowered to
                                    // Match.
                                    if (li.MatchLiteral(seq) == MatchLevels.Mismatched)
                                    {
                                        mo.State = MatchState.Mismatch;
                                        continue;
                                    }
                                    mo.State = MatchState.Match;
                                }
                                else
                                {
                                    // A variant parameter type accepts the preceding value without
                                    // any check. A typed one is compared with
                                    // GetConvertibleMatch2: Perfect adds to Distance, Matched
                                    // lowers to Match, and anything else gives Mismatch.
                                    if (PType.IsVariant(li.ParamType) == false)
                                    {
                                        if (li.ParamType != null && leftType != null)
                                        {
                                            switch (PType.GetConvertibleMatch2(li.ParamType, leftType))
                                            {
                                                case MatchLevels.Perfect: mo.Distance++; break;
                                                case MatchLevels.Matched: mo.State = MatchState.Match; break;
                                                default: mo.State = MatchState.Mismatch; continue;
                                            }
                                        }
                                        else
                                        {
                                            // Here left is always true, so this reports Mismatch
                                            // only when leftType is set and ParamType is null.
                                            // When leftType is null, State is unchanged and Depth
                                            // is not increased.
                                            if (left == false || leftType != null)
                                            {
                                                mo.State = MatchState.Mismatch;
                                            }
                                            continue;
                                        }
                                    }
                                    // MissingかつBaseSequenceのある場合のみ、
                                    // 直前の変数のタイプと一致したことにする
                                }
                                // Depth counts a complement filled from the preceding value, which
                                // matchCount does not.
                                mo.Depth++;
                            }
                        }
                    }
                }
			}
			// ReturnsBoolean is set whenever the prototype's use of the return value equals
			// HasReturnValue, whether or not either side is true.
			if (seq.UseReturnValue == HasReturnValue)
			{
				mo.ReturnsBoolean = true;
			}

			bool isMatched = (mo.State != MatchState.Mismatch);
			if (isMatched)
			{
				// Without a receiver complement, a member of a non-global type requires
				// DeclaringType.IsAssignable(useType) to accept the used type.
				if (!isSelfComplemented && !DeclaringType.IsGlobalClass)
				{
					isMatched = DeclaringType.IsAssignable(useType);
				}
				if (MustUseReturnValue)
				{
					if (seq.UseReturnValue == false)
					{
						isMatched = false;
					}
				}
				if (isMatched)
				{
					// Example: a procedure takes two complements and is called with one plus a
					// preceding value. The supplied one gives matchCount 1 and the filled one only
					// adds to Depth, so the match holds only if seq.ComplementCount is 1.
					isMatched = (matchCount == seq.ComplementCount);
				}
				if (!isMatched)
				{
					mo.State = MatchState.Mismatch;
				}
			}
			// Depth gains matchCount even when the result is Mismatch.
			mo.Depth += matchCount;
			if (!left && isMatched == false)
			{
				// MissingOne is reported only when there is no preceding value and exactly one
				// complement was missing.
				if (midCount == 1)
				{
					mo.State = MatchState.MissingOne;
				}
			}
			return mo;
		}

		internal bool MatchesFormalComplements(IProcedurePrototype seq)
		{
			bool matched = true;
			int matchCount = 0;
			// Every formal complement must occur in the prototype, and the totals must be equal. A
			// prototype with an extra formal complement therefore fails.
			foreach (IComplement c in Complements)
			{
				if (c is 形式補語定義)
				{
					if (((IComplementOwner)seq).Contains(c) == false)
					{
						matched = false;
						break;
					}
					matchCount++;
				}
			}
			if (matched)
			{
				matched = (matchCount == seq.FormalComplementCount);
			}
			return matched;
		}



		public virtual string GetDescription()
		{
			return null;
		}

		public string GetParticlesStrings()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			AppendParticlesStrings(builder, true);
			return builder.ToString();
		}

		public void AppendParticlesStrings(System.Text.StringBuilder builder, bool showVariableName)
		{
			IComplement[] complements = Complements;
			if (complements == null)
			{
				return;
			}
			ISelfComplement sc = null;
			for (int i = 0; i < complements.Length; i++)
			{
				IComplement c = complements[i];
				if (c == null)
				{
					continue;
				}
				// These two receiver forms are tested before the general ISelfComplement branch.
				// If they also implement that interface, they are written in place rather than
				// moved to the front.
				if(c is SelfOrdinalComplement)
                {
					SelfOrdinalComplement li = c as SelfOrdinalComplement;
					builder.Append("[" + DeclaringType.Name + "]");
					builder.Append("の");
					AppendName(builder, li, showVariableName);
					builder.Append(li.OrdinalParticle.Text);
				}
				else if(c is SelfAttributiveIndicatorComplement)
                {
					SelfAttributiveIndicatorComplement li = c as SelfAttributiveIndicatorComplement;
					builder.Append("[" + DeclaringType.Name + "]");
					builder.Append("の");
					AppendName(builder, li, showVariableName);
					builder.Append(li.Particle.Text);
				}
				else if (c is ISelfComplement)
				{
					// A plain receiver is held back and inserted at the front after the loop. If
					// there are several, the last one wins.
					sc = c as ISelfComplement;
				}
				else if (c is 形式補語定義)
				{
					形式補語定義 mmc = c as 形式補語定義;
					builder.Append(mmc.NamePart);
					builder.Append(" ");
				}
				else if (c is ExtendParameter)
				{
					continue;
				}
				else if(c is ProcedureExtendSingleParameter)
                {
					continue;
                }
				else if (c is 実補語定義)
				{
					実補語定義 mc = c as 実補語定義;
					// Optional complements are wrapped in 〈〉.
					if (!mc.IsEssential)
					{
						builder.Append("〈");
					}
					AppendName(builder, mc, showVariableName);
					builder.Append(mc.Particle.Text);
					if (!mc.IsEssential)
					{
						builder.Append("〉");
					}
				}
				else if (c is PTypeManagedParameter)
				{
					PTypeManagedParameter ue = c as PTypeManagedParameter;
					builder.Append(ue.Info.Name);
				}
				else if(c is UserSingleParameter)
                {
					continue;
                }
				else
                {
					// Any complement kind not handled above causes this exception, so each new
					// complement class needs a branch here.
					throw new InvalidOperationException();
                }
			}
			if (sc != null)
			{
				string sStr;
				if (showVariableName)
				{
					sStr = "[" + DeclaringType.Name + "]";
				}
				else
				{
					sStr = "～";
				}
				sStr += sc.Particle.Text;
				builder.Insert(0, sStr);
			}
		}

		private void AppendName(System.Text.StringBuilder builder, 実補語定義 mc, bool showVariableName)
		{
			// With variable names shown, the output is 【name】 or 【name:Type】. Without them it is
			// 【Type】 when the value type is displayed, otherwise ～.
			if (showVariableName)
			{
				builder.Append("【");
				builder.Append(mc.ParameterName);
				if (mc.IsDisplayValueType)
				{
					builder.Append(":" + mc.ParamType.Name);
				}
				builder.Append("】");
			}
			else
			{
				if (mc.IsDisplayValueType)
				{
					builder.Append("【");
					builder.Append(mc.ParamType.Name);
					builder.Append("】");
				}
				else
				{
					builder.Append("～");
				}
			}
		}

		public bool ContainsParticle(string particle)
		{
			IComplement[] complements = Complements;
			if (complements == null)
			{
				return false;
			}
			for (int i = 0; i < complements.Length; i++)
			{
				IComplement c = complements[i];
				if (c == null)
				{
					continue;
				}
				// Only receiver and real complements are searched. A null array, or no matching
				// particle, gives false.
				if (c is ISelfComplement)
				{
					if ((c as ISelfComplement).Particle.Contains(particle))
					{
						return true;
					}
				}
				else if (c is 実補語定義)
				{
					if ((c as 実補語定義).Particle.Contains(particle))
					{
						return true;
					}
				}
			}
			return false;
		}

		public virtual string GetDisplayString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			AppendLongString(builder);
			if (HasReturnValue)
			{
				builder.Append(":");
				// A variant return type writes only the ":" marker. Members of a global class end
				// with "@" and the class name.
				if (!PType.IsVariant(ReturnValueType))
				{
					builder.Append(ReturnValueType.Name);
				}
			}
			if (DeclaringType.IsGlobalClass)
			{
				builder.Append("@");
				builder.Append(DeclaringType.Name);
			}
			return builder.ToString();
		}

		public virtual string GetSignatureString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			AppendLongString(builder);
			return builder.ToString();
		}

		private void AppendLongString(System.Text.StringBuilder builder)
		{
			IComplement[] complements = Complements;
			if (complements != null && complements.Length > 0)
			{
				bool hasSelfComplement = false;
				for (int i = 0; i < complements.Length; i++)
				{
					if (complements[i] is ISelfComplement)
					{
						hasSelfComplement = true;
					}
				}
                if (!hasSelfComplement && !DeclaringType.IsGlobalClass)
                {
                    // 自分を使った補語が定義されていないなら、型名で修飾
                    builder.Append(DeclaringType.Name);
                    builder.Append("：");
                }
				
				AppendParticlesStrings(builder, true);
			}
            else
            {
                // Without any complements, a non-global type still prefixes its name so the verb
                // is qualified.
                if(!DeclaringType.IsGlobalClass)
                {
                    builder.Append(DeclaringType.Name);
                    builder.Append("：");
                }
            }
			// The verb always comes last, after any type prefix and particle text.
			builder.Append(Verb);
		}

		public string GetDeclearString(bool showVariableName)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			IComplement[] complements = Complements;
			if (complements != null && complements.Length > 0)
			{
				// Unlike AppendLongString, this never adds a type-name prefix.
				AppendParticlesStrings(builder, showVariableName);
			}
			builder.Append(Verb);
			return builder.ToString();
		}

		internal virtual bool CanMatchWith(IProcedurePrototype seq, bool isLateBinding, IVariableTable variables)
		{
			return true;
		}




		public virtual bool IsEqualSignature(手順定義 target)
		{
			if (target == this)
			{
				return true;
			}
			// Verbs must be equal before any complement is compared.
			if (Verb != target.Verb)
			{
				return false;
			}
			bool matched = true;
			int IComplementCount = 0;
			int SIComplementCount = 0;
			IComplement[] t1s = target.Complements;
			foreach (IComplement c1 in Complements)
			{
				if (c1 is 実補語定義)
				{
					実補語定義 c1i = c1 as 実補語定義;
					SIComplementCount++;
					IComplement c2;
					// Each real complement is looked up in the target by particle. A missing
					// optional complement is tolerated, but a missing essential one ends the
					// comparison.
					if (target.FindParticle(c1i.Particle, out c2))
					{
						IComplementCount++;
					}
					else
					{
						if (c1i.IsEssential)
						{
							matched = false;
							break;
						}
					}
				}
				else if (c1 is PScopeParameter)
				{
					IComplementCount++;
				}
				else if (c1 is 形式補語定義)
				{
					形式補語定義 fc1 = c1 as 形式補語定義;
					SIComplementCount++;
					// Every formal complement in the target with the same NamePart adds to the
					// count, so duplicate name parts there count more than once.
					foreach (IComplement c2 in t1s)
					{
						if (c2 is 形式補語定義)
						{
							形式補語定義 fc2 = c2 as 形式補語定義;
							if (fc1.NamePart == fc2.NamePart)
							{
								IComplementCount++;
							}
						}
					}
				}
			}
			if (matched)
			{
				// Example: this has an essential を and an optional に, and the target has only を.
				// One complement is found, which equals the target's length of 1, so the
				// signatures are equal.
				matched = (IComplementCount == t1s.Length);
			}
			return matched;
		}

		private bool FindParticle(IPParticle particle, out IComplement target)
		{
			IComplement[] cs = Complements;
			// Returns the first real complement whose particle set contains the given particle.
			// Complements must be non-null.
			for (int i = 0; i < cs.Length; i++)
			{
				if (cs[i] is 実補語定義)
				{
					実補語定義 c = cs[i] as 実補語定義;
					if (c.Particle.Contains(particle))
					{
						target = c;
						return true;
					}
				}
			}
			target = null;
			return false;
		}



		public string GetName(動詞語 verb)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			IComplement[] cs = Complements;
			if (cs != null)
			{
				for (int i = 0; i < cs.Length; i++)
				{
					if (cs[i] is 形式補語定義)
					{
						形式補語定義 mmc = cs[i] as 形式補語定義;
						builder.Append(mmc.NamePart);
					}
				}
			}
			// Formal name parts appear in declaration order, followed by the given verb's
			// DisplayName rather than Verb.
			builder.Append(verb.DisplayName);
			return builder.ToString();
		}

		internal MatchResult MatchParameterTypes(PType[] types)
		{
			MatchResult mo = new MatchResult();
			mo.State = MatchState.PerfectMatch;
			IComplement[] cs = Complements;
			// Parameter types are compared by position, so the counts must be equal. A complement
			// that is neither real nor simple still takes up a position but is skipped.
			if (cs != null && cs.Length == types.Length)
			{
				mo.State = MatchState.PerfectMatch;
				for (int i = 0; i < cs.Length; i++)
				{
					PType t = types[i];
					MatchLevels ml;
					if (cs[i] is 実補語定義)
					{
						ml = PType.GetMatchLevel((cs[i] as 実補語定義).ParamType, t);
					}
					else if (cs[i] is ISimpleComplement)
					{
						ml = (cs[i] as ISimpleComplement).MatchType(t);
					}
					else
					{
						continue;
					}
					// Mismatched stops the scan. Matched or Positive lowers the result to Match,
					// and other levels leave it unchanged.
					if (ml == MatchLevels.Mismatched)
					{
						mo.State = MatchState.Mismatch;
						break;
					}
					else if (ml == MatchLevels.Matched || ml == MatchLevels.Positive)
					{
						mo.State = MatchState.Match;
					}
				}
			}
			else
			{
				mo.State = MatchState.Mismatch;
			}
			return mo;
		}

		public 実補語定義型 FindComplement(IPParticle particle)
		{
			foreach (IComplement c in Complements)
			{
				if (c is 実補語定義型)
				{
					実補語定義型 c2 = c as 実補語定義型;
					// Particles are compared by reference identity, unlike 補語定義を取得, which matches
					// on a particle string.
					if ((object)c2.Particle == (object)particle)
					{
						return c2;
					}
				}
			}
			return null;
		}

		public string Name
		{
			get
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				IComplement[] cs = Complements;
				// Formal name parts appear in declaration order, followed by Verb. UniqueName
				// instead passes them through SortedArrayList.
				if (cs != null)
				{
					for (int i = 0; i < cs.Length; i++)
					{
						if (cs[i] is 形式補語定義)
						{
							形式補語定義 mmc = cs[i] as 形式補語定義;
							builder.Append(mmc.NamePart);
						}
					}
				}
				builder.Append(Verb);
				return builder.ToString();
			}
		}


		public virtual string Yomigana
		{
			get
			{
				return null;
			}
		}

		public virtual string Roman
		{
			get
			{
				return NamingComparer.ToRoman(Yomigana);
			}
		}

		public virtual bool IsAbstract
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsStatic
		{
			get
			{
				return false;
			}
		}

		#region Property

		internal ISelfComplement GetReceiverComplement()
		{
			return GetComplementOfType<ISelfComplement>();
		}

		internal T GetComplementOfType<T>()
			where T : class, IComplement
		{
			IComplement[] cs = Complements;
			if (cs != null)
			{
				for (int i = 0; i < cs.Length; i++)
				{
					// Returns the first complement of type T in declaration order, or null when
					// there is none or the array is null.
					if (cs[i] is T)
					{
						return cs[i] as T;
					}
				}
			}
			return default(T);
		}

		public virtual string VerbShortName
		{
			get
			{
				return null;
			}
		}

		public bool HasDefaultParticle
		{
			get
			{
				return DefaultParticle != null;
			}
		}

		public virtual bool IsCreateMethod
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// この名前空間型のエンティティがデザイナで表示されるかどうかを示します。
		/// 規定値はTrueです。
		/// </summary>
		public virtual bool VisibleOnDesigner
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 他のメソッドとの識別に使用可能なエンティティ固有の名前を取得します。
		/// </summary>
		public virtual string UniqueName
		{
			get
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				IComplement[] cs = Complements;
				if (cs != null && cs.Length > 0)
				{
					SortedArrayList<string> si = new SortedArrayList<string>();
					// Only formal name parts and the verb form this name. GetSignature appends it
					// after the complement list.
					for (int i = 0; i < cs.Length; i++)
					{
						if (cs[i] is 形式補語定義)
						{
							形式補語定義 mmc = cs[i] as 形式補語定義;
							si.Add(mmc.NamePart);
						}
					}
					foreach (string s in si)
					{
						builder.Append(s);
					}
				}
				builder.Append(Verb);
				return builder.ToString();
			}
		}


        #endregion


        [自分から]
		[手順名(new string[] { "補語定義を", "取得" })]
		public IComplement 補語定義を取得([という] string 助詞)
		{
			IComplement retVal = null;
			IComplement[] cs = Complements;
			if (cs != null)
			{
				// Returns the first 実補語定義型 whose particle contains the given string. It returns
				// null when none does or when Complements is null.
				foreach (IComplement c in cs)
				{
					if (c is 実補語定義型)
					{
						if ((c as 実補語定義型).Particle.Contains(助詞))
						{
							retVal = c as 実補語定義型;
							break;
						}
					}
				}
			}
			return retVal;
		}

		[自分から]
		[手順名(new string[] { "補語定義一覧を", "取得" })]
		public IComplement[] 補語定義一覧を取得()
		{
			return Complements;
		}

		#region インタフェース(IPropertyObject)
		[設定項目]
		public string 動詞
		{
			get
			{
				return Verb;
			}
			// The setter discards the value, so the verb can only be read here.
			set
			{ }
		}

		[設定項目]
		public virtual string 名前
		{
			// Recomputes the full display text on every read.
			get { return GetDisplayString(); }
		}

		[設定項目]
		public PType 定義型
		{
			get
			{
				return DeclaringType;
			}
		}

		[設定項目]
		public virtual PType 戻り値型
		{
			get
			{
				return ReturnValueType;
			}
			// Assignments are discarded; the value always comes from ReturnValueType.
			set
			{
			}
		}

		[設定項目]
		public virtual ISelfComplement レシーバ補語
		{
			get
			{
				return GetReceiverComplement();
			}
			// Assignments are discarded; the value is the first receiver complement.
			set
			{
			}
		}

		[設定項目]
		public string シグネチャ
		{
			get
			{
				// Always the non-interface form, which is cached in ou.
				return GetSignature(false);
			}
		}
		#endregion

		internal int CountParameterComplements()
		{
			int count = 0;
			// Counts real complements only up to the first IVirtualComplement. For example, [real,
			// real, virtual, real] gives 2.
			foreach (IComplement c in Complements)
			{
				if (c is IVirtualComplement)
				{
					break;
				}
				else if (c is 実補語定義)
				{
					count++;
				}
			}
			return count;
		}
	}
}
