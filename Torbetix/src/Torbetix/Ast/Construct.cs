/*
 * Models a type declared in a script file, both as an editable list of source elements and as a
 * runtime type the script engine can create and call. codeList holds every element in source
 * order, including whitespace and newline phrases. Procedures, PropertyProcedures, the field and
 * static variable lists and annotationList are separate indexes over the same members, so the
 * editing helpers write to both views. Lookups for fields, events, overloads, method calls and
 * field values search this type first. They then fall back to inheritType, or at run time to the
 * instance's Inheritance object. Fields, Methods and Properties are cached and rebuilt only when
 * the underlying counts change.
 */
using System;
using Parsing;
using Bindings;
using App.Invocation;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    //種類定義
    [種類("種類定義")]
    public class Construct : PType, IDeclarationCode, IStatementContainer, ICodeElementContainer, ICodeElement, INamedElement, ITreatElement
    {
        /// <summary>
        /// Instance fields declared by this type. TryGetField searches it before StaticVariables,
        /// and the Fields cache is built from it.
        /// </summary>
        readonly VariableList fieldVariables = new VariableList();
        /// <summary>
        /// Owning file. It serves as the Namespace and supplies the prefix of FullName.
        /// </summary>
        public readonly ProduireFile ProduireFile;
        /// <summary>
        /// Procedure index used by Methods, Properties, GetEntryCode and GetProcedures(string).
        /// Some helpers add to it without touching codeList.
        /// </summary>
        public readonly ProcedureCollection Procedures = new ProcedureCollection();
        /// <summary>
        /// Property declarations added by CreateProperty. Properties merges them with Getter and
        /// Setter procedures found in Procedures.
        /// </summary>
        public readonly System.Collections.Generic.List<PropertyProcedure> PropertyProcedures = new System.Collections.Generic.List<PropertyProcedure>();
        public readonly VariableList StaticVariables = new VariableList();
        /// <summary>
        /// Backing store for Events, which hands out a copy, so adding to the returned list leaves
        /// this one unchanged.
        /// </summary>
        public readonly System.Collections.Generic.List<ConstructEvent> eventList = new System.Collections.Generic.List<ConstructEvent>();
        /// <summary>
        /// All top-level elements in source order. GetProcedures(kind), the annotation statement
        /// searches, Range and Treat all read this list rather than the indexes.
        /// </summary>
        protected CodeElementCollection codeList = new CodeElementCollection();

        IPhrase namePhrase;
        string yomigana;
        /// <summary>
        /// Value of Procedures.Count when Methods was last rebuilt. A differing count triggers a
        /// rebuild.
        /// </summary>
        int prevProceduresCount;
        /// <summary>
        /// Holds Procedures.Count plus PropertyProcedures.Count as it stood when Properties was
        /// last rebuilt.
        /// </summary>
        int prevPropertyProceduresCount;
        IPhrase inheritTypePhrase;
        ImplementTypes implementType;
        /// <summary>
        /// Created lazily by AnnotationList. Most readers treat null as an empty list without
        /// allocating.
        /// </summary>
        System.Collections.Generic.List<アノテーション文> annotationList;
        System.Collections.Generic.List<IPhrase> phrases;
        /// <summary>
        /// Set only by the CorrespondTypePhrase setter. It decides whether that getter exposes
        /// inheritTypePhrase.
        /// </summary>
        bool isCorrespond;
        ブロック終了文 blockEnd;
        /// <summary>
        /// Cache behind Fields, allocated on first read.
        /// </summary>
        PFieldList fieldList;
        AccessModifiers modifier;
        CodeRange headRange;

        /// <summary>
        /// Sets only the file. name and namePhrase stay null until a public constructor or a setter
        /// assigns them.
        /// </summary>
        protected Construct(ProduireFile qualetro) => ProduireFile = qualetro;

        /// <summary>
        /// Builds the name phrase without a source position.
        /// </summary>
        public Construct(ProduireFile qualetro, string name)
            : this(qualetro)
        {
            this.name = name;
            this.namePhrase = new 種類字句(name, this);
        }

        /// <summary>
        /// Same as the two-argument constructor, but the name phrase carries its source position.
        /// </summary>
        public Construct(ProduireFile qualetro, string name, CodeRange position)
            : this(qualetro)
        {
            this.name = name;
            namePhrase = new 種類字句(name, position, this);
        }

        public override string GetDescription()
        {
            // Reads the content of the annotation with this name through TryGetAnnotation. Returns
            // null when there is no annotation list or no match.
            return GetAnnotationParam("説明");
        }

        public override IProduireValue CreateInstance(ICreator creator, bool asStatic, params IProduireValue[] parameters)
        {
            // Only a ScriptEngine can create instances. The engine's root construct executor is
            // used as the caller scope for initialisation, and any other creator raises
            // InvalidOperationException.
            if(creator is ScriptEngine)
            {
                ScriptEngine engine = creator as ScriptEngine;

                PObjectConstruct obj = new PObjectConstruct(engine, this, asStatic);
                obj.InitializeInstance((ScopeBase)engine.rootConstruct.GetExecutor(), parameters, null);
                return obj;
            }
            throw new System.InvalidOperationException("ScriptEngineなしにインスタンスを生成することはできません");
        }

        public PObjectConstruct CreateInstance(ScriptEngine engine, bool asStatic, IScope callerScope, params IProduireValue[] parameters)
        {
            PObjectConstruct instance = new PObjectConstruct(engine, this, asStatic);
            // Cast with as, so a scope that is not a ScopeBase reaches InitializeInstance as null.
            ScopeBase xScope = callerScope as ScopeBase;
            instance.InitializeInstance(xScope, parameters, null);
            return instance;
        }

        /// <summary>
        /// 引数なしでインスタンスを生成します。初めての時は呼び出されません。
        /// </summary>
        public PObjectConstruct CreateInstance(ScriptEngine engine, bool asStatic)
        {
            // Uses the root construct's executor as scope. It calls CreateInheritance with null
            // arguments instead of InitializeInstance.
            ScopeBase xScope = engine.rootConstruct.GetExecutor();
            PObjectConstruct instance = new PObjectConstruct(engine, this, asStatic);
            instance.CreateInheritance(xScope, null, null);
            return instance;
        }

        internal override void ListEvents(System.Collections.Generic.List<IPEvent> eventInfo)
        {
            // Own events come first, then the base type adds its own recursively. Names are not
            // de-duplicated, so a base event with the same name is also listed.
            foreach(IPEvent e in Events)
            {
                eventInfo.Add(e);
            }
            if(inheritType != null)
            {
                inheritType.ListEvents(eventInfo);
            }
        }

        public override bool TryGetEvent(string eventName, out IPEvent eventInfo)
        {
            eventInfo = null;
            // Exact name comparison, and the first match wins.
            foreach(IPEvent e in Events)
            {
                if(e.Name == eventName)
                {
                    eventInfo = e;
                    break;
                }
            }
            // The base type is consulted only when this type has no event of that name, so a
            // derived event shadows a base one.
            if(eventInfo == null && inheritType != null)
            {
                return inheritType.TryGetEvent(eventName, out eventInfo);
            }
            return eventInfo != null;
        }

        internal override bool BindEvent(IPObject pobject, IPEvent eventInfo, Delegate eventHandle)
        {
            // Expects pobject to be an instance of this construct.
            PObjectConstruct obj = pobject as PObjectConstruct;
            IPObject inherit = obj.Inheritance;

            // Events declared here are registered on the instance's own executor.
            if(eventInfo.DeclaringType == this)
            {
                obj.GetExecutor().RegisterEventHandler(eventInfo as ConstructEvent, eventHandle);
                return true;
            }
            else if(inherit != null)
            {
                // Otherwise binding is handed to the base instance when the event's declaring type
                // matches its type. Each call descends one level of the inheritance chain.
                if(eventInfo.DeclaringType.IsAssignable(inherit.ProduireType))
                {
                    return inherit.ProduireType.BindEvent(inherit, eventInfo, eventHandle);
                }
            }
            return false;
        }

        public bool ContainsAnnotation(string name)
        {
            // Searches annotationList only, not annotation statements that are in codeList alone.
            if(annotationList == null) return false;
            bool contains = false;

            foreach(アノテーション文 annotation in annotationList)
            {
                if(annotation.名前 == name)
                {
                    contains = true;
                    break;
                }
            }
            return contains;
        }

        public string GetAnnotationParam(string name)
        {
            // The out value is null when nothing is found, so a missing annotation returns null.
            TryGetAnnotation(name, out string paramString);
            return paramString;
        }

        public bool TryGetAnnotation(string name, out string result)
        {
            // Returns the 内容 of the first annotation whose 名前 matches.
            result = null;
            if(annotationList == null)
            {
                return false;
            }
            foreach(アノテーション文 annotation in annotationList)
            {
                if(annotation.名前 == name)
                {
                    result = annotation.内容;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 注釈文を取得します。ファイル内の注釈文を追加するので、AnnotationListプロパティからは取得できないもの全てを取得できます。
        /// </summary>
        public bool TryGetAnnotationStatement(string name, out アノテーション文 result)
        {
            result = null;
            // Without a code list there is nothing to search, so it reports not found.
            if(codeList == null)
            {
                return false;
            }
            // Scans top-level codeList elements and returns the first annotation statement whose
            // 名前 equals name.
            foreach(ICodeElement item in codeList)
            {
                if(item is アノテーション文)
                {
                    アノテーション文 アノテーション = item as アノテーション文;
                    if(アノテーション.名前 == name)
                    {
                        result = アノテーション;
                        return true;
                    }
                }
            }
            return false;
        }

        public アノテーション文 EnsureAnnotationStatement(string name)
        {
            // Reuses an annotation statement already in codeList. Otherwise AddAnnotation inserts
            // one into codeList and AnnotationList.
            if(!TryGetAnnotationStatement(name, out アノテーション文 a))
                return AddAnnotation(name);
            else return a;
        }

        internal System.Collections.Generic.List<アノテーション文> FindMethodByUniqueName(string name)
        {
            // Returns every annotation in annotationList whose 名前 equals name, not only the first.
            // The result is null when the list was never created, and may be empty otherwise.
            if(annotationList == null) return null;

            System.Collections.Generic.List<アノテーション文> r = new System.Collections.Generic.List<アノテーション文>();

            foreach(アノテーション文 annotation in annotationList)
            {
                if(annotation.名前 == name)
                {
                    r.Add(annotation);
                }
            }
            return r;
        }

        internal string[] GetVariableAnnotations(PVariable variable)
        {
            // While this is non-null, annotations that follow belong to the requested variable.
            DeclareFieldStatement fieldDefine = null;
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            // Walks codeList as a small state machine. A declaration of the variable opens a
            // window, and any other DeclareFieldStatement or IDeclarationCode closes it.
            // Annotations seen while the window is open are collected. Example: [Decl(v), Ann "A",
            // newline, Ann "B", Decl(w), Ann "C"] yields ["A", "B"]. Annotations placed before the
            // declaration are never collected.
            foreach(ICodeElement e in codeList)
            {
                // Checked before IDeclarationCode, so a field declaration opens the window even if
                // it also counts as declaration code.
                if(e is DeclareFieldStatement)
                {
                    DeclareFieldStatement item = e as DeclareFieldStatement;
                    if(item.Variable == variable)
                    {
                        fieldDefine = item;
                    }
                    else
                    {
                        fieldDefine = null;
                    }
                }
                else if(e is IDeclarationCode)
                {
                    fieldDefine = null;
                }
                else if(fieldDefine != null)
                {
                    if(e is アノテーション文)
                    {
                        result.Add((e as アノテーション文).名前);
                    }
                }
            }
            return result.ToArray();
        }

        public アノテーション文 AddAnnotation(string name)
        {
            CodeElementCollection codes = CodeList;
            int codesCount = codes.Count;
            // Index of the last non-annotation, non-whitespace element seen before a
            // FixedProcedure. -1 means none was found.
            int targetIndex = -1;
            for(int i = 0; i < codesCount; i++)
            {
                ICodeElement e = codes[i];

                // Once a target exists, the first newline phrase ends the scan, so only the first
                // content line is considered.
                if(e is 改行字句 && targetIndex != -1)
                {
                    break;
                }

                // Annotations and whitespace or newline phrases never become the target.
                if(!(e is アノテーション文) && !PPhrase.IsWhiteSpaceNewLine(e))
                {
                    //定型動詞に到達したら、これ以上先に進まないようにする
                    if(e is FixedProcedure)
                    {
                        // The scan never moves past the first fixed procedure, even when no target
                        // has been chosen.
                        break;
                    }
                    else
                    {
                        targetIndex = i;
                    }
                }
            }

            // Example: for codes [X, newline, P], X sets the target to 0 and the newline at 1
            // stops the scan. The annotation is inserted at 0 and a newline at 1, giving [Ann,
            // newline, X, newline, P].
            アノテーション文 annotation = new アノテーション文(name);

            // With no target the annotation goes at the front of the list.
            if(targetIndex == -1) targetIndex = 0;

            // When the target is the last element, the annotation and newline are appended instead
            // of inserted before it. Example: a single-element list gives target 0 and count 1.
            if(targetIndex + 1 == codesCount)
            {
                codes.Add(annotation);
                codes.Add(ModelBuilder.NewLine());
            }
            else
            {
                codes.Insert(targetIndex, annotation);
                codes.Insert(targetIndex + 1, ModelBuilder.NewLine());
            }
            // Also recorded in AnnotationList, which creates the list if needed, so both searches
            // can find it.
            AnnotationList.Add(annotation);

            return annotation;
        }

        public void RemoveAnnotation(string name)
        {
            CodeElementCollection list = CodeList;
            // Removes every matching annotation from codeList and annotationList. Scanning stops
            // at the first declaration code that is not a FixedProcedure.
            for(int i = 0; i < list.Count; i++)
            {
                ICodeElement item = list[i];
                if(item is アノテーション文)
                {
                    アノテーション文 annotation = item as アノテーション文;
                    if(annotation.名前 == name)
                    {
                        list.RemoveElement(annotation);
                        // Steps back so the element shifted into position i after removal is
                        // examined next.
                        i--;
                        annotationList.Remove(annotation);
                    }
                }
                else if(item is FixedProcedure)
                {

                }
                else if(item is IDeclarationCode)
                {
                    break;
                }
            }
        }

        public virtual void Clear()
        {
            // Procedures, codeList and annotations are emptied and both cache counters reset.
            // PropertyProcedures, the variable lists and eventList are left as they are.
            Procedures.Clear();
            codeList.Clear();
            prevProceduresCount = 0;
            prevPropertyProceduresCount = 0;
            AnnotationList.Clear();
        }

        public void Remove(ICodeElement element)
        {
            // Affects codeList only. Procedures and the other indexes keep any reference to the
            // element.
            codeList.RemoveElement(element);
        }

        public override bool TryGetField(string fieldName, out IPField field)
        {
            // Search order: instance fields, then static variables, then the base type
            // recursively.
            if(!fieldVariables.TryGetVariable(fieldName, out PVariable variable))
            {
                if(!StaticVariables.TryGetVariable(fieldName, out variable))
                {
                    if(inheritType != null)
                    {
                        return inheritType.TryGetField(fieldName, out field);
                    }
                    else
                    {
                        field = null;
                        return false;
                    }
                }
            }
            // Cast with as, so a variable that is not a フィールド変数定義 yields a null field while still
            // returning true.
            field = variable as フィールド変数定義;
            return true;
        }

        public T[] GetICodeElement<T>() where T : ICodeElement
        {
            System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();
            // Only top-level elements are tested. Items nested inside procedures or blocks are not
            // visited.
            foreach(ICodeElement e in codeList)
            {
                if(e is T)
                {
                    result.Add((T)e);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Passing Method makes the kind filter select every Procedure.
        /// </summary>
        public Procedure[] GetProcedures() => GetProcedures(Procedure.ProcedureKinds.Method);

        public Procedure[] GetProcedures(Procedure.ProcedureKinds kind)
        {
            System.Collections.Generic.List<Procedure> result = new System.Collections.Generic.List<Procedure>();
            // Method acts as "any kind" for plain procedures. Example: codeList holding a Method
            // procedure, a はじめ procedure and a PropertyProcedure P. Method returns both
            // procedures, and Getter returns P.Getter plus any procedure whose Kind is Getter.
            bool hasAll = kind == Procedure.ProcedureKinds.Method;

            foreach(ICodeElement e in codeList)
            {
                if(e is Procedure)
                {
                    Procedure item = e as Procedure;
                    if(hasAll || item.Kind == kind)
                    {
                        result.Add(item);
                    }
                }
                else if(e is PropertyProcedure)
                {
                    PropertyProcedure propItem = e as PropertyProcedure;
                    // Property declarations contribute only for Getter or Setter requests, and
                    // then only the matching accessor.
                    if(kind == Procedure.ProcedureKinds.Getter)
                    {
                        result.Add(propItem.Getter);
                    }
                    else if(kind == Procedure.ProcedureKinds.Setter)
                    {
                        result.Add(propItem.Setter);
                    }
                }
            }
            if(result.Count == 0)
            {
                return new Procedure[0];
            }
            return result.ToArray();

        }

        public Procedure[] GetProcedures(string name)
        {
            // Uses the Procedures index rather than codeList, so procedures that exist only in one
            // of them differ between the overloads.
            Procedures.FindProcedures(name, out Procedure[] procedures);
            return procedures;
        }



        internal ICodeElement FindVariableDeclaration(string variableName)
        {
            ICodeElement location = null;
            // Returns the first top-level 変数宣言句 whose variable name matches under
            // KanaHelper.MatchesKana, or null when none does.
            foreach(ICodeElement codeItem in codeList)
            {
                if(codeItem is 変数宣言句)
                {
                    変数宣言句 fes = codeItem as 変数宣言句;
                    if(KanaHelper.MatchesKana(variableName, fes.Variable.Name))
                    {
                        location = fes;
                        break;
                    }
                }
            }
            return location;
        }

        protected override void ListAllMemberInfo(System.Collections.Generic.List<IPMemberInfo> memberInfo, System.Collections.Generic.Dictionary<string, string> nameTable)
        {
            // Base members are listed first. Because nameTable records every added name, an
            // earlier member hides a later static variable of the same name.
            base.ListAllMemberInfo(memberInfo, nameTable);

            if(StaticVariables != null)
            {
                foreach(PVariable e in StaticVariables)
                {
                    if(!nameTable.ContainsKey(e.Name))
                    {
                        memberInfo.Add(e as フィールド変数定義);
                        nameTable.Add(e.Name, null);
                    }
                }
            }
        }
        



        /*実装 𠮷𠮷𠮷𠮷 ここから*/

        [System.Runtime.CompilerServices.SpecialName]
        internal System.Collections.Generic.List<IPhrase> GetPhrases() => phrases;

        internal void AddPhrase(IPhrase word)
        {
            // phrases stays null until the first AddPhrase, so GetPhrases can return null.
            if(phrases == null) phrases = new System.Collections.Generic.List<IPhrase>();
            phrases.Add(word);
        }

        public void SetInheritance(PType inheritType)
        {
            // Changes the type only. inheritTypePhrase and therefore 継承型名 are left as they were.
            this.inheritType = inheritType;
        }

        public void SetImplements(PType[] implements)
        {
            // An empty array is stored as null, so null means "implements nothing". A null
            // argument throws on Length.
            if(implements.Length == 0)
            {
                this.implements = null;
            }
            else
            {
                this.implements = implements;
            }
        }



        internal フィールド変数定義 AddFieldVariable(string d, PType e)
        {
            // Registered only in FieldVariables with Writable access. No declaration element is
            // added to codeList, unlike 変数を加える.
            フィールド変数定義 r = new フィールド変数定義(d, e, AccessModifiers.Public, FieldAccessTypes.Writable, this);

            FieldVariables.Add(r);

            return r;
        }

        /// <summary>
        /// 種類に決められた定型手順を作成し、Procedures内に格納します。
        /// </summary>
        public FixedProcedure CreateFixedProcedure(Procedure.ProcedureKinds fixedProcedureKind)
        {
            // Added to Procedures only, not codeList. GetEntryCode, FinallyCode and
            // DefaultProcedure see it, but GetProcedures(kind) does not.
            FixedProcedure fixedProcedure = new FixedProcedure(this, fixedProcedureKind);
            Procedures.Add(fixedProcedure);
            return fixedProcedure;
        }

        /// <summary>
        /// The はじめ procedure that takes no parameters, or null.
        /// </summary>
        public FixedProcedure EntryCode => GetEntryCode(null);

        /// <summary>
        /// 初めて呼ばれる場合の定型手順を取得します。
        /// ptypes内の引数を受け取る初めて呼ばれる場合の定型手順を返します。
        /// ptypesがNullの場合は引数のない定型手順を、ptypesに該当する手順が見つからない場合はNullを返します。
        /// </summary>
        public FixedProcedure GetEntryCode(PType[] ptypes)
        {
            // A null or empty ptypes both select the parameterless entry procedure.
            bool zeroParameter = ptypes == null || ptypes.Length == 0;

            FixedProcedure entrycode = null;

            foreach(Procedure p in Procedures)
            {
                if(p is FixedProcedure)
                {
                    FixedProcedure fp = p as FixedProcedure;
                    if(fp.Kind == Procedure.ProcedureKinds.はじめ)
                    {
                        // In zero-parameter mode the first はじめ with no parameters is returned.
                        if(zeroParameter && fp.Parameters.Length == 0)
                        {
                            entrycode = fp;
                            break;
                        }
                        else if(!zeroParameter && fp.Parameters.Length == ptypes.Length)
                        {
                            MatchResult procScore = p.MatchParameterTypes(ptypes);
                            if(procScore.State == MatchState.PerfectMatch)
                            {
                                // A perfect match returns at once. A plain Match is kept, and a
                                // later Match overwrites it. Example: A(Match) then B(Match)
                                // returns B, while A(PerfectMatch) returns A without looking
                                // further.
                                return fp;
                            }
                            else if(procScore.State == MatchState.Match)
                            {
                                entrycode = fp;
                            }
                        }
                    }
                }
            }

            return entrycode;
        }

        public FixedProcedure FinallyCode
        {
            get
            {
                // Looked up in Procedures by the 終わり kind.
                return Procedures.GetFixedProcedure(Procedure.ProcedureKinds.終わり);
            }
        }

        public FixedProcedure DefaultProcedure
        {
            get
            {
                // Looked up in Procedures by the 既定 kind.
                return Procedures.GetFixedProcedure(Procedure.ProcedureKinds.既定);
            }
        }

        [設定項目("管理型")]
        public override Type ManagedType => WKTypes.IProduireValue;

        public IPhrase InheritTypePhrase
        {
            get { return inheritTypePhrase; }
            set
            {
                // inheritType is updated only when the phrase is a 種類字句. Any other phrase kind
                // keeps the previous inheritType.
                inheritTypePhrase = value;
                if(inheritTypePhrase is 種類字句)
                {
                    this.inheritType = (inheritTypePhrase as 種類字句).ProduireType;
                }
            }
        }

        public IPhrase CorrespondTypePhrase
        {
            get
            {
                // Shares storage with InheritTypePhrase. Nothing shown clears isCorrespond, so
                // once it is set, later InheritTypePhrase assignments also show here.
                if(!isCorrespond) return null;
                return inheritTypePhrase;
            }
            set
            {
                // Goes through the InheritTypePhrase setter so inheritType is updated too.
                InheritTypePhrase = value;
                isCorrespond = true;
            }
        }

        /// <summary>
        /// 実装スタイル
        /// </summary>
        public ImplementTypes ImplementType
        {
            get { return implementType; }
            set { implementType = value; }
        }

        public ブロック終了文 BlockEnd
        {
            get { return blockEnd; }
            set { blockEnd = value; }
        }

        public VariableList FieldVariables => fieldVariables;

        public override IPFieldList Fields
        {
            get
            {
                // Rebuilt only when its count differs from fieldVariables. Elements are cast with
                // as, so non-field variables appear as null entries.
                if(fieldList == null) fieldList = new PFieldList();
                if(fieldList.Count != fieldVariables.Count)
                {
                    fieldList.Clear();
                    foreach(PVariable @field in fieldVariables)
                    {
                        fieldList.Add(@field as フィールド変数定義);
                    }
                }
                return fieldList;
            }
        }

        /// <summary>
        /// A fresh copy on each read.
        /// </summary>
        public override System.Collections.Generic.List<IPEvent> Events => new System.Collections.Generic.List<IPEvent>(eventList);

        public override bool IsStatic => true;

        /// <summary>
        /// Only the 実装 and 構造体 kinds can be instantiated.
        /// </summary>
        public override bool CanInstancing => implementType == ImplementTypes.実装 || implementType == ImplementTypes.構造体;

        // 親種類が子孫を作成出来るか
        public override bool IsChildCreatable
        {
            get
            {
                // Without a base type no children can be created. Otherwise the base type decides.
                if(inheritType == null)
                {
                    return false;
                }
                return inheritType.IsChildCreatable;
            }
        }

        public override bool IsWarpperType => false;

        // 抽象クラスか
        public override bool IsAbstract => implementType == ImplementTypes.実装なし || implementType == ImplementTypes.抽象的;

        /// <summary>
        /// Every interface is also abstract, because 実装なし satisfies IsAbstract.
        /// </summary>
        public override bool IsInterface => implementType == ImplementTypes.実装なし;

        /// <summary>
        /// 構造体かどうか
        /// </summary>
        public override bool IsStruct => implementType == ImplementTypes.構造体;

        [System.Runtime.CompilerServices.SpecialName]
        internal override bool IsRuntimeBound()
        {
            // Delegates up the base chain, and a type without a base is never runtime-bound.
            if(inheritType == null) return false;
            return inheritType.IsRuntimeBound();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override bool HasRuntimeBoundBase()
        {
            // Delegates up the base chain like IsRuntimeBound, returning false without a base.
            if(inheritType == null) return false;
            return inheritType.HasRuntimeBoundBase();
        }

        public override bool IsComplete => true;

        public override bool HasIndexer => false;

        public System.Collections.Generic.List<アノテーション文> AnnotationList
        {
            get
            {
                // Reading this property allocates the list, whereas Annotations and
                // ContainsAnnotation leave it null.
                if(annotationList == null)
                    annotationList = new System.Collections.Generic.List<アノテーション文>();
                return annotationList;
            }
        }

        public System.Collections.Generic.List<string> Annotations
        {
            get
            {
                // A new list of names on each read, and empty when no annotations exist.
                System.Collections.Generic.List<string> r = new System.Collections.Generic.List<string>();
                if(annotationList != null)
                {
                    foreach(アノテーション文 annotation in annotationList)
                    {
                        r.Add(annotation.名前);
                    }
                }
                return r;
            }
        }

        public override string Name
        {
            get { return name; }
            set
            {
                // Trimmed, and the name phrase is rebuilt without a source position. A null value
                // throws.
                name = value.Trim();
                namePhrase = new 種類字句(name, this);
            }
        }

        public IPhrase NamePhrase
        {
            get { return namePhrase; }
            set
            {
                namePhrase = value;
                // Unlike the Name setter, the text is taken from the phrase untrimmed.
                name = namePhrase.ActualText;
            }
        }

        /// <summary>
        /// Example: file named "A" and type named "B" gives "A.B".
        /// </summary>
        public override string FullName => ProduireFile.Name + "." + name;

        public override string Yomigana => yomigana;

        internal void SetYomigana(string v) => yomigana = v;

        public string Indent
        {
            // Indent is stored on codeList itself.
            get { return codeList.Indent; }
            set { codeList.Indent = value; }
        }

        public AccessModifiers Modifier
        {
            get { return modifier; }
            set { modifier = value; }
        }

        /// <summary>
        /// 種類语句のリストを取得します
        /// </summary>
        public CodeElementCollection CodeList => codeList;

        public override 手順定義Collection Methods
        {
            get
            {
                // Rebuilt when no cache exists or Procedures.Count changed since the last build.
                // Only Method and EventHandle kinds are kept.
                if(methodList == null || prevProceduresCount != Procedures.Count)
                {
                    methodList = new 手順定義Collection();
                    foreach(Procedure p in Procedures)
                    {
                        if(p.Kind == Procedure.ProcedureKinds.Method || p.Kind == Procedure.ProcedureKinds.EventHandle)
                        {
                            methodList.Add(p);
                        }
                    }
                    prevProceduresCount = Procedures.Count;
                }
                return methodList;
            }
        }

        public override 設定項目Collection Properties
        {
            get
            {
                // The cache key is the sum of both collection counts.
                if(propList != null && prevPropertyProceduresCount == Procedures.Count + PropertyProcedures.Count)
                {
                    return propList;
                }

                propList = new 設定項目Collection();
                // Getter and Setter procedures sharing a VerbName are merged into one entry.
                // Example: getter "X" and setter "X" give a single "X" with both accessors set.
                foreach(Procedure p in Procedures)
                {
                    Procedure.ProcedureKinds kind = p.Kind;
                    if(kind == Procedure.ProcedureKinds.Getter || kind == Procedure.ProcedureKinds.Setter)
                    {
                        string name = p.VerbName;
                        PPropertyInfoProcedure pinfo;
                        if(propList.ContainsKey(name))
                        {
                            pinfo = propList[name] as PPropertyInfoProcedure;
                        }
                        else
                        {
                            pinfo = new PPropertyInfoProcedure(name, this);
                            propList.RegisterNames(pinfo);
                        }
                        // Any kind that reached here and is not Getter must be Setter.
                        if(p.Kind == Procedure.ProcedureKinds.Getter) pinfo.getProcedure = p;
                        else pinfo.setProcedure = p;
                    }
                }
                foreach(PropertyProcedure p in PropertyProcedures)
                {
                    PPropertyInfoProcedure pinfo = new PPropertyInfoProcedure(p.Name, this);
                    pinfo.setProcedure = p.Setter;
                    pinfo.getProcedure = p.Getter;
                    // A property declaration is ignored when its name is already registered, so
                    // procedure-based properties take precedence.
                    if(!propList.ContainsKey(p.Name))
                        propList.RegisterNames(pinfo);
                }
                prevPropertyProceduresCount = Procedures.Count + PropertyProcedures.Count;
                return propList;
            }
        }

        public override IPNamespace Namespace => ProduireFile;

        public CodeRange HeadRange
        {
            get { return headRange; }
            set { headRange = value; }
        }

        /// <summary>
        /// 手順を作成します
        /// </summary>
        public Procedure CreateProcedure(string name)
        {
            // D builds the body, and Add registers the procedure and appends it wrapped in a
            // tab-indented CodeElementBlock.
            Procedure proc = D(name);
            Add(proc, "\t");

            return proc;
        }

        public Procedure CreateProcedure(string name, int index)
        {
            Procedure proc = D(name);

            // Both inserts use the same index, so the newline ends up before the procedure. This
            // overload only changes codeList, and Procedures is left unchanged.
            codeList.Insert(index, proc);
            codeList.Insert(index, ModelBuilder.NewLine());

            return proc;
        }

        /// <summary>
        /// プロシージャの追加をサポートします。Noneでインデント無し。
        /// </summary>
        public void Add(Procedure procedure, string indent)
        {
            // Always added to Procedures. codeList gets it only if not already present, and a null
            // indent adds it without a CodeElementBlock wrapper.
            Procedures.Add(procedure);

            if(!codeList.Find(procedure))
            {
                if(indent != null)
                {
                    codeList.Add(new CodeElementBlock(indent, procedure));
                }
                else
                {
                    codeList.Add(procedure);
                }
            }
        }

        private Procedure D(string name)
        {
            // A new procedure whose body has two empty lines and a 手順 block end.
            Procedure procedure = new Procedure(this, name);

            StatementCollection sc = procedure.Statements;
            sc.AddLine();
            sc.AddLine();

            sc.BlockEnd = ModelBuilder.BlockEnd(BlockTypes.手順, procedure);
            return procedure;
        }


        public PropertyProcedure CreateProperty(string name, int index)
        {
            PropertyProcedure prop = new PropertyProcedure(this, new 名前句(name, CodeRange.Empty));
            // -1 appends a newline and then the property at the end of codeList.
            if(index == -1)
            {
                codeList.Add(ModelBuilder.NewLine());
                codeList.Add(prop);
            }
            else
            {
                // Same-index inserts put the newline before the property.
                codeList.Insert(index, prop);
                codeList.Insert(index, ModelBuilder.NewLine());
            }
            // A trailing newline is appended at the end of codeList in both cases, not directly
            // after an inserted property.
            codeList.Add(ModelBuilder.NewLine());
            PropertyProcedures.Add(prop);
            prop.BlockEnd = ModelBuilder.BlockEnd(BlockTypes.手順, prop);
            return prop;
        }

        /// <summary>
        /// Computed from codeList on every read, so TextLength and GetLineNo follow edits.
        /// </summary>
        public CodeRange Range => codeList.GetRange();

        public int TextLength => Range.Length;

        public virtual int GetLineNo(int localLineNo)
        {
            return localLineNo + (Range.Start.LineNo + 1);
        }

        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // The type's name phrase is tested before any element in codeList.
            if(namePhrase != null)
            {
                if(position.HitTest(namePhrase))
                {
                    return namePhrase;
                }
            }
            return codeList.FindElementAt(position);
        }

        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            return codeList.FindStatementAt(position);
        }

        public string DisplayText => Name;

        public PhraseTypes PhraseType => PhraseTypes.種類定義;

        public bool TryGetVariable(string name, out PVariable variable)
        {
            // Goes through TryGetField, so inherited fields are found too. Returns false when the
            // field is not a PVariable.
            if(TryGetField(name, out IPField field))
            {
                variable = field as PVariable;
                return variable != null;
            }
            variable = null;
            return false;
        }

        public void RemoveVariable(PVariable variable)
        {
            // Removed from at most one list, with instance fields checked first.
            if(fieldVariables.Contains(variable)) fieldVariables.Remove(variable);
            else
            {
                if(StaticVariables.Contains(variable)) StaticVariables.Remove(variable);
            }
        }

        internal override IProduireValue EvaluateSentence(IProduireValue instance, ProcedureCallResolver info)
        {
            //動詞を取得
            手順定義 procedure = info.GetCurrentProcedure();

            //オーバーライドされているかどうかを取得
            procedure.DeclaringType.TryGetOverridingMethod(instance.ProduireType, procedure, out procedure);

            ScopeBase callerScope = info.scope;
            //引数の型をチェック
             
            if(!procedure.CanMatchWith(info.GetPrototype(), false, callerScope))
            {
                return null;
            }

            if(procedure is Procedure)
            {
                //アクセス修飾子をチェック
                if(!callerScope.CheckAccess(procedure))
                {
                    return null;
                }

                //プロシージャを実行
                ProcedureScope runner = new ProcedureScope(procedure as Procedure, (instance as PObjectConstruct).GetExecutor(), callerScope);

                // Gives the new scope the statement being executed.
                runner.currentStatement = info.GetPrototype();

                ScriptRunner runDelegate = new ScriptRunner(callerScope.Engine);
                IProduireValue[] parameters = info.BuildArguments(procedure as Procedure);

                // Arguments are built before this check. A stopped engine returns null without
                // running the procedure.
                if(runner.GetEngineState() == EngineState.Stop) return null;

                IProduireValue result = runner.RunProcedure(runDelegate, parameters);

                // A negated verb phrase passes the result through PConverter._Negative.
                if(info.動詞字句.IsNegative)
                {
                    result = PConverter._Negative(result);
                }
                return result;
            }
            else if(instance is PObjectConstruct)
            {
                PObjectConstruct obj = instance as PObjectConstruct;
                //継承がある場合は継承へ
                if(obj.Inheritance != null)
                {
                    return obj.Inheritance.ProduireType.EvaluateSentence(obj.Inheritance, info);
                }
            }

            return null;
        }

        internal override IProduireValue InvokeMethod(IProduireValue instance, 手順定義 method, IScope callerScope, params IProduireValue[] parameters)
        {
            PObjectConstruct pobj = instance as PObjectConstruct;
            //オーバーライドされているかどうかを取得
            method.DeclaringType.TryGetOverridingMethod(instance.ProduireType, method, out method);

            if(method is Procedure)
            {
                ScopeBase xScope = callerScope as ScopeBase;
                Procedure procedure = method as Procedure;

                //アクセス修飾子をチェック
                if(!xScope.CheckAccess(procedure))
                {
                    return null;
                }

                ProcedureScope runner = new ProcedureScope(procedure, pobj.GetExecutor(), xScope);
                ScriptRunner runDelegate = new ScriptRunner(xScope.Engine);

                
                IComplement[] comps = procedure.Complements;
                // Sized by the procedure's complements. Arguments are copied by position and slots
                // for ISelfComplement stay null. Example: complements [self, A] with parameters
                // [p0, p1] give [null, p1].
                IProduireValue[] param = new IProduireValue[comps.Length];
                for(int i = 0; i < parameters.Length; i++)
                {
                    if(!(comps[i] is ISelfComplement))
                    {
                        param[i] = parameters[i];
                    }
                }

                return runner.RunProcedure(runDelegate, param);
            }
            else if(pobj.Inheritance != null)
            {
                // Definitions that are not script procedures go to the base instance with the
                // original arguments.
                return pobj.Inheritance.ProduireType.InvokeMethod(pobj.Inheritance, method, callerScope, parameters);
            }
            return null;
        }

        internal override IProduireValue ReadProperty(IProduireValue instance, IPPropertyInfo property, IScope s)
        {
            // Expects the property to be a PPropertyInfoProcedure and runs its getter on the
            // instance.
            return (property as PPropertyInfoProcedure).RunGetter((instance as PObjectConstruct), s as ScopeBase);
        }
        
        internal override void WriteProperty(IProduireValue instance, IPPropertyInfo property, IProduireValue value, IScope s)
        {
            (property as PPropertyInfoProcedure).RunSetter((instance as PObjectConstruct), value, s as ScopeBase);
        }

        public override IProduireValue GetFieldValue(IProduireValue receiver, IPField field)
        {
            PObjectConstruct scope = receiver as PObjectConstruct;
            // Looks the value up in the instance's own executor scope. Fields of another kind, or
            // not found there, go to the base instance.
            if(!(field is フィールド変数定義) || !(scope.GetExecutor() as ScopeBase).TryGetVariableValue(field as フィールド変数定義, out IProduireValue value))
            {
                IPObject Inheritance = scope.Inheritance;
                if(Inheritance != null)
                {
                    return Inheritance.ProduireType.GetFieldValue(Inheritance, field);
                }
                else
                {
                    // Raised when neither this instance nor any base instance holds the field.
                    throw new System.ArgumentException("『" + Name + "』には『" + field.Name + "』というフィールドはありません。");
                }
            }
            return value;
        }

        public override void SetFieldValue(IProduireValue receiver, IPField field, IProduireValue value)
        {
            PObjectConstruct scope = receiver as PObjectConstruct;
            // Chooses the target by the field's declaring type rather than by lookup as
            // GetFieldValue does. Only fields declared here are assigned on this instance.
            if(field.DeclaringType == this)
            {
                フィールド変数定義 フィールド変数 = field as フィールド変数定義;
                scope.GetExecutor().AssignTypedVariable(フィールド変数, value);
            }
            else
            {
                IPObject Inheritance = scope.Inheritance;
                if(Inheritance != null)
                {
                    Inheritance.ProduireType.SetFieldValue(Inheritance, field, value);
                }
                else
                {
                    // Raised when the field is declared elsewhere and there is no base instance.
                    throw new System.ArgumentException("『" + Name + "』には『" + field.Name + "』というフィールドはありません。");
                }
            }
        }

        /*実装 𠮷𠮷𠮷𠮷 ここまで*/

        /*プログラムから使用する関数*/

        [自分へ][手順名("手順を","加える")]
        public Procedure 手順を加える([という] string 名前)
        {
            // CreateProcedure already wraps the procedure in a tab-indented block. This also sets
            // the procedure's own Indent.
            Procedure procedure = CreateProcedure(名前);
            procedure.Indent = "\t";
            return procedure;
        }

        [自分へ][手順名("メソッドを","加える")]
        public 手順定義 メソッドを加える([という] string 名前) => 手順を加える(名前);

        [自分へ][手順名("変数を","加える")]
        public フィールド変数定義 変数を加える([という] string 名前)
        {
            // Created with a null type and ReadAndWrite access.
            フィールド変数定義 フィールド変数定義 = new フィールド変数定義(名前, null, AccessModifiers.Public, FieldAccessTypes.ReadAndWrite, this);

            FieldVariables.Add(フィールド変数定義);

            // Three elements are appended to codeList in order, so GetVariableAnnotations and
            // FindVariableDeclaration-style scans can see the declaration.
            CodeList.Add(new 加算演算子(0));
            CodeList.Add(new DeclareFieldStatement(フィールド変数定義, null, new IPhrase[] { new 変数字句(フィールド変数定義) }, false));
            CodeList.Add(改行字句.Create(Environment.NewLine));

            return フィールド変数定義;
        }

        [自分から][手順名("注釈を","取得")]
        public string[] 注釈を取得する([助詞("について")] PVariable 変数) => GetVariableAnnotations(変数);

        [自分から][手順名("変数一覧を","取得")]
        public フィールド変数定義[] 変数一覧を取得()
        {
            System.Collections.Generic.List<フィールド変数定義> result = new System.Collections.Generic.List<フィールド変数定義>();

            // Reads the Fields cache, so it reflects fieldVariables only.
            foreach(フィールド変数定義 variableItem in Fields)
            {
                result.Add(variableItem);
            }

            return result.ToArray();
        }

        [自分から][手順名("変数定義を","取得")]
        public フィールド変数定義 変数定義を取得([という] string 名前)
        {
            foreach(フィールド変数定義 variableItem in Fields)
            {
                // Exact, case-sensitive string comparison, unlike the kana-aware match in
                // FindVariableDeclaration.
                if(variableItem.Name == 名前)
                {
                    return variableItem;
                }
            }

            return null;
        }

        /*プログラムから使用するプロパティ*/
        [設定項目("手順一覧","メソッド一覧")]
        public 手順定義[] 手順一覧 => GetProcedures();

        [設定項目]
        public System.Collections.Generic.IEnumerable<PVariable> 変数一覧 => FieldVariables;

        [設定項目]
        public Procedure 生成手順 => EntryCode;

        /// <summary>
        /// Snapshot array. Reading it creates the annotation list if missing.
        /// </summary>
        [設定項目]
        public アノテーション文[] 注釈一覧 => AnnotationList.ToArray();

        /// <summary>
        /// Empty string, not null, when no phrase is set.
        /// </summary>
        [設定項目]
        public string 継承型名 => inheritTypePhrase == null ? "" : inheritTypePhrase.ActualText;

        [設定項目]
        public PType 継承型
        {
            get { return inheritType; }
            set
            {
                // The phrase setter copies the phrase's ProduireType into inheritType, then the
                // value is assigned directly as well. A null value throws on Name.
                InheritTypePhrase = new 種類字句(value.Name, value);
                inheritType = value;
            }
        }

        /*内部関数*/

        internal override MatchState MatchOverloads(IProcedurePrototype proto, System.Collections.Generic.List<手順定義> result, bool isStaticMode)
        {
            //抽象種類には相当しない（派生先として必要だが、インスタンスを作成できない）
            if (IsAbstract)
            {
                // Abstract types never match, since they cannot be instantiated.
                return MatchState.Mismatch;
            }
            // The call's receiver type, when given, must inherit this type.
            if(proto.ReceiverType != null && !proto.ReceiverType.IsInherit(this))
            {
                return MatchState.Mismatch;
            }

            // Best result so far, starting from None so any success ranks higher.
            MatchResult resultType = default;
            resultType.State = MatchState.None;

            //すべてのオーバーロードされたメソッドを取得
            foreach (手順定義 p in proto.PVerb.Overloads)
            {
                // Procedures other than Method or EventHandle are skipped. Definitions that are
                // not Procedure are still considered.
                if(p is Procedure procedure && (procedure.Kind != Procedure.ProcedureKinds.Method && procedure.Kind != Procedure.ProcedureKinds.EventHandle))
                {
                    continue;
                } 

                if(!p.IsAbstract)
                {
                    MatchResult matchResult = p.MatchForCall(proto, this);
                    if(matchResult.IsSuccess)
                    {
                        // An equal score adds a candidate, and a better one replaces the whole
                        // list and becomes the new best.
                        int r = matchResult.CompareTo(resultType);
                        if(r == 0)
                        {
                            result.Add(p);
                        }
                        else if(r > 0)
                        {
                            result.Clear();
                            result.Add(p);
                            resultType = matchResult;
                        }
                    }
                }
            }
            // Without a perfect match here, the base type appends its candidates to the same list.
            // A perfect match there promotes the overall state.
            if(resultType.State != MatchState.PerfectMatch && inheritType != null)
            {
                if(inheritType.MatchOverloads(proto, result, false) == MatchState.PerfectMatch)
                {
                    resultType.State = MatchState.PerfectMatch;
                }
            }
            
            // Having no candidates always reports Mismatch, whatever state was reached.
            if(result.Count == 0)
            {
                resultType.State = MatchState.Mismatch;
            }
            return resultType.State;
        }




        public override string ToString()
        {
            // Name followed by the starting line of the type's range.
            return string.Format("{0}:{1}", name, Range.Start.LineNo);
        }

        public bool Treat<T>(ICodeModelWalker<T> walker, T element) where T : class
        {
            bool result = false;
            // The name phrase is walked before the body.
            if(namePhrase != null)
            {
                if(walker.Walk(namePhrase, element))
                {
                    result = true;
                }
            }

            for(int i = 0; i < codeList.Count; i++)
            {
                ICodeElement item = codeList[i];

                // Each top-level element is handled by the first matching kind, in the order
                // Procedure, IRefactorableElement, IPhraseContainer, ITreatElement.
                if(item is Procedure)
                {
                    if((item as Procedure).Treat(walker, element))
                    {
                        result = true;
                    }
                }
                else if(item is IRefactorableElement)
                {
                    if(walker.Walk(item as IRefactorableElement, element))
                    {
                        result = true;
                    }
                }
                else if(item is IPhraseContainer)
                {
                    if(walker.Walk((item as IPhraseContainer).Phrases, element))
                    {
                        result = true;
                    }
                }
                else if(item is ITreatElement)
                {
                    if(walker.Visit(item as ITreatElement, element))
                    {
                        // Child elements are treated only when Visit accepts them, and the result
                        // is then taken from the child's own Treat.
                        result = (item as ITreatElement).Treat(walker, element);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Read by CanInstancing, IsAbstract, IsInterface and IsStruct. 単一種類 sets none of those
        /// flags.
        /// </summary>
        public enum ImplementTypes
        {
            実装,
            実装なし,
            抽象的,
            単一種類,
            構造体
        }

    }
}
