/*
 * Procedure resolver contract that also keeps variables by name (lookup, adding with a type and
 * flag, removal) and exposes the current file, plugins, and fixed or changed state.
 */
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Invocation
{
    interface IVariableTable : Parsing.IProcedureResolver
    {

        bool ContainsMember(IPMemberInfo member);

        bool TryGetVariable3(string name,out PVariable variable);
        PVariable AddVariable(string name, PType type, bool flag);
        void RemoveVariable(PVariable variable);

        bool IsFixed();
        void SetChanged(bool changed);
        Torbetix.ProduireFile CurrentFile();
        Torbetix.TypeModel.PluginManager Plugins();
    }
}
