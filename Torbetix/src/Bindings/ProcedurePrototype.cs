/*
 * Binds a runtime call's arguments to the Torbetix procedure model. It stores particle strings,
 * argument types and argument values, and matches complements against them for the resolver
 * queries (Contains, GetParameterType, TryGetPhrase, GetReceiverType). SelectProcedure picks an
 * overload from the verb and stores it in the procedure field. BuildArguments and
 * ApplyByRefResults both read that field through procedure.Complements, so SelectProcedure has to
 * have left it non-null first. BuildArguments turns the chosen procedure's complements into an
 * argument array and a receiver, and ApplyByRefResults walks the same complement list afterwards
 * to write by-reference results back into variable arguments.
 */
using Torbetix;
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bindings
{
    internal class ProcedurePrototype : IProcedurePrototype, IComplementOwner, IVerbTokenOwner
    {
        /// <summary>
        /// Formal complement names: Contains compares them with 形式補語定義.NamePart, and
        /// FormalComplementCount counts them.
        /// </summary>
        private string[] names;
        /// <summary>
        /// Parallel to argTypes and arguments, so a match at particles[i] selects argTypes[i] and
        /// arguments[i]; when this is null, every particle-based lookup returns -1 or null.
        /// </summary>
        private string[] particles;
        private Type[] argTypes;
        private object[] arguments;
        private 動詞語 verb;
        /// <summary>
        /// When non-null, GetReceiverType returns it directly without looking at the particles.
        /// </summary>
        private PType receiverType;
        /// <summary>
        /// When null, SelectProcedure returns null without consulting the verb's overloads.
        /// </summary>
        private PType scopeType;
        private bool useReturnValue;
        /// <summary>
        /// Written only by SelectProcedure; BuildArguments and ApplyByRefResults read its
        /// Complements.
        /// </summary>
        private 手順定義 procedure;
        public ProcedurePrototype(string[] names, string[] particles, Type[] argTypes, object[] arguments, 動詞語 verb, PType receiverType, PType scopeType, bool useReturnValue)
        {
            this.names = names;
            this.particles = particles;
            this.argTypes = argTypes;
            this.arguments = arguments;
            this.verb = verb;
            this.receiverType = receiverType;
            this.scopeType = scopeType;
            this.useReturnValue = useReturnValue;
        }


        /// <summary>
        /// Scans particles in order and takes the first one the complement's particle contains; a
        /// null declared type there yields null.
        /// </summary>
        public PType GetReceiverType(ISelfComplement complement)
        {
            if (this.receiverType != null)
                return this.receiverType;
            // When the complement is not ordinal, an ordinal receiver argument is not inspected
            // and its declared argument type is converted instead.
            IOrdinalComplement ordComp = complement as IOrdinalComplement;
            for (int i = 0; i < this.particles.Length; i++)
            {
                if (complement.Particle.Contains(this.particles[i]))
                {
                    if (this.argTypes[i] == null) return null;
                    // An ordinal complement whose Match rejects this receiver moves the scan on to
                    // the next particle, so a later argument with the same particle can still
                    // match.
                    if (ordComp != null && this.arguments[i] is POrdinalReceiver)
                    {
                        POrdinalReceiver pord = this.arguments[i] as POrdinalReceiver;
                        if (ordComp.Match(pord))
                        {
                            if (pord.Receiver == null)
                                return null;
                            // This gives the receiver's type; GetRealComplementType gives the
                            // indexer's type for the same argument.
                            return pord.Receiver.ProduireType;
                        }
                        else
                            continue;
                    }
                    return PluginManager.ConvertType(this.argTypes[i]);
                }
            }

            return null;
        }

        public string[] GetParticleNames()
        {
            return this.particles;
        }

        public Torbetix.Ast.動詞字句 動詞字句 { get { return null; } }
        public PType ReceiverType
        {
            get { return this.receiverType; }
        }

        public 動詞語 PVerb
        {
            get { return this.verb; }
        }

        public bool ForRuntime
        {
            get { return true; }
        }

        public Torbetix.Ast.Sentence BaseSentence
        {
            get { return null; }
        }

        /// <summary>
        /// Formal complements match by name, simple complements by index bound, and all others
        /// through the particle search in IndexOfParameter.
        /// </summary>
        public bool Contains(IComplement complement)
        {
            if (complement is 形式補語定義)
            {
                形式補語定義 formComp = complement as 形式補語定義;
                if (this.names != null)
                {
                    foreach (string name in this.names)
                    {
                        if (name == formComp.NamePart)
                            return true;
                    }
                }
            }
            else if (complement is ISimpleComplement)
            {
                // For example, with two arguments Index 1 gives true and Index 2 gives false.
                return (complement as ISimpleComplement).Index < this.arguments.Length;
            }
            else
                return this.IndexOfParameter(complement) != -1;
            return false;
        }

        public bool Contains(IPParticle particle)
        {
            return (this.GetParameterIndex(particle) != -1);
        }

        /// <summary>
        /// The simple branch indexes argTypes by Index directly; Contains is what compares that
        /// Index with the argument count.
        /// </summary>
        public PType GetParameterType(IComplement complement)
        {
            if (complement is 実補語定義型)
                return this.GetRealComplementType(complement as 実補語定義型);
            else if (complement is ISimpleComplement)
                return PluginManager.ConvertType(this.argTypes[(complement as ISimpleComplement).Index]);
            return null;
        }

        public PType GetRealComplementType(実補語定義型 comp)
        {
            int i = this.IndexOfParameter(comp);

            if (i == -1) return null;

            // For an ordinal receiver argument the indexer's type is returned, not the declared
            // argument type.
            if (this.arguments[i] is POrdinalReceiver)
            {
                POrdinalReceiver ord = this.arguments[i] as POrdinalReceiver;
                if (ord.Indexer == null)
                    return null;
                return ord.Indexer.ProduireType;
            }
            else if (this.argTypes != null && this.argTypes[i] != null)
                return PluginManager.ConvertType(this.argTypes[i]);
            return null;
        }

        public bool TryGetPhrase(IPParticle particle, out Torbetix.Ast.IPhrase phrase)
        {
            int i = this.GetParameterIndex(particle);
            if (i != -1)
            {
                // A variable argument is wrapped in a box phrase, which shows the variable's name
                // and reads its value when asked; any other argument is shown as its fixed value.
                if (this.arguments[i] is PVariableNameIL)
                {
                    phrase = new RuntimeValueBoxPhrase(this.arguments[i] as PVariableNameIL);
                }
                else
                {

                    phrase = new RuntimeValuePhrase(this.arguments[i]);
                }
                return true;
            }
            phrase = null;
            return false;
        }

        /// <summary>
        /// Only 実補語定義型 complements carry a particle, so every other complement kind yields false.
        /// </summary>
        public bool TryGetPhrase(IComplement complement, out Torbetix.Ast.IPhrase phrase)
        {
            if (complement is 実補語定義型)
            {
                実補語定義型 comp = complement as 実補語定義型;
                return this.TryGetPhrase(comp.Particle, out phrase);
            }
            phrase = null;
            return false;
        }

        public int ComplementCount
        {
            get
            {
                // With particles, formal names are added to the particle count: one name and two
                // particles gives 3. Without particles the argument count is used and names are
                // not added.
                if (this.particles != null)
                    return FormalComplementCount + this.particles.Length;
                else if (this.arguments != null)
                {
                    return this.arguments.Length;
                }
                else
                    return FormalComplementCount;
            }
        }

        public int FormalComplementCount
        {
            get
            {
                return this.names == null ? 0 : this.names.Length;
            }
        }

        public PType ScopeType
        {
            get { return this.scopeType; }
        }

        public bool UseReturnValue
        {
            get { return this.useReturnValue; }
        }
        /// <summary>
        /// In a partial call, the runtime type of the carried value guides the match. The field is
        /// set only when exactly one overload index matches; with zero or several matches it keeps
        /// its earlier value, and that value is returned.
        /// </summary>
        internal 手順定義 SelectProcedure(bool isPartial, object lastValue)
        {
            if (this.scopeType == null)
                return null;
            if (isPartial)
            {
                PType ptype;
                if (lastValue != null)
                    ptype = PluginManager.ConvertType(lastValue.GetType());
                else
                    ptype = null;
                List<int> indics = this.verb.Overloads.FindMatchingIndices(this, ptype);
                if (indics.Count == 1)
                    this.procedure = this.verb.Overloads[indics[0]];
            }
            else
            {
                // Resolve writes straight into the procedure field through its out parameter.
                this.verb.Overloads.Resolve(this, out this.procedure);
            }
            return this.procedure;
        }

        /// <summary>
        /// Walks the complements in declaration order. Each complement adds at most one entry to
        /// args, except self complements, which set myObject instead. In a partial call, flg makes
        /// sure lastValue fills at most one slot. firstFlg records that an ordinal receiver has
        /// already supplied myObject.
        /// </summary>
        internal object[] BuildArguments(ConstructScopeIL scope, ref object myObject, bool isPartial, object lastValue, QualetroCallSite callSite)
        {
            List<object> args = new List<object>(this.arguments != null ? this.arguments.Length : 0);
            IComplement[] comps = this.procedure.Complements;

            bool flg = false;
            bool firstFlg = false;
            for (int i = 0; i < comps.Length; i++)
            {
                IComplement comp = comps[i];
                if (comp is SelfOrdinalComplement)
                {
                    SelfOrdinalComplement soc = comp as SelfOrdinalComplement;
                    string targetWord = null;
                    // Here arguments is indexed by the complement's position, not by a particle
                    // match.
                    object arg = this.arguments[i];
                    if (arg is POrdinalReceiver)
                    {
                        targetWord = (arg as POrdinalReceiver).MeasureWord;
                    }
                    // Only when the measure word is found among the particles does this complement
                    // contribute an entry to args.
                    int index = soc.FindParticleIndex(targetWord, this.particles);
                    if (index != -1)
                    {
                        if (arg is POrdinalReceiver)
                        {
                            POrdinalReceiver ord = arg as POrdinalReceiver;
                            // The ordinal receiver is split: its indexer becomes the argument and
                            // its receiver becomes the call target.
                            arg = PConverter.ConvertTo(ord.Indexer, soc.ManagedValueType);
                            myObject = ord.Receiver;
                            firstFlg = true;


                        }
                        else if (arg is IProduireValue)
                        {
                            arg = PConverter.ConvertTo(arg as IProduireValue, soc.ManagedValueType);
                        }
                        args.Add(arg);
                    }
                }
                else if (comp is ISelfComplement)
                {
                    ISelfComplement sc = comp as ISelfComplement;
                    int index = this.IndexOfParameter(sc);
                    if (index != -1)
                    {
                        object recv = this.arguments[index];
                        PType recvPType = ((実補語定義型)sc).ParamType;
                        // When the declared argument type fits the parameter, the value is
                        // unwrapped to a managed object, a variable's current value, or the raw
                        // argument; otherwise the whole argument is cast.
                        if (recvPType.ManagedType.IsAssignableFrom(this.argTypes[index]))
                        {
                            if (recv is IPManagedValue)
                                myObject = (recv as IPManagedValue).ManagedObject;
                            else if (recv is PVariableNameIL)
                                myObject = (recv as PVariableNameIL).GetValue<object>();
                            else
                                myObject = recv;
                        }
                        else
                        {
                            myObject = PConverter.CastTo(recv, recvPType.ManagedType);
                        }
                    }
                    else if (isPartial && !flg)
                    {
                        // In a partial call without a matching self argument, the carried value
                        // becomes the receiver, cast to the procedure's declaring type.
                        myObject = PConverter.CastTo(lastValue, this.procedure.DeclaringType.ManagedType);
                        flg = true;
                    }
                }
                else if (comp is 実補語定義)
                {
                    実補語定義 realComp = comp as 実補語定義;
                    int i2 = this.IndexOfParameter(realComp);
                    if (i2 != -1)
                    {
                        object arg = this.arguments[i2];
                        Type t = realComp.ManagedValueType;
                        if (arg == null)
                        {
                            // A null argument is replaced by _GetNull's value for the parameter
                            // type rather than being cast.
                            arg = PConverter._GetNull(t);
                        }
                        else if (!t.IsAssignableFrom(arg.GetType()))
                        {
                            // Injected types come before conversions by argument kind: for scope,
                            // host and delegate parameters the supplied argument is replaced, or
                            // wrapped with the scope.
                            if (typeof(IScope).IsAssignableFrom(t))
                            {
                                arg = scope;
                            }
                            else if (typeof(IreHost).IsAssignableFrom(t))
                            {
                                arg = scope.Host;
                            }
                            else if (typeof(PDelegate).IsAssignableFrom(t))
                            {
                                IProduireDelegate delg = arg as IProduireDelegate;
                                arg = new Torbetix.CoreLibrary.匿名手順(scope, delg);
                            }
                            else if (t == typeof(PTypeName))
                            {
                                // Builds a type name from whatever shape the argument has. A
                                // variable contributes its name, not its value; a function-style
                                // argument keeps its arguments; anything else falls back to the
                                // argument's runtime type name.
                                PTypeNameIL ptn;
                                if (arg is PTypeNameIL)
                                {
                                    ptn = arg as PTypeNameIL;
                                }
                                else if (arg is string)
                                {
                                    ptn = callSite.CreatePTypeName(arg.ToString(), scope);
                                }
                                else if (arg is PVariableNameIL)
                                {
                                    ptn = callSite.CreatePTypeName((arg as PVariableNameIL).VariableName, scope);
                                }
                                else if (arg is PLiteral)
                                {
                                    ptn = callSite.CreatePTypeName((arg as PLiteral).Value, scope);
                                }
                                else if (arg is PFunctionStyle)
                                {
                                    PFunctionStyle func = arg as PFunctionStyle;
                                    ptn = new PTypeNameILArgs(callSite.References.GetProduireType(func.FunctionName), scope, func.Args);

                                }
                                else
                                {
                                    Type argType = arg.GetType();
                                    ptn = callSite.CreatePTypeName(argType.Name, scope);
                                }

                                arg = ptn;
                            }
                            else if (arg is PVariableNameIL)
                            {
                                arg = (arg as PVariableNameIL).GetValue<object>();
                                arg = PConverter.CastTo(arg, t);
                            }
                            else if (arg is POrdinalReceiver)
                            {
                                // Once a self ordinal receiver has set myObject, later ordinal
                                // receiver arguments pass their raw indexer instead of their
                                // resolved value.
                                if (firstFlg)
                                {
                                    arg = (arg as POrdinalReceiver).Indexer;
                                }
                                else
                                    arg = (arg as POrdinalReceiver).ResolveValue();
                                arg = PConverter.CastTo(arg, t);
                            }
                            else if (arg is POrdinal)
                            {
                                arg = (arg as POrdinal).Indexer;
                                arg = PConverter.CastTo(arg, t);
                            }
                            else
                            {
                                arg = PConverter.CastTo(arg, t);
                            }
                        }
                        args.Add(arg);
                    }
                    else if (isPartial && realComp.IsEssential && !flg)
                    {
                        object arg = PConverter.CastTo(lastValue, realComp.ManagedValueType);
                        args.Add(arg);
                        flg = true;
                    }
                    else
                    {
                        // Every unmatched real complement still adds an entry, so args keeps one
                        // slot per real complement.
                        args.Add(realComp.GetDefaultValue());
                    }

                }
                else if (comp is ISimpleComplement)
                {
                    ISimpleComplement simp = comp as ISimpleComplement;
                    Type t = simp.ParameterType;
                    int index = simp.Index;
                    // Simple complements read arguments by their own Index and ignore particles.
                    object arg = PConverter.CastTo(this.arguments[index], t);
                    args.Add(arg);
                }
                else if (comp is PScopeParameter)
                {
                    args.Add(scope);
                }
                else if (comp is RevisionParameter)
                {
                    args.Add(scope.CallSite.IreRevision);
                }
                else if (comp is IreHostParameter)
                {
                    args.Add(scope.Host);
                }
            }

            // After the loop, the receiver is filled in only when no argument supplied one and the
            // scope's current object fits the declaring type.
            object qcurrent = scope.MyObject;

            if (myObject == null && qcurrent != null && this.procedure.DeclaringType.ManagedType.IsAssignableFrom(qcurrent.GetType()))
            {
                myObject = qcurrent;
            }
            else if (this.procedure.DeclaringType.IsStatic)
            {
                myObject = callSite.GetOrCreateSingleton(this.procedure.DeclaringType);
            }

            return args.ToArray();
        }
        /// <summary>
        /// Returns the index of the first particle contained in the complement's particle; ordinal
        /// receivers must also pass Match. Non-real complements always give -1.
        /// </summary>
        private int IndexOfParameter(IComplement complement)
        {
            if (this.particles == null)
                return -1;
            int index = -1;
            if (complement is 実補語定義型)
            {
                IPParticle particle = (complement as 実補語定義型).Particle;
                for (int i = 0; i < this.particles.Length; i++)
                {
                    if (particle.Contains(this.particles[i]))
                    {
                        if (complement is IOrdinalComplement && this.arguments[i] is POrdinalReceiver)
                        {
                            IOrdinalComplement ordComp = complement as IOrdinalComplement;
                            POrdinalReceiver pord = this.arguments[i] as POrdinalReceiver;
                            if (!ordComp.Match(pord))
                                continue;
                            index = i;
                            break;
                        }
                        else
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }
            return index;
        }
        /// <summary>
        /// Unlike IndexOfParameter, this makes no ordinal check and accepts any particle owner.
        /// </summary>
        private int GetParameterIndex(IPParticle particle)
        {
            if (this.particles != null)
            {
                for (int i = 0; i < this.particles.Length; i++)
                {
                    if (particle.Contains(this.particles[i]))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Recounts args exactly as BuildArguments filled them, using the same branch order, so
        /// argIndex lines up with each complement's entry.
        /// </summary>
        internal void ApplyByRefResults(object[] args)
        {
            if (this.arguments == null)
                return;
            IComplement[] comps = this.procedure.Complements;
            // args holds no entry for self complements, so its position is tracked separately.
            int argIndex = 0;
            for (int i = 0; i < comps.Length; i++)
            {
                IComplement ic = comps[i];
                if (ic is SelfOrdinalComplement)
                {
                    object arg = this.arguments[i];
                    string targetWord = arg is POrdinalReceiver ? (arg as POrdinalReceiver).MeasureWord : null;
                    // Counted under the same FindParticleIndex condition that made BuildArguments
                    // add an entry.
                    if ((ic as SelfOrdinalComplement).FindParticleIndex(targetWord, this.particles) != -1)
                        argIndex++;
                }
                else if (ic is ISelfComplement)
                {
                }
                else if (ic is ISimpleComplement || ic is PScopeParameter || ic is RevisionParameter || ic is IreHostParameter)
                {
                    argIndex++;
                }
                else if (ic is 実補語定義)
                {
                    実補語定義 rc = ic as 実補語定義;

                    if (rc.IsByRef)
                    {
                        int index = this.IndexOfParameter(rc);
                        if (index != -1)
                        {
                            // Only variable-name arguments receive the result; other argument
                            // kinds are left unchanged.
                            PVariableName name = this.arguments[index] as PVariableName;
                            if (name != null)
                            {
                                name.SetValue(args[argIndex]);
                            }
                        }
                    }
                    // Incremented for every real complement, because BuildArguments adds an entry
                    // for each one whether it is matched, filled from lastValue, or defaulted.
                    argIndex++;
                }
            }
        }
    }
}
