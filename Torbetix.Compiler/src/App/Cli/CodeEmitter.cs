/*
 * Models the nested scopes used while emitting IL. A module sits at the root, type contexts sit
 * below it, and procedure, inline-block and generic contexts are chained beneath those through
 * their Inner reference. Lookups for locals, arguments, fields, closure fields and the module walk
 * outward along that chain until some context answers; the base defaults return null, false or -1
 * when none does. Procedure and generic contexts are the roots for inline blocks: they queue
 * pending statement collections, receive the owner callback and hold the temp local whose type
 * becomes the return type. Generic contexts also record which outer variables they capture and
 * define one field per captured variable on their type builder.
 */
#pragma warning disable IDE0060
using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Reflection;
using System.Reflection.Emit;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Cli
{
	/// <summary>
	/// Root of the scope chain. Its defaults report nothing found, so a lookup that reaches a
	/// context without the entry ends with null, false or -1.
	/// </summary>
	abstract class EmitContext
	{
		public abstract ProduireFile GetSourceFile();

		internal EmitContext()
		{
		}

		/// <summary>
		/// Returns null when no context on the chain knows the variable, because TryFindLocal
		/// leaves result null when it fails.
		/// </summary>
		internal LocalBuilder FindLocal(PLocalVariable variable)
		{
			TryFindLocal(variable, out LocalBuilder result);
			return result;
		}

		internal virtual bool TryFindLocal(
			PLocalVariable variable,
			out LocalBuilder result)
		{
			result = null;
			return false;
		}

		/// <summary>
		/// -1 is the not-found sentinel, so callers must check for it before using the value as an
		/// argument index.
		/// </summary>
		internal virtual short FindArgument(PArgVariable pArgVariable)
		{
			return -1;
		}

		internal virtual FieldBuilder FindField(フィールド変数定義 f)
		{
			return null;
		}

		internal virtual void SetOwner(EmitCallback callback)
		{
		}

		/// <summary>
		/// Base case of the ancestor search: a context with no outer link returns itself only if it
		/// is a T, and otherwise returns null.
		/// </summary>
		internal virtual T FindAncestor<T>() where T : EmitContext
		{
			if (this is T) { return this as T; }
			return default;
		}

		internal virtual ModuleContext GetModuleContext()
			=> null;
	}

	/// <summary>
	/// Outermost context for a source file. It holds module-level fields, a method builder per file
	/// and a symbol writer per file, and it ends every outward walk.
	/// </summary>
	class ModuleContext : EmitContext
	{
		private EmitCallback owner;
		private FieldBuilder closureField;
		private readonly ProduireFile produireFile;

		internal readonly Dictionary<フィールド変数定義, FieldBuilder> FieldBuilders = new();
		internal readonly Dictionary<ProduireFile, MethodBuilder> MethodBuilders = new();
		private readonly List<BlockContext> blocks = [];
		/// <summary>
		/// Keyed by file so that several files can share one module context; SetDocumentWriter
		/// replaces any earlier writer for the same file.
		/// </summary>
		internal readonly Dictionary<ProduireFile, ISymbolDocumentWriter> DocumentWriters = new();

		internal ModuleContext(ProduireFile produireFile)
		{
			this.produireFile = produireFile;
		}

		internal override FieldBuilder FindField(フィールド変数定義 f)
		{
			if (this.FieldBuilders.TryGetValue(f, out FieldBuilder fb)) { return fb; }
			return null;
		}

		internal override void SetOwner(EmitCallback callback)
		{
			this.owner = callback;
		}

		internal void SetClosureField(FieldBuilder fieldBuilder)
		{
			this.closureField = fieldBuilder;
		}

		internal void SetDocumentWriter(ProduireFile file, ISymbolDocumentWriter writer)
		{
			DocumentWriters[file] = writer;
		}

		/// <summary>
		/// Returns null when no writer has been set for the file.
		/// </summary>
		internal ISymbolDocumentWriter GetDocumentWriter(ProduireFile file)
		{
			DocumentWriters.TryGetValue(file, out ISymbolDocumentWriter r);
			return r;
		}

		internal override ModuleContext GetModuleContext()
			=> this;

		internal FieldBuilder GetClosureField()
			=> this.closureField;

		internal List<BlockContext> GetBlocks()
			=> this.blocks;

		public override ProduireFile GetSourceFile()
			=> this.produireFile;
	}

	/// <summary>
	/// Forwards every lookup it does not override to Inner, so a chain of these contexts reaches
	/// the ModuleContext in the end.
	/// </summary>
	abstract class DelegatingContext : EmitContext
	{
		protected readonly EmitContext Inner;

		public abstract EmitCallback GetBody();

		protected DelegatingContext(EmitContext inner)
		{
			Inner = inner;
		}

		internal override bool TryFindLocal(PLocalVariable variable, out LocalBuilder result)
			=> this.Inner.TryFindLocal(variable, out result);

		internal override short FindArgument(PArgVariable pArgVariable)
			=> this.Inner.FindArgument(pArgVariable);

		internal override FieldBuilder FindField(フィールド変数定義 f)
			=> this.Inner.FindField(f);

		internal override T FindAncestor<T>()
		{
			if (this is T) { return this as T; }
			return this.Inner.FindAncestor<T>();
		}

		/// <summary>
		/// Walks outward until a TypeContext or the ModuleContext supplies the closure field; a
		/// chain that ends at any other context yields null.
		/// </summary>
		internal virtual FieldBuilder FindClosureField()
		{
			if (this.Inner is DelegatingContext delegating) { return delegating.FindClosureField(); }
			if (this.Inner is ModuleContext module) { return module.GetClosureField(); }
			return null;
		}

		/// <summary>
		/// Object is the fallback when no context on the path has declared a typed return local.
		/// </summary>
		public virtual Type GetReturnType()
			=> WKTypes.Object;

		public override ProduireFile GetSourceFile()
			=> this.Inner.GetSourceFile();

		/// <summary>
		/// The null-conditional lets a context built without an inner context report no module
		/// instead of throwing.
		/// </summary>
		internal override ModuleContext GetModuleContext()
			=> this.Inner?.GetModuleContext();
	}

	/// <summary>
	/// Scope for one type being built; fields declared on it shadow module fields that have the
	/// same definition.
	/// </summary>
	class TypeContext : DelegatingContext
	{
		public readonly Construct ConstructNode;
		public readonly TypeBuilder Builder;
		FieldBuilder closureField;
		internal bool IsEmitted;
		EmitCallback body;
		public readonly Dictionary<フィールド変数定義, FieldBuilder> InstanceFields = new();
		public readonly Dictionary<フィールド変数定義, FieldBuilder> StaticFields = new();
		private readonly List<ProcedureContext> procedures = [];

		public TypeContext(Construct construct, EmitContext inner, TypeBuilder typeBuilder) : base(inner)
		{
			this.ConstructNode = construct;
			this.Builder = typeBuilder;
		}

		internal List<ProcedureContext> GetProcedures()
			=> this.procedures;

		/// <summary>
		/// A global class uses the module's closure field, so closures in it and closures at module
		/// level share one field. Any other class uses the field given to SetClosureField, which is
		/// null until that call.
		/// </summary>
		internal override FieldBuilder FindClosureField()
		{
			if (this.ConstructNode.IsGlobalClass && this.Inner is ModuleContext module) { return module.GetClosureField(); }
			return this.closureField;
		}

		/// <summary>
		/// Takes the file from the construct itself rather than from Inner, so a type can report a
		/// different file than its enclosing context.
		/// </summary>
		public override ProduireFile GetSourceFile()
			=> this.ConstructNode.ProduireFile;

		/// <summary>
		/// Instance fields are checked before static fields, and only then does the search move
		/// outward.
		/// </summary>
		internal override FieldBuilder FindField(フィールド変数定義 f)
		{
			if (this.InstanceFields.TryGetValue(f, out FieldBuilder fb)) { return fb; }
			if (this.StaticFields.TryGetValue(f, out fb)) { return fb; }
			return this.Inner.FindField(f);
		}

		internal void SetClosureField(FieldBuilder fieldBuilder)
		{
			this.closureField=fieldBuilder;
		}

		internal override void SetOwner(EmitCallback callback)
			=> this.body=callback;

		public override EmitCallback GetBody()
			=> this.body;
	}

	/// <summary>
	/// Base for scopes inside a method body. Besides variable lookup, it maps phrases to locals and
	/// routes pending statements to the nearest context that queues them.
	/// </summary>
	abstract class BlockContext : DelegatingContext
	{
		public Label StartLabel;
		public Label EndLabel;
		public bool IsTerminated;
		private Dictionary<IPhrase, LocalBuilder> phraseLocals;

		internal abstract LocalBuilder DefineLocal(ILGenerator gen, Type t, PLocalVariable variable);
		internal abstract LocalBuilder DefineTempLocal(ILGenerator gen, Type t);
		public abstract Procedure GetProcedure();
		public abstract PType GetProcedureType();

		public BlockContext(EmitContext inner) : base(inner)
		{
		}

		/// <summary>
		/// A nested block starts with its parent's labels, so a jump to StartLabel or EndLabel from
		/// the inner block targets the same places until the labels are reassigned.
		/// </summary>
		public BlockContext(BlockContext parent) : base(parent)
		{
			this.StartLabel=parent.StartLabel;
			this.EndLabel=parent.EndLabel;
		}

		/// <summary>
		/// Passes the request outward; when Inner is not a BlockContext the call does nothing.
		/// </summary>
		internal virtual void EnqueueStatement(InlineBlockContext blockContext, StatementCollection statements, Label startLabel, Label endLabel)
		{
			(this.Inner as BlockContext)?.EnqueueStatement(blockContext, statements, startLabel, endLabel);
		}

		/// <summary>
		/// The map is created on first use, and Dictionary.Add throws if the same phrase is
		/// registered twice in this block.
		/// </summary>
		internal void RegisterLocal(IPhrase phrase, LocalBuilder local)
		{
			if (this.phraseLocals == null)
			{
				this.phraseLocals = new();
			}
			this.phraseLocals.Add(phrase, local);
		}

		/// <summary>
		/// Searches this block and then each enclosing block, so a phrase registered in an outer
		/// block is visible from inner ones; the walk stops at the first context that is not a
		/// block.
		/// </summary>
		internal bool TryGetLocal(IPhrase phrase, out LocalBuilder result)
		{
			if (this.phraseLocals == null)
			{
				if (this.Inner is BlockContext parent) { return parent.TryGetLocal(phrase, out result); }
				result = null;
				return false;
			}
			if (this.phraseLocals.TryGetValue(phrase, out result)) { return true; }
			return this.Inner is BlockContext outer && outer.TryGetLocal(phrase, out result);
		}
	}

	/// <summary>
	/// Scope of one procedure body. It owns the procedure's locals and argument indices and
	/// collects the statements queued by its inline blocks.
	/// </summary>
	class ProcedureContext : BlockContext
	{
		private readonly Procedure p;
		private readonly PType type;
		private Queue<PendingStatement> pendingStatements;
		private EmitCallback body;
		private LocalBuilder returnBuilder;

		internal readonly Dictionary<PLocalVariable, LocalBuilder> LocalsByVariable=[];
		internal readonly Dictionary<PArgVariable, short> ArgumentIndices=[];

		/// <summary>
		/// Uses the procedure's declaring type as the procedure type.
		/// </summary>
		public ProcedureContext(Procedure p, EmitContext inner) : this(p.DeclaringType, p, inner)
		{
		}

		public ProcedureContext(PType type, Procedure p, EmitContext inner) : base(inner)
		{
			this.p=p;
			this.type=type;
		}

		internal override bool TryFindLocal(PLocalVariable variable, out LocalBuilder result)
			=> this.LocalsByVariable.TryGetValue(variable, out result);

		internal override short FindArgument(PArgVariable pArgVariable)
		{
			if(this.ArgumentIndices.TryGetValue(pArgVariable, out short index))
			{
				return index;
			}
			return -1;
		}

		/// <summary>
		/// Defining the same variable again replaces the earlier builder in the map, but the old
		/// local stays declared in the IL.
		/// </summary>
		internal override LocalBuilder DefineLocal(ILGenerator gen, Type t, PLocalVariable variable)
		{
			LocalBuilder builder = gen.DeclareLocal(t);
			this.LocalsByVariable[variable] = builder;
			return builder;
		}

		/// <summary>
		/// The queue is first-in-first-out, so pending statements come out in the order the blocks
		/// enqueued them.
		/// </summary>
		internal override void EnqueueStatement(InlineBlockContext blockContext, StatementCollection statements, Label startLabel, Label endLabel)
		{
			if(this.pendingStatements==null)
			{
				this.pendingStatements=new Queue<PendingStatement>();
			}
			this.pendingStatements.Enqueue(new PendingStatement(blockContext, statements, startLabel, endLabel));
		}

		public override Procedure GetProcedure()
			=> this.p;

		public override PType GetProcedureType()
			=> this.type;

		/// <summary>
		/// Null until the first EnqueueStatement call.
		/// </summary>
		internal Queue<PendingStatement> GetPendingStatements()
			=> this.pendingStatements;

		internal override void SetOwner(EmitCallback callback)
			=> this.body=callback;

		public override EmitCallback GetBody()
			=> this.body;

		/// <summary>
		/// The type of the last local declared through DefineTempLocal becomes the return type;
		/// before any such call it is Object.
		/// </summary>
		public override Type GetReturnType()
		{
			if(this.returnBuilder==null) { return WKTypes.Object; }
			return this.returnBuilder.LocalType;
		}

		/// <summary>
		/// Each call declares a new local and replaces the one remembered before.
		/// </summary>
		internal override LocalBuilder DefineTempLocal(ILGenerator gen,Type t)
			=> this.returnBuilder=gen.DeclareLocal(t);
	}

	/// <summary>
	/// Scope for a nested block inside the same procedure. It keeps its own locals but forwards
	/// procedure identity, owner, return type and temp locals to its parent.
	/// </summary>
	class InlineBlockContext : BlockContext
	{
		private readonly BlockContext parent;
		public Dictionary<PLocalVariable, LocalBuilder> InnerLocals=[];

		public InlineBlockContext(BlockContext parent) : base(parent)
		{
			this.parent=parent;
		}

		public override Procedure GetProcedure()
			=> this.parent.GetProcedure();

		public override PType GetProcedureType()
			=> this.parent.GetProcedureType();

		/// <summary>
		/// Checks its own locals first and then the parent chain through DelegatingContext, so an
		/// inner definition shadows an outer one for the same variable.
		/// </summary>
		internal override bool TryFindLocal(PLocalVariable variable, out LocalBuilder result)
		{
			if(this.InnerLocals.TryGetValue(variable, out result))
			{
				return true;
			}

			return base.TryFindLocal(variable, out result);
		}

		internal override LocalBuilder DefineLocal(ILGenerator gen, Type t, PLocalVariable variable)
		{
			LocalBuilder builder = gen.DeclareLocal(t);
			this.InnerLocals[variable] = builder;
			return builder;
		}

		/// <summary>
		/// Because of this forwarding, the owner ends up on the nearest procedure or generic
		/// context rather than on the block.
		/// </summary>
		internal override void SetOwner(EmitCallback callback)
			=> this.parent.SetOwner(callback);

		public override EmitCallback GetBody()
			=> this.parent.GetBody();

		public override Type GetReturnType()
			=> this.parent.GetReturnType();

		internal override LocalBuilder DefineTempLocal(ILGenerator gen, Type t)
			=> this.parent.DefineTempLocal(gen, t);
	}

	/// <summary>
	/// Scope for code emitted into a separate type builder with a generic parameter. It keeps its
	/// own locals, pending queue and return local, and it tracks the outer variables it captures as
	/// fields.
	/// </summary>
	class GenericContext : BlockContext
	{
		private readonly BlockContext parent;
		private Queue<PendingStatement> pendingStatements;
		private Dictionary<PVariable, FieldBuilder> fieldsByVariable;
		private List<PVariable> capturedVariables;
		private readonly TypeBuilder typeBuilder;
		internal readonly GenericTypeParameterBuilder GenericParameter;
		internal FieldBuilder ClosureField;
		private EmitCallback body;
		private LocalBuilder returnBuilder;
		public Dictionary<PLocalVariable, LocalBuilder> LocalsByVariable=[];

		public GenericContext(BlockContext parent, TypeBuilder typeBuilder, GenericTypeParameterBuilder genericParameter) : base(parent)
		{
			this.parent=parent;
			this.typeBuilder=typeBuilder;
			this.GenericParameter=genericParameter;
		}

		public override Procedure GetProcedure()
			=> this.parent.GetProcedure();

		public override PType GetProcedureType()
			=> this.parent.GetProcedureType();

		internal Queue<PendingStatement> GetPendingStatements()
			=> this.pendingStatements;

		internal Dictionary<PVariable, FieldBuilder> GetFieldsByVariable()
			=> this.fieldsByVariable;

		internal List<PVariable> GetCapturedVariables()
			=> this.capturedVariables;

		internal override bool TryFindLocal(PLocalVariable variable, out LocalBuilder result)
		{
			if(this.LocalsByVariable.TryGetValue(variable, out result))
			{
				return true;
			}

			return base.TryFindLocal(variable, out result);
		}

		internal override LocalBuilder DefineLocal(ILGenerator gen, Type t, PLocalVariable variable)
		{
			LocalBuilder builder = gen.DeclareLocal(t);
			this.LocalsByVariable[variable] = builder;
			return builder;
		}

		internal override void SetOwner(EmitCallback callback)
			=> this.body=callback;

		public override EmitCallback GetBody()
			=> this.body;

		public override Type GetReturnType()
		{
			if(this.returnBuilder==null) { return WKTypes.Object; }
			return this.returnBuilder.LocalType;
		}

		internal override LocalBuilder DefineTempLocal(ILGenerator gen, Type t)
		{
			this.returnBuilder=gen.DeclareLocal(t);
			return this.returnBuilder;
		}

		internal override void EnqueueStatement(InlineBlockContext blockContext, StatementCollection statements, Label startLabel, Label endLabel)
		{
			if(this.pendingStatements==null)
			{
				this.pendingStatements=new Queue<PendingStatement>();
			}
			this.pendingStatements.Enqueue(new PendingStatement(blockContext, statements, startLabel, endLabel));
		}

		/// <summary>
		/// A repeated call for the same variable returns the existing field, so each captured
		/// variable gets exactly one field, named after the variable and with assembly visibility.
		/// </summary>
		internal FieldBuilder DefineCapturedField(PVariable variable, Type t)
		{
			if(this.fieldsByVariable==null)
			{
				this.fieldsByVariable=new Dictionary<PVariable, FieldBuilder>();
			}
			if(!this.fieldsByVariable.TryGetValue(variable, out FieldBuilder fb))
			{
				fb=this.typeBuilder.DefineField(variable.Name, t, FieldAttributes.Assembly);
				this.fieldsByVariable[variable]=fb;
			}
			return fb;
		}

		/// <summary>
		/// Arguments always need capturing and field definitions never do. A local needs capturing
		/// only if an enclosing context already holds a LocalBuilder for it.
		/// </summary>
		internal bool RequiresCapture(PVariable variable)
		{
			if(variable is PArgVariable) { return true; }
			if(variable is フィールド変数定義) { return false; }
			return this.Inner.FindLocal(variable as PLocalVariable) != null;
		}

		/// <summary>
		/// Keeps the list free of duplicates; the first call creates the list and adds without
		/// checking, since the list is empty at that point.
		/// </summary>
		internal void CaptureVariable(PVariable variable)
		{
			if(this.capturedVariables==null)
			{
				this.capturedVariables=new List<PVariable>();
			}
			else if(this.capturedVariables.Contains(variable))
			{
				return;
			}
			this.capturedVariables.Add(variable);
		}
	}

	/// <summary>
	/// Holds what is needed to emit a statement collection later: the inline block context to use
	/// and the block's start and end labels.
	/// </summary>
	class PendingStatement
	{
		internal InlineBlockContext Context;
		internal StatementCollection Statements;
		internal Label StartLabel;
		internal Label EndLabel;

		public PendingStatement(InlineBlockContext context,StatementCollection statements,Label startLabel,Label endLabel)
		{
			this.Context=context;
			this.Statements=statements;
			this.StartLabel=startLabel;
			this.EndLabel=endLabel;
		}
	}
}
