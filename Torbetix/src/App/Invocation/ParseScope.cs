/*
 * Abstract base for the parser's scopes, which resolve variables, procedures and verbs while a
 * file is parsed. Subclasses supply the source, construct, plugins and a token factory for each
 * variable. The shared helpers here get the current file and the tokenizer from GetSource. Adding
 * or removing a variable symbol edits that tokenizer's lexicon, so token lookup stays in step with
 * the variable tables.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Invocation
{

	/// <summary>
	/// 変数と手順を解決するスコープの基盤を表します。
	/// </summary>
	internal abstract class ParseScope : IVariableTable, IProcedureResolver
	{
		/// <summary>
		/// Starts false and changes only through SetChanged.
		/// </summary>
		private bool isFixed;

		public abstract PVariable AddVariable(string name, PType 型, bool 定数値として);

		public abstract bool TryGetVariable3(string name, out PVariable rv);

		public abstract bool TryResolveProcedure(string name, out Procedure rv);

		public abstract MatchState MatchProcedure(IProcedurePrototype po, out 手順定義 rv);

		public abstract bool ContainsMember(IPMemberInfo member);

		public abstract Construct Construct();

		internal abstract ParseSource GetSource();

		public abstract PluginManager Plugins();

		internal abstract ITokenFactory GetVariableLocation(PVariable variable);

		protected ParseScope()
		{
		}

		/// <summary>
		/// Does nothing in the base; scopes that own a variable table override it.
		/// </summary>
		public virtual void RemoveVariable(PVariable variable)
		{
		}

		public virtual bool IsFixed()
		{
			// IsFixed returns the same flag SetChanged writes; the parser suppresses error reports
			// while it is true.
			return this.isFixed;
		}

		public virtual void SetChanged(bool value)
		{
			this.isFixed = value;
		}

		public ProduireFile CurrentFile()
		{
			return this.GetSource().SourceFile;
		}

		internal Tokenizer GetSymbols()
		{
			return this.GetSource().GetSymbolTable();
		}

		internal void AddVariableSymbol(PVariable variable)
		{
			// Registers the variable name in the tokenizer lexicon so later tokens resolve to it.
			this.GetSymbols().Lexicon().AddPhrase(this.GetVariableLocation(variable), variable.Name);
		}

		internal void RemoveVariableSymbol(PVariable variable)
		{
			// Only tokens made by VariableFactory for that name are removed.
			this.GetSymbols().Lexicon().RemoveTokens<VariableFactory>(variable.Name);
		}

		public bool TryResolveVerb(string name, out 動詞語 verb)
		{
			// Verbs come from the current file's references, whatever the scope.
			return this.CurrentFile().References.VerbList.TryGetVerb(name, out verb);
		}
	}

}
