using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace App.Cli
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[DebuggerNonUserCode]
	internal class EmbeddedResources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal EmbeddedResources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new global::System.Resources.ResourceManager("\u00A0.\u00A0", typeof(EmbeddedResources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static byte[] GetPrimaryBytes()
			=> (byte[])ResourceManager.GetObject("PrimaryBytes", resourceCulture);

		internal static byte[] GetSecondaryBytes()
			=> (byte[])ResourceManager.GetObject("SecondaryBytes", resourceCulture);
	}
}
