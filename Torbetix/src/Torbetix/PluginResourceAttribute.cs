/*
 * Two assembly attributes that may each be applied several times. One names a resource path of a
 * referenced assembly. The other pairs a resource path with a file name to be added as Ir. Both
 * store their strings unchecked.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 参照するアセンブリのリソースパスを指定します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ResourceAssemblyAttribute : Attribute
    {
        public readonly string ResourcePath;

        public ResourceAssemblyAttribute(string resourcePath)
        {
            this.ResourcePath = resourcePath;
        }
    }

    /// <summary>
    /// Irとしてリソースに加えるファイルを指定します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ResourceProduireFileAttribute : Attribute
    {
        public readonly string ResourcePath;
        public readonly string FileName;

        public ResourceProduireFileAttribute(string resourcePath, string filename)
        {
            this.ResourcePath = resourcePath;
            FileName = filename;
        }
    }
}
