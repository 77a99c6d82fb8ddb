/*
 * Gives ordinary .NET types a script type view built by reflection. GetInstance prefers a plugin
 * type registered with PluginManager for IProduireClass types; otherwise it caches one
 * PTypeManaged per Type. Methods, properties and indexers are read lazily on first access. Calls
 * and member access convert values through PConverter in both directions: script to managed for
 * arguments, managed to script for results. The event and field lists stay empty, so fields are
 * reached by name through TryGetMemberValue and SetMemberValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using App.Invocation;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// プラグインでない、ふつうのドットネットの型を表す型情報。
	/// 手順と設定項目は、リフレクションで読み込みます。
	/// </summary>
	public class PTypeManaged : PType
	{
		/// <summary>
		/// Holds one instance per Type and is accessed only under a lock on itself.
		/// </summary>
		private static readonly Dictionary<Type, PTypeManaged> instances = new Dictionary<Type, PTypeManaged>();

		protected readonly Type managedType;

		private List<IPEvent> eventList;

		private PFieldList fieldList;

		/// <summary>
		/// Filled only as a side effect of the Properties getter, which is why HasIndexer and
		/// TryGetIndexerInfo read Properties first.
		/// </summary>
		private List<PIndexerInfoManaged> indexers;

		protected PTypeManaged(Type managedType)
		{
			this.managedType = managedType;
			// The name is the short CLR name without a namespace, so same-named types from
			// different namespaces share a Name and only FullName tells them apart.
			this.name = managedType.Name;
		}

		#region 型情報の取得

		/// <summary>
		/// ドットネットの型に対応する型情報を返します。プラグインの種類は、その型情報を返します。
		/// </summary>
		public static PType GetInstance(Type type)
		{
			if (type == null)
				return null;

			// Only IProduireClass types consult PluginManager, and an unregistered one still falls
			// back to a managed wrapper.
			if (WKTypes.IProduireClass.IsAssignableFrom(type))
			{
				PType pType = PluginManager.GetProduireType(type);
				if (pType != null)
					return pType;
			}

			return GetInstanceManaged(type);
		}

		/// <summary>
		/// ドットネットの型をそのまま表す型情報を返します。型ごとに一つだけ作ります。
		/// </summary>
		public static PTypeManaged GetInstanceManaged(Type type)
		{
			if (type == null)
				return null;

			lock (instances)
			{
				PTypeManaged result;
				if (!instances.TryGetValue(type, out result))
				{
					result = new PTypeManaged(type);
					instances.Add(type, result);
				}
				return result;
			}
		}

		/// <summary>
		/// 型情報に対応するドットネットの型を返します。対応する型がないときは、nullを返します。
		/// </summary>
		public static Type GetCorrespondType(PType pType)
		{
			if (pType == null)
				return null;

			// Other kinds of type return null unless they implement ICorrespondType.
			if (pType is PTypeManaged)
				return pType.ManagedType;

			if (pType is ICorrespondType)
				return (pType as ICorrespondType).CorrespondType;

			return null;
		}

		/// <summary>
		/// 名前からアセンブリ内の型を探します。完全名で見つからないときは、型の名前で探します。
		/// </summary>
		public static Type GetType(Assembly assembly, string typeName, bool ignoreCase)
		{
			// Tries the full name first. Failing that, it returns the first public exported type
			// with a matching simple name, and null when the assembly cannot list its exported
			// types.
			Type result = assembly.GetType(typeName, false, ignoreCase);
			if (result != null)
				return result;

			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			Type[] types;
			try
			{
				types = assembly.GetExportedTypes();
			}
			catch (NotSupportedException)
			{
				return null;
			}

			foreach (Type type in types)
			{
				if (string.Equals(type.Name, typeName, comparison))
					return type;
			}
			return null;
		}

		/// <summary>
		/// 引数の型に合う公開コンストラクタを返します。
		/// </summary>
		public static ConstructorInfo GetConstructor(Type type, Type[] types)
		{
			// Tries an exact signature first. The loop then returns the first public constructor
			// with the same number of parameters where every given type is assignable, and a null
			// entry in types matches any parameter.
			ConstructorInfo ctor = type.GetConstructor(types);
			if (ctor != null)
				return ctor;

			// Falls back to a constructor whose parameters accept the given types.
			foreach (ConstructorInfo info in type.GetConstructors())
			{
				ParameterInfo[] parameters = info.GetParameters();
				if (parameters.Length != types.Length)
					continue;

				bool matched = true;
				for (int i = 0; i < parameters.Length; i++)
				{
					if (types[i] != null && !parameters[i].ParameterType.IsAssignableFrom(types[i]))
					{
						matched = false;
						break;
					}
				}

				if (matched)
					return info;
			}
			return null;
		}

		public static bool IsVoidType(Type type)
		{
			// A null type counts as void.
			return type == null || type == typeof(void);
		}

		/// <summary>
		/// ドットネットの引数と、渡す型とを照らし合わせます。accuracyは、完全に一致した引数の数です。
		/// </summary>
		public static MatchState MatchParameters(ParameterInfo[] parameters, PType[] types, out int accuracy)
		{
			// Counts arguments whose match is Perfect. Example: two parameters, one Perfect and
			// one only convertible, give Match with accuracy 1. A count mismatch gives Mismatch
			// with accuracy 0.
			accuracy = 0;
			if (parameters.Length != types.Length)
				return MatchState.Mismatch;

			bool perfect = true;
			for (int i = 0; i < parameters.Length; i++)
			{
				MatchLevels level = GetMatchLevelForType(parameters[i].ParameterType, types[i]);
				if (level == MatchLevels.Mismatched)
					return MatchState.Mismatch;

				if (level == MatchLevels.Perfect)
					accuracy++;
				else
					perfect = false;
			}

			return perfect ? MatchState.PerfectMatch : MatchState.Match;
		}

		#endregion

		#region メンバへの値の読み書き

		/// <summary>
		/// 名前で設定項目か変数の値を読みます。
		/// </summary>
		public bool TryGetMemberValue(IProduireValue receiver, string memberName, out IProduireValue value)
		{
			object target = GetManagedValue(receiver);
			// A receiver with no managed value searches only static members, and any other
			// receiver searches only instance members.
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);

			PropertyInfo property = managedType.GetProperty(memberName, flags);
			// Indexed and write-only properties are skipped, so the lookup falls through to a
			// field with that name.
			if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
			{
				value = PConverter.CreateFromObject(property.GetValue(target, null));
				return true;
			}

			FieldInfo field = managedType.GetField(memberName, flags);
			if (field != null)
			{
				value = PConverter.CreateFromObject(field.GetValue(target));
				return true;
			}

			// Returns false with a null value when neither a property nor a field matches.
			value = null;
			return false;
		}

		/// <summary>
		/// 名前で設定項目か変数へ値を書きます。
		/// </summary>
		public void SetMemberValue(IProduireValue receiver, string memberName, IProduireValue value)
		{
			object target = GetManagedValue(receiver);
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);

			PropertyInfo property = managedType.GetProperty(memberName, flags);
			// A read-only property falls through to the field lookup. If no writable member
			// exists, error 302 is thrown.
			if (property != null && property.CanWrite)
			{
				property.SetValue(target, PConverter.ConvertTo(value, property.PropertyType, true), null);
				return;
			}

			FieldInfo field = managedType.GetField(memberName, flags);
			// Readonly fields are not written.
			if (field != null && !field.IsInitOnly)
			{
				field.SetValue(target, PConverter.ConvertTo(value, field.FieldType, true));
				return;
			}

			throw new ProduireException(302, new object[] { Name, memberName });
		}

		#endregion

		#region PType メンバ

		public override IProduireValue CreateInstance(ICreator creator, bool asStatic, params IProduireValue[] parameters)
		{
			// asStatic returns a wrapper for static members instead of constructing an object.
			if (asStatic)
				return new PManagedStaticType(this);

			object[] args = null;
			if (parameters != null && parameters.Length != 0)
			{
				args = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					// Each argument is converted to Object, so the constructor is chosen from the
					// runtime types of the arguments.
					args[i] = PConverter.ConvertTo(parameters[i], WKTypes.Object);
				}
			}

			object instance;
			try
			{
				// Uses the creator when one is given. A missing matching constructor becomes
				// PTY-19, and an exception thrown inside the constructor is rethrown with its
				// inner exception.
				instance = creator == null ? Activator.CreateInstance(managedType, args) : creator.CreateInstance(managedType, args);
			}
			catch (MissingMethodException)
			{
				throw new ProduireException("PTY-19", Name + "の作成に必要な引数の数や型が合わないため、種類を作成できません。");
			}
			catch (TargetInvocationException ex)
			{
				throw new ProduireException("次の理由で" + Name + "種類を作成できません。", ex.InnerException);
			}

			return new PObjectManaged(this, instance);
		}

		public override bool IsStatic
		{
			// A static class is both abstract and sealed in metadata, which is what this test
			// checks.
			get { return managedType.IsAbstract && managedType.IsSealed; }
		}

		public override bool CanInstancing
		{
			get { return !managedType.IsAbstract && !managedType.IsInterface; }
		}

		public override bool IsChildCreatable
		{
			get { return !managedType.IsSealed; }
		}

		public override bool IsWarpperType
		{
			get { return false; }
		}

		public override bool IsAbstract
		{
			get { return managedType.IsAbstract || managedType.IsInterface; }
		}

		public override bool IsInterface
		{
			get { return managedType.IsInterface; }
		}

		public override bool IsStruct
		{
			get { return managedType.IsValueType; }
		}

		public override bool IsEnum
		{
			get { return managedType.IsEnum; }
		}

		public override 手順定義Collection Methods
		{
			get
			{
				if (methodList == null)
				{
					var list = new 手順定義Collection();
					// Accessors, operators and open generic methods are skipped. operatorList is
					// set to an empty list at the same time, so managed types expose no operators
					// here.
					foreach (MethodInfo info in managedType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
					{
						// Accessors and operators are reached through properties and operators.
						if (info.IsSpecialName || info.IsGenericMethodDefinition)
							continue;

						list.Add(new ドットネット手順定義(info, this));
					}
					operatorList = new 手順定義Collection();
					methodList = list;
				}
				return methodList;
			}
		}

		public override 設定項目Collection Properties
		{
			get
			{
				if (propList == null)
				{
					var list = new 設定項目Collection();
					indexers = new List<PIndexerInfoManaged>();
					// Indexed properties go to indexers and the rest go into the list by name. For
					// a duplicate name, the first property seen is kept.
					foreach (PropertyInfo info in managedType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
					{
						ParameterInfo[] parameters = info.GetIndexParameters();
						if (parameters.Length != 0)
						{
							indexers.Add(new PIndexerInfoManaged(info, info.Name, parameters, this));
						}
						else if (!list.ContainsKey(info.Name))
						{
							list.Add(info.Name, new PPropertyInfoManaged(info, this));
						}
					}
					propList = list;
				}
				return propList;
			}
		}

		public override List<IPEvent> Events
		{
			get
			{
				if (eventList == null)
					eventList = new List<IPEvent>();
				return eventList;
			}
		}

		internal override bool IsRuntimeBound()
		{
			return false;
		}

		public override IPNamespace Namespace
		{
			get { return null; }
		}

		public override Type ManagedType
		{
			get { return managedType; }
		}

		public override string FullName
		{
			get { return managedType.FullName; }
		}

		internal override void ListEvents(List<IPEvent> events)
		{
			events.AddRange(Events);
		}

		public override bool TryGetEvent(string eventName, out IPEvent eventInfo)
		{
			foreach (IPEvent item in Events)
			{
				if (item.Name == eventName)
				{
					eventInfo = item;
					return true;
				}
			}
			eventInfo = null;
			return false;
		}

		internal override bool BindEvent(IPObject target, IPEvent eventInfo, Delegate handler)
		{
			// Looks up the event by name on the managed type and returns false when there is none.
			// The handler is attached to the target's ManagedObject.
			EventInfo info = managedType.GetEvent(eventInfo.Name);
			if (info == null)
				return false;

			info.AddEventHandler(target.ManagedObject, handler);
			return true;
		}

		public override bool TryGetField(string fieldName, out IPField field)
		{
			// Searches Fields, which this class creates empty and never fills.
			foreach (IPField item in Fields)
			{
				if (item.Name == fieldName)
				{
					field = item;
					return true;
				}
			}
			field = null;
			return false;
		}

		/// <summary>
		/// 変数は、設定項目と同じく名前で読み書きするため、一覧は空です。
		/// </summary>
		public override IPFieldList Fields
		{
			get
			{
				if (fieldList == null)
					fieldList = new PFieldList();
				return fieldList;
			}
		}

		internal override IProduireValue EvaluateSentence(IProduireValue receiver, ProcedureCallResolver resolver)
		{
			IProduireValue result;
			// Returns null when the resolver cannot produce a result.
			resolver.TryProduceResult(false, out result);
			return result;
		}

		internal override IProduireValue InvokeMethod(IProduireValue receiver, 手順定義 method, IScope scope, params IProduireValue[] parameters)
		{
			MethodInfo info = (method as ドットネット手順定義).MethodInfo;
			ParameterInfo[] infos = info.GetParameters();
			object[] args = new object[infos.Length];
			// Copies only as many arguments as both lists allow. Example: a method with three
			// parameters called with two values gets null as its third argument.
			for (int i = 0; i < args.Length && parameters != null && i < parameters.Length; i++)
			{
				args[i] = PConverter.ConvertTo(parameters[i], infos[i].ParameterType, true);
			}

			// Static methods are invoked with a null target.
			object target = info.IsStatic ? null : GetManagedValue(receiver);
			object result;
			try
			{
				result = info.Invoke(target, args);
			}
			catch (TargetInvocationException ex)
			{
				// Unwraps the exception thrown by the invoked method.
				throw new ProduireException(ex.InnerException);
			}

			// A void method yields null rather than a wrapped value.
			if (IsVoidType(info.ReturnType))
				return null;

			return PConverter.CreateFromObject(result);
		}

		internal override IProduireValue ReadProperty(IProduireValue receiver, IPPropertyInfo propInfo, IScope scope)
		{
			// A scope that is not an IIreServiceContainer is passed on as null.
			return (propInfo as PPropertyInfoManaged).GetPropertyValue(GetManagedValue(receiver), scope as IIreServiceContainer);
		}

		internal override void WriteProperty(IProduireValue receiver, IPPropertyInfo propInfo, IProduireValue value, IScope scope)
		{
			(propInfo as PPropertyInfoManaged).SetPropertyValue(GetManagedValue(receiver), value);
		}

		public override IProduireValue GetFieldValue(IProduireValue receiver, IPField field)
		{
			IProduireValue result;
			// The found flag is ignored, so a missing member reads as null.
			TryGetMemberValue(receiver, field.Name, out result);
			return result;
		}

		public override void SetFieldValue(IProduireValue receiver, IPField field, IProduireValue value)
		{
			SetMemberValue(receiver, field.Name, value);
		}

		public override bool IsComplete
		{
			get { return true; }
		}

		public override bool HasIndexer
		{
			get
			{
				// Reading Properties fills indexers on first use.
				_ = Properties;
				return indexers.Count > 0;
			}
		}

		public override bool TryGetIndexerInfo(PType[] parameters, out IPIndexerInfo indexer)
		{
			_ = Properties;
			PIndexerInfoManaged behavior = null;
			// Starting at -1 lets even a zero-accuracy Match win. A PerfectMatch returns at once.
			// Otherwise, among partial matches, the first one with the highest accuracy wins,
			// because a tie does not replace it.
			int accuracy = -1;
			foreach (PIndexerInfoManaged item in indexers)
			{
				int i;
				MatchState match = MatchParameters(item.Parameters, parameters, out i);
				if (match == MatchState.PerfectMatch)
				{
					indexer = item;
					return true;
				}
				else if (match == MatchState.Match && i > accuracy)
				{
					accuracy = i;
					behavior = item;
				}
			}

			indexer = behavior;
			return behavior != null;
		}

		public override bool IsAssignable(PType pType)
		{
			if (pType == null)
				return false;

			// Plain managed assignability is tried first, and the base rules decide everything
			// else.
			if (pType.ManagedType != null && managedType.IsAssignableFrom(pType.ManagedType))
				return true;

			return base.IsAssignable(pType);
		}

		#endregion
	}
}
