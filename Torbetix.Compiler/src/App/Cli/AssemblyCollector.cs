using System.Collections.Generic;
using System.Reflection;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Cli
{
	/// <summary>
	/// Walks the scripts and gathers the assemblies of the types they name, each once, in the order
	/// first met.
	/// </summary>
	class AssemblyCollector : CodeModelWalker<ProduireFile>
	{
		private readonly List<Assembly> assemblies = new List<Assembly>();

		/// <summary>
		/// Adds the assemblies of the types named in <paramref name="file"/>.
		/// </summary>
		internal void gk(ProduireFile file)
		{
			file.Treat(this, file);
		}

		/// <summary>
		/// The assemblies gathered so far.
		/// </summary>
		internal IEnumerable<Assembly> gk()
		{
			return assemblies;
		}

		public override bool Walk(IPhrase phrase, ProduireFile element)
		{
			if (phrase is IPTypeToken typeToken)
				Add(typeToken.ProduireType);
			return base.Walk(phrase, element);
		}

		/// <summary>
		/// Refactorable elements are searched inside as well, so that type names within them are
		/// found.
		/// </summary>
		public override bool Walk(IRefactorableElement refactorableElement, ProduireFile element)
		{
			if (refactorableElement is IPTypeToken typeToken)
				Add(typeToken.ProduireType);
			if (refactorableElement is IPhraseContainer container)
				this.Walk(container.Phrases, element);
			else if (refactorableElement is ITreatElement treatElement)
				treatElement.Treat(this, element);
			return false;
		}

		private void Add(PType type)
		{
			Assembly assembly = type?.ManagedType?.Assembly;
			// Types built by the compiler itself live in a dynamic assembly that has no file.
			if (assembly != null && !assembly.IsDynamic && !assemblies.Contains(assembly))
				assemblies.Add(assembly);
		}
	}
}
