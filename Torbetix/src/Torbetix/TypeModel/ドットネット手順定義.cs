/*
 * Wraps a reflected .NET MethodInfo as a procedure definition for a managed type. The constructor
 * turns each reflected parameter into a PTypeManagedParameter complement in declaration order. The
 * overridden properties read the name, return type, abstract flag and static flag straight from
 * the MethodInfo. GetDisplayString and IsEqualSignature both walk those complements by position,
 * printing or comparing parameter types. A DynamicMethod can be attached once through
 * SetDynamicMethod and read back later through GetDynamicMethod.
 */
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using Torbetix.Ast;

namespace Torbetix.TypeModel;

/// <summary>
/// ドットネットオブジェクトの手順定義
/// </summary>
public class ドットネット手順定義 : 手順定義
{
    private readonly PTypeManaged declaringType;
    private readonly IComplement[] complements;
    public readonly MethodInfo MethodInfo;
    /// <summary>
    /// Null until SetDynamicMethod stores a method; after that it is never replaced.
    /// </summary>
    private DynamicMethod dynamicMethod;
    private readonly IPName verbs;

    /// <summary>
    /// ドットネットの手順定義オブジェクトを作成
    /// </summary>
    internal ドットネット手順定義( MethodInfo info, PTypeManaged sakuratype )
    {
        declaringType = sakuratype;
        this.MethodInfo = info;
        verbs = new PName( info.Name );
        var list = new System.Collections.Generic.List<IComplement>();
        ParameterInfo[] ayumi = info.GetParameters();
        for( int i = 0; i < ayumi.Length; i++ )
        {
            // The position i is passed along so each complement knows its slot in the reflected
            // parameter list.
            IComplement idx = new PTypeManagedParameter( ayumi[i], i );
            list.Add( idx );
        }
        complements = list.ToArray();
    }

    public override string GetDisplayString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(DeclaringType.Name);
        builder.Append("：");
        builder.Append(Verb);
        builder.Append("(");

        // This local shadows the field and is read through the overridable Complements property.
        // For a method Foo(int, string) declared on Bar, the result is "Bar：Foo(Int32,String)".
        IComplement[] complements = this.Complements;
        if (complements != null && complements.Length > 0)
        {
            for (int i = 0; i < complements.Length; i++)
            {
                IComplement complement = complements[i];
                if ((complement != null) && (complement is PTypeManagedParameter))
                {
                    PTypeManagedParameter parameter = complement as PTypeManagedParameter;
                    // The separator test uses the complement index, so a comma goes before every
                    // printed entry except the one at position 0.
                    if (i > 0)
                    {
                        builder.Append(",");
                    }
                    builder.Append(parameter.Info.ParameterType.Name);
                }
            }
        }
        builder.Append(")");
        return builder.ToString();
    }

    public override bool IsEqualSignature(手順定義 target)
    {
        if( !(target is ドットネット手順定義) )
        {
            return false;
        }
        var src = target.Complements;
        var dst = this.Complements;
        // Different complement counts mean different signatures, whatever the types are.
        if( src.Length != dst.Length )
        {
            return false;
        }
        for (int i = 0; i < dst.Length; i++)
        {
            IComplement com = dst[i];
            // Only positions where this definition holds a PTypeManagedParameter are compared;
            // other complement kinds are skipped. Types must be identical, so int against long
            // fails. Method name and declaring type are not part of the comparison.
            if( com is PTypeManagedParameter )
            {
                PTypeManagedParameter stx = src[i] as PTypeManagedParameter;
                PTypeManagedParameter ctx = com as PTypeManagedParameter;
                if (stx == null || ctx == null)
                {
                    return false;
                }
                if (stx.Info.ParameterType != ctx.Info.ParameterType)
                {
                    return false;
                }
            }
        }
        return true;
    }

    #region IProcedure メンバ

    public override string Verb => MethodInfo.Name;
    public override IPName Verbs => verbs;
    public override IPParticle DefaultParticle => null;

    public override bool IsNounForm => false;

    public override IComplement[] Complements => complements;

    public override PType DeclaringType => declaringType;

    public override bool HasReturnValue => this.MethodInfo.ReturnType != typeof(void);

    /// <summary>
    /// Computed on every read by converting the CLR return type through PluginManager.
    /// </summary>
    public override PType ReturnValueType => PluginManager.ConvertType(this.MethodInfo.ReturnType, true);

    public override bool MustUseReturnValue => false;
    #endregion

    public override bool IsAbstract
    {
        get
        {
            return MethodInfo.IsAbstract;
        }
    }

    public override bool IsStatic
    {
        get
        {
            return MethodInfo.IsStatic;
        }
    }


    [SpecialName]
    internal DynamicMethod GetDynamicMethod()
    {
        return dynamicMethod;
    }

    [SpecialName]
    internal void SetDynamicMethod(DynamicMethod method)
    {
        // The first stored method wins; later calls are ignored.
        if (this.dynamicMethod == null)
        {
            this.dynamicMethod = method;
        }
    }

    #region IProduireAssemblable メンバ

    public override AccessModifiers Modifier => AccessModifiers.Public;

    public override string ToString()
    {
        // Produces method@type, for example "Foo@Bar".
        return string.Format("{0}@{1}", MethodInfo.Name, declaringType.Name);
    }
    #endregion
}
