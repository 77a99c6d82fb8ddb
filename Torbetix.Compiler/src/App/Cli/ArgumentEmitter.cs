using System;
using System.Reflection;
using System.Reflection.Emit;

namespace App.Cli
{
	/// <summary>
	/// Small IL helpers: calls of members named by a string, argument loads and assembly attributes.
	/// </summary>
	static class ArgumentEmitter
	{
		/// <summary>
		/// Calls the getter of the property <paramref name="name"/> of <paramref name="type"/>; the
		/// receiver, if any, is already on the stack.
		/// </summary>
		internal static void gl(ILGenerator il, Type type, string name)
		{
			EmitCall(il, type.GetProperty(name).GetGetMethod());
		}

		/// <summary>
		/// Calls the method <paramref name="name"/> of <paramref name="type"/> that takes
		/// <paramref name="parameterTypes"/>; the receiver and the arguments are already on the stack.
		/// </summary>
		internal static void gl(ILGenerator il, Type type, string name, Type[] parameterTypes)
		{
			EmitCall(il, type.GetMethod(name, parameterTypes));
		}

		/// <summary>
		/// Calls the setter of the property <paramref name="name"/> of <paramref name="type"/>.
		/// </summary>
		internal static void gm(ILGenerator il, Type type, string name)
		{
			EmitCall(il, type.GetProperty(name).GetSetMethod());
		}

		/// <summary>
		/// Pushes the value of the property <paramref name="name"/> of <paramref name="type"/> read
		/// from the value on the stack (for example the Assembly of a Type).
		/// </summary>
		internal static void EmitLoadConstant(ILGenerator il, Type type, string name)
		{
			gl(il, type, name);
		}

		/// <summary>
		/// Loads argument <paramref name="index"/> with the shortest opcode.
		/// </summary>
		internal static void IlArg(ILGenerator il, short index)
		{
			switch (index)
			{
				case 0: il.Emit(OpCodes.Ldarg_0); break;
				case 1: il.Emit(OpCodes.Ldarg_1); break;
				case 2: il.Emit(OpCodes.Ldarg_2); break;
				case 3: il.Emit(OpCodes.Ldarg_3); break;
				default:
					if (index <= byte.MaxValue)
						il.Emit(OpCodes.Ldarg_S, (byte)index);
					else
						il.Emit(OpCodes.Ldarg, index);
					break;
			}
		}

		/// <summary>
		/// Static methods are called with call, instance methods with callvirt.
		/// </summary>
		private static void EmitCall(ILGenerator il, MethodInfo method)
		{
			il.Emit(method.IsStatic ? OpCodes.Call : OpCodes.Callvirt, method);
		}

		internal static void SetAssemblyInformationalVersion(AssemblyBuilder builder, string version)
		{
			builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyInformationalVersionAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { version }));
		}

		internal static void SetAssemblyVersion(AssemblyBuilder builder, string version)
		{
			builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyVersionAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { version }));
		}

		/// <summary>
		/// No copyright annotation leaves the attribute out.
		/// </summary>
		internal static void SetAssemblyCopyright(AssemblyBuilder builder, string copyright)
		{
			if (string.IsNullOrEmpty(copyright)) return;
			builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyCopyrightAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { copyright }));
		}

		internal static void SetAssemblyFileVersion(AssemblyBuilder builder, string version)
		{
			builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { version }));
		}
	}
}
