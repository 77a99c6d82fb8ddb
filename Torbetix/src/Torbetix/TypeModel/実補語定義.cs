/*
 * Defines parameter ("complement") definitions and grades how well one argument of a call phrase
 * fits each of them. The abstract base holds the particle, the essential flag and an optional
 * default value. Its Match works through these checks in order: an absent argument, literal source
 * forms, enums, the shape-only check used when dontSayLazy is false, main ordinal phrases, and
 * finally a type comparison that yields a MatchLevels value. Subclasses wrap a reflected
 * ParameterInfo, key ordinal parameters by measure word, grade self parameters against a receiver
 * through MatchAsSelf, or accept only member-access phrases. Plugin receivers are always essential
 * and named "自分", and the small extension-parameter types carry little or no matching logic.
 */
using App.Invocation;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Torbetix.TypeModel;

/// <summary>
/// Subclasses supply ParameterName and ParamType. Everything else here, including Match and
/// GetDefaultValue, is derived from those two values and the particle.
/// </summary>
[種類(ClassLoadMode.Explicit)]
public abstract class 実補語定義 : 実補語定義型, IComplement, IProduireClass, IComplementMatch
{
    /// <summary>
    /// Backing field for the virtual IsEssential. When the call omits the argument, an essential
    /// parameter grades as Missing and an optional one as Passed.
    /// </summary>
    private bool _isEssential;
    protected readonly IPParticle particle;
    /// <summary>
    /// A null DefaultValue is treated as "no explicit default", so GetDefaultValue falls back to a
    /// value derived from the parameter's type.
    /// </summary>
    public object? DefaultValue;

    protected 実補語定義(IPParticle particleInfo)
    {
        particle = particleInfo;
    }

    public virtual bool IsEssential
    {
        get => _isEssential;
        set => _isEssential = value;
    }

    /// <summary>
    /// True only when a managed type is known and is an enum. This routes Match into its enum
    /// branch, which runs before any type comparison.
    /// </summary>
    public bool IsEnum
    {
        get
        {
            Type? type = ManagedValueType;
            return type != null && type.IsEnum;
        }
    }

    public virtual bool IsLiteral => false;

    public IPParticle Particle => particle;

    /// <summary>
    /// Derives the CLR type from ParamType through PTypeManaged.GetCorrespondType, and gives null
    /// when there is no ParamType. 外部実補語定義 overrides this to return the reflected type directly.
    /// </summary>
    public virtual Type? ManagedValueType
    {
        get
        {
            var type = ParamType;
            if (type != null)
            {
                return PTypeManaged.GetCorrespondType(type);
            }

            return null;
        }
    }


    public virtual bool IsStaticTyping => true;
    [設定項目]
    public string 助詞 => Particle.Text;

    [設定項目]
    public virtual PType? 型
    {
        get => ParamType;
        set
        {
            // 古いall -> all返還。が引き起こされるのでこのプロパティは編集不可項目にする。
        }
    }
    [設定項目]
    public string 型名 => ParamType.Name;

    /// <summary>
    /// IsStaticTyping is true in this class, so here the result depends only on ParamType being set
    /// and not being a PTypeManaged.
    /// </summary>
    public bool IsDisplayValueType => ParamType != null && ParamType is not PTypeManaged && IsStaticTyping;
    public virtual bool IsByRef => false;

