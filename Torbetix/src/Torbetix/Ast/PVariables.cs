/*
 * Holds the procedure set and the variable model used by the syntax tree. ProcedureCollection
 * keeps a list of procedures with no repeats and resolves a name to one procedure. PVariable and
 * its subclasses describe arguments, locals, inner variables and fields along with their typing
 * state. A variable starts statically typed when built with a type and dynamically typed when
 * built with null. After that, SetStaticType switches it to static, while SetInferredType and
 * UpdateType change the type only while it is still dynamic. TryConvertValue reads that mode to
 * choose the target type it hands to PConverter, and the allocated subclasses treat an
 * allocationIndex of -1 as not yet allocated.
 */
using App.Invocation;
using Parsing;
using Torbetix.TypeModel;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torbetix.Ast
{
    /// <summary>
    /// ビジュアルプログラミング環境IreIDEにおける
    /// 手順を特定するための識別子を保持する型です。
    /// <para>
    /// この型について、開発者が使用することはありません。
    /// </para>
    /// </summary>
    public class ProcedureCollection : IEnumerable<Procedure>
    {
        /// <summary>
        /// ProcedureCollectionを初期化します。
        /// </summary>
        internal ProcedureCollection()
        {
        }

        /// <summary>
        /// Backing list in insertion order. Every lookup and enumeration below scans it linearly,
        /// and Add keeps an equal procedure from being stored twice.
        /// </summary>
        private readonly List<Procedure> collection = new List<Procedure>();

        #region メソッド　処理:ProcedureCollection:追加

        /// <summary>
        /// 手順群に手順を追加します。
        /// </summary>
        /// <param name="procedure">手順</param>
        public void Add(Procedure procedure)
        {
            // List.Contains uses the element type's default equality, so adding a procedure that
            // is already present does nothing. Two unequal procedures that share a name are both
            // kept, which is why the name lookups below can return several candidates.
            if (collection.Contains(procedure) == false)
            {
                this.collection.Add(procedure);
            }
        }
        #endregion

        #region メソッド　処理:ProcedureCollection:挿入
        /// <summary>
        /// 手順群に手順を挿入します。
        /// </summary>
        /// <param name="index">場所</param>
        /// <param name="value">値</param>
        public void Insert(int index, Procedure value)
        {
            // The index applies to the owning Construct's CodeList, not to this collection, which
            // only appends through Add or skips a procedure already present. Positions in the two
            // lists can therefore differ. When Construct is null, only Add runs.
            Construct construct = value.Construct;
            if (construct != null)
            {
                construct.CodeList.Insert(index, value);
            }
            this.Add(value);
        }
        #endregion

        #region メソッド　処理:ProcedureCollection:除外
        /// <summary>
        /// 手順群から手順を削除します。
        /// </summary>
        /// <param name="value">値</param>
        public void Remove(Procedure value)
        {
            // Removes the procedure from the owning Construct's CodeList first and then from this
            // collection; either removal does nothing if the procedure is absent from that list.
            Construct construct = value.Construct;
            if (construct != null)
            {
                construct.CodeList.Remove(value);
            }
            collection.Remove(value);
        }
        #endregion

        #region メソッド　処理:ProcedureCollection:クリア
        /// <summary>
        /// 手順群から手順を削除します。
        /// </summary>
        public void Clear()
        {
            // Clears only this collection. Unlike Remove, it leaves every procedure in its
            // Construct's CodeList.
            this.collection.Clear();
        }
        #endregion

        #region メソッド　処理:ProcedureCollection:指定存在確認
        /// <summary>
        /// 指定した名前を持つ手順が含まれているかを確認します。
        /// </summary>
        /// <param name="name">手順名</param>
        /// <returns>存在する場合trueを返します。</returns>
        public bool Contains(string name)
        {
            // Matches only VerbName through NamingComparer.Default. FindProcedures also accepts
            // UniqueName and the kana-trimmed verb name, so Contains(name) can be false while
            // TryGetProcedure(name) succeeds.
            foreach (Procedure procedure in this.collection)
            {
                if (NamingComparer.Default.Equals(procedure.VerbName, name))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region メソッド　処理:ProcedureCollection:指定存在確認(引数:Procedure)
        /// <summary>
        /// 指定した手順が含まれているかを確認します。
        /// </summary>
        /// <param name="procedure">手順</param>
        /// <returns>存在する場合trueを返します。</returns>
        public bool Contains(Procedure procedure)
        {
            foreach (Procedure p in this.collection)
            {
                // Compares with the == operator, whereas Add goes through List.Contains and
                // default equality.
                if (p == procedure)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region プロパティ　取得:ProcedureCollection:要素数
        /// <summary>
        /// プロシージャの個数を取得します。
        /// </summary>
        public int Count
        {
            get
            {
                return this.collection.Count;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCollection:指定固定手順
        /// <summary>
        /// 固定手順を取得します。
        /// </summary>
        /// <param name="kind">種類</param>
        /// <returns>固定手順</returns>
        internal FixedProcedure GetFixedProcedure(Procedure.ProcedureKinds kind)
        {
            // Returns the first FixedProcedure in list order whose Kind equals kind, or null when
            // there is none. The as-cast makes other procedure types fail the null check, so they
            // are skipped.
            foreach (Procedure procedure in this.collection)
            {
                FixedProcedure fixedProcedure = procedure as FixedProcedure;
                if (fixedProcedure != null && fixedProcedure.Kind == kind)
                {
                    return fixedProcedure;
                }
            }
            return null;
        }
        #endregion

        #region メソッド　取得:ProcedureCollection:指定手順(引数:名前)(Procedure out)
        /// <summary>
        /// 指定した名前に対応する手順を取得します。
        /// </summary>
        /// <param name="name">名前</param>
        /// <param name="procedure">手順</param>
        /// <returns>値が取得できた場合はtrueを返します。</returns>
        public bool TryGetProcedure(string name, out Procedure procedure)
        {
            Procedure[] ps;
            // All name matches are gathered first. No match gives false with a null procedure, and
            // exactly one match is returned directly.
            if (this.FindProcedures(name, out ps) == false)
            {
                procedure = null;
                return false;
            }
            if (ps.Length == 1)
            {
                procedure = ps[0];
                return true;
            }

            //手順名が同じ物複数から選択する

            procedure = null;
            //引数がなかった場合に備えてない場合も用意しておく。
            int procedureArgCount = 0;

            // Among several candidates, a parameterless one wins at once. Otherwise the one with
            // the most parameters is kept, and the strict < lets the earliest win a tie. Example:
            // counts 2, 3, 3 pick index 1, and counts 2, 0, 3 stop at index 1.
            for (int i = 0; i < ps.Length; i++)
            {
                int num = ps[i].Parameters.Length;
                if (num == 0)
                {
                    procedure = ps[i];
                    break;
                }
                else if (procedureArgCount < num)
                {
                    procedure = ps[i];
                    procedureArgCount = num;
                }
            }
            // Always true at this point. FindProcedures returned a non-empty array, and the first
            // element is always picked, because its parameter count is either 0 or greater than
            // the starting 0.
            return true;
        }
        #endregion

        #region メソッド　取得:ProcedureCollection:指定手順(引数:名前)
        /// <summary>
        /// 指定した名前に対応する手順を取得します。
        /// </summary>
        /// <param name="name">名前</param>
        /// <param name="procedures">手順</param>
        /// <returns>値が取得できた場合はtrueを返します。</returns>
        internal bool FindProcedures(string name, out Procedure[] procedures)
        {
            // Builds the candidates in collection order. A procedure is added once when its
            // VerbName, its UniqueName or its VerbName with trailing kana trimmed by KanaHelper
            // equals name; the else-if chain stops one procedure from being added twice.
            List<Procedure> list = new List<Procedure>();
            foreach (ICodeElement c in this.collection)
            {
                // Every element is already declared as Procedure, so this test only excludes null
                // entries.
                if (c is Procedure)
                {
                    Procedure procedure = c as Procedure;
                    if (NamingComparer.Default.Equals(procedure.VerbName, name))
                    {
                        list.Add(procedure);
                    }
                    else if (NamingComparer.Default.Equals(procedure.UniqueName, name))
                    {
                        list.Add(procedure);
                    }
                    else if (NamingComparer.Default.Equals(KanaHelper.TrimTrailingKana(procedure.VerbName), name))
                    {
                        list.Add(procedure);
                    }
                }
            }
            // An empty result reports false and sets procedures to null rather than to an empty
            // array, so callers must check the return value before using the array.
            if (list.Count != 0)
            {
                procedures = list.ToArray();
                return true;
            }
            procedures = null;
            return false;
        }
        #endregion

        /// <summary>
        /// インスタンスから、
        /// 値を反復する列挙子を取り出します。
        /// </summary>
        /// <returns>手順P定義列挙子</returns>
        public IEnumerator<Procedure> GetEnumerator()
        {
            // Hands out the live list's enumerator, so changing the collection during a foreach
            // makes List's enumerator throw.
            return this.collection.GetEnumerator();
        }

        /// <summary>
        /// インスタンスから、
        /// 値を反復する列挙子を取り出します。
        /// </summary>
        /// <returns>手順P定義列挙子</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }
    }

    /// <summary>
    /// PVariableはファイル内部で使用する変数を保持する型です。
    /// <para>静的な情報で、コンパイル後解析やキャストを行う時に使用します。</para>
    /// </summary>
    [種類("変数定義")]
    public abstract class PVariable : INamedElement, IProduireClass
    {
        /// <summary>
        /// 所有者宣言コードを取得します。
        /// </summary>
        public abstract IDeclarationCode Owner
        {
            get;
        }

        /// <summary>
        /// 所有者変数種別を取得します。
        /// </summary>
        public abstract VariableKind Kind
        {
            get;
        }

        /// <summary>
        /// PVariableインスタンスを初期化します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="valueType">値型</param>
        internal PVariable(string name, PType valueType)
        {
            this.name = name;
            this.valueType = valueType;
            // The typing mode is fixed here from whether a type was supplied. Null makes the
            // variable dynamic, so later inference may fill in the type; any other type makes it
            // static.
            if (valueType == null)
            {
                this.m_typeMode = TypingMode.Dynamic;
            }
            else
            {
                this.m_typeMode = TypingMode.Static;
            }
        }

        #region メソッド　設定:PVariable:値型設定
        /// <summary>
        /// 変数の型を設定します。
        /// </summary>
        /// <param name="type">型</param>
        internal void SetStaticType(PType type)
        {
            // Switches the variable to static unconditionally and marks its type as assigned. From
            // then on, SetInferredType and UpdateType no longer change valueType.
            this.m_typeMode = TypingMode.Static;
            this.valueType = type;
            this.isTypeUpdated = true;
        }
        #endregion

        #region メソッド　設定:PVariable:値型設定(型状態を参照する)
        /// <summary>
        /// 変数の型を設定します。
        /// </summary>
        /// <param name="type">型</param>
        internal void SetInferredType(PType type)
        {
            // Ignored for static variables. For a dynamic variable it replaces the type, null
            // included, and sets isTypeUpdated. The mode stays dynamic, so a later inference can
            // overwrite the type again.
            if (this.m_typeMode == TypingMode.Dynamic)
            {
                this.valueType = type;
                this.isTypeUpdated = true;
            }
        }
        #endregion

        #region メソッド　設定:PVariable:値型強制設定
        /// <summary>
        /// 変数の型を強制的に設定します。
        /// </summary>
        /// <param name="type">型</param>
        internal void UpdateType(PType type)
        {
            // Uses the same dynamic-only guard as SetInferredType but leaves isTypeUpdated
            // unchanged, so IsTypeAssigned does not reflect a change made here.
            if (this.m_typeMode != TypingMode.Dynamic)
            {
                return;
            }
            this.valueType = type;
        }
        #endregion

        #region メソッド　設定:PVariable:型状態更新確認
        /// <summary>
        /// 型状態を更新確認をします。
        /// </summary>
        internal void MarkTypeAssigned()
        {
            // Sets the flag without touching the type or the typing mode.
            this.isTypeUpdated = true;
        }
        #endregion

        #region メソッド　処理:PVariable:型定義から暗黙変換する
        /// <summary>
        /// 型定義を元にC#CLR上における望みの型を取得して、変換が可能なら変換します。
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <returns>成功したらtrue</returns>
        internal bool TryConvertValue(ref IProduireValue value)
        {
            // A static variable converts to its declared type. A dynamic one passes null as the
            // target, except when its inferred type is an array. Example: a dynamic variable
            // inferred as an array type converts toward that array type, while one inferred as any
            // other type gets null.
            PType pType = (this.m_typeMode == TypingMode.Static) ? this.valueType : null;
            if (this.m_typeMode == TypingMode.Dynamic
            && this.valueType != null && this.valueType.IsArray == true)
            {
                pType = this.valueType;
            }

            // An OverflowException from the conversion is reported as a failed conversion; any
            // other exception still propagates to the caller.
            try
            {
                return PConverter._ConvertValue(pType, ref value);
            }
            catch (OverflowException)
            {
                return false;
            }
        }
        #endregion

        #region プロパティ　取得:VariablePropery(文字列)型のモードを表示
        /// <summary>
        /// 型のモードを表示する文字列を取得します。
        /// </summary>
        public virtual string DisplayMode
        {
            get
            {
                // Any mode other than Static is labelled dynamic. The subclasses append their own
                // kind suffix to this text.
                if (this.m_typeMode != TypingMode.Static)
                {
                    return "動的型";
                }
                else
                {
                    return "静的型";
                }
            }
        }
        #endregion

        #region プロパティ　取得:VariablePropery(真偽値)割当られているかを取得
        /// <summary>
        /// 割当られている変数かどうかを取得します。
        /// </summary>
        public virtual bool IsAllocated
        {
            get
            {
                // A plain variable never counts as allocated; the subclasses that carry an
                // allocationIndex override this.
                return false;
            }
        }
        #endregion

        #region プロパティ　取得・設定:VariablePropery(変数名)変数の名を取得
        /// <summary>
        /// PVariableが保持している変数名を取得します。
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // VariableList keys its name table by the name a variable had when it was added,
                // so renaming afterwards leaves the old key in that table.
                this.name = value;
            }
        }
        #endregion

        #region プロパティ　取得:VariablePropery(代入)PVariableに記憶されている型を取得
        /// <summary>
        /// このインスタンスの値の型を取得します。
        /// </summary>
        public PType ValueType
        {
            get
            {
                return this.valueType;
            }
        }
        #endregion

        #region プロパティ　取得・設定:PVariableProperty(代入):名前
        /// <summary>
        /// 変数名を取得します。
        /// </summary>
        [設定項目]
        public string 名前
        {
            get
            {
                return this.name;
            }
            set
            {
                // Reads and writes the same field as Name.
                this.name = value;
            }
        }
        #endregion

        #region プロパティ　取得:PVariableProperty(文字列)変数の型を取得
        /// <summary>
        /// 変数の型名を取得します。
        /// </summary>
        [設定項目]
        public string 型
        {
            get
            {
                // Null while a dynamic variable has no type yet.
                if (this.valueType == null)
                {
                    return null;
                }
                return this.valueType.Name;
            }
        }
        #endregion

        #region プロパティ　取得:PVariableProperty(型)型モードを取得
        /// <summary>
        /// 型のモードを取得します。
        /// </summary>
        internal TypingMode GetTypingMode()
        {
            return this.m_typeMode;
        }
        #endregion

        #region プロパティ　取得:型名
        /// <summary>
        /// 変数の型名を取得します。
        /// </summary>
        [設定項目]
        public PType 型名
        {
            get
            {
                return this.valueType;
            }
        }
        #endregion

        #region プロパティ　取得:PVariableProperty(型更新状態)型更新状態を取得
        /// <summary>
        /// 型の更新状態を取得します。
        /// </summary>
        internal bool IsTypeAssigned()
        {
            return this.isTypeUpdated;
        }
        #endregion

        #region 変数定義

        /// <summary>
        /// 変数名です。
        /// </summary>
        private string name;

        /// <summary>
        /// データ型です。
        /// </summary>
        private PType valueType;

        /// <summary>
        /// 型のモードです。
        /// </summary>
        private TypingMode m_typeMode;

        /// <summary>
        /// 自動型の場合使用する型の更新状態を表します。
        /// </summary>
        private bool isTypeUpdated;
        #endregion

        #region メソッド　取得:PVariable(文字列)表示文字列を取得する
        /// <summary>
        /// この型の文字列表現を取得します。
        /// </summary>
        /// <returns>この型の文字列表現</returns>
        public override string ToString()
        {
            // Example: a local named x gives "x (PLocalVariable)".
            return string.Format("{0} ({1})", this.name, this.GetType().Name);
        }
        #endregion
    }

    /// <summary>
    /// 仮引数を保持している変数を保持する型です。
    /// <para>このインスタンスは内部で完結しない変数を作成する為に使われます。</para>
    /// </summary>
    [種類("仮引数")]
    public class PArgVariable : PVariable, IPendingType
    {
        /// <summary>
        /// PArgVariable型のインスタンスを初期化します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="type">変数型</param>
        /// <param name="declared">所有者宣言コード</param>
        internal PArgVariable(string name, PType type, Procedure declared)
            : base(name, type)
        {
            this.declared = declared;
        }

        #region フィールド　定義・初期化　スコープやインデックス
        /// <summary>
        /// 宣言コードを保持します。
        /// </summary>
        private Procedure declared;

        /// <summary>
        /// 仮引数のインデックスを表します。
        /// </summary>
        internal int allocationIndex = -1;

        /// <summary>
        /// 参照渡しかどうかを表します。
        /// </summary>
        private bool isByRef = false;

        /// <summary>
        /// 出力専用かどうかを表します。
        /// </summary>
        private bool isForOut = false;
        #endregion

        #region プロパティ　取得:PArgVariableProperty(代入)固定されているか
        /// <summary>
        /// 割当られている仮引数の変数かどうかを取得します。
        /// </summary>
        public override bool IsAllocated
        {
            get
            {
                // -1 is the unassigned value set at construction. Any other index, including 0,
                // counts as allocated.
                return (this.allocationIndex != -1);
            }
        }
        #endregion

        #region プロパティ　取得・設定:PArgVariableProperty(代入):宣言コード
        /// <summary>
        /// 仮引数がどの手順によって宣言されたかを取得または取得します。
        /// </summary>
        public Procedure Declared
        {
            get
            {
                return this.declared;
            }
            set
            {
                this.declared = value;
            }
        }
        #endregion

        #region プロパティ　取得:PArgVariableProperty(文字列)表示名
        /// <summary>
        /// 変数の種別を表示する文字列を取得します。
        /// </summary>
        public override string DisplayMode
        {
            get
            {
                // Appends the argument label to the base static or dynamic label.
                return base.DisplayMode + "仮引数";
            }
        }
        #endregion

        #region プロパティ　取得:PArgVariableProperty(真偽値)所有者宣言コード
        /// <summary>
        /// この変数を所有するIDeclatationCodeを取得します。
        /// </summary>
        public override IDeclarationCode Owner
        {
            get { return this.declared; }
        }
        #endregion

        #region プロパティ　取得:PArgVariableProperty(真偽値)所有者宣言コード
        /// <summary>
        /// この変数の宣言場所を取得します。
        /// </summary>
        public override VariableKind Kind
        {
            get { return VariableKind.Argument; }
        }
        #endregion

        #region プロパティ　取得・設定:PArgVariableProperty(真偽値:引数が参照渡しか)参照渡し
        /// <summary>
        /// 参照渡しかどうかを取得または設定します。
        /// </summary>
        public bool IsByRef
        {
            get { return this.isByRef; }
            set { this.isByRef = value; }
        }
        #endregion

        #region プロパティ　取得・設定:PArgVariableProperty(真偽値:出力専用か)出力専用
        /// <summary>
        /// 参照渡しの際、出力専用かどうかを取得または設定します。
        /// </summary>
        public bool IsForOut
        {
            get { return this.isForOut; }
            set { this.isForOut = value; }
        }
        #endregion

        #region メソッド　設定:IPendingType:型を内部更新する
        /// <summary>
        /// 型を内部更新します。
        /// </summary>
        /// <param name="ptype">型</param>
        public void SetPendingType(PType ptype)
        {
            // An argument whose type is resolved later becomes statically typed here. The field
            // class routes the same interface call through SetInferredType instead, which has an
            // effect only while the field is dynamic.
            this.SetStaticType(ptype);
        }
        #endregion
    }

    /// <summary>
    /// 局所変数を保持する型です。
    /// <para>このインスタンスは局所変数を作成する為に使われます。</para>
    /// <para>局所変数とは
    /// C#ではローカル変数として生成されるものと、
    /// 手順の引数として定義される変数がありますが、
    /// どちらのタイプにも当てはまらない
    /// 「手順内で使われる変数」の事を指しています。</para>
    /// </summary>
    [種類("局所変数")]
    public class PLocalVariable : PVariable
    {
        #region フィールド
        /// <summary>
        /// 変数の割当数を表します。
        /// </summary>
        internal int allocationIndex = -1;

        /// <summary>
        /// 宣言コードを保持します。
        /// </summary>
        private Procedure declared;
        #endregion

        /// <summary>
        /// PLocalVariable型のインスタンスを初期化します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="type">変数型</param>
        /// <param name="declared">所有者宣言コード</param>
        internal PLocalVariable(string name, PType type, Procedure declared)
            : base(name, type)
        {
            this.declared = declared;
        }

        #region プロパティ　取得:LocalVariableProperty(代入)固定されているか
        /// <summary>
        /// 割当られているローカル変数かどうかを取得します。
        /// </summary>
        public override bool IsAllocated
        {
            get
            {
                // Same -1 rule as for arguments: only the initial value means not allocated.
                return (this.allocationIndex != -1);
            }
        }
        #endregion

        #region プロパティ　取得・設定:LocalVariableProperty(代入):宣言コード
        /// <summary>
        /// 仮引数がどの手順によって宣言されたかを取得または取得します。
        /// </summary>
        public Procedure Declared
        {
            get
            {
                return this.declared;
            }
            set
            {
                this.declared = value;
            }
        }
        #endregion

        #region プロパティ　取得:LocalVariableProperty(文字列)表示名
        /// <summary>
        /// 変数の種別を表示する文字列を取得します。
        /// </summary>
        public override string DisplayMode
        {
            get
            {
                // Appends the local-variable label to the base static or dynamic label.
                return base.DisplayMode + "局所変数";
            }
        }
        #endregion

        #region プロパティ　取得:LocalVariableProperty(宣言コード)所有者宣言
        /// <summary>
        /// この変数を所有するIDeclatationCodeを取得します。
        /// </summary>
        public override IDeclarationCode Owner
        {
            get { return this.declared; }
        }
        #endregion

        #region プロパティ　取得:LocalVariableProperty(宣言コード)所有者宣言
        /// <summary>
        /// この変数の宣言場所を取得します。
        /// </summary>
        public override VariableKind Kind
        {
            get { return VariableKind.Local; }
        }
        #endregion

        #region メソッド　設定:CreateTemp(引数:名前、引数:型、引数:宣言コード)変数を生成する(デバッグ用)

        /// <summary>
        /// 局所変数をデバッグ用に生成します。
        /// </summary>
        /// <param name="name">局所変数</param>
        /// <param name="valueType">値型</param>
        /// <param name="declared">仮引数が宣言される手順</param>
        /// <returns>局所変数</returns>
        public static PVariable CreateTemporary(string name, PType valueType, Procedure declared)
        {
            // Returns a new local with allocationIndex -1 that is not registered in any
            // VariableList. It is static or dynamic depending on whether valueType is null.
            return new PLocalVariable(name, valueType, declared);
        }
        #endregion
    }

    /// <summary>
    /// 仮引数を保持している変数を保持する型です。
    /// <para>このインスタンスは内部で完結しない変数を作成する為に使われます。</para>
    /// </summary>
    [非表示]
    public class PInnerVariable : PLocalVariable
    {
        /// <summary>
        /// 内部変数一覧を表します。
        /// </summary>
        public readonly VariableList InnerVariables;
        /// <summary>
        /// PInnerVariable型のインスタンスを初期化します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="type">変数型</param>
        /// <param name="variableList">仮引数の変数一覧を保存するリストのインスタンス</param>
        internal PInnerVariable(string name, PType type, VariableList variableList)
            : base(name, type, null)
        {
            // Passes null as the declaring procedure, so Owner of an inner variable is null. The
            // given list is stored as is, so later changes to it are seen through InnerVariables.
            InnerVariables = variableList;
        }

        /// <summary>
        /// この変数の宣言場所を取得します。
        /// </summary>
        public override VariableKind Kind
        {
            get { return VariableKind.Inner; }
        }
    }

    /// <summary>
    /// フィールド変数定義を保持するインスタンスを初期化します。
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public class フィールド変数定義 : PVariable, IPField, IPMemberInfo, IPendingType
    {
        #region フィールド　定義・初期化
        /// <summary>
        /// 初期値を持つかどうかを表すフラグです。
        /// </summary>
        public bool HasInitialValue;
        #endregion

        #region フィールド　メンバ初期化
        /// <summary>
        /// アクセス修飾子を表します。
        /// </summary>
        private AccessModifiers accessModifiers;

        /// <summary>
        /// 変数へのアクセス方針を表します。
        /// </summary>
        private readonly FieldAccessTypes accessType;

        /// <summary>
        /// このインスタンスを定義している構築物のインスタンスです。
        /// </summary>
        private readonly Construct option;

        /// <summary>
        /// このフィールド変数定義が静的なメンバを表しているかどうかを表すフラグです。
        /// </summary>
        private bool isStatic;

        /// <summary>
        /// 変数の割当数を表します。
        /// </summary>
        internal int allocationIndex = -1;
        #endregion

        /// <summary>
        /// KnownFieldReferenceを初期化します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="type">変数型</param>
        /// <param name="am">アクセス修飾子</param>
        /// <param name="accessType">アクセス方針</param>
        /// <param name="option">親オプション</param>
        internal フィールド変数定義(string name, PType type, AccessModifiers am, FieldAccessTypes accessType, Construct option)
            : base(name, type)
        {
            // The same construct is returned both as Owner and as DeclaringType.
            this.accessModifiers = am;
            this.accessType = accessType;
            this.option = option;
        }

        private アノテーション文 annotation;

        #region PFieldPropery:属性
        /// <summary>
        /// 注釈を取得または設定します。
        /// </summary>
        [設定項目("属性")]
        public アノテーション文 Annotation
        {
            get { return annotation; }
            set { annotation = value; }
        }
        #endregion

        #region プロパティ　取得:フィールド変数定義(真偽値)割当られているか
        /// <summary>
        /// 割当られているフィールド変数かどうかを取得します。
        /// </summary>
        public override bool IsAllocated
        {
            get
            {
                // -1 marks a field that has not been allocated yet.
                return (this.allocationIndex != -1);
            }
        }
        #endregion

        #region プロパティ　取得:KnownFieldReference(列挙体)アクセス方針
        /// <summary>
        /// アクセス方針を取得します。
        /// </summary>
        internal new FieldAccessTypes GetTypingMode()
        {
            // The new modifier hides PVariable.GetTypingMode. A call through a PVariable reference
            // returns the typing mode, while a call through this class returns the access type.
            return this.accessType;
        }
        #endregion

        #region プロパティ　取得・設定:PFieldPropery:静的メンバ
        /// <summary>
        /// 静的かどうかを取得または設定します。
        /// </summary>
        public bool IsStatic
        {
            get { return this.isStatic; }
            set { this.isStatic = value; }
        }
        #endregion

        #region PFieldPropery:ヨミガナ

        /// <summary>
        /// ヨミガナを取得または設定します。
        /// </summary>
        public string Yomigana
        {
            // Always null; the setter discards the value.
            get { return null; }
            set { }
        }
        #endregion

        #region プロパティ　取得:PFieldPropery(文字列)表示名
        /// <summary>
        /// フィールド変数の種別を表示する文字列を取得します。
        /// </summary>
        public override string DisplayMode
        {
            get
            {
                // The suffix follows IsStatic, which can change after construction, so the label
                // is computed on each read.
                if (this.isStatic)
                {
                    return base.DisplayMode + "静的フィールド";
                }
                else
                {
                    return base.DisplayMode + "フィールド";
                }
            }
        }
        #endregion

        #region プロパティ　取得:KnownFieldReference(オプション)親オプション
        /// <summary>
        /// この変数を所有するIDeclatationCodeを取得します。
        /// </summary>
        public override IDeclarationCode Owner
        {
            get { return this.option; }
        }
        #endregion

        #region プロパティ　取得:KnownFieldReference(オプション)親オプション
        /// <summary>
        /// この変数の宣言場所を取得します。
        /// </summary>
        public override VariableKind Kind
        {
            get { return VariableKind.Field; }
        }
        #endregion

        #region フィールド　取得:IPField(列挙体)修飾子
        /// <summary>
        /// アクセス修飾子を取得または設定します。
        /// </summary>
        public AccessModifiers Modifier
        {
            get { return this.accessModifiers; }
            set { this.accessModifiers = value; }
        }
        #endregion

        #region フィールド　取得:IPField(列挙体)宣言型
        /// <summary>
        /// このフィールドメンバを定義している型を取得します。
        /// </summary>
        public PType DeclaringType
        {
            get { return option; }
        }
        #endregion

        #region メソッド　設定:IPendingType:型を内部更新する
        /// <summary>
        /// 型を内部更新します。
        /// </summary>
        /// <param name="ptype">型</param>
        public void SetPendingType(PType ptype)
        {
            // Has an effect only while the field is still dynamic. Argument variables use
            // SetStaticType for the same call.
            this.SetInferredType(ptype);
        }
        #endregion

        #region メソッド　取得:フィールド変数定義(引数:IProduireValue)取得
        /// <summary>
        /// 自身の値を取得します。
        /// </summary>
        /// <param name="target">取得対象</param>
        /// <returns>取得した値</returns>
        [自分を]
        [手順名("取得")]
        public IProduireValue 取得([から] IProduireValue target)
        {
            // Treats target as a PObjectConstruct and reads this field's value from its executor
            // scope. The method returns TryGetVariableValue's out value as is, without consulting
            // its boolean result.
            IProduireValue value;
            ((ScopeBase)(target as PObjectConstruct).GetExecutor()).TryGetVariableValue(this, out value);
            return value;
        }
        #endregion

        #region メソッド　設定:フィールド変数定義(引数:IProduireValue(対象に設定 を 自分を), 値)設定
        /// <summary>
        /// 自身を設定します。
        /// </summary>
        /// <param name="target">設定対象</param>
        /// <param name="value">設定する値</param>
        [自分へ]
        [手順名("設定")]
        public void 設定([で] IProduireValue target, [を] IProduireValue value)
        {
            ((target as PObjectConstruct).GetExecutor()).AssignTypedVariable(this, value);
        }
        #endregion
    }
}
