/*
 * Holds emit-time lists and IL builders, and declares the callback signature used to emit IL.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Cli;

/// <summary>
/// A mutable struct: copies share the same List instances, but assigning a field on one copy does
/// not change the others.
/// </summary>
internal struct EmitState
{
    internal List<string> Identifiers;
    internal List<string> Literals;
    internal List<IPhrase> Phrases;
    internal LocalBuilder ResultLocal;
    internal LocalBuilder TempLocal;
    internal FieldBuilder BackingField;
}

internal delegate void EmitCallback(ILGenerator il, PType expectType, BlockContext body);