    /// <summary>
    /// Literal parameters take source forms rather than values. A variable name accepts literals
    /// and quoted text as perfect, and accepts calls, member access and ordinals. A type name must
    /// be a type token. Any shape not listed falls through to Matched.
    /// </summary>
    internal virtual MatchLevels MatchLiteral(IProcedurePrototype prototype)
    {
        // Only literal parameters are graded by source form. Any other parameter reaching this
        // method gets Mismatched.
        if (IsLiteral == false)
        {
            return MatchLevels.Mismatched;
        }

        // Reached directly from SelfOrdinalComplement.Match without a presence check first, so an
        // absent argument is reported here as Missing.
        if (prototype.TryGetPhrase(Particle, out var phrase) == false)
        {
            return MatchLevels.Missing;
        }

        // The shape tests below run on the phrase returned by PPhrase.GetActual, not on the phrase
        // as written.
        IPhrase actualPhrase = PPhrase.GetActual(phrase);

        Type? managed = ManagedValueType;
        if (managed == typeof(PVariableName))
        {
            if (actualPhrase is ILiteralPhrase or DoubleQuotedPhrase)
            {
                return MatchLevels.Perfect;
            }
            if (actualPhrase is FunctionStyleBasePhrase or ObjectAccessPhrase or 序数詞句)
            {
                return MatchLevels.Matched;
            }
            // A binary expression is rejected as a variable name. Shapes not listed here still
            // fall through to Matched at the end.
            if (actualPhrase is 二項演算式)
            {
                return MatchLevels.Mismatched;
            }
        }
        else if (managed == typeof(PVariableName[]))
        {
            if (actualPhrase is 配列句)
            {
                return MatchLevels.Perfect;
            }
        }
        else if (managed == typeof(PTypeName))
        {
            if (actualPhrase is IPTypeToken)
            {
                return MatchLevels.Perfect;
            }

            // The IPTypeToken test runs first, so a phrase that is both a type token and an
            // expression still counts as Perfect.
            if (actualPhrase is IExpressionPhrase)
            {
                return MatchLevels.Mismatched;
            }
        }
        else if (managed == typeof(PLiteral))
        {
            if (actualPhrase is ILiteralPhrase or DoubleQuotedPhrase)
            {
                return MatchLevels.Perfect;
            }
            if (actualPhrase is IExpressionPhrase)
            {
                return MatchLevels.Mismatched;
            }
        }

        // For example, a parameter whose managed type is IPhrase is literal but matches none of
        // the branches above, so every argument shape grades as Matched.
        return MatchLevels.Matched;
    }

    /// <summary>
    /// The order matters: absence is settled first, then literal and enum parameters return before
    /// the dontSayLazy check. An enum argument can therefore grade Perfect even on the shape-only
    /// pass.
    /// </summary>
    [非表示]
    public virtual MatchLevels Match(IProcedurePrototype prototype, PType? receiverType, bool dontSayLazy)
    {
        // 補語が開示された句・条件節に存在しないパターン。
        // だがマストではない。
        if (prototype.Contains(this) == false)
        {
            if (IsEssential)
            {
                return MatchLevels.Missing;
            }
            return MatchLevels.Passed;
        }

        if (IsLiteral)
        {
            return MatchLiteral(prototype);
        }

        bool hasPhrase = prototype.TryGetPhrase(particle, out var argument);

        // A 列挙体名字句 argument is always Perfect.
        if (IsEnum)
        {
            if (argument is 列挙体名字句)
            {
                return MatchLevels.Perfect;
            }

            // Text that names a single enum value counts as perfect. Any other argument is still
            // accepted as Matched.
            if (PConverter.ContainsEnumSingleValue(ManagedValueType!, argument!.ActualText))
            {
                return MatchLevels.Perfect;
            }
            return MatchLevels.Matched;
        }

        // 遅延ﾁｪｯｸを行わないパターン
        if (dontSayLazy == false)
        {
            // On the shape-only pass the types are not compared. The one check is that an ordinal
            // argument needs this parameter to be an IOrdinalComplement whose measure word agrees;
            // every other shape grades as Matched.
            if (argument != null && argument.PhraseType == PhraseTypes.序数詞句)
            {
                var op = argument as 序数詞句;
                if (this is not IOrdinalComplement oc || oc.Match(op!) == false)
                {
                    return MatchLevels.Mismatched;
                }
            }
            return MatchLevels.Matched;
        }

        var sourceType = ParamType;

        MatchLevels result;
        // For a main ordinal phrase, a PTarget parameter always matches. A type mismatch is
        // downgraded to Positive when the receiver's runtime-bound base has a member named by the
        // measure word.
        if (hasPhrase && argument != null && argument.PhraseType == PhraseTypes.主序数詞句)
        {
            主序数詞句 opOb = (argument as 主序数詞句)!;
            if (sourceType != null && sourceType.ManagedType == typeof(PTarget))
            {
                result = MatchLevels.Matched;
            }
            else
            {
                // Uses the argument type that the prototype reports for this parameter and grades
                // it with PType.GetMatchLevel. Only a Mismatched result goes on to the
                // runtime-bound-base check.
                PType argumentType = prototype.GetParameterType(this);
                result = PType.GetMatchLevel(ParamType, argumentType);

                if (result == MatchLevels.Mismatched)
                {
                    var operandType = opOb.ReceiverPhrase.GetPType();
                    if (operandType != null && operandType.HasRuntimeBoundBase())
                    {
                        if (operandType.IsMemberNameInBase(opOb.MeasureWord))
                        {
                            result = MatchLevels.Positive;
                        }
                        else
                        {
                            result = MatchLevels.Mismatched;
                        }
                    }
                    else
                    {
                        result = MatchLevels.Mismatched;
                    }
                }
            }
        }
        else
        {
            // Applies the same measure-word rule as the shape-only pass, so an ordinal with the
            // wrong measure word fails before any type comparison.
            if (argument != null && argument.PhraseType == PhraseTypes.序数詞句)
            {
                var op = argument as 序数詞句;
                if (this is not IOrdinalComplement oc || !oc.Match(op!))
                {
                    return MatchLevels.Mismatched;
                }
            }

            var argumentType = prototype.GetParameterType(this);
            result = PType.GetMatchLevel(ParamType, argumentType);
        }



        return result;
    }

