/*
 * Describes a plugin method as a procedure. The constructor turns each reflected parameter into a
 * complement through CreateComplement, then appends receiver and formal complements taken from
 * attributes or the given list. It also records the async flag, the security requirement and the
 * special operator kind. CanMatchWith checks a call prototype against those complements. Execute
 * and InvokeWithScope run the method, and both go through Call. On first use, Call emits a
 * DynamicMethod that unpacks an object array into typed arguments, and it caches a delegate to it
 * for later calls.
 */
using System;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Torbetix.Ast;
using Parsing;
using App.Invocation;

namespace Torbetix.TypeModel;

[種類("プラグイン手順定義", DocUrl = "/core/reflection/pluginprocedure.htm")]
public class 外部手順定義 : 手順定義
{
    readonly IPName verbs;
    readonly PTypePlugin owner;
    readonly IPParticle defaultParticle;
    readonly bool isNounForm;
    readonly string shortName;
    readonly IComplement[] complements;
    readonly MethodInfo methodInfo;
    readonly PType returnValueType;
    bool mustUseReturnValue;
    DynamicMethod dynamicMethod;
    /// <summary>
    /// Call sets exactly one of these two delegates, depending on whether the method returns void.
    /// </summary>
    TokenBuilder<object, object, object[]> funcInvoker;
    PairAction<object, object[]> actionInvoker;
    readonly IPName yomigana;
    readonly bool isAsync;
    readonly RequireActions requireAction;
    readonly SpecialMethods specialType;

    internal 外部手順定義(MethodInfo info, PTypePlugin owner, IPName verb, IPName yomi, bool isNounForm, string shortName, string[] ログ)
    {
        // Allows at most one attributive complement per method; a second one raises a plugin
        // error.
        bool hasDefault = false;
        this.owner = owner;
        this.isNounForm = isNounForm;
        this.shortName = shortName;
        yomigana = yomi;
        methodInfo = info;
        // returnValueType stays null for void methods.
        if (!PTypeManaged.IsVoidType(methodInfo.ReturnType))
        {
            returnValueType = PluginManager.ConvertType(methodInfo.ReturnType, false);
        }
        ParameterInfo[] ayumi = info.GetParameters();
        var list = new List<IComplement>(ayumi.Length);
        for (int i = 0; i < ayumi.Length; i++)
        {
            IComplement idx = CreateComplement(ayumi[i]);
            if (idx != null)
            {
                // An attributive complement makes の the default particle of the procedure.
                if (idx is IAttributiveComplement)
                {
                    if (hasDefault)
                    {
                        PluginManager.ThrowPluginError("一つのメソッドの引数に複数の[既定]属性を指定することはできません。", info);
                    }
                    else
                    {
                        defaultParticle = PParticle.の;
                        hasDefault = true;
                    }
                }
                list.Add(idx);
            }
        }
        var revb = PTypePlugin.FindAttribute<自分Attribute>(info);
        if (revb != null)
        {
            if (revb.Particle == null)
            {
                PluginManager.ThrowPluginError("対象となる助詞が指定されていません\n", info);
            }
            // A receiver particle containing の becomes a default receiver complement, otherwise a
            // plain receiver. Either way it is appended after the parameter complements, so
            // parameter positions are unchanged.
            if (revb.Particle.Contains("の"))
            {
                list.Add(new PluginDefaultReceiverComplement(owner, revb.Particle));
            }
            else
            {
                list.Add(new PluginReceiverComplement(owner, revb.Particle));
            }
        }
        // When ログ is given, it replaces the 補語 attributes as the source of formal complements; an
        // empty array adds none.
        if (ログ == null)
        {
            if (info.GetCustomAttributes(typeof(補語Attribute), false) is 補語Attribute[] formalAttributes)
            {
                for (int i = 0; i < formalAttributes.Length; i++)
                {
                    list.Add(new 形式補語定義(formalAttributes[i].形式補語));
                }
            }
        }
        else
        {
            for (int i = 0; i < ログ.Length; i++)
            {
                list.Add(new 形式補語定義(ログ[i]));
            }
        }
        var realm = PTypePlugin.FindAttribute<要求動作Attribute>(info);
        if (realm != null)
        {
            requireAction = realm.Action;
        }
        // Any Task-derived return type, including Task<T>, marks the method as async.
        if (typeof(Task).IsAssignableFrom(methodInfo.ReturnType))
        {
            this.isAsync = true;
        }
        var special = PTypePlugin.FindAttribute<特殊手順Attribute>(info);
        if (special != null)
        {
            // An explicit 特殊手順 attribute takes precedence over mapping by operator method name.
            specialType = special.Type;
        }
        else if (info.IsStatic && info.Name.StartsWith("op_"))
        {
            // Only static methods whose names start with op_ are mapped.
            specialType = GetSpecialMethod(info.Name);
        }
        verbs = verb;
        complements = list.ToArray();

    }

