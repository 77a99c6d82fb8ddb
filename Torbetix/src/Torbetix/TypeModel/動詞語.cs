/*
 * Abstract verb entry that gathers every procedure definition sharing one verb spelling into an
 * OverloadCollection. AddProcedure fills that collection. It skips duplicates and puts overloads
 * with a self-attributive receiver first. It also takes a reading if none was set, registers the
 * particles and tracks the smallest parameter-complement count. Particle queries read the
 * collection's _usingParticles list. The verb handler is built lazily on the first GetVerbHandler
 * call through the overridable CreateVerbHandler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using App.Invocation;

namespace Torbetix.TypeModel;

[種類(ClassLoadMode.Explicit, DocUrl = "/core/reflection/defdverb.htm")]
public abstract class 動詞語 : IProduireClass
{
    protected readonly string verbString;
    protected string yomi;
    readonly OverloadCollection overloads;
    VerbTokenFactoryBase verbHandler;
    /// <summary>
    /// -1 means no procedure has been added yet, so MinimumComplementCount reports -1 for an empty
    /// verb.
    /// </summary>
    int minComplementCount = -1;

    protected 動詞語(string verbString, string yomi, OverloadCollection overloads)
    {
        if (string.IsNullOrEmpty(verbString))
        {
            throw new ArgumentNullException("verbString");
        }
        this.yomi = yomi;
        this.verbString = verbString;
        this.overloads = overloads;
    }

    internal void AddProcedure(手順定義 c)
    {
        // A duplicate, as judged by the collection's Contains, is dropped before any particle
        // collection or count update happens.
        if (this.overloads.Contains(c))
        {
            return;
        }
        // Because each such overload is inserted at index 0, it goes ahead of all earlier
        // overloads, and later ones of this kind go ahead of earlier ones of the same kind.
        if (c.GetReceiverComplement() is SelfAttributiveIndicatorComplement)
        {
            this.overloads.Insert(0, c);
        }
        else
        {
            this.overloads.Add(c);
        }
        // Only the first reading seen fills an empty yomi; later readings never overwrite it.
        if (this.yomi == null && c.Yomigana != null)
        {
            this.yomi = c.Yomigana;
        }
        this.overloads.CollectParticles(c);
        int minComplementNumber = c.CountParameterComplements();
        // Keeps the running minimum: adding overloads with counts 3, 1 and 2 leaves the value at
        // 3, then 1, then 1.
        if (this.minComplementCount == -1 || minComplementNumber < this.minComplementCount)
        {
            this.minComplementCount = minComplementNumber;
        }
    }

    /// <summary>
    /// そのparticleが自身が持つ引数群にあるかチェック
    /// </summary>
    /// <param name="particle"></param>
    /// <returns></returns>
    internal virtual bool ContainsParticle( string particle )
    {
        // True as soon as any registered particle entry contains the given string.
        foreach( IPParticle item in this.overloads._usingParticles )
        {
            if( item.Contains( particle ) )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 指定した引数があるか
    /// </summary>
    /// <param name="complementName"></param>
    /// <returns></returns>
    internal virtual bool HasFormComplement( string complementName )
    {
        bool flag = false;

        // The flag is recomputed for each formal complement and the loops break on the first
        // match. The result is therefore true only if some overload has a 形式補語定義 whose NamePart
        // equals the name.
        foreach (var procedure in overloads)
        {
            foreach (var complement in procedure.Complements)
            {
                if (complement is 形式補語定義)
                {
                    flag = ( complement as 形式補語定義 ).NamePart == complementName;
                    if (flag)
                    {
                        break;
                    }
                }
            }
            if (flag)
            {
                break;
            }
        }

        return flag;
    }

    public virtual void EnumerateParticles(List<string> list)
    {
        List<IPParticle> particles = this.overloads._usingParticles;
        int num = particles.Count;

        // Names are appended in particle registration order and are not de-duplicated here.
        for (int i = 0; i < num; i++)
        {
            particles[i].AddNamesTo(list);
        }
    }

    [SpecialName]
    internal VerbTokenFactoryBase GetVerbHandler()
    {
        if (this.verbHandler == null)
        {
            verbHandler = CreateVerbHandler();
        }
        return this.verbHandler;
    }


    /// <summary>
    /// Subclasses override this to supply another factory; 名詞手順語 returns a NounProcedureFactory.
    /// </summary>
    internal virtual VerbTokenFactoryBase CreateVerbHandler()
    {
        return new VerbTokenFactoryBase(this);
    }

    public virtual bool IsReserved()
    {
        return false;
    }

    internal virtual bool IsReservedVerb(ReservedVerbs verb)
    {
        return false;
    }



    public virtual bool IsVisible(VisibilityTarget target)
    {
        return true;
    }

    public OverloadCollection Overloads => this.overloads;

    public String Name => this.verbString;

    [設定項目("名前")]
    public String DisplayName => this.verbString;
    
    public string Yomigana
    {
        get
        {
            return this.yomi;
        }
        set
        {
            this.yomi = value;
        }
    }

    public virtual string ShortName => this.verbString;

    public int MinimumComplementCount => this.minComplementCount;

    [自分から]
    [手順名(new string[] { "手順一覧を", "取得" })]
    public 手順定義[] 手順一覧を取得()
    {
        var list = new List<手順定義>();
        // Only plugin-defined and Ast.Procedure overloads are returned; other kinds, such as
        // ドットネット手順定義, are left out.
        foreach (手順定義 procedure in this.overloads)
        {
            if (procedure is 外部手順定義)
            {
                list.Add(procedure);
            }
            else if (procedure is Torbetix.Ast.Procedure)
            {
                list.Add(procedure);
            }
        }
        return list.ToArray();
    }

    [自分から]
    [手順名(new string[] { "助詞一覧を", "取得" })]
    public string[] 助詞一覧を取得()
    {
        // Exposes the EnumerateParticles output as an array.
        var list = new List<string>();
        EnumerateParticles(list);
        return list.ToArray();
    }

    public override string ToString()
    {
        return string.Format("{0}({1})", this.verbString, this.GetType().Name);
    }
}