    /// <summary>
    /// Matches a self parameter. When the phrase names "自分", the receiver type is graded against
    /// declaringType: same instance is Perfect, assignable is Matched, and variant, array or
    /// either-way assignable is Positive. Calls written in receiver form report ReceiverPassed
    /// instead.
    /// </summary>
    protected MatchLevels MatchAsSelf(PType declaringType, PType? receiverType, IProcedurePrototype prototype, bool dontSayLazy)
    {
        // Both callers in this file, SelfAttributiveIndicatorComplement and
        // PluginReceiverComplement, implement ISelfComplement, so the cast holds for them.
        ISelfComplement self = (ISelfComplement)this;

        var scopeType = prototype.ScopeType;

        if (prototype.Contains(self)) // 「自分」が照会された場合は受返を評価する。
        {
            PType selfReceiverType = prototype.GetReceiverType(self)!;

            MatchLevels result;
            // Variant is checked first, so a variant receiver grades Positive even when it is the
            // declaring type itself.
            if (PType.IsVariant(selfReceiverType))
            {
                result = MatchLevels.Positive;
            }
            else
            {
                // This is an identity test. Two distinct PType instances that describe the same
                // type fall through to IsAssignable and grade Matched.
                if (ReferenceEquals(declaringType, selfReceiverType))
                {
                    result = MatchLevels.Perfect;
                }
                else if (declaringType.IsAssignable(selfReceiverType))
                {
                    result = MatchLevels.Matched;
                }
                else if (selfReceiverType is PTypeArray && typeof(Torbetix.CoreLibrary.配列形).IsAssignableFrom(declaringType.ManagedType))
                {
                    result = MatchLevels.Positive;
                }
                else if (PType.IsDelegateCompatible(selfReceiverType, declaringType))
                {
                    result = MatchLevels.Perfect;
                }
                else if (PType.IsEitherAssignable(declaringType, selfReceiverType))
                {
                    result = MatchLevels.Positive;
                }
                else
                {
                    return MatchLevels.Mismatched;
                }
            }

            // Receiver-form calls replace any successful grade, Perfect included, with
            // ReceiverPassed. Mismatched has already returned above, so it is never replaced.
            if ((prototype is レシーバ呼出句)
                || (prototype is ProcedureCallResolver resolver && resolver.GetPrototype() is レシーバ呼出句))
            {
                result = MatchLevels.ReceiverPassed;
            }

            return result;
        }
        else
        {
            // 対象がレシーバに属している場合は、当該レシーバが選ばれる。
            if (declaringType.IsAssignable(receiverType))
            {
                return MatchLevels.ReceiverPassed;
            }

            // A global-class declaring type is Passed without looking at scope. Any other type
            // needs a scope type related to it in either direction, or the result is Missing.
            if (declaringType.IsGlobalClass == false)
            {
                // 「自分」が照合されなかった場合にスコープ型の手順から探す。
                // スコープはオブジェクトアクセス表記で書かれた左辺、
                // またはオブジェクト定義表記で書かれた概念表現名・変数名。
                if (scopeType != null && declaringType.IsAssignable(scopeType))
                {
                    return MatchLevels.ReceiverPassed;
                }

                if (scopeType != null && scopeType.IsAssignable(declaringType))
                {
                    return MatchLevels.ReceiverPassed;
                }
                return MatchLevels.Missing;
            }
            return MatchLevels.Passed;
        }
    }

