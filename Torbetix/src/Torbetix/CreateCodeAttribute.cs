/*
 * Attribute for classes that pairs a creation verb string, exposed as CreationVerb, with a flag
 * about creating a container object, which is kept in a private field.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 型がコードの図形要素と関連付けられていることを表します。 
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class コード出力Attribute : Attribute
    {
        public readonly string CreationVerb;
        readonly bool createContainerObject;

        public コード出力Attribute(string creationVerb, bool createContainerObject)
        {
            CreationVerb = creationVerb;
            this.createContainerObject = createContainerObject;
        }
    }
}