    /// <summary>
    /// Maps three operator names; any other name, such as op_Equality, gives None.
    /// </summary>
    SpecialMethods GetSpecialMethod(string name)
    {
        switch (name)
        {
            case "op_Inequality":
                return SpecialMethods.Inequality;
            case "op_Subtraction":
                return SpecialMethods.Subtraction;
            case "op_Addition":
                return SpecialMethods.Addition;
            default:
                return SpecialMethods.None;
        }
    }

    IComplement CreateComplement(ParameterInfo parameter)
    {
        Type parameterType = parameter.ParameterType;
        // The order of checks matters. Scope and host types are recognised first, whatever their
        // attributes, then ビルド. A parameter without 助詞 then becomes a positional single-argument
        // parameter.
        if (typeof(IScope).IsAssignableFrom(parameterType))
        {
            return new PScopeParameter();
        }
        if (typeof(IreHost).IsAssignableFrom(parameterType))
        {
            return new IreHostParameter();
        }
        if (PTypePlugin.FindAttribute<ビルドAttribute>(parameter) != null)
        {
            return new RevisionParameter();
        }
        var relger = PTypePlugin.FindAttribute<助詞Attribute>(parameter);
        if (relger == null)
        {
            return new SingleArgumentParameter(parameter.Position, parameter.ParameterType);
        }
        IPParticle particle = relger.Particle;
        if (particle == null)
        {
            PluginManager.ThrowPluginError("助詞は必ず一つ以上指定してください。", parameter.Member);
        }
        // 既定 takes precedence over every other complement kind. The 省略 default value is applied
        // only in the other branch, while IsEssential is set in both.
        bool valuable = parameter.IsDefined(typeof(既定Attribute), false);
        省略Attribute omission = PTypePlugin.FindAttribute<省略Attribute>(parameter);
        bool isEssential = omission == null;
        実補語定義 rel;
        if (valuable)
        {
            rel = new DefaultComplement(parameter, particle);
        }
        else
        {

            外部実補語定義 complement;
            // The first matching kind wins, in this order: self-ordinal, self-attributive,
            // ordinal, a PTarget parameter (attributive indicator), then a plain external
            // complement.
            if ( relger is 自分序数詞Attribute )
            {
                var ordinary = relger as 自分序数詞Attribute;
                complement = new SelfOrdinalComplement(DeclaringType, parameter, ordinary.OrdinalParticle);
            }
            else if (relger is 自分連体詞Attribute)
            {
                complement = new SelfAttributiveIndicatorComplement(DeclaringType, parameter, particle);
            }
            else if ( relger is 序数詞Attribute )
            {
                var ordinary = relger as 序数詞Attribute;
                complement = new OrdinalComplement(parameter, ordinary.OrdinalParticle);
            }
            else if( parameter.ParameterType == typeof(PTarget) )
            {
                complement = new AttributiveIndicatorComplement(parameter, particle);
            }
            else
            {
                complement = new 外部実補語定義(parameter, particle);
            }
            if (!isEssential)
            {
                complement.DefaultValue = omission.DefaultValue;
            }
            rel = complement;
        }

        Type type;
        // An enum parameter type is accepted only if it carries 列挙体 or has an entry in
        // PluginManager.EnumTable. The out value is not used.
        if (parameterType.IsEnum && PTypePlugin.FindAttribute<列挙体Attribute>(parameterType) == null && !PluginManager.EnumTable.TryGetValue(parameterType, out type))
        {
            PluginManager.ThrowPluginError("列挙体属性を含まない列挙体には対応していません。列挙体の関連付けが必要です。", parameter.Member);
        }
        rel.IsEssential = isEssential;
        return rel;
    }

    #region IProcedurePrototype2 メンバ