    /// <summary>
    /// Optional parameters are shown in 〈〉.
    /// </summary>
    internal virtual string GetDescription()
    {
        // For example, an optional parameter named x whose type is named T produces 〈Tである【x】, then
        // the particle's ToString text, then 〉. An essential one drops the angle brackets.
        StringBuilder builder = new StringBuilder();
        if (IsEssential == false)
        {
            builder.Append("〈");
        }
        if (ParamType != null)
        {
            if (ParamType.Name != null)
            {
                builder.Append(ParamType.Name + "である");
            }
        }

        builder.Append("【" + ParameterName + "】");
        builder.Append(Particle.ToString());
        if (IsEssential == false)
        {
            builder.Append("〉");
        }
        return builder.ToString();
    }

    /// <summary>
    /// With no explicit default, enums yield their zero value, value types their default instance,
    /// and reference types null.
    /// </summary>
    public object? GetDefaultValue()
    {
        // An explicit default wins. Otherwise an enum gives Enum.ToObject(type, 0) even when no
        // member has the value 0, an int gives 0 through Activator.CreateInstance, and a class
        // type gives null.
        if (DefaultValue != null)
        {
            return DefaultValue;
        }

        var type = ManagedValueType;

        if (type.IsEnum)
        {
            return Enum.ToObject(type, 0);
        }
        else if (type.IsValueType)
        {
            return Activator.CreateInstance(type);
        }
        else
        {
            return null;
        }
    }

    public override string ToString() => GetDescription();

    public abstract string ParameterName { get; }
    public abstract PType? ParamType { get; }
}

#region 定義済み補語定義

#region 一部例外
/// <summary>
/// Complement backed by a reflected ParameterInfo. Its name and CLR type come from reflection, and
/// ParamType converts that type through PluginManager.ConvertType each time it is read.
/// </summary>
[非表示]
public class 外部実補語定義 : 実補語定義
{
    protected ParameterInfo parameterInfo;
    private readonly Type parameterType;

    #region コンストラクタ

    /// <summary>
    /// By-ref parameters are stored as their element type, but IsByRef still reports the declared
    /// form.
    /// </summary>
    internal 外部実補語定義(ParameterInfo parameterInfo, IPParticle particleInfo) : base(particleInfo)
    {
        this.parameterInfo = parameterInfo;
        // A by-ref parameter is reduced to its element type here, so matching and defaults work on
        // the underlying type.
        this.parameterType = parameterInfo.ParameterType;
        if (this.parameterType.IsByRef)
        {
            this.parameterType = PType.GetUnreferencedType(this.parameterType);
        }
    }
    #endregion


