/*
 * Implements the default scope in a chain of nested scopes. Each scope owns a list of inner
 * variables and forwards other questions to its parent: outer variables, procedures, plugins, the
 * construct, it-references and declared types. Inner variables are also entered as phrases into
 * the lexicon of the ParseSource's symbol table, and the constructor reuses that ParseSource from
 * a ParseScope or LocalScope parent. Callers add variables with AddVariable and remove them with
 * RemoveVariable or UnbindAllVariables. NumberInnerVariables gives the inner variables stack
 * slots.
 */
namespace Bindings
{
    /// <summary>
    /// 標準の文脈情報を表す。
    /// </summary>
    internal class LocalScope : IDeclarationScope, global::App.Invocation.IVariableTable, Parsing.IProcedureResolver, Parsing.IItReferenceHolder
    {
        /// <summary>親の文脈情報を保持する。</summary>
        protected global::App.Invocation.IVariableTable parent;

        /// <summary>この文脈情報が属する文を保持する。</summary>
        protected Torbetix.Ast.IStatement statement;

        /// <summary>
        /// 構文解析の状態を取得する。
        /// </summary>
        private readonly Parsing.ParseSource parseSource;

        /// <summary>
        /// 元ファイルを保持する。
        /// </summary>
        private readonly Torbetix.ProduireFile file;

        /// <summary>
        /// IsReturned compares this with ScopeEnds.ReturnedValue, and EndScope assigns no other
        /// value.
        /// </summary>
        private Torbetix.ScopeEnds scopeEnd;

        /// <summary>
        /// この文脈が固定されているかどうか。
        /// </summary>
        private bool isFixed;

        /// <summary>
        /// 指定した親を持つ標準の文脈情報を初期化する。
        /// </summary>
        /// <param name="parent">親となる文脈情報を指定する。</param>
        public LocalScope(global::App.Invocation.IVariableTable parent)
            : this(parent, null) { }

        /// <summary>
        /// 内部で生成された変数のリストを取得する。
        /// </summary>
        internal readonly Torbetix.Ast.VariableList variables = new Torbetix.Ast.VariableList();

        /// <summary>
        /// 指定した親、構文解析の状態を持つ標準の文脈情報を初期化する。
        /// </summary>
        public LocalScope(global::App.Invocation.IVariableTable parent, Torbetix.Ast.IStatement stat)
        {
            // The file is taken from the parent. With a LocalScope parent the very same
            // ParseSource object is reused, so variables bound here go into the parent's symbol
            // table.
            file = parent.CurrentFile();
            if (parent is global::App.Invocation.ParseScope)
            {
                var parseScope = parent as global::App.Invocation.ParseScope;
                parseSource = parseScope.GetSource();
            }
            else if (parent is LocalScope)
            {
                var localScope = parent as LocalScope;
                parseSource = localScope.GetParseState();
            }
            else
            {
                // Any other parent gets a fresh ParseSource built from an empty string and the
                // parent's file.
                parseSource = new Parsing.ParseSource("", file);
            }

            this.parent = parent;
            statement = stat;
        }

        /// <summary>
        /// 指定した構文解析の状態と原文を持つ文脈情報を初期化する。
        /// </summary>
        /// <param name="state">親となる構文解析の状態を指定する。</param>
        public LocalScope(Parsing.ParseSource state)
        {
            // This root form sets neither parent nor statement, so parent stays null.
            parseSource = state;
            file = state.SourceFile;
        }

        /// <summary>
        /// 指定した名前の<see cref="Torbetix.Ast.PVariable"/>を作成する。
        /// </summary>
        public Torbetix.Ast.PVariable AddVariable(string name, Torbetix.TypeModel.PType type, bool isInner)
        {
            Torbetix.Ast.PVariable value;

            // Inner variables live in this scope. A name already in the list gives null instead of
            // a second variable; otherwise the new PInnerVariable is listed and bound into the
            // lexicon. Non-inner requests go to the parent, which decides where the variable
            // lives.
            if (isInner)
            {
                if (variables.Contains(name))
                {
                    value = null;
                }
                else
                {
                    value = new Torbetix.Ast.PInnerVariable(name, type, variables);
                    variables.Add(value);
                    BindVariable(value);
                }
            }
            else
            {
                value = parent.AddVariable(name, type, isInner);
            }

            return value;
        }