    internal override bool CanMatchWith(IProcedurePrototype prototype, bool isQuery, IVariableTable variables)
    {
        bool matched = true;
        // Only actual complements that are not self complements are checked against the prototype.
        for (int i = 0; i < complements.Length; i++)
        {
            if (complements[i] is 実補語定義 && !(complements[i] is ISelfComplement))
            {
                実補語定義 complement = complements[i] as 実補語定義;
                if (!prototype.Contains(complement))
                {
                    // A missing attributive complement still counts as supplied when the prototype
                    // has a verb token.
                    if (!(complement is IAttributiveComplement) || prototype.動詞字句 == null)
                    {
                        if (complement.IsEssential)
                        {
                            // Outside query mode, the first missing essential complement throws
                            // error 106 naming the verb, the type and the particle. In query mode
                            // every complement is checked and false is returned.
                            if (!isQuery)
                            {
                                throw new ProduireException(106, string.Format("{0}({1}:{2})", prototype.動詞字句?.ActualText, methodInfo.DeclaringType.Name, this.Verb), complement.Particle.Text);
                            }
                            matched = false;
                        }
                    }
                }
            }
        }
        return matched;
    }

    internal IProduireValue Execute(PTypePlugin owner, IProduireClass baseObject, object[] args, ScopeBase scope)
    {
        object response;
        // The security demand runs before the try block, so whatever it throws is not turned into
        // a reported error here.
        if (requireAction != RequireActions.None)
        {
            scope.GetSerivce<IPSecurityService>().Demand(requireAction);
        }
        try
        {
            IUIThreadInvoker service = null;
            // UI-thread marshalling is attempted only for owners marked AsUIThread and only when a
            // scope is given.
            if (owner.AsUIThread && scope != null)
            {
                service = scope.GetSerivce<IUIThreadInvoker>();
            }
            if (service != null && service.InvokeRequired)
            {
                InvokeControlHandler handler = delegate
                {
                    return Call(baseObject, args);
                };
                response = service.InvokeUIThread(handler);
            }
            else if (this.isAsync)
            {
                Task invokingTask = null;
                // Call runs on the thread pool, and Wait only covers getting the Task back.
                // Reading Result through reflection then blocks until the task completes. A
                // TargetInvocationException from that getter becomes a ProduireException built
                // from its message.
                Task.Run(() => invokingTask = (Call(baseObject, args) as Task)).Wait();
                if (invokingTask != null)
                {
                    try
                    {
                        response = invokingTask.GetType().GetProperty("Result").GetValue(invokingTask);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw new ProduireException(RuntimeHelper.GetExceptionMessage((Exception)ex));
                    }
                }
                else
                {
                    response = null;
                }
            }
            else
            {
                response = this.Call(baseObject, args);
            }
        }
        catch (ProduireException ex)
        {
            // A ProduireException is reported to the scope and null is returned; other exceptions
            // propagate.
            scope.ReportError(ex);
            return null;
        }
        // Void methods yield null; otherwise the raw result is converted by the scope's PConverter
        // service.
        if (HasReturnValue)
        {
            return scope.GetSerivce<PConverter>()._ToProduireValue(response);
        }
        return null;
    }