    /// <summary>
    /// These five managed types make the parameter literal, so Match hands it to MatchLiteral
    /// instead of comparing types.
    /// </summary>
    public override bool IsLiteral
    {
        get
        {
            Type? type = ManagedValueType;
            return type != null
                && (type == typeof(PLiteral)
                || type == typeof(PVariableName)
                || type == typeof(PVariableName[])
                || type == typeof(PTypeName)
                || type == typeof(IPhrase));
        }
    }
    public override string ParameterName => parameterInfo.Name;

    public override PType? ParamType => PluginManager.ConvertType(parameterType);

    public override Type? ManagedValueType => parameterType;
    /// <summary>
    /// Reads the original reflected type, because parameterType has already been unwrapped in the
    /// constructor.
    /// </summary>
    public override bool IsByRef => parameterInfo.ParameterType.IsByRef;
}
/// <summary>
/// Ordinal parameter keyed by measure word. Its particle is expected to be an OrdinalParticle,
/// which OrdinalParticle casts to.
/// </summary>
[非表示]
public class OrdinalComplement : 外部実補語定義, IOrdinalComplement
{
    #region コンストラクタ

    internal OrdinalComplement(ParameterInfo parameterInfo, OrdinalParticle particleInfo) : base(parameterInfo, particleInfo)
    {

    }
    #endregion

    #region 一致判定
    /// <summary>
    /// An ordinal fits only when its measure word equals the particle's.
    /// </summary>
    public bool Match(序数詞句 ordinalPhrase)
    {
        return OrdinalParticle.MeasureWord == ordinalPhrase.MeasureWord;
    }
    /// <summary>
    /// Applies the same measure-word rule to a runtime POrdinal value.
    /// </summary>
    public bool Match(POrdinal ord)
    {
        return OrdinalParticle.MeasureWord == ord.MeasureWord;
    }
    #endregion
    public OrdinalParticle OrdinalParticle => (particle as OrdinalParticle)!;

    /// <summary>
    /// Lists only the bracketed name and the ordinal particle's text. GetDescription is not
    /// overridden in this class, so it still uses the base format.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("【" + ParameterName + "】");
        builder.Append(OrdinalParticle.Text);
        return builder.ToString();
    }
}

/// <summary>
/// Self ordinal parameter. Beyond the measure word, the receiver must be assignable to selfType,
/// the type given at construction.
/// </summary>
[非表示]
public class SelfOrdinalComplement : OrdinalComplement, ISelfComplement
{
    private readonly PType selfType;
    internal SelfOrdinalComplement(PType selfType, ParameterInfo parameterInfo, OrdinalParticle particleInfo) : base(parameterInfo, particleInfo)
    {
        this.selfType = selfType;
    }

    internal override string GetDescription()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("[自分]");
        builder.Append("の");
        builder.Append("【" + ParameterName + "】");
        builder.Append(OrdinalParticle.Text);
        return builder.ToString();
    }

    public override string ToString()
    {
        return GetDescription();
    }

    [非表示]
    public override MatchLevels Match(IProcedurePrototype prototype, PType? receiverType, bool dontSayLazy)
    {
        // A missing non-essential self ordinal falls through, so its receiver lookup below is made
        // anyway.
        if (prototype.Contains(this) == false && IsEssential)
        {
            return MatchLevels.Missing;
        }

        // On the shape-only pass only presence was checked, so the result is Matched regardless of
        // the receiver.
        if (dontSayLazy == false)
        {
            return MatchLevels.Matched;
        }

        var myReceiverType = prototype.GetReceiverType(this)!;

        // The receiver must be of selfType. A variant receiver is tolerated as Positive.
        if (selfType.IsAssignable(myReceiverType) == false)
        {
            if (PType.IsVariant(myReceiverType))
            {
                return MatchLevels.Positive;
            }
            return MatchLevels.Mismatched;
        }

        // Literal and enum handling runs only after the receiver has passed. Unlike the base
        // Match, an enum here grades only as Matched, never Perfect.
        if (IsLiteral)
        {
            return MatchLiteral(prototype);
        }

        if (IsEnum)
        {
            return MatchLevels.Matched;
        }

        var myParamType = ParamType;
        var argumentType = prototype.GetParameterType(this);
        MatchLevels result;
        // Grading from best to worst: an identical instance is Perfect, an assignable or
        // convertible type is Matched, a variant on either side is Positive, and anything else is
        // Mismatched.
        if (PType.IsVariant(argumentType) || PType.IsVariant(myParamType))
        {
            result = MatchLevels.Positive;
        }
        else if (myParamType.IsAssignable(argumentType))
        {
            if (ReferenceEquals(myParamType, argumentType))
            {
                result = MatchLevels.Perfect;
            }
            else
            {
                result = MatchLevels.Matched;
            }
        }
        else if (myParamType.CanConvertFrom(argumentType))
        {
            result = MatchLevels.Matched;
        }
        else
        {
            result = MatchLevels.Mismatched;
        }

        return result;
    }
    /// <summary>
    /// Returns the index of the first particle text this ordinal's particle contains, or -1 when
    /// the measure word differs or no text matches.
    /// </summary>
    internal int FindParticleIndex(string mw, string[] particles)
    {
        // For example, when the measure word equals mw and particles holds two texts where only
        // the second passes particle.Contains, the result is 1.
        if (OrdinalParticle.MeasureWord != mw)
        {
            return -1;
        }
        var count = particles.Length;
        IPParticle particle = OrdinalParticle.Particle;
        for (int index1 = 0; index1 < count; index1++)
        {
            if (particle.Contains(particles[index1]) == true)
            {
                return index1;
            }
        }
        return -1;
    }
}
#endregion

