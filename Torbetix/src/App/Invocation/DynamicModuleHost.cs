/*
 * Lazily creates one run-only dynamic assembly holding a single module on the first
 * GetModuleBuilder call, then returns that same module on every later call.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace App.Invocation
{
	internal class DynamicModuleHost : Torbetix.IIreHostService
	{
		AssemblyName assemblyName;

		AssemblyBuilder assembly;

		ModuleBuilder module;

		internal ModuleBuilder GetModuleBuilder()
		{
			if (module == null)
			{
				assemblyName = new AssemblyName("PlatformInvokeMethodGenerator");
				assembly = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
				module = assembly.DefineDynamicModule("PInvokeModule");
			}
			return module;
		}
	}
}
