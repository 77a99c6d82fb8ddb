/*
 * Acts as the host through which outside code reaches the script runtime: the constructor loads
 * the base and standard libraries into a reference collection and registers itself and helper
 * services. The instance then resolves type names, reads and writes members and indexers on script
 * or managed objects, creates host-aware instances, wires events and serves resources. Member
 * access first turns the target into a script value or type, then tries property, 辞書 key, field,
 * runtime-bound container and a single method, in that order. Global singletons are cached per
 * type and disposed or released by DisposeObjects. The variable-name and type-name classes hand
 * creation to the call site, then attach host, name, event handlers and initial member values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using App.Invocation;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix
{
	/// <summary>
	/// 外部コードからプロデュールに干渉するための機能をまとめたクラス
	/// </summary>
	public class QualetroCallSite : IreHost, ICreator, IIreServiceContainer, IScope, IQualetroResourceService, IIreHostService, ICreatorService, IPSecurityService, IPApplicationTitleService, IStaticPObjectService, IEngineStatusService
	{
		/// <summary>
		/// Converts between script values and managed values; it gets this instance as creator and
		/// the plugin namespaces in the constructor and is also registered as a service.
		/// </summary>
		PConverter converter;

		/// <summary>
		/// 参照型（オブジェクト）のコレクション
		/// </summary>
		ReferenceCollection references = new();

		/// <summary>
		/// プラグインを読み込むためのクラス
		/// </summary>
		PluginManager loader = new();

		/// <summary>
		/// Starts as the entry assembly's name; ProgramTitle can replace it.
		/// </summary>
		string programTitle;

		public int IreRevision;

		/// <summary>
		/// グローバルオブジェクトのコレクション
		/// </summary>
		Dictionary<PType, IProduireClass> globalObjects = new();

		/// <summary>
		/// Filled by RegisterResource and read by GetResourceFor, keyed by the same name the scope
		/// reports as GlobalName.
		/// </summary>
		Dictionary<string, ExecutableResource> globalResourses = new();

		/// <summary>
		/// Set by LoadAppResource; GetAppResource returns null until then.
		/// </summary>
		ExecutableResource resource;

		/// <summary>
		/// プロデュールのライブラリを読み込むクラス。
		/// </summary>
		public QualetroCallSite()
		{
			programTitle = Assembly.GetEntryAssembly().GetName().Name;

			// The base library is added before any standard library.
			references.Add(PluginManager.LoadBaseLibrary());

			var standardLibraries = PluginManager.GetStandards();
			foreach (IPNamespace n in standardLibraries)
			{
				// Plugin namespaces have their types loaded before they join the references; other
				// namespaces are added as they are.
				if (n is PNamespacePlugin pNamespacePlugin)
				{
					pNamespacePlugin.LoadTypes(false);
				}
				references.Add(n);
			}
			// This instance and three helper services go into the inherited service list first;
			// the engine environment and then the converter are added after them.
			services.Add(this);
			services.Add(new PluginCache());
			services.Add(new HostServiceAdapter());
			services.Add(new DynamicModuleHost());

			AddService(ScriptEngine.EngineEnvironment);

			converter = new PConverter();
			converter.SetCreator(this);
			converter.SetNamespace(PluginManager.Plugins);
			services.Add(converter);

		}


		/// <summary>
		/// プロデュールの型（クラス）等を、指定したパスから読み込みます。
		/// </summary>
		/// <param name="fullpath">パス。絶対パス、相対パスどちらでも指定できます。
		/// <para>パスにはファイル名のみ指定することもできます。</para>
		/// </param>
		public void Import(string fullpath)
		{
			// The loaded namespace joins the references that CreatePTypeName, AddGlobalObject and
			// GetStaticObject resolve against.
			references.Add(loader.Load(fullpath, true));
		}

		/// <summary>
		/// プロデュールに、現在の実行ファイルをプラグインとして読み込みます。
		/// </summary>
		public void ImportSelf()
		{
			// The calling assembly is the one whose code called ImportSelf, so the caller's own
			// types become available as a plugin.
			Assembly current = Assembly.GetCallingAssembly();
			references.Add(PluginManager.Load(current));
		}


		/// <summary>
		/// 名称（クラス名等）からプロデュールの型を取得します。
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public PTypeNameIL CreatePTypeName(string typeName, ConstructScopeIL constructScopeIL)
		{
			// The returned type name has no constructor arguments, so its CreateObject uses the
			// no-argument creation path.
			PType value = references.GetProduireType(typeName);
			return new PTypeNameILArgs(value, constructScopeIL);
		}

		/// <summary>
		/// プロパティ値を取得します。
		/// </summary>
		/// <param name="target"></param>
		/// <param name="memberName"></param>
		/// <returns></returns>
		public object GetValue(object target, string memberName)
		{
			// GetTargetType may replace target with its converted script value, so every later
			// check sees the converted object.
			PType targetType = GetTargetType(ref target);
			if (targetType.TryGetPropertyInfo(memberName, out IPPropertyInfo property))
			{
				// The first matching kind of member wins; null is returned when property, 辞書 key,
				// field, runtime-bound container and method lookup all fail.
				PPropertyInfoPlugin p = property as PPropertyInfoPlugin;
				if (target is IPObject ipObj)
				{
					return PType.GetPropertyValueManaged(ipObj, property, this);
				}

				// Non-plugin properties, and plugin properties declared on a wrapper type, are
				// read through a wrapping object; other plugin properties are read straight from
				// the class.
				if (p == null || p.DeclaringType.IsWarpperType)
				{
					IPObject po = PObjectPlugin.CreateFrom(this, target as IProduireClass);
					return PType.GetPropertyValueManaged(po, property, this);
				}
				else
				{
					return p.GetPropertyValue(target as IProduireClass);
				}
			}
			else if (target is 辞書 hash)
			{
				// The member name itself becomes the key, so GetValue(h, "x") on a 辞書 reads
				// h["x"].
				IProduireValue name = PConverter.CreateValue(memberName);
				return hash[name];
			}
			else if (targetType.TryGetField(memberName, out IPField field))
			{
				// Script values read fields through their type and plugin fields on classes are
				// read directly; any other combination falls through to the checks below.
				if (target is IProduireValue manVal)
				{
					return targetType.GetFieldValue(target as IProduireValue, field);
				}
				else if (field is PFieldPlugin)
				{
					return (field as PFieldPlugin).GetValue(target as IProduireClass);
				}
			}

			// Runtime-bound types can hold members the type model does not list, so the container
			// behind a plugin object, or the target itself, is asked by name.
			if (targetType.IsRuntimeBound())
			{
				IObjectContainer oc = null;
				if (target is PObjectPlugin)
				{
					oc = (target as PObjectPlugin).ManagedObject as IObjectContainer;
				}
				else if (target is IObjectContainer)
				{
					oc = target as IObjectContainer;
				}
				if (oc != null)
				{
					if (oc.TryGeyValue(memberName, out IProduireClass value))
					{
						return value;
					}
				}
			}

			//メソッド情報
			if (targetType.TryGetMethodInfo(memberName, out 手順定義[] methods) && methods.Length == 1)
			{
				// A method counts only when exactly one overload has the name; it is invoked with
				// no arguments and its result is returned, while several overloads give null.
				IProduireValue c = PConverter.CreateValue(target);
				return targetType.InvokeMethod(c, methods[0], this);
			}

			return null;
		}

		/// <summary>
		/// Follows GetValue's order for property, 辞書 key and field but has no runtime-bound or
		/// method step; when nothing matches the call does nothing.
		/// </summary>
		public void SetValue(object target, string memberName, object value)
		{
			PType targetType = GetTargetType(ref target);

			//プロパティ
			if (targetType.TryGetPropertyInfo(memberName, out IPPropertyInfo property))
			{
				SetPropertyInternal(target, property, value);
				return;
			}

			// The value is converted only after the property path, because SetPropertyInternal
			// does its own conversion.
			IProduireValue valueVal = value is IProduireValue ? value as IProduireValue : PConverter.CreateValue(value);

			if (target is 辞書 hash)
			{
				IProduireValue name = PConverter.CreateValue(memberName);
				hash[name] = valueVal;
				return;
			}

			//フィールド
			if (targetType.TryGetField(memberName, out IPField field))
			{
				// Script values take the script value as is; plugin fields on managed classes need
				// it converted to the field's declared CLR type.
				if (target is IProduireValue v)
				{
					targetType.SetFieldValue(v, field, valueVal);
					return;
				}
				else if (field is PField pf && target is IProduireClass pv)
				{
					pf.SetValue(pv, converter._ToManagedValue((valueVal), pf.Field.FieldType));
					return;
				}
			}




		}

		/// <summary>
		/// Script values report their own type and managed classes are mapped from their CLR type;
		/// anything else is converted first, and the ref parameter hands the converted value back
		/// to the caller.
		/// </summary>
		private static PType GetTargetType(ref object c)
		{
			PType targetType;
			if (c is IProduireValue mav)
			{
				targetType = mav.ProduireType;
			}
			else if (c is IProduireClass)
			{
				targetType = PluginManager.ConvertType(c.GetType());
			}
			else
			{
				c = PConverter.CreateValue(c);
				targetType = (c as IProduireValue).ProduireType;
			}

			return targetType;
		}

		/// <summary>
		/// Takes the same three paths as the property branch of GetValue: script objects, wrapped
		/// classes, and direct plugin properties.
		/// </summary>
		internal void SetPropertyInternal(object target, IPPropertyInfo property, object value)
		{
			PPropertyInfoPlugin p = property as PPropertyInfoPlugin;
			if (target is IPObject ipObj)
			{
				PType.SetPropertyValueManaged(ipObj, property, value, this);
				return;
			}
			else if (p == null || p.DeclaringType.IsWarpperType)
			{
				IPObject po = PObjectPlugin.CreateFrom(this, target as IProduireClass);
				PType.SetPropertyValueManaged(po, property, value, this);
				return;
			}

			IProduireValue valueVal;

			if (value is IProduireValue v)
			{
				valueVal = v;
			}
			else
			{
				valueVal = PConverter.CreateValue(value);
			}

			// A direct plugin setter needs a CLR value of the property's declared type, so a raw
			// value is made a script value and then converted to that type.
			value = converter._ToManagedValue(valueVal, p.PropertyInfo.PropertyType);
			p.SetPropertyValue(target as IProduireClass, value);
		}

		/// <summary>
		/// Unwraps a managed value, wraps the class in a plugin object of its own type, selects the
		/// object of type T from it and returns that object's managed instance; targets that are
		/// not classes give default.
		/// </summary>
		public T GetWarpper<T>(object target) where T : IProduireClass
		{
			if (target is IPManagedValue v1)
			{
				target = v1.ManagedObject;
			}
			if (target is IProduireClass pClass)
			{
				var c1 = PluginManager.GetProduireType(target.GetType()) as PTypePlugin;
				var c2 = PluginManager.GetProduireType(typeof(T)) as PTypePlugin;
				PObjectPluginEx.Create(this, c1, pClass).SelectPObject(c2, out IPObject po);
				return (T)po.ManagedObject;
			}

			return default(T);
		}



		public void SetMessageNotifier(IMessageNotifier notifier)
		{
			AddService(notifier);
		}

		/// <summary>
		/// Type.GetType with true throws when the name does not resolve, and the type needs a
		/// parameterless constructor for Activator.
		/// </summary>
		public void SetMessageNotifierName(string notifierName)
		{
			AddService((IMessageNotifier)Activator.CreateInstance(Type.GetType(notifierName, true)));
		}


		/// <summary>
		/// リモート デバッグを開始します。
		/// </summary>
		public void SetRemoteDebugger()
		{
			// Takes the value after the first "/_remote" argument, so "app /_remote abc" gives
			// "abc"; without such a pair no debugger service is added.
			string guidsource = null;

			//GUID取得
			var args = Environment.GetCommandLineArgs();
			for (int i = 0; i < args.Length; ++i)
			{
				if (args[i] == "/_remote" && i + 1 < args.Length)
				{
					guidsource = args[i + 1];
					break;
				}
			}

			if (guidsource != null)
			{
				AddService(new GeneratedDebuggerHelper(RemoteDebugger.GetRemoteDebugger(guidsource)));
			}
		}

		/// <summary>
		/// Tries array item, then an indexer matching the index's script type, then conversion to
		/// 配列; anything else throws.
		/// </summary>
		public static void SetIndexerValue(object target, object index1, object value, bool zeroBase)
		{
			if (!(target is IProduireClass))
				target = PConverter.CreateValue(target);

			// When conversion yields null, a new 配列 is used as the target.
			if (target == null)
			{
				target = new 配列();
			}

			IProduireValue valueVal;
			if (value is IProduireValue)
			{
				valueVal = value as IProduireValue;
			}
			else
			{
				valueVal = PConverter.CreateValue(value);
			}

			if (target is 配列形 array)
			{
				int i = PConverter.CastTo<int>(index1);
				// Indexes are passed on one higher for zero-based callers, so index 0 becomes item
				// 1.
				if (zeroBase) i++;
				array.SetPItem(i, valueVal);
				return;
			}

			IProduireValue index = PConverter.CreateValue(index1);

			IProduireValue[] args = [index];
			// The indexer is chosen by the script type of the single index argument.
			PType[] types = PType.GetProduireTypes(args);

			if (GetValueType(target).TryGetIndexerInfo(types, out IPIndexerInfo item))
			{
				PType.SetIndexedValue(PConverter.CreateValue(target), item, args, valueVal, true);
				return;
			}


			if (PConverter.CastTo<配列>(target) is 配列 array2)
			{
				int i = PConverter.CastTo<int>(index1);
				if (zeroBase) i++;
				array2[i] = valueVal;
				return;
			}

			throw new Exception("配列・辞書以外を指定することはできません。");


		}

		/// <summary>
		/// Uses the same lookup order as SetIndexerValue, including the index shift, but a null
		/// target gets no 配列 replacement.
		/// </summary>
		public static object GetIndexerValue(object target, object index1, bool zeroBase)
		{
			if (!(target is IProduireClass))
				target = PConverter.CreateValue(target);

			IProduireValue valueVal;

			if (target is 配列形 array)
			{
				int i = PConverter.CastTo<int>(index1);
				if (zeroBase) i++;
				valueVal = array.GetPItem(i);
			}
			else
			{
				IProduireValue index = PConverter.CreateValue(index1);

				IProduireValue[] args = [index];
				PType[] types = PType.GetProduireTypes(args);

				if (GetValueType(target).TryGetIndexerInfo(types, out IPIndexerInfo item))
				{
					valueVal = PType.GetIndexedValue(PConverter.CreateValue(target), item, args, true);
				}
				else if (PConverter.CastTo<配列>(target) is 配列 array2)
				{
					int i = PConverter.CastTo<int>(index1);
					if (zeroBase) i++;
					valueVal = array2[i];
				}
				else
				{
					throw new Exception("配列・辞書以外を指定することはできません。");
				}
			}
			// A result wrapping a managed object is unwrapped so callers get the CLR object.
			if (valueVal is IPManagedValue value)
			{
				return value.ManagedObject;
			}
			return valueVal;
		}


		// 簡易なオブジェクトの生成 ------------------ 

		/// <summary>
		/// 実行時に、<see cref="PObject"/>型のオブジェクトを生成します。
		/// </summary>
		/// <param name="managedObject"></param>
		/// <returns></returns>
		public IPObject CreatePObject(object managedObject)
		{
			return PObjectPluginEx.Create(this, managedObject as IProduireClass);
		}

		/// <summary>
		/// 実行時に、<see cref="PObject"/>型のオブジェクトを、Typeと引数を渡して生成します。
		/// </summary>
		/// <param name="type"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public PObjectPlugin CreatePObject(Type type, object[] args)
		{
			// Going through CreateInstance means the host is attached before the object is
			// wrapped.
			return PObjectPluginEx.Create(this, CreateInstance(type, args) as IProduireClass);
		}


		/// <summary>
		/// グローバルオブジェクトを設定します。
		/// </summary>
		/// <param name="value"></param>
		public void AddGlobalObject(IProduireClass value)
		{
			// Dictionary.Add throws if an object of the same script type is already registered;
			// afterwards GetOrCreateSingleton returns this object instead of creating one.
			globalObjects.Add(references.GetProduireType(value.GetType()), value);
		}



		/// <summary>
		/// 指定したイベントに、ハンドラーを追加します。
		/// </summary>
		/// <param name="managedObject">マネージドオブジェクト。</param>
		/// <param name="eventName">イベントの名前。</param>
		/// <param name="handler">ハンドラ。</param>
		public void SetEvent(object managedObject, string eventName, Delegate handler)
		{
			IPObject po;
			if (managedObject is IPObject ipObj)
			{
				po = ipObj;
			}
			else
			{
				po = PObjectPluginEx.Create(this, managedObject as IProduireClass);
			}

			// Unknown event names are ignored; the bridge adapts the caller's delegate to the
			// event's handler type before binding.
			if (po.ProduireType.TryGetEvent(eventName, out IPEvent evt))
			{
				var dai = new EventBridge(evt.EventHandlerType, po, handler);
				Delegate del = dai.CreateHandler();
				po.ProduireType.BindEvent(po, evt, del);
			}
		}

		/// <summary>
		/// クラスのメンバを取得する汎用メソッド
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T GetStaticObject<T>() where T : IProduireClass
		{
			// Returns the per-type singleton, creating it on the first request.
			return (T)GetOrCreateSingleton(references.GetProduireType(typeof(T)));
		}

		/// <summary>
		/// A new instance is unwrapped to its managed object, given this host if it accepts one,
		/// and cached, so later calls for the same type return the same object.
		/// </summary>
		internal object GetOrCreateSingleton(PType pType)
		{
			//クラス変数
			if (!globalObjects.TryGetValue(pType, out IProduireClass value))
			{
				value = PType.GetManagedValue(pType.CreateInstance(this, true)) as IProduireClass;
				if (value is ISetHost sh)
				{
					sh.SetHost(this);
				}
				globalObjects[pType] = value;
			}
			return value;
		}

		/// <summary>
		/// Unlike GetTargetType, this never converts or replaces the target.
		/// </summary>
		private static PType GetValueType(object target)
		{
			if (target is IProduireValue)
			{
				return (target as IProduireValue).ProduireType;
			}

			return PluginManager.ConvertType(target.GetType());
		}

		/// <summary>
		/// 名前空間動詞などを指定して使用可能にします。
		/// </summary>
		/// <param name="type"></param>
		public void Refer(Type type)
		{
			PType pType = PluginManager.GetProduireType(type);
			references.AddVerbs(pType);
		}
		/// <summary>
		/// Watcher services are closed first, then cached globals are disposed or released, and the
		/// plugin cache is closed last.
		/// </summary>
		public void DisposeObjects()
		{
			//開始したデバッグを終了させる
			foreach (var isv in services)
			{
				if (isv is IQualetroHostWatcherService rhws)
				{
					rhws.Close();
				}
			}

			var appEnv = GetSerivce<IAppEnvironment>();
			var sd = GetSerivce<PluginCache>();
			foreach (IProduireClass item in globalObjects.Values)
			{
				if (item != null)
				{
					// Disposable managed objects go through the app environment, other plugin
					// objects are released to the cache, and globals that are not plugin objects
					// are left alone.
					if (item is PObjectPlugin po)
					{
						if (po.ManagedObject is IDisposable m1)
						{
							appEnv.DisposeObject(m1);
						}
						else
						{
							sd.Release(po);
						}
					}
				}
			}
			sd.Close();
		}

		/// <summary>
		/// Parameter types for the dynamic constructor method built in CreateInstance.
		/// </summary>
		private readonly static Type[] paramTypes = [WKTypes.Object, WKTypes.ArrayObject];

		// ユーザが実装したクラスを作る
		public object CreateInstance(Type type, object[] args)
		{
			object ret;
			try
			{
				// With arguments, Activator picks a matching constructor; without them a dynamic
				// method that emits newobj on the parameterless constructor is built in the type's
				// module and invoked.
				if (args != null)
				{
					ret = Activator.CreateInstance(type, args);
				}
				else
				{
					var dm = new DynamicMethod("New" + type.Name, WKTypes.Object, paramTypes, type.Module);
					var ilGen = dm.GetILGenerator();
					var paramLessCtor = type.GetConstructor(Type.EmptyTypes);
					ilGen.Emit(OpCodes.Newobj, paramLessCtor);
					ilGen.Emit(OpCodes.Ret);

					ret = (dm.CreateDelegate(typeof(CtorDelegate<object[]>)) as CtorDelegate<object[]>)(args);
				}

				// Instances that accept a host receive this call site.
				if (ret is ISetHost sh)
				{
					sh.SetHost(this);
				}
			}
			catch (TargetInvocationException tie)
			{
				// Constructor failures reached through reflection are rethrown as the inner
				// exception so callers see the constructor's own error.
				if (tie.InnerException != null)
				{
					throw tie.InnerException;
				}
				throw;
			}


			return ret;
		}
		// ユーザが実装したクラスを作る
		internal T CreateInstanceOf<T>() where T : IProduireClass
		{
			// Needs a parameterless constructor, as Activator.CreateInstance<T> does.
			T result = Activator.CreateInstance<T>();
			if (result is ISetHost sh)
			{
				sh.SetHost(this);
			}
			return result;

		}

		public T CreateObject<T>(PVariableName 名前) where T : IProduireClass
		{
			// Without a name the object is only created; with one, the name creates it, stores it
			// and lets the scope react.
			if (名前 == null)
				return CreateInstanceOf<T>();
			else
				return 名前.CreateObject<T>();
		}




		/// <summary>
		/// 実行時まで型の決まらない二つの値に演算子を適用します。比較の演算子は真偽を、それ以外は左の値の種類の演算子手順の結果を返します。
		/// </summary>
		public object SelectToValue(OperatorTypes op, object left, object right)
		{
			IProduireValue lv = PConverter.CreateValue(left);
			IProduireValue rv = PConverter.CreateValue(right);
			if (op >= OperatorTypes.Equal && op <= OperatorTypes.SmallEqual)
				return PConverter.Compare(lv, rv, op);
			// Equal through SmallEqual are compared and give a bool; other operators look up a
			// method on the left value's type for the right value's type and invoke it with both
			// values.
			手順定義 di;
			if (lv.ProduireType.TryGetOperator(op, rv.ProduireType, out di))
				return lv.ProduireType.InvokeMethod(null, di, this, new IProduireValue[] { lv, rv });
			// 演算子の手順がなければ無を返します。
			return null;
		}

		/// <summary>
		/// Values are converted and compared with Equal when either side is a script value or a
		/// value type; two strings meet neither test, so plain Equals decides.
		/// </summary>
		public static bool Compare(object a, object b)
		{
			bool ret;
			if (a is IProduireValue && b is IProduireValue)
			{
				ret = PConverter.Compare(a as IProduireValue, b as IProduireValue, OperatorTypes.Equal);
			}
			else if (a is ValueType || b is ValueType)
			{
				ret = PConverter.Compare(PConverter.CreateValue(a), PConverter.CreateValue(b), OperatorTypes.Equal);
			}
			else if (a is IProduireValue || b is IProduireValue)
			{
				ret = PConverter.Compare(PConverter.CreateValue(a), PConverter.CreateValue(b), OperatorTypes.Equal);
			}
			else
			{
				return Equals(a, b);
			}
			return ret;
		}

		/// <summary>
		/// アプリケーション独自のリソースを読み込みます。
		/// </summary>
		/// <param name="resourcePath"></param>
		public void LoadAppResource(string resourcePath)
		{
			// Unlike the path constructor of ExecutableResource, the base name is used without the
			// ".Items" suffix.
			Assembly asm = Assembly.GetEntryAssembly();
			ResourceManager rm = new(resourcePath, asm);
			if (rm != null)
			{
				resource = new(rm);
			}
		}

		/// <summary>
		/// The path constructor looks up the name plus ".Items"; registering a name again replaces
		/// the earlier entry.
		/// </summary>
		internal void RegisterResource(string 名前)
		{
			var resource = new ExecutableResource(名前);
			globalResourses[名前] = resource;
		}
		#region Interface implementation



		public IQualetroResource GetResourceFor(IScope scope)
		{
			// The scope is looked up by GlobalName, and the dictionary indexer throws
			// KeyNotFoundException for a name never registered.
			var cs = scope as ConstructScopeIL;
			return globalResourses[cs.GlobalName];
		}

		public IQualetroResource GetAppResource()
		{
			return resource;
		}

		public void SetUnhandledException()
		{
			// Each call adds another handler to the domain event.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		// すべてのスレッドからの未処理の例外を受け取る
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// The error text comes from RuntimeHelper and is shown through the registered message
			// notifier.
			string message = RuntimeHelper.GetExceptionMessage((Exception)e.ExceptionObject);
			IMessageNotifier mn = GetSerivce<IMessageNotifier>();
			mn.ShowError(message);
		}

		#endregion

		/// <summary>
		/// Delegate type the dynamic constructor method is bound to in CreateInstance.
		/// </summary>
		internal delegate object CtorDelegate<T0>(T0 p0);

		#region IreHost

		public ReferenceCollection References
		{
			get
			{
				return references;
			}
		}

		public IreHost Host
		{
			get
			{
				return this;
			}
		}
		#endregion

		public string ProgramTitle
		{
			get
			{
				return programTitle;
			}
			set
			{
				programTitle = value;
			}
		}

		public bool IsStoped
		{
			get { return false; }
		}

		public void Demand(RequireActions action)
		{
		}

		public void Demand(string path, FileAccess access)
		{
		}
	}

	/// <summary>
	/// Keeps the construct scope so that creating an object can reach the call site and notify the
	/// scope.
	/// </summary>
	public abstract class PVariableNameIL : PVariableName
	{

		protected ConstructScopeIL scope;

		public PVariableNameIL(ConstructScopeIL scope, string variableName) : base(variableName)
		{
			this.scope = scope;
		}
	}

	public class PVariableNameIL<Tv> : PVariableNameIL
	{
		Tv value;
		public PVariableNameIL(ConstructScopeIL scope, string variableName, Tv value) : base(scope, variableName)
		{
			// When given another variable name, that name's current value is stored instead of the
			// name object.
			if (value is PVariableName pVariableName)
			{
				value = pVariableName.GetValue<Tv>();
			}
			this.value = value;
		}

		public override T GetValue<T>()
		{
			if (value == null)
				return default(T);

			// Primitives go through CastTo even when assignable, so a stored int read as long is
			// converted rather than unboxed.
			if (!typeof(T).IsPrimitive && typeof(T).IsAssignableFrom(value.GetType()))
			{
				return (T)(object)value;
			}
			else
				return (T)PConverter.CastTo(value, typeof(T));
		}

		/// <summary>
		/// Values of type Tv are stored as they are; others are converted to Tv first.
		/// </summary>
		public override void SetValue<T>(T value)
		{
			if (value is Tv item)
			{
				this.value = item;
			}
			else
			{
				this.value = (Tv)PConverter.CastTo(value, typeof(Tv));
			}
		}

		/// <summary>
		/// Creates a host-aware instance, stores it in this variable, then lets the scope react to
		/// the new object.
		/// </summary>
		public override T CreateObject<T>()
		{
			T newObject = scope.CallSite.CreateInstanceOf<T>();
			SetValue<object>(newObject);
			scope.AfterCreateObject(this, newObject);
			return newObject;
		}
		public Tv Value { get { return value; } }

	}
	/// <summary>
	/// プロデュールの型名を扱うクラス
	/// </summary>
	public abstract class PTypeNameIL : PTypeName
	{
		protected readonly PType pType;
		protected ConstructScopeIL scope;

		protected PTypeNameIL(PType pType, ConstructScopeIL scope)
		{
			this.pType = pType;
			this.scope = scope;
		}

		/// <summary>
		/// For objects wrapping a managed object: attach the scope's host, and when a name is
		/// given, record it with the engine, register handlers for script objects and store the
		/// object in the variable.
		/// </summary>
		protected T InitObject<T>(PVariableName 名前, IProduireValue creation)
		{
			if (creation is IPManagedValue pManaged)
			{
				object obj = pManaged.ManagedObject;
				if (obj is ISetHost sh)
				{
					sh.SetHost(scope.Host);
				}

				if (名前 != null)
				{
					ScriptEngine.EngineEnvironment.SetName(obj, 名前);
					if (creation is IPObject pObject)
					{
						if (scope != null)
						{
							scope.RegisterEventHandlers(pObject, (string)名前);
						}
					}
					名前.SetValue(obj);
				}
			}

			// The result is returned as T directly, through its managed object, or by conversion,
			// in that order.
			if (creation is T)
			{
				return (T)creation;
			}
			else if (creation is IPManagedValue m)
			{
				if (m.ManagedObject is T)
				{
					return (T)m.ManagedObject;
				}
			}

			return PConverter.ConvertTo<T>(creation);
		}

		public override string Name
		{
			get
			{
				return pType.Name;
			}
		}
	}
	/// <summary>
	/// プロデュールの型名を扱うクラス
	/// </summary>
	public sealed class PTypeNameILArgs : PTypeNameIL
	{
		private readonly object[] args;

		internal PTypeNameILArgs(PType pType, ConstructScopeIL scope) : base(pType, scope)
		{
		}

		internal PTypeNameILArgs(PType pType, ConstructScopeIL scope, object[] args) : this(pType, scope)
		{
			this.args = args;
		}

		public override T CreateObject<T>(PVariableName 名前)
		{
			IProduireValue creation;
			if (args == null)
			{
				creation = pType.CreateInstance(scope.CallSite, false);
			}
			else
			{
				// Each managed argument becomes a script value before the matching constructor is
				// chosen.
				IProduireValue[] args2 = new IProduireValue[args.Length];

				for (int i = 0; i < args.Length; i++)
				{
					args2[i] = PConverter._CreateFromObj(args[i]);
				}
				//コンストラクタ
				creation = pType.CreateInstance(scope.CallSite, false, args2);
			}

			return InitObject<T>(名前, creation);
		}

		public override string Name
		{
			get
			{
				return pType.Name;
			}
		}
	}
	/// <summary>
	/// プロデュールの型名を扱うクラス
	/// </summary>
	public sealed class PTypeNameILProps : PTypeNameIL
	{
		private readonly string[] props;

		private readonly object[] values;

		internal PTypeNameILProps(PType pType, ConstructScopeIL scope, string[] props, object[] values) : base(pType, scope)
		{
			this.props = props;
			this.values = values;
		}

		/// <summary>
		/// Members are set after InitObject, so name, host and event handlers are in place before
		/// any setter runs.
		/// </summary>
		public override T CreateObject<T>(PVariableName 名前)
		{
			//コンストラクタ
			IProduireValue pObject = pType.CreateInstance(scope.CallSite, false);

			T ret = InitObject<T>(名前, pObject);

			// props and values are paired by index; names that are not attribute members of the
			// type are skipped.
			if (props != null && values != null)
			{
				var type = pObject.ProduireType;
				for (int i = 0; i < props.Length; ++i)
				{
					if (type.TryGetAttributeMember(props[i], out IPMemberInfo member))
					{
						if (member is IPPropertyInfo property)
						{
							// Properties go through the call site and get the same conversion as
							// SetValue; fields take a plain script value.
							scope.CallSite.SetPropertyInternal(pObject, property, values[i]);
						}
						else if (member is IPField field)
						{
							IProduireValue valueVal = PConverter.CreateValue(values[i]);
							type.SetFieldValue(pObject, field, valueVal);
						}
					}
				}
			}

			return ret;
		}


		public override string Name
		{
			get
			{
				return pType.Name;
			}
		}

	}


}