#region 引数補語

/// <summary>
/// Self parameter graded by MatchAsSelf against pType, the type passed at construction, rather than
/// against ParamType.
/// </summary>
[非表示]
public class SelfAttributiveIndicatorComplement : 外部実補語定義, ISelfComplement
{
    private readonly PType pType;

    #region コンストラクタ
    internal SelfAttributiveIndicatorComplement(PType pType, ParameterInfo parameterInfo, IPParticle particleInfo) : base(parameterInfo, particleInfo)
    {
        this.pType = pType;
    }
    #endregion


    [非表示]
    public override MatchLevels Match(IProcedurePrototype prototype, PType? receiverType, bool dontSayLazy)
    {
        return MatchAsSelf(pType, receiverType, prototype, dontSayLazy);
    }
    internal override string GetDescription()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("[自分]");
        builder.Append("の");
        builder.Append("【" + ParameterName + "】");
        builder.Append(Particle.Text);
        return builder.ToString();
    }
    /// <summary>
    /// Enum parameters accept any member access that has a member. Other types require the member's
    /// type to be assignable to the parameter type.
    /// </summary>
    internal bool IsAcceptableMember(ObjectAccessPhrase ofp)
    {
        // A member access without a member never fits. For an enum parameter any member fits,
        // without looking at the member's type.
        if (ofp.MemberPhrase == null)
        {
            return false;
        }

        if (ParamType.ManagedType.IsEnum)
        {
            return true;
        }

        var type = ofp.MemberPhrase.GetPType();
        if (type == null)
        {
            return false;
        }

        return ParamType.IsAssignable(type);
    }

    public override string ToString()
    {
        return GetDescription();
    }
}

/// <summary>
/// Parameter that takes only an object-access argument. It grades Positive at best, so it ranks
/// below typed matches.
/// </summary>
[非表示]
public class AttributiveIndicatorComplement : 外部実補語定義
{
    #region コンストラクタ
    internal AttributiveIndicatorComplement(ParameterInfo parameterInfo, IPParticle particleInfo) : base(parameterInfo, particleInfo)
    {

    }
    #endregion

    [非表示]
    public override MatchLevels Match(IProcedurePrototype prototype, PType? receiverType, bool dontSayLazy)
    {
        // Only member-access phrases fit this parameter, and at most as Positive.
        if (prototype.TryGetPhrase(Particle, out IPhrase argument) == false)
        {
            if (IsEssential)
            {
                return MatchLevels.Missing;
            }
            return MatchLevels.Passed;
        }

        if (argument is ObjectAccessPhrase)
        {
            return MatchLevels.Positive;
        }
        return MatchLevels.Mismatched;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("【" + ParameterName + "】");
        builder.Append("の");
        builder.Append("【" + ParameterName + "】");
        builder.Append(Particle.Text);
        return builder.ToString();
    }
}


