/*
 * Supplies resources to running code: a scope's resources come from the current file of its
 * ScopeBase, and the application resource is an ExecutableResource over the entry assembly's
 * ResourceManager, set by InitResource and null until then.
 */
using System.Resources;

namespace Bindings
{
	class ResourceService : Torbetix.IQualetroResourceService
		, Torbetix.IIreHostService
	{
		Torbetix.ExecutableResource mr;

		public Torbetix.IQualetroResource GetResourceFor(Torbetix.IScope scope)
		{
			return (scope as App.Invocation.ScopeBase).CurrentFile().Resources;
		}

		//アプリ
		public Torbetix.IQualetroResource GetAppResource()
		{
			return mr;
		}

		/// <summary>
		/// アプリケーションリソースを読み込みます。
		/// </summary>
		/// <param name="resourcePath">リソースのパス。</param>
		internal void InitResource(string resourcePath)
		{
			System.Reflection.Assembly name = System.Reflection.Assembly.GetEntryAssembly();
			ResourceManager rm = new ResourceManager(resourcePath, name);
			if (rm != null)
			{
				mr = new Torbetix.ExecutableResource(rm);
			}
		}
	}
}