    internal IProduireValue InvokeWithScope(IProduireClass baseObject, IScope scope, IProduireValue[] values)
    {
        ParameterInfo[] parameters = this.methodInfo.GetParameters();
        // specialParams counts the IScope and IreHost slots, so values fill the remaining slots in
        // order. For (IScope, int, string) with two values, slot 0 gets the scope and slots 1 and
        // 2 get values[0] and values[1]. Matching here uses exact type equality, unlike
        // CreateComplement.
        int specialParams = 0;
        object[] parameterList = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type parameterType = parameters[i].ParameterType;
            if (parameterType == typeof(IScope))
            {
                parameterList[i] = scope;
                specialParams++;
            }
            else if (parameterType == typeof(IreHost))
            {
                parameterList[i] = scope.Host;
                specialParams++;
            }
            else if (i - specialParams < values.Length)
            {
                parameterList[i] = PConverter.ConvertTo(values[i - specialParams], parameters[i].ParameterType);
            }
        }
        // The count is checked after filling; surplus values are ignored.
        if (values.Length + specialParams < parameters.Length)
        {
            throw new ProduireException("必要な情報の個数が不足しています。");
        }
        object retValue = this.Call(baseObject, parameterList);
        if (HasReturnValue)
        {
            return ((IIreServiceContainer)scope).GetSerivce<PConverter>()._ToProduireValue(retValue);
        }
        return null;
    }

    #endregion

    #region IProcedure メンバ

    public override string GetDescription()
    {
        var attribute = PTypePlugin.FindAttribute<説明Attribute>(methodInfo);
        if (attribute == null)
        {
            return null;
        }
        return attribute.Description;
    }

    public override IComplement[] Complements
    {
        get { return complements; }
    }

    public override PType DeclaringType
    {
        get { return owner; }
    }

    public override IPParticle DefaultParticle
    {
        get { return defaultParticle; }
    }

    public override bool HasReturnValue
    {
        get { return methodInfo.ReturnType != typeof(void); }
    }

    public override bool IsNounForm
    {
        get { return isNounForm; }
    }

    public override string VerbShortName
    {
        get { return shortName; }
    }

    #endregion

    static readonly Type[] parameterTypes = new Type[] { typeof(Object), typeof(Object[]) };

    public Object Call(Object baseObject, Object[] args)
    {
        if (this.dynamicMethod == null)
        {
            ParameterInfo[] parameters = this.methodInfo.GetParameters();
            // The DynamicMethod is tied to the module of the instance's runtime type, or of the
            // declaring type for static methods. It is emitted once and reused afterwards.
            Type returnType = (!this.methodInfo.IsStatic) ? baseObject.GetType() : this.methodInfo.DeclaringType;
            this.dynamicMethod = this.CreateDynamicMethod(returnType, parameters);
            if (this.methodInfo.ReturnType != typeof(void))
            {
                this.funcInvoker = this.dynamicMethod.CreateDelegate(typeof(TokenBuilder<object, object, object[]>)) as TokenBuilder<object, object, object[]>;
            }
            else
            {
                this.actionInvoker = this.dynamicMethod.CreateDelegate(typeof(PairAction<object, object[]>)) as PairAction<object, object[]>;
            }
        }
        // A cached function delegate is preferred; a void method runs the action delegate and
        // yields null.
        if (this.funcInvoker != null)
        {
            return this.funcInvoker(baseObject, args);
        }
        if (this.actionInvoker != null)
        {
            this.actionInvoker(baseObject, args);
        }
        return null;
    }

    DynamicMethod CreateDynamicMethod(Type ownerType, ParameterInfo[] parameters)
    {
        Type returnType;
        if (this.methodInfo.ReturnType != typeof(void))
        {
            returnType = typeof(Object);
        }
        else
        {
            returnType = null;
        }
        // The emitted signature is (object target, object[] args), returning object, or void when
        // the method returns void.
        DynamicMethod dynamicMethod = new DynamicMethod(this.Verb, returnType, parameterTypes, ownerType.Module);
        ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
        LocalBuilder[] array = null;
        // First pass: each by-ref parameter of a non-object type gets a typed local loaded from
        // args[i], unboxed or cast, so its address can be passed and read back.
        for (int i = 0; i < parameters.Length; i++)
        {
            Type parameterType = parameters[i].ParameterType;
            if (parameterType.IsByRef)
            {
                parameterType = PType.GetUnreferencedType(parameterType);
                if (!(parameterType == typeof(Object)))
                {
                    if (array == null)
                    {
                        array = new LocalBuilder[parameters.Length];
                    }
                    array[i] = iLGenerator.DeclareLocal(parameterType);
                    iLGenerator.Emit(OpCodes.Ldarg_1);
                    iLGenerator.Emit(OpCodes.Ldc_I4, i);
                    if (parameterType.IsValueType)
                    {
                        iLGenerator.Emit(OpCodes.Ldelem, typeof(object));
                        iLGenerator.Emit(OpCodes.Unbox, parameterType);
                        iLGenerator.Emit(OpCodes.Ldobj, parameterType);
                    }
                    else
                    {
                        iLGenerator.Emit(OpCodes.Ldelem, parameterType);
                        iLGenerator.Emit(OpCodes.Castclass, parameterType);
                    }
                    iLGenerator.Emit(OpCodes.Stloc, array[i]);
                }
            }
        }
        // For instance methods the target comes from argument 0. A value-type target is unboxed to
        // get the pointer the call needs.
        if (!this.methodInfo.IsStatic)
        {
            iLGenerator.Emit(OpCodes.Ldarg_0);
            if (ownerType.IsValueType)
            {
                iLGenerator.Emit(OpCodes.Unbox, ownerType);
            }
        }
        // Second pass pushes the arguments. By-ref locals are passed by address, ref object by
        // array element address, and the rest are unboxed or cast from args[i].
        for (int i = 0; i < parameters.Length; i++)
        {
            if (array != null && array[i] != null)
            {
                iLGenerator.Emit(OpCodes.Ldloca, array[i]);
            }
            else
            {
                Type parameterType = parameters[i].ParameterType;
                iLGenerator.Emit(OpCodes.Ldarg_1);
                iLGenerator.Emit(OpCodes.Ldc_I4, i);
                if (parameterType.IsByRef)
                {
                    iLGenerator.Emit(OpCodes.Ldelema, PType.GetUnreferencedType(parameterType));
                }
                else if (parameterType.IsValueType)
                {
                    iLGenerator.Emit(OpCodes.Ldelem, typeof(object));
                    iLGenerator.Emit(OpCodes.Unbox, parameterType);
                    iLGenerator.Emit(OpCodes.Ldobj, parameterType);
                }
                else
                {
                    iLGenerator.Emit(OpCodes.Ldelem, parameterType);
                    iLGenerator.Emit(OpCodes.Castclass, parameterType);
                }
            }
        }
        ILUtils.EmitCall(iLGenerator, this.methodInfo);
        Type methodReturnType = this.methodInfo.ReturnType;
        bool flag = methodReturnType != typeof(void);
        // Value-type results are boxed so the delegate always returns object.
        if (flag && methodReturnType.IsValueType)
        {
            iLGenerator.Emit(OpCodes.Box, methodReturnType);
        }
        // After the call, each by-ref local is written back into args so the caller sees the ref
        // and out values. Any return value waits in a local meanwhile and is reloaded before
        // returning.
        if (array != null)
        {
            LocalBuilder localBuilder = null;
            if (flag)
            {
                localBuilder = iLGenerator.DeclareLocal(typeof(Object));
                iLGenerator.Emit(OpCodes.Stloc, localBuilder);
            }
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] != null)
                {
                    Type localType = array[i].LocalType;
                    iLGenerator.Emit(OpCodes.Ldarg_1);
                    iLGenerator.Emit(OpCodes.Ldc_I4, i);
                    iLGenerator.Emit(OpCodes.Ldloc, array[i]);
                    if (localType.IsValueType)
                    {
                        iLGenerator.Emit(OpCodes.Box, localType);
                        iLGenerator.Emit(OpCodes.Stelem, typeof(object));
                    }
                    else
                    {
                        iLGenerator.Emit(OpCodes.Stelem, localType);
                    }
                }
            }
            if (flag)
            {
                iLGenerator.Emit(OpCodes.Ldloc, localBuilder);
            }
        }
        iLGenerator.Emit(OpCodes.Ret);
        return dynamicMethod;
    }

    /// <summary>
    /// Reflective path that bypasses the cached delegate; an exception thrown by the method is
    /// rewrapped as a ProduireException from the inner exception.
    /// </summary>
    internal object InvokeMethod(object target, object[] args)
    {
        try
        {
            return methodInfo.Invoke(target, args);
        }
        catch (TargetInvocationException ex)
        {
            throw new ProduireException(ex.InnerException);
        }
    }

    public override AccessModifiers Modifier
    {
        get
        {
            return AccessModifiers.Public;
        }
    }

    [設定項目]
    public MethodInfo メソッド情報
    {
        get { return this.methodInfo; }
    }

    public override string ToString()
    {
        return string.Format("{0}@{1}", Name, owner.Name);
    }

    public MethodInfo MethodInfo => methodInfo;

    public SpecialMethods SpecialType => specialType;

    public override PType ReturnValueType => returnValueType;

    public override bool MustUseReturnValue => mustUseReturnValue;

    public override string Verb => verbs.Text;
    public override IPName Verbs => verbs;
    public override string Yomigana
    {
        get
        {
            // Null when no reading was given.
            if (yomigana != null)
            {
                return yomigana.Text;
            }
            return null;
        }
    }

    public override bool IsAbstract
    {
        get
        {
            return methodInfo.IsAbstract;
        }
    }

    public override bool IsStatic
    {
        get
        {
            return methodInfo.IsStatic;
        }
    }

    public override bool IsCreateMethod
    {
        get
        {
            // True when the method carries the 部品生成 attribute.
            return methodInfo.IsDefined(typeof(部品生成Attribute), false);
        }
    }

    public override bool VisibleOnDesigner
    {
        get
        {
            // Shown only if the declaring type is visible to code assist and the method lacks 非表示.
            return this.DeclaringType.IsVisible(VisibilityTarget.CodeAssist) && !this.methodInfo.IsDefined( typeof(非表示Attribute), false );
        }
    }
}