/// <summary>
/// Receiver parameter for a plugin type, built from the type rather than a ParameterInfo. Its name
/// is "自分" and its ParamType is the plugin type, and matching goes through MatchAsSelf.
/// </summary>
[非表示]
public class PluginReceiverComplement : 実補語定義, ISelfComplement, IVirtualComplement
{
    private readonly PTypePlugin pType;

    public PluginReceiverComplement(PTypePlugin declaringType, IPParticle particle) : base(particle)
    {
        pType = declaringType;
    }

    /// <summary>
    /// Always essential. Assignments are ignored.
    /// </summary>
    public override bool IsEssential
    {
        get => true;
        set
        {
        }
    }
    public override string ParameterName => "自分";

    public override PType? ParamType => pType;

    [非表示]
    public override MatchLevels Match(IProcedurePrototype prototype, PType? receiverType, bool dontSayLazy)
    {
        return MatchAsSelf(pType, receiverType, prototype, dontSayLazy);
    }
}
/// <summary>
/// Matches exactly like its base. Because it is also an IAttributiveComplement,
/// OverloadCollection.CollectParticles skips its particle.
/// </summary>
[非表示]
public class PluginDefaultReceiverComplement : PluginReceiverComplement, IAttributiveComplement
{
    public PluginDefaultReceiverComplement(PTypePlugin declaringType, IPParticle particle) : base(declaringType, particle)
    {
    }
}
#endregion

#region 拡張引数
/// <summary>
/// プラグインの拡張引数型。
/// </summary>
public abstract class ExtendParameter : IComplement
{

}

/// <summary>
/// メソッドに亜種を持たせず、同一メソッドとして扱う場合はSingleArgumentParameter。
/// </summary>
public class SingleArgumentParameter : ISimpleComplement
{
    /// <summary>
    /// Position and CLR type of the argument. ParameterPType is always null, so type checks go
    /// through MatchType on the CLR type.
    /// </summary>
    public readonly int index;
    public readonly Type parameterType;
    #region コンストラクタ
    public SingleArgumentParameter(int index, Type parameterType)
    {
        this.index = index;
        this.parameterType = parameterType;
    }
    #endregion

    public int Index => index;

    public PType? ParameterPType => null;

    public Type ParameterType => parameterType;

    /// <summary>
    /// Checks presence only: Matched when present, otherwise Passed. It never reports Missing, even
    /// when the argument is absent.
    /// </summary>
    public MatchLevels Match(IProcedurePrototype prototype, PType? receiverType, bool dontSayLazy)
    {
        if (prototype.Contains(this))
        {
            return MatchLevels.Matched;
        }
        return MatchLevels.Passed;
    }

    public MatchLevels MatchType(PType argPType)
    {
        return PType.GetMatchLevelForType(parameterType, argPType);
    }
}
/// <summary>
/// Empty ExtendParameter subclasses with no members, so only their type tells them apart.
/// </summary>
public class PScopeParameter : ExtendParameter
{

}
public class RevisionParameter : ExtendParameter
{

}
public class IreHostParameter : ExtendParameter
{

}
/// <summary>
/// 基本の引数。宣言順の通りに記入する。
/// </summary>
[非表示]
public class DefaultComplement : 外部実補語定義, IAttributiveComplement
{
    /// <summary>
    /// Uses the reflected-parameter matching unchanged. As an IAttributiveComplement, its particle
    /// is skipped by OverloadCollection.CollectParticles.
    /// </summary>
    public DefaultComplement(ParameterInfo parameterInfo, IPParticle particleInfo) : base(parameterInfo, particleInfo)
    {

    }

}
#endregion


#endregion