        /// <summary>
        /// 指定した名前の変数が引数に定義されている場合はその引数変数を返す。
        /// </summary>
        /// <returns>指定した名前の変数が引数に定義されている場合はその引数変数。</returns>
        public Torbetix.Ast.PArgVariable FindArgument(string name)
        {
            if (parent is IDeclarationScope) return (parent as IDeclarationScope).FindArgument(name);
            return null;
        }

        /// <summary>
        /// 指定した内部変数を削除する。
        /// </summary>
        /// <param name="variable">削除する変数を指定する。</param>
        public void RemoveVariable(Torbetix.Ast.PVariable variable)
        {
            // Both steps are needed: the list drives lookup and slot numbering, and the lexicon
            // drives phrase recognition of the name.
            variables.Remove(variable);
            UnbindVariable(variable);
        }

        /// <summary>
        /// 指定したメンバーがこの文脈に含まれるかどうかを確認する。
        /// </summary>
        public virtual bool ContainsMember(Torbetix.TypeModel.IPMemberInfo member)
        {
            // The default membership test defers entirely to the parent; OverloadScope overrides
            // it.
            return parent.ContainsMember(member);
        }

        /// <inheritdoc/>
        public bool TryGetVariable3(string name, out Torbetix.Ast.PVariable variable)
        {
            // Inner variables are searched first, so a name here shadows the same name in outer
            // scopes. The search climbs the chain until it finds the name or reaches a null
            // parent.
            if (variables.TryGetVariable(name, out variable))
            {
                return true;
            }

            return parent != null && parent.TryGetVariable3(name, out variable);
        }

        /// <inheritdoc/>
        public bool TryResolveProcedure(string name, out Torbetix.Ast.Procedure procedure)
        {
            // Procedures are not held locally, so the parent is expected to be an
            // IProcedureResolver.
            return (parent as Parsing.IProcedureResolver).TryResolveProcedure(name, out procedure);
        }

        public virtual Torbetix.TypeModel.MatchState MatchProcedure(Torbetix.TypeModel.IProcedurePrototype prototype, out Torbetix.TypeModel.手順定義 procedure)
        {
            return (parent as Parsing.IProcedureResolver).MatchProcedure(prototype, out procedure);
        }

        /// <summary>
        /// 内部変数の登録をすべて解除する。
        /// </summary>
        internal void UnbindAllVariables()
        {
            // Removes the lexicon tokens of every inner variable but keeps the variables in the
            // list, so NumberInnerVariables still sees them afterwards.
            foreach (var item in variables)
            {
                UnbindVariable(item);
            }
        }

        /// <summary>
        /// 内部スタック位置を割り当てる。
        /// </summary>
        internal void NumberInnerVariables()
        {
            // Only PInnerVariable entries take slots, numbered from 0 in list order. For example,
            // a list of inner a, non-inner b and inner c gives a = 0 and c = 1.
            int spos = 0;
            foreach (var item in variables)
            {
                if (item is Torbetix.Ast.PInnerVariable)
                {
                    (item as Torbetix.Ast.PInnerVariable).allocationIndex = spos++;
                }
            }
        }

        /// <summary>
        /// この文脈が属する構成要素を取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Torbetix.Ast.Construct Construct()
        {
            // A root scope has no construct; otherwise the construct comes from the parent chain.
            if (parent == null) return null;
            return parent.Construct();
        }

        /// <summary>
        /// この文脈が固定されているかどうかを取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsFixed()
        {
            // True when this scope is fixed; otherwise the parent's answer, and false for a root
            // scope that is not fixed.
            return (!isFixed && parent != null) ? parent.IsFixed() : isFixed;
        }

        /// <summary>
        /// Stores the flag that IsFixed reads. Passing true fixes this scope and every scope below
        /// it that asks through the chain; false lets IsFixed fall back to the parent.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetChanged(bool value)
        {
            isFixed = value;
        }

