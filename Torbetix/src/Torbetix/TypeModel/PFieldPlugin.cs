/*
 * A field of a plugin type: the base class resolves the value type, and this class only keeps the
 * plugin type that declares it.
 */
using System.Reflection;
using Torbetix.Ast;

namespace Torbetix.TypeModel
{
    public class PFieldPlugin:PField
    {
        public PFieldPlugin(FieldInfo field,PTypePlugin declaringType)
            : base(field) {
            this.declaringType = declaringType;

        }
        readonly PTypePlugin declaringType;
        public override PType DeclaringType
        {
            get { return declaringType; }
        }
      
    }
}
