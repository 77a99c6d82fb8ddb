/*
 * Declares the emitter callback shapes and a static table of reflection handles that the
 * compiler's IL emission draws on. It also provides two lookups that map between CLR types and
 * script types. The MethodInfo and ConstructorInfo fields are resolved once, at type
 * initialization, by exact parameter lists against QualetroCallSite, PConverter, ConstructScopeIL,
 * the array type and string. IsRegisteredType and ResolvePType share the instance's pluginTypeMap:
 * the first adds closed generic array types to it, and the second reads it before asking the
 * output file's references and then PluginManager. Static initializers run in text order within
 * one file, so the type and parameter-array fields must stay above the fields that use them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using App.Cli;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Compiler;

public sealed partial class ScriptFullCompiler
{
    public delegate bool CompileErrorHandler(string message, BreakRange range);

    /// <summary>
    /// Emits the IL for one phrase into the generator, using the given block scope; PhraseEmitter
    /// returns a bool, while StatementEmitter below returns nothing.
    /// </summary>
    internal delegate bool PhraseEmitter(ILGenerator generator, IPhrase phrase, BlockContext scope);

    private delegate void StatementEmitter(ILGenerator generator, IStatement statement, BlockContext scope);

    /// <summary>
    /// These are the parameter lists for the GetConstructor calls below and must be declared before
    /// them, because a field still null at that point would make GetConstructor throw
    /// ArgumentNullException.
    /// </summary>
    private static readonly Type[] StringParamTypes = [typeof(string)];
    private static readonly Type[] StringArrayParamTypes = [typeof(string[])];

    private static readonly Type AssemblyByNameType =
        typeof(Dictionary<string, Assembly>);

    /// <summary>
    /// These Type handles feed the method lookups that follow, so they too must be initialized
    /// before those fields.
    /// </summary>
    private static readonly Type QualetroCallSiteType = typeof(QualetroCallSite);
    private static readonly Type ConstructScopeILType = typeof(ConstructScopeIL);
    private static readonly Type GlobalScopeILType = typeof(GlobalScopeIL);
    private static readonly Type HostType = typeof(RuntimeHelper);
    private static readonly Type PConverterType = typeof(PConverter);
    /// <summary>
    /// This is an open generic definition, and a closed type must be made with MakeGenericType
    /// before it can be used.
    /// </summary>
    private static readonly Type PVariableNameILOpenType = typeof(PVariableNameIL<>);

    /// <summary>
    /// Overloads are chosen by exact parameter types among public and non-public instance methods.
    /// GetMethod returns null when nothing matches, and these three fields keep that null rather
    /// than failing at type initialization.
    /// </summary>
    private static readonly MethodInfo QualetroInvokeMethod = QualetroCallSiteType.GetMethod(
        nameof(QualetroCallSite.SetValue),
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
        null,
        [WKTypes.Object, WKTypes.String, WKTypes.Object],
        null);

    private static readonly MethodInfo MemberGetter = QualetroCallSiteType.GetMethod(
        nameof(QualetroCallSite.GetValue),
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
        null,
        [WKTypes.Object, WKTypes.String],
        null);

    private static readonly MethodInfo QualetroObjectInvokeMethod = QualetroCallSiteType.GetMethod(
        nameof(QualetroCallSite.GetWarpper),
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
        null,
        [WKTypes.Object],
        null);

    /// <summary>
    /// These lookups go by name alone and throw AmbiguousMatchException if QualetroCallSite ever
    /// declares overloads of these names.
    /// </summary>
    private static readonly MethodInfo QualetroGetValueMethod = QualetroCallSiteType.GetMethod(nameof(QualetroCallSite.GetIndexerValue));
    private static readonly MethodInfo QualetroSetValueMethod = QualetroCallSiteType.GetMethod(nameof(QualetroCallSite.SetIndexerValue));
    private static readonly MethodInfo QualetroCallMethod = QualetroCallSiteType.GetMethod(nameof(QualetroCallSite.Compare));

    /// <summary>
    /// Each array accessor is chosen by its index parameter: a single int for one index, an int[]
    /// for several. The ! only silences nullable warnings and adds no runtime check.
    /// </summary>
    private static readonly MethodInfo ArrayGetByIndexMethod =
        WKTypes.配列形.GetMethod(nameof(CoreLibrary.配列形.GetPItem), [typeof(int)])!;

    private static readonly MethodInfo ArraySetByIndexMethod =
        WKTypes.配列形.GetMethod(nameof(CoreLibrary.配列形.SetPItem), [typeof(int), WKTypes.IProduireValue])!;

    private static readonly MethodInfo ArrayGetByIndicesMethod =
        WKTypes.配列形.GetMethod(nameof(CoreLibrary.配列形.GetPItem), [typeof(int[])])!;

    private static readonly MethodInfo ArraySetByIndicesMethod =
        WKTypes.配列形.GetMethod(nameof(CoreLibrary.配列形.SetPItem), [typeof(int[]), WKTypes.IProduireValue])!;

    /// <summary>
    /// GetTypeFromHandle turns a RuntimeTypeHandle into its Type at run time.
    /// </summary>
    private static readonly MethodInfo TypeGetMethod = WKTypes.Type.GetMethod(nameof(Type.GetTypeFromHandle))!;

    private static readonly MethodInfo ConverterDefaultMethod = PConverterType.GetMethod(nameof(PConverter.CreateValue), [WKTypes.Object])!;

    private static readonly MethodInfo ConverterToObjectMethod = PConverterType
        .GetMethod(nameof(PConverter.ToString), [WKTypes.Object])!;

    private static readonly MethodInfo ConverterStringLiteralMethod = PConverterType
        .GetMethod(nameof(PConverter.ToInt), [WKTypes.String])!;

    private static readonly MethodInfo ConverterParseStringMethod = PConverterType
        .GetMethod(nameof(PConverter.ToLong), [WKTypes.String])!;

    /// <summary>
    /// Here the name comes from a method call evaluated during type initialization rather than from
    /// nameof, so the compiler cannot check that such a method exists.
    /// </summary>
    private static readonly MethodInfo ConverterFromStringMethod = PConverterType
        .GetMethod(a.BuildStrings.aca(), [WKTypes.String])!;

    private static readonly MethodInfo ConverterToStringObjectMethod =
        PConverterType.GetMethod(nameof(PConverter.ToInt), [WKTypes.Object])!;

    private static readonly MethodInfo ConverterParseObjectMethod = PConverterType
        .GetMethod(nameof(PConverter.ToLong), [WKTypes.Object])!;

    private static readonly MethodInfo ConverterFromValueMethod = PConverterType
        .GetMethod(a.BuildStrings.aci(), [WKTypes.IProduireValue])!;

    private static readonly MethodInfo ConverterFromTextMethod = PConverterType
        .GetMethod(a.BuildStrings.aci(), [WKTypes.String])!;


    /// <summary>
    /// Both Compare overloads take the operator as an OperatorTypes value, and the IProduireValue
    /// and object variants are told apart by their first two parameter types.
    /// </summary>
    private static readonly MethodInfo OperatorValueMethod = PConverterType
        .GetMethod(nameof(PConverter.Compare), [WKTypes.IProduireValue, WKTypes.IProduireValue, typeof(OperatorTypes)])!;

    private static readonly MethodInfo OperatorObjectMethod = PConverterType.GetMethod(
        nameof(PConverter.Compare), [WKTypes.Object, WKTypes.Object, typeof(OperatorTypes)])!;

    private static readonly MethodInfo ConverterTypeCheckMethod =
        PConverterType.GetMethod(nameof(PConverter.CreateValue), [WKTypes.Object])!;

    /// <summary>
    /// The 1 selects the overload with exactly one generic type parameter, so the result is a
    /// generic method definition that must be closed with MakeGenericMethod before a call to it can
    /// be emitted.
    /// </summary>
    private static readonly MethodInfo ConverterTypeFlagMethod =
        PConverterType.GetMethod(nameof(PConverter.CastTo), 1, [WKTypes.Object])!;


    private static readonly MethodInfo DynamicCallMethod =
        ConstructScopeILType.GetMethod(nameof(ConstructScopeIL.GetDynamicObjectAccessValue))!;

    /// <summary>
    /// This uses the same generic-arity filter. The two generic forms differ only in whether a
    /// string array precedes the object array, while the two non-generic forms that follow take a
    /// leading string.
    /// </summary>
    private static readonly MethodInfo ScopeInitArrayMethod =
        ConstructScopeILType.GetMethod(nameof(ConstructScopeIL.CreatePTypeName), 1, [WKTypes.ArrayObject])!;

    private static readonly MethodInfo ScopeInitWithArrayMethod = ConstructScopeILType.GetMethod(
        nameof(ConstructScopeIL.CreatePTypeName), 1, [WKTypes.ArrayString, WKTypes.ArrayObject])!;

    private static readonly MethodInfo ScopeInitNamedMethod =
        ConstructScopeILType.GetMethod(nameof(ConstructScopeIL.CreatePTypeName), [WKTypes.String, WKTypes.ArrayObject])!;

    private static readonly MethodInfo ScopeInitNamedArrayMethod = ConstructScopeILType.GetMethod(
        nameof(ConstructScopeIL.CreatePTypeName), [WKTypes.String, WKTypes.ArrayString, WKTypes.ArrayObject])!;

    /// <summary>
    /// The object-target and string-only forms of InvokeSimple are told apart by their parameter
    /// lists, searched among public and non-public instance methods.
    /// </summary>
    private static readonly MethodInfo ScopeInvokeObjectMethod = ConstructScopeILType.GetMethod(
        nameof(ConstructScopeIL.InvokeSimple), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
        [WKTypes.Object, WKTypes.String, WKTypes.ArrayObject], null)!;

    private static readonly MethodInfo ScopeInvokeStringMethod = ConstructScopeILType.GetMethod(
        nameof(ConstructScopeIL.InvokeSimple), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
        [WKTypes.String, WKTypes.ArrayObject], null)!;

    private static readonly MethodInfo QualetroOperatorMethod = QualetroCallSiteType.GetMethod(
        nameof(QualetroCallSite.SelectToValue), [typeof(OperatorTypes), WKTypes.Object, WKTypes.Object])!;

    /// <summary>
    /// The empty type array matches only a parameterless overload.
    /// </summary>
    private static readonly MethodInfo QualetroEmptyInvokeMethod = QualetroCallSiteType
        .GetMethod(nameof(QualetroCallSite.GetStaticObject), [])!;

    private static readonly MethodInfo StringCompareMethod =
        WKTypes.String.GetMethod(nameof(string.Equals), [WKTypes.String, WKTypes.String])!;

    /// <summary>
    /// op_Inequality is the metadata name of string's != operator, which nameof cannot reach.
    /// </summary>
    private static readonly MethodInfo StringCompareOtherMethod =
        WKTypes.String.GetMethod("op_Inequality", [WKTypes.String, WKTypes.String])!;

    private static readonly MethodInfo StringOperatorMethod = WKTypes.String.GetMethod(nameof(string.Compare), [
        WKTypes.String, WKTypes.String
    ])!;


    /// <summary>
    /// Each attribute constructor is found by a single string parameter, except 手順名Attribute, whose
    /// constructor takes a string array.
    /// </summary>
    private static readonly ConstructorInfo SelfAttributeConstructor = typeof(自分Attribute).GetConstructor(StringParamTypes)!;
    private static readonly ConstructorInfo VerbAttributeConstructor = typeof(動詞Attribute).GetConstructor(StringParamTypes)!;
    private static readonly ConstructorInfo ParticleAttributeConstructor = typeof(助詞Attribute).GetConstructor(StringParamTypes)!;
    private static readonly ConstructorInfo ProcedureNameAttributeConstructor = typeof(手順名Attribute).GetConstructor(StringArrayParamTypes)!;
    private static readonly ConstructorInfo NounProcedureAttributeConstructor = typeof(名詞手順Attribute).GetConstructor(StringParamTypes)!;

    /// <summary>
    /// These caches are static, so every compiler instance in the process shares them, and
    /// Dictionary has no built-in locking for concurrent writes.
    /// </summary>
    private static Dictionary<Type, ConstructorInfo> ConstructorCache =
        new Dictionary<Type, ConstructorInfo>();

    private static Dictionary<Type, MethodInfo> ConvertMethodCache =
        new Dictionary<Type, MethodInfo>();

    private static Dictionary<Type, MethodInfo> ParseMethodCache =
        new Dictionary<Type, MethodInfo>();

    /// <summary>
    /// Returns the CLR type already mapped to arrayType, found by a linear scan of pluginTypeMap's
    /// values with ==. Otherwise it closes arrayTypeDefinition over polymophicType, records the
    /// pair and returns it, so a later call with the same arrayType gets the same type back. If
    /// several keys map to arrayType, the first one met in enumeration order wins.
    /// </summary>
    private Type IsRegisteredType(PTypeArray arrayType, Type arrayTypeDefinition, Type polymophicType)
    {
        foreach (KeyValuePair<Type, PType> pair in pluginTypeMap)
        {
            if (pair.Value == arrayType)
            {
                return pair.Key;
            }
        }

        // MakeGenericType throws unless arrayTypeDefinition is a generic type definition with
        // exactly one type parameter.
        Type type = arrayTypeDefinition.MakeGenericType(polymophicType);
        pluginTypeMap[type] = arrayType;
        return type;
    }

    /// <summary>
    /// Maps a CLR type back to its script type in up to four steps: a TypeBuilder is matched
    /// against the constructs being built, then the plugin map, the output file's references and
    /// finally PluginManager are tried.
    /// </summary>
    private PType ResolvePType(Type? argType)
    {
        if (argType is TypeBuilder tb)
        {
            foreach (KeyValuePair<Construct, TypeContext> pair in this.constructBuilders)
            {
                if ((Type?)pair.Value.Builder == (Type?)tb)
                {
                    return pair.Key;
                }
            }

            // A TypeBuilder that belongs to no construct yields null, despite the non-nullable
            // PType return type.
            return default!;
        }

        // The plugin map is read only when HasPluginMapping returns true; otherwise the lookup
        // falls through to the references.
        if (HasPluginMapping(argType) && pluginTypeMap.TryGetValue(argType, out PType pType))
        {
            return pType;
        }

        PType? baseType = this.outputFile.References.GetProduireType(argType);

        if (baseType is null)
        {
            baseType = PluginManager.ConvertType(argType);
        }

        return baseType;
    }
}