        /// <summary>
        /// 構文解析の状態を取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal Parsing.ParseSource GetParseState()
        {
            return parseSource;
        }

        /// <summary>
        /// この文脈が属する文を取得する、可能な場合。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal Torbetix.Ast.IStatement GetStatement()
        {
            return statement;
        }

        /// <summary>
        /// プラグインの管理情報を取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Torbetix.TypeModel.PluginManager Plugins()
        {
            return parent.Plugins();
        }

        /// <summary>
        /// アイテ参照句を取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual Torbetix.Ast.IItReferedPhrase ItReferedPhrase()
        {
            // Without an IItReferenceHolder parent there is no it-reference: getting gives null,
            // setting is discarded and HasItReferedPhrase is false.
            if (parent is Parsing.IItReferenceHolder) return (parent as Parsing.IItReferenceHolder).ItReferedPhrase();
            return null;
        }

        /// <summary>
        /// アイテ参照句を設定する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual void ItReferedPhrase(Torbetix.Ast.IItReferedPhrase value)
        {
            if (parent is Parsing.IItReferenceHolder) (parent as Parsing.IItReferenceHolder).ItReferedPhrase(value);
        }

        /// <summary>
        /// すでにアイテが参照された個所があるかを取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual bool HasItReferedPhrase()
        {
            return parent is Parsing.IItReferenceHolder && (parent as Parsing.IItReferenceHolder).HasItReferedPhrase();
        }

        /// <summary>
        /// 元ファイルを取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Torbetix.ProduireFile CurrentFile()
        {
            return file;
        }

        /// <summary>
        /// 期待する戻り値の型情報を設定する。
        /// </summary>
        public virtual void DeclareType(Torbetix.TypeModel.PType type)
        {
            // Declared types move up to the nearest IDeclarationScope parent, where a
            // ReturnTypeScope collects them; with any other parent they are dropped.
            if (parent is IDeclarationScope) (parent as IDeclarationScope).DeclareType(type);
        }

        public void EndScope(Torbetix.ScopeEnds end)
        {
            // Only ReturnedValue is stored and other endings are ignored. A recorded return is
            // never cleared, so IsReturned stays true once set.
            if (end == Torbetix.ScopeEnds.ReturnedValue)
            {
                scopeEnd = end;
            }
        }

        /// <summary>
        /// 引数にクロージャーが指定された場合はそのクロージャーを保持する<see cref="Torbetix.Ast.Procedure"/>を返す。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual Torbetix.Ast.Procedure CurrentProcedure()
        {
            if (parent is IDeclarationScope) return (parent as IDeclarationScope).CurrentProcedure();
            return null;
        }

        /// <summary>
        /// 戻り値が確定したかどうかを取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsReturned()
        {
            return scopeEnd == Torbetix.ScopeEnds.ReturnedValue;
        }

        internal void BindVariable(Torbetix.Ast.PVariable variable)
        {
            // Each variable is registered under its Name through a VariableFactory, entering the
            // name as a phrase in the symbol table's lexicon.
            parseSource.GetSymbolTable().Lexicon().AddPhrase(new global::App.Invocation.VariableFactory(variable), variable.Name);
        }

        internal void UnbindVariable(Torbetix.Ast.PVariable variable)
        {
            // Removal goes by name and factory type, not by the variable object.
            parseSource.GetSymbolTable().Lexicon().RemoveTokens<global::App.Invocation.VariableFactory>(variable.Name);
        }

        /// <summary>
        /// 指定した名前に該当する動詞があるか確認する。
        /// </summary>
        /// <param name="name">手続きの名前を指定する。</param>
        /// <param name="verb">参照した<see cref="Torbetix.TypeModel.動詞語"/>を格納する。</param>
        /// <returns>該当する動詞が見つかった場合はtrue,見つからなかった場合はfalse。</returns>
        public bool TryResolveVerb(string name, out Torbetix.TypeModel.動詞語 verb)
        {
            // Verbs are looked up in the verb list of the file's references, not through the
            // parent chain.
            return CurrentFile().References.VerbList.TryGetVerb(name, out verb);
        }
    }
}
