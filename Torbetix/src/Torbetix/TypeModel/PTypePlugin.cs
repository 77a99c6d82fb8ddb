/*
 * Wraps a managed plugin type as a script-visible type, exposing its methods, properties,
 * indexers, events and fields through reflection. The constructor records flags and registers
 * corresponding and convertible managed types with PluginManager. GetTypeConverter sets the name,
 * load mode, visibility, inheritance and implemented types. The member lists are built lazily on
 * first access and read loadMode, so they should be built after GetTypeConverter has run. Calls,
 * property access and event binding go to the wrapped managed object. If this type does not
 * declare the member, child plugin objects and then the inherited type are tried.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using App.Invocation;
using Torbetix.Ast;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// プラグイン型情報を表現します。
	/// </summary>
	/// <remarks>
	/// プラグイン開発者は、独自に定義した種類をイレついプログラミング環境に
	/// 簡単に読み込ませることが可能です。
	/// PTypePluginが表現する型情報は、プラグインにおいて定義された種類に由来しています。
	/// 例えば、.NETなどのプラットフォームでプラグイン開発する場合は、
	/// PTypePluginは、プラグインで開発されたクラスや構造体の型情報を表現することになります。
	/// </remarks>
	[種類("プラグイン型情報", ClassLoadMode.Explicit, DocUrl = "/core/reflection/plugintypeinfo.htm")]
	public class PTypePlugin : PType, ICorrespondType
	{

		/// <summary>
		/// Methods with these names are skipped by LoadMethods even when they are public and carry
		/// naming attributes.
		/// </summary>
		private static readonly string[] excludedMethodNames = new[] { "Compare", "SetHost", "SetBaseObject", "Dispose", "ToString", "ToManagedValue", "GetEnumerator" };
		private readonly PNamespacePlugin parentNamespace;
		protected Type managedType;

		protected Type correspondType;


		/// <summary>
		/// Managed types taken from each 変換型Attribute on the type; stays null when the constructor
		/// runs with onIsPluginInit set or the attribute is absent.
		/// </summary>
		private readonly Type[] castableTypes;
		private readonly Type typeConverterType;
		/// <summary>
		/// Set to 数値 or Struct from the managed type, then overwritten when a 対応型Attribute maps to
		/// a well-known primitive; read by IsNumberType and PrimitiveType.
		/// </summary>
		private readonly PPrimitiveType primitiveType;

		/// <summary>
		/// このプラグイン型情報が用います型読込モードを表します。
		/// </summary>
		private ClassLoadMode loadMode;

		/// <summary>
		/// このプラグイン型情報の表示制限を表します。
		/// </summary>
		private VisibilityTarget hiddenTarget;

		/// <summary>
		/// このプラグイン型情報が、既に初期化されているかどうかを表します。
		/// </summary>
		private bool isInitialized = false;

		private readonly string managedTypeName;
		private readonly bool isStaticClass;
		private readonly bool isAbstractType;
		/// <summary>
		/// Set by LoadProperties when a multi-parameter or non-measure-word indexer is registered,
		/// so HasIndexer is reliable only after Properties has been built.
		/// </summary>
		private bool hasIndexer;
		private readonly bool isTypeInfoPlugin;


		private string yomigana;

		private readonly bool asUIThread;
		/// <summary>
		/// Read by CreateInstance to demand a security action when a creator is supplied; stays at
		/// its default unless 要求動作Attribute is found.
		/// </summary>
		private RequireActions requireAction;


		/// <summary>
		/// Maps each measure word to its ordinal indexer, using NamingComparer.Default for key
		/// comparison; filled only by LoadProperties.
		/// </summary>
		private Dictionary<string, POrdinalIndexerInfoPlugin> ordinalIndexers;
		private List<IPEvent> eventList;

		private PFieldList fieldList;


		/// <summary>
		/// When onIsPluginInit is true, the 対応型 and 変換型 registrations are skipped, leaving
		/// correspondType and castableTypes null.
		/// </summary>
		internal PTypePlugin(Type managedType, PNamespacePlugin parent, bool onIsPluginInit)
		{
			this.managedType = managedType;
			this.managedTypeName = managedType.FullName;
			this.parentNamespace = parent;
			this.isInitialized = false;

			// Interfaces count as abstract here, which blocks CreateInstance and stops
			// IProduireStaticClass types from being treated as static.
			this.isAbstractType = (managedType.IsAbstract || managedType.IsInterface);
			this.isStaticClass = typeof(IProduireStaticClass).IsAssignableFrom(managedType) && !isAbstractType;
			// Members run on the UI thread when the engine treats the type as a control or when
			// メインスレッドAttribute is found on it or its bases; ReadProperty and WriteProperty marshal
			// accordingly.
			this.asUIThread = ScriptEngine.EngineEnvironment.IsControl(managedType);
			this.asUIThread |= managedType.IsDefined(typeof(メインスレッドAttribute), true);
			// True when the wrapped type itself derives from PTypePlugin, which lets
			// EvaluateSentence call its static methods with a null receiver.
			this.isTypeInfoPlugin = typeof(PTypePlugin).IsAssignableFrom(managedType);

			if (managedType == WKTypes.数値)
			{
				this.primitiveType = PPrimitiveType.数値;
			}
			else if (managedType.IsValueType)
			{
				this.primitiveType = PPrimitiveType.Struct;
			}

			if (!onIsPluginInit)
			{
				//対応型
				if (managedType.IsDefined(typeof(対応型Attribute), false))
				{
					対応型Attribute va = FindAttribute<対応型Attribute>(managedType);
					correspondType = va.ManagedType;

					// Registering first means lookups of the corresponding managed type resolve to
					// this wrapper; driver types are also registered as the driver for that
					// managed type.
					PluginManager.RegisterConvertedType(correspondType, this);
					if (typeof(IPDriverType).IsAssignableFrom(managedType))
					{
						PluginManager.Plugins.RegisterDriverType(correspondType, (PType)this);
					}

					// Overrides the earlier 数値/Struct choice; for example a wrapper corresponding
					// to WKTypes.Int becomes 整数 and counts as a number type. Unlisted
					// corresponding types keep the earlier value.
					if (correspondType == WKTypes.Int) primitiveType = PPrimitiveType.整数;
					else if (correspondType == WKTypes.Float) primitiveType = PPrimitiveType.浮動小数;
					else if (correspondType == WKTypes.Long) primitiveType = PPrimitiveType.長整数;
					else if (correspondType == WKTypes.Double) primitiveType = PPrimitiveType.倍浮動小数;
					else if (correspondType == WKTypes.Decimal) primitiveType = PPrimitiveType.固定小数;
					else if (correspondType == WKTypes.Short) primitiveType = PPrimitiveType.短整数;
					else if (correspondType == WKTypes.Boolean) primitiveType = PPrimitiveType.真偽値;
					else if (correspondType == WKTypes.String) primitiveType = PPrimitiveType.文字列;
				}

				//変換型
				if (managedType.IsDefined(typeof(変換型Attribute), false))
				{
					// Each attribute instance contributes one castable type, in the order
					// reflection returns them, and each is also registered as converting to this
					// wrapper.
					var array = managedType.GetCustomAttributes(typeof(変換型Attribute), false) as 変換型Attribute[];
					this.castableTypes = new Type[array.Length];
					for (int i = 0; i < castableTypes.Length; i++)
					{
						this.castableTypes[i] = array[i].ManagedType;
					}

					foreach (変換型Attribute vb in array)
					{
						PluginManager.RegisterConvertedType(vb.ManagedType, this);
					}
				}
			}

			//TypeConverter
			if (managedType.IsDefined(typeof(変換器Attribute), false))
			{
				変換器Attribute vc = FindAttribute<変換器Attribute>(managedType);
				this.typeConverterType = vc.ManagedType;
			}
		}



		/// <summary>
		/// 管理型を返します。
		/// </summary>
		[設定項目()]
		public Type 管理型
		{
			get { return ManagedType; }
		}


		/// <summary>
		/// Completes initialization once; the isInitialized guard turns later calls into no-ops.
		/// loadMode set here is read by LoadMethods, LoadProperties and Events.
		/// </summary>
		internal void GetTypeConverter()
		{
			if (isInitialized)
			{
				return;
			}
			List<PType> list = new List<PType>();

			if (!managedType.IsInterface)
			{
				// Only a base type assignable to IProduireClass becomes inheritType, which the
				// field, event, indexer and converter lookups fall back to.
				if (WKTypes.IProduireClass.IsAssignableFrom(managedType.BaseType))
				{
					this.inheritType = PluginManager.GetProduireType(managedType.BaseType);
				}

				PType pluginType;
				// When PluginManager.Plugins.A yields a type for the base type, it goes into
				// implements, which TryGetEvent and ListEvents search.
				if (PluginManager.Plugins.A(managedType.BaseType, out pluginType))
				{
					list.Add(pluginType);
				}
			}

			// A 種類Attribute declared on the type itself supplies load mode, display name and
			// reading; one found only on a base type supplies just the load mode.
			var kindAttr = FindAttributeInherited<種類Attribute>(managedType, false);
			if (kindAttr != null)
			{
				loadMode = kindAttr.LoadMode;

				if (kindAttr.Name != null) name = kindAttr.Name;
				yomigana = kindAttr.よみ;
			}
			else
			{
				kindAttr = FindAttributeInherited<種類Attribute>(managedType, true);
				if (kindAttr != null)
				{
					loadMode = kindAttr.LoadMode;
				}
				else if (typeof(ICodeElement).IsAssignableFrom(managedType) || typeof(IComplement).IsAssignableFrom(managedType))
				{
					loadMode = ClassLoadMode.Explicit;
					hiddenTarget = VisibilityTarget.All;
				}
			}

			if (kindAttr != null)
			{
				Type t = kindAttr.ExtraTypeInfo;
				if (t != null)
				{
					list.Add(PluginManager.GetProduireType(t));
				}
			}

			if (list.Count != 0)
			{
				this.implements = list.ToArray();
			}

			// A 非表示Attribute on the type replaces whatever hiddenTarget the branch above chose.
			if (managedType.IsDefined(typeof(非表示Attribute), false))
			{
				var na = FindAttribute<非表示Attribute>(managedType);
				if (na != null)
				{
					hiddenTarget = na.HiddenTarget;
				}
			}

			var hoa = FindAttribute<要求動作Attribute>(managedType);
			if (hoa != null)
			{
				this.requireAction = hoa.Action;
			}


			// Falls back to the managed type's simple name, for example "Foo" for a type Foo, when
			// no attribute supplied a name.
			if (this.name == null)
			{
				this.name = managedType.Name;
			}
			isInitialized = true;
		}

		/// <summary>
		/// Arguments are converted to managed objects, and an empty or null parameter array passes
		/// null so the parameterless constructor is chosen. A result that is not already an
		/// IProduireValue is wrapped by PObjectPluginEx.Create.
		/// </summary>
		public override IProduireValue CreateInstance(ICreator creator, bool asStatic, params IProduireValue[] parameters)
		{
			if (!isInitialized)
			{
				GetTypeConverter();
			}

			if (isAbstractType)
			{
				throw new ProduireException("PTY-17", "『" + Name + "』は、抽象種類のため作成できません。");
			}

			object[] array;
			if (parameters != null && parameters.Length != 0)
			{
				array = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					array[i] = PConverter.ConvertTo(parameters[i], WKTypes.Object);
				}
			}
			else
			{
				array = null;
			}

			IProduireClass instance;
			if (creator == null)
			{
				try
				{
					instance = Activator.CreateInstance(managedType, array) as IProduireClass;
				}
				catch (MissingMethodException)
				{
					throw new ProduireException("PTY-19", Name + "の作成に必要な引数の数や型が合わないため、種類を作成できません。");
				}
			}
			else
			{
				// The security demand is made only on the creator path; the creator == null path
				// constructs through Activator without it.
				if (requireAction != RequireActions.None)
				{
					((IIreServiceContainer)creator).GetSerivce<IPSecurityService>().Demand(requireAction);
				}

				try
				{
					instance = creator.CreateInstance(managedType, array) as IProduireClass;
				}
				catch (MissingMethodException ex)
				{
					throw new ProduireException(Name + "の作成に必要な引数の数や型が合わないため、種類を作成できません。", ex);
				}
				catch (TargetInvocationException ex2)
				{
					// Reports the exception thrown inside the constructor rather than the
					// reflection wrapper around it.
					throw new ProduireException("次の理由で" + Name + "種類を作成できません。", ex2.InnerException);
				}
			}

			IProduireValue result;
			if (instance is IProduireValue)
			{
				result = (instance as IProduireValue);
			}
			else
			{
				result = PObjectPluginEx.Create(creator, this, instance);
			}
			return result;

		}

		public override bool IsAssignable(PType pType)
		{
			if (pType == null)
			{
				return false;
			}
			// A wrapper for IProduireClass itself accepts any non-null type.
			if (this.managedType == WKTypes.IProduireClass)
			{
				return true;
			}
			return base.IsAssignable(pType);
		}

		public override bool IsVisible(VisibilityTarget target)
		{
			return (this.hiddenTarget & target) <= VisibilityTarget.None;
		}

		/// <summary>
		/// Looks up the event on the managed type by name first, then asks each implemented type in
		/// order and returns the first hit.
		/// </summary>
		public override bool TryGetEvent(string eventName, out IPEvent eventInfo)
		{
			EventInfo eventInfo2 = this.managedType.GetEvent(eventName);
			if (eventInfo2 != null)
			{
				eventInfo = new PEventInfoPlugin(eventInfo2, this);
				return true;
			}
			if (implements != null)
			{
				foreach (PType ptype in this.implements)
				{
					if (ptype != null)
					{
						if (ptype.TryGetEvent(eventName, out eventInfo))
						{
							return true;
						}
					}
				}
			}
			eventInfo = null;
			return false;
		}

		/// <summary>
		/// Appends this type's events, then the inherited type's, then each implemented type's, so
		/// a list can hold events from the whole chain.
		/// </summary>
		internal override void ListEvents(List<IPEvent> pl)
		{
			foreach (PEventInfoPlugin peventInfoPlugin in Events)
			{
				pl.Add(peventInfoPlugin);
			}
			if (inheritType != null)
			{
				inheritType.ListEvents(pl);
			}
			if (implements != null)
			{
				foreach (PType ptype in this.implements)
				{
					ptype.ListEvents(pl);
				}
			}
		}

		/// <summary>
		/// Searches this type's public instance fields by exact name, then the inherited chain;
		/// implemented types are not searched.
		/// </summary>
		public override bool TryGetField(string fieldName, out IPField field)
		{
			foreach (IPField field2 in Fields)
			{
				if (field2.Name == fieldName)
				{
					field = field2;
					return true;
				}
			}
			if (inheritType != null)
			{
				if (inheritType.TryGetField(fieldName, out field))
				{
					return true;
				}
			}
			field = null;
			return false;
		}

		public override string GetDescription()
		{
			var attribute = FindAttribute<説明Attribute>(managedType);
			if (attribute == null)
			{
				return null;
			}
			return attribute.Description;
		}

		/// <summary>
		/// ordinalIndexers is filled by LoadProperties, so measure words are recognized here only
		/// once Properties has been built.
		/// </summary>
		internal override bool IsMemberNameInBase(string s)
		{
			if (ordinalIndexers != null && ordinalIndexers.ContainsKey(s))
			{
				return true;
			}
			return inheritType != null && inheritType.IsMemberNameInBase(s);
		}

		/// <summary>
		/// Tries, in order, this type's own methods, static methods of a type-info plugin, child
		/// plugins whose type contains the procedure, and methods of an inherited declaring type;
		/// anything else throws. A failed match or failed argument build returns null instead of
		/// throwing.
		/// </summary>
		internal override IProduireValue EvaluateSentence(IProduireValue bp, ProcedureCallResolver jh)
		{
			var piv = jh.GetCurrentProcedure() as 外部手順定義;
			if (piv == null)
			{
				throw new ProduireException("『" + Name + "』種類に定義されていない『" + jh.GetCurrentProcedure().Name + "』手順を呼び出そうとしました。");
			}
			if (!piv.CanMatchWith(jh, false, jh.scope))
			{
				return null;
			}
			if (Methods.Contains(piv))
			{
				object[] array = jh.BuildExternalArguments(piv);

				if (array == null)
				{
					return null;
				}

				// After the call the argument array goes back to the resolver, and a negative verb
				// form inverts the result through PConverter._Negative.
				var result = piv.Execute(this, GetManagedReceiver(bp), array, jh.scope);
				jh.WriteBackArguments(ref array);
				if (jh.動詞字句.IsNegative)
				{
					result = PConverter._Negative(result);
				}
				return result;
			}

			if (isTypeInfoPlugin && piv.IsStatic)
			{
				object[] array = jh.BuildExternalArguments(piv);
				if (array == null)
				{
					return null;
				}
				// Static members of a type-info plugin are invoked with a null receiver.
				var result = piv.Execute(this, null, array, jh.scope);
				jh.WriteBackArguments(ref array);
				if (jh.動詞字句.IsNegative)
				{
					result = PConverter._Negative(result);
				}
				return result;
			}

			var pop = bp as PObjectPlugin;
			if (pop != null && pop.GetChildPlugins() != null)
			{
				foreach (PObjectPlugin sr in pop.GetChildPlugins())
				{
					if (sr != null)
					{
						if (sr.ProduireType.ContainsProcedure(piv))
						{
							// The child's own type performs the call so the child object is the
							// receiver.
							return sr.ProduireType.EvaluateSentence(sr, jh);
						}
					}
				}
			}

			if (IsInherit(piv.DeclaringType))
			{
				object[] array = jh.BuildExternalArguments(piv);
				if (array == null)
				{
					return null;
				}
				var result = piv.Execute(this, GetManagedReceiver(bp), array, jh.scope);
				jh.WriteBackArguments(ref array);
				if (jh.動詞字句.IsNegative)
				{
					result = PConverter._Negative(result);
				}
				return result;
			}


			throw new ProduireException("『" + Name + "』種類に定義されていない『" + piv.DeclaringType.Name + ":" + piv.Name + "』手順を呼び出そうとしました。");
		}
		/// <summary>
		/// Same dispatch order as EvaluateSentence without the static type-info case: own methods,
		/// then child plugins, then inherited declarations; otherwise throws.
		/// </summary>
		internal override IProduireValue InvokeMethod(IProduireValue bp, 手順定義 method, IScope bg, params IProduireValue[] cm)
		{
			var piv = method as 外部手順定義;

			if (Methods.Contains(piv))
			{
				return piv.InvokeWithScope(GetManagedReceiver(bp), bg, cm);
			}

			var pop = bp as PObjectPlugin;
			if (pop != null)
			{
				PObjectPlugin[] po = pop.GetChildPlugins();
				if (po != null)
				{
					foreach (PObjectPlugin ptp in po)
					{
						if (ptp != null && ptp.ProduireType.Methods.Contains(piv))
						{
							return ptp.ProduireType.InvokeMethod(ptp, method, bg, cm);
						}
					}
				}
			}

			if (IsInherit(method.DeclaringType))
			{
				return piv.InvokeWithScope(GetManagedReceiver(bp), bg, cm);
			}


			throw new ProduireException("『" + Name + "』種類に定義されていない『" + method.DeclaringType.Name + ":" + method.Name + "』手順を呼び出そうとしました。");
		}

		/// <summary>
		/// Unwraps a managed wrapper to its underlying object; otherwise uses the value itself.
		/// Either way the result is null when it is not an IProduireClass.
		/// </summary>
		private static IProduireClass GetManagedReceiver(IProduireValue bp)
		{
			IPManagedValue k = bp as IPManagedValue;
			if (k != null)
			{
				return k.ManagedObject as IProduireClass;
			}
			return bp as IProduireClass;
		}

		public override IProduireValue GetFieldValue(IProduireValue receiver, IPField field)
		{
			PFieldPlugin fp = field as PFieldPlugin;
			object mr = GetManagedReceiver(receiver);
			// Reads the field by reflection from the unwrapped receiver and wraps the managed
			// result as a script value.
			object value = fp.Field.GetValue(mr);
			return PConverter.CreateValue(value);
		}
		public override void SetFieldValue(IProduireValue receiver, IPField field, IProduireValue value)
		{
			PFieldPlugin fp = field as PFieldPlugin;
			object mr = GetManagedReceiver(receiver);
			// The script value is converted to the field's declared type before assignment.
			fp.Field.SetValue(mr, PConverter.ToManagedValue((IPConvertable)value, fp.Field.FieldType));
		}

		/// <summary>
		/// Reads the property, marshalling to the UI thread when this type requires it and the
		/// scope's invoker reports that a switch is needed. With no scope there is no invoker, so
		/// the read runs on the current thread.
		/// </summary>
		internal override IProduireValue ReadProperty(IProduireValue bp, IPPropertyInfo info, IScope bg)
		{
			PPropertyInfoPlugin pp = info as PPropertyInfoPlugin;
			IProduireClass receiver = GetManagedReceiver(bp);
			object value;

			IUIThreadInvoker invoker = null;
			if (AsUIThread && bg != null)
			{
				invoker = ((IIreServiceContainer)bg).GetSerivce<IUIThreadInvoker>();
			}

			if (invoker != null && invoker.InvokeRequired)
			{
				value = invoker.InvokeUIThread(new InvokeControlHandler(() => pp.GetPropertyValue(receiver)));
			}
			else
			{
				value = pp.GetPropertyValue(receiver);
			}

			// With a scope, its PConverter service builds the result; without one the static
			// conversion is used.
			if (bg != null)
			{
				return ((IIreServiceContainer)bg).GetSerivce<PConverter>()._ToProduireValue(value);
			}
			return PConverter._CreateFromObj(value);
		}
		/// <summary>
		/// Converts the value to the property's managed type, rejects a non-null result that is not
		/// assignable, then writes it on the UI thread when needed. A null result is passed through
		/// to the setter.
		/// </summary>
		internal override void WriteProperty(IProduireValue bp, IPPropertyInfo info, IProduireValue vl, IScope bg)
		{
			PPropertyInfoPlugin pp = info as PPropertyInfoPlugin;
			IProduireClass receiver = GetManagedReceiver(bp);

			object value;
			if (bg == null)
			{
				value = PConverter.ConvertTo(vl, pp.ManagedType);
			}
			else
			{
				PConverter converter = ((IIreServiceContainer)bg).GetSerivce<PConverter>();
				value = converter._ToManagedValue(vl, pp.ManagedType);
			}
			if (value != null && !pp.ManagedType.IsAssignableFrom(value.GetType()))
			{
				throw new ProduireException("『" + info.Name + "』設定項目へ" + vl.ProduireType.Name + "を指定することはできません。");
			}


			IUIThreadInvoker invoker = null;
			if (AsUIThread && bg != null)
			{
				invoker = ((IIreServiceContainer)bg).GetSerivce<IUIThreadInvoker>();
			}

			if (invoker != null && invoker.InvokeRequired)
			{
				invoker.InvokeUIThread(new InvokeControlHandler(() =>
				{
					pp.SetPropertyValue(receiver, value);
					return null;
				}));
			}
			else
			{
				pp.SetPropertyValue(receiver, value);
			}

		}
		/// <summary>
		/// When the base lookup fails and the receiver is an object, a child matching the phrase is
		/// searched. An object-access phrase continues on that child's member; any other phrase
		/// yields the child itself.
		/// </summary>
		internal override bool EvaluatePhrase(IProduireValue bp, IPhrase sn, out IProduireValue valu, ScopeBase meaning)
		{
			bool result = base.EvaluatePhrase(bp, sn, out valu, meaning);

			if (!result && bp is IPObject)
			{
				IPObject obj = (bp as IPObject).GetChild(sn, true, meaning);
				if (obj != null)
				{
					if (sn is ObjectAccessPhrase)
					{
						var oap = sn as ObjectAccessPhrase;
						result = obj.ProduireType.EvaluatePhrase(obj, oap.MemberPhrase, out valu, meaning);
					}
					else
					{
						valu = obj;
						result = true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Once any ordinal indexer exists the dictionary answers alone, returning null for an
		/// unknown measure word instead of asking the base type.
		/// </summary>
		public override IPOrdinalIndexerInfo GetOrdinalProperty(string measureWord)
		{
			if (ordinalIndexers != null)
			{
				POrdinalIndexerInfoPlugin info;
				ordinalIndexers.TryGetValue(measureWord, out info);
				return info;
			}
			return base.GetOrdinalProperty(measureWord);
		}


		public override System.Type ManagedType
		{
			get { return managedType; }
		}
		public string ManagedTypeName
		{
			get { return managedTypeName; }
		}

		public Type CorrespondType
		{
			get
			{
				return this.correspondType;
			}
		}

		public Type[] CastableTypes
		{
			get
			{
				return this.castableTypes;
			}
		}

		/// <summary>
		/// Uses this type's 変換器Attribute converter, else the first one found up the inherited
		/// chain, else null.
		/// </summary>
		public override Type TypeConverterType
		{
			get
			{
				if (typeConverterType != null)
				{
					return typeConverterType;
				}
				if (inheritType != null)
				{
					return inheritType.TypeConverterType;
				}
				return null;
			}
		}

		public override 手順定義Collection Methods
		{
			get
			{
				if (methodList == null) LoadMethods();
				return methodList;
			}
		}
		/// <summary>
		/// Builds methodList from methods declared on the managed type, adding non-public ones when
		/// the load mode asks. Static op_ methods are also collected into operatorList.
		/// </summary>
		private void LoadMethods()
		{
			this.methodList = new 手順定義Collection();
			var flag = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly;
			if ((loadMode & ClassLoadMode.IncludeNonPublic) != 0)
			{
				flag |= BindingFlags.NonPublic;
			}

			foreach (var info in this.managedType.GetMethods(flag))
			{
				bool opFlag = false;

				// Property accessors and other special-name methods are skipped; only static
				// operator methods, whose names start with "op_", are kept.
				if (info.IsSpecialName)
				{
					if (!info.IsStatic || !info.Name.StartsWith("op_"))
					{
						continue;
					}
					opFlag = true;
				}

				// Skips private methods, methods declared on types outside IProduireClass, methods
				// marked 除外Attribute and names in excludedMethodNames.
				if (info.IsPrivate || !WKTypes.IProduireClass.IsAssignableFrom(info.DeclaringType)
					|| info.IsDefined(typeof(除外Attribute), false) || Array.IndexOf(excludedMethodNames, info.Name) != -1)
				{
					continue;
				}


				IPName na, yomi;
				bool isFixedWord;
				string[] extraNames = null;
				string forms = null;

				var preNa = FindAttribute<手順名Attribute>(info);
				if (preNa == null)
				{
					var annOrdi = FindAttribute<動詞Attribute>(info);
					if (annOrdi == null)
					{
						// In explicit mode a method needs 手順名Attribute or 動詞Attribute to be
						// loaded, though operators are loaded without them.
						if ((loadMode & ClassLoadMode.Explicit) != 0 && !opFlag)
							continue;

						na = null;
						yomi = null;
						isFixedWord = false;
					}
					else
					{
						na = annOrdi.Names;
						yomi = annOrdi.Yomi;
						isFixedWord = annOrdi.固定;
						// Abbreviated forms are taken only for verbs that are not marked 固定.
						if (!isFixedWord)
							forms = annOrdi.省略形;
					}

					if (na == null)
					{
						na = new PName(info.Name);
					}
				}
				else
				{
					var names = preNa.Names;
					// The last name becomes the main name and all earlier ones become extra names;
					// for names {"a","b","c"}, extraNames is {"a","b"} and na is "c".
					extraNames = new string[names.Length - 1];
					int i = 0;
					for (; i < names.Length - 1; i++)
					{
						extraNames[i] = names[i];
					}
					na = new PName(names[i]);
					yomi = null;
					isFixedWord = false;
				}

				try
				{
					var piv = new 外部手順定義(info, this, na, yomi, isFixedWord, forms, extraNames);
					methodList.Add(piv);

					if (opFlag)
					{
						if (operatorList == null) operatorList = new 手順定義Collection();
						operatorList.Add(piv);
					}
				}
				catch (Exception ex)
				{
					// A method whose wrapper fails to build is reported to the parent namespace
					// with this type, and loading continues with the next method.
					parentNamespace.A(this, ex);
				}
			}
		}

		public override 設定項目Collection Properties
		{
			get
			{
				if (propList == null) LoadProperties();
				return propList;
			}
		}
		/// <summary>
		/// Builds propList from declared properties, sorting them into ordinal indexers, ordinary
		/// indexers and named properties; named properties get visibility from their own
		/// 非表示Attribute or else from the type.
		/// </summary>
		private void LoadProperties()
		{
			this.propList = new 設定項目Collection();

			var flag = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly;
			if ((loadMode & ClassLoadMode.IncludeNonPublic) != 0)
			{
				flag |= BindingFlags.NonPublic;
			}

			foreach (var info in this.managedType.GetProperties(flag))
			{
				if (info.IsDefined(typeof(除外Attribute), false))
				{
					continue;
				}

				var attribute = FindAttribute<設定項目Attribute>(info);
				IPName name2;
				if (attribute == null)
				{
					// In explicit mode only properties carrying 設定項目Attribute are loaded.
					if ((loadMode & ClassLoadMode.Explicit) != 0)
					{
						continue;
					}
					else
					{
						name2 = null;
					}
				}
				else
				{
					name2 = attribute.PName;
				}

				VisibilityTarget vis;
				if (info.IsDefined(typeof(非表示Attribute), false))
				{
					var pa = FindAttribute<非表示Attribute>(info);
					if (pa != null)
					{
						vis = pa.HiddenTarget;
					}
					else
					{
						vis = VisibilityTarget.None;
					}
				}
				else
				{
					vis = hiddenTarget;
				}

				if (name2 == null)
				{
					name2 = new PName(info.Name);
				}

				// Properties whose name parses as an int, such as "2", are skipped.
				if (IsNumericName(name2))
				{
					// 名前が整数だと駄目です、略称助数詞の為
					continue;
				}

				var ps = info.GetIndexParameters();
				// A single measure-word parameter whose type carries 順序数詞項目Attribute registers one
				// ordinal indexer per listed measure word. Such a property is never added to
				// propList, even when that attribute is missing.
				if (ps.Length == 1 && typeof(IMeasureWord).IsAssignableFrom(ps[0].ParameterType))
				{
					Type conT = ps[0].ParameterType;
					if (conT.IsDefined(typeof(順序数詞項目Attribute), false))
					{
						var attr = FindAttributeInherited<順序数詞項目Attribute>(conT, false);

						if (ordinalIndexers == null)
						{
							ordinalIndexers = new Dictionary<string, POrdinalIndexerInfoPlugin>(NamingComparer.Default);
						}

						foreach (var 助数詞 in attr.助数詞一覧)
							ordinalIndexers[助数詞] = new POrdinalIndexerInfoPlugin(info, new PName(info.Name + propList.Count), ps, vis, this);
					}
					continue;
				}
				else if (ps.Length != 0)
				{
					PIndexerInfoPlugin pi = new PIndexerInfoPlugin(info, new PName(info.Name + propList.Count), ps, vis, this);
					propList.RegisterNames(pi);
					hasIndexer = true;
					continue;
				}


				// A second property resolving to an already registered name stops loading with a
				// PluginException naming the type and the property.
				if (propList.ContainsKey(name2.Text))
				{
					throw new PluginException(FileUtils.OnlyFileName(info.ReflectedType.FullName) + "の『" + info.Name + "』はすでに登録されています。", info.ReflectedType);
				}

				var sto = new PPropertyInfoPlugin(info, name2, vis, this);
				propList.RegisterNames(sto);

				// 生成設定Attribute copies a dependency, when given, and the generate-last flag onto
				// the registered property.
				var deo = FindAttribute<生成設定Attribute>(info);
				if (deo != null)
				{
					if (deo.Dependence != null)
						sto.Dependence = deo.Dependence;

					sto.GenerateLast = deo.Last;
				}
			}
		}



		/// <summary>
		/// Built on first access from declared instance events, including non-public ones in that
		/// load mode; events marked 非表示Attribute are left out.
		/// </summary>
		public override List<IPEvent> Events
		{
			get
			{
				if (eventList == null)
				{
					eventList = new List<IPEvent>();

					var flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
					if ((loadMode & ClassLoadMode.IncludeNonPublic) != 0)
					{
						flag |= BindingFlags.NonPublic;
					}

					foreach (var event2 in this.managedType.GetEvents(flag))
					{
						if (!event2.IsDefined(typeof(非表示Attribute), false))
						{
							var ei = new PEventInfoPlugin(event2, this);
							eventList.Add(ei);
						}

					}
				}
				return eventList;
			}
		}


		/// <summary>
		/// Matches names that int.TryParse accepts, such as "12" or "-3"; "1.5" is not matched.
		/// </summary>
		private bool IsNumericName(IPName name)
		{
			int i;
			return int.TryParse(name.Text, out i);
		}


		public override bool IsComplete
		{
			get { return isInitialized; }
		}
		public override bool IsStatic
		{
			get { return this.isStaticClass; }
		}
		public override bool CanInstancing
		{
			get
			{
				return !managedType.IsInterface && !managedType.IsAbstract;
			}
		}
		public override bool IsChildCreatable
		{
			get
			{
				return typeof(IObjectContainer).IsAssignableFrom(managedType);
			}
		}
		public override bool IsWarpperType
		{
			get
			{
				return typeof(IPDriverType).IsAssignableFrom(this.managedType);
			}
		}

		/// <summary>
		/// True for every numeric primitive kind; 真偽値, 文字列 and Struct count as non-numeric.
		/// </summary>
		public override bool IsNumberType
		{
			get
			{
				PPrimitiveType sn = this.primitiveType;
				return sn == PPrimitiveType.数値 || sn == PPrimitiveType.整数 ||
					sn == PPrimitiveType.短整数 || sn == PPrimitiveType.固定小数 ||
					sn == PPrimitiveType.浮動小数 || sn == PPrimitiveType.倍浮動小数 ||
					sn == PPrimitiveType.長整数;
			}
		}

		public override PPrimitiveType PrimitiveType
		{
			get { return this.primitiveType; }
		}
		public override bool IsAbstract
		{
			get { return managedType.IsInterface; }
		}
		public override bool IsInterface
		{
			get { return managedType.IsInterface; }
		}
		public override bool IsStruct
		{
			get { return managedType.IsValueType; }
		}
		public bool HasExtention
		{
			get { return implements != null; }
		}

		public override bool HasIndexer
		{
			get
			{
				if (hasIndexer)
				{
					return true;
				}
				return inheritType != null && inheritType.HasIndexer;
			}
		}

		public override IPNamespace Namespace
		{
			get { return parentNamespace; }
		}

		/// <summary>
		/// Joins the parent namespace name and this type's name with a dot, for example "Ns" and
		/// "Foo" give "Ns.Foo".
		/// </summary>
		public override string FullName
		{
			get { return parentNamespace.Name + "." + name; }
		}

		/// <summary>
		/// True for IObjectContainer types, else whatever the inherited chain reports.
		/// </summary>
		[SpecialName]
		internal override bool IsRuntimeBound()
		{
			if (typeof(IObjectContainer).IsAssignableFrom(managedType))
			{
				return true;
			}
			return inheritType != null ? inheritType.IsRuntimeBound() : false;
		}
		public override bool AsUIThread
		{
			get { return asUIThread; }
		}

		[SpecialName]
		internal override bool HasRuntimeBoundBase()
		{
			// Properties are loaded first because ordinalIndexers is filled only by
			// LoadProperties; any ordinal indexer makes the answer true.
			if (propList == null) LoadProperties();
			if (ordinalIndexers != null) return true;

			return base.HasRuntimeBoundBase();
		}




		/// <summary>
		/// Built on first access from public declared instance fields, regardless of load mode;
		/// fields marked 除外Attribute, or whose wrapper throws while being built, are left out.
		/// </summary>
		public override IPFieldList Fields
		{
			get
			{
				if (fieldList == null)
				{
					fieldList = new PFieldList();

					var flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
					foreach (FieldInfo info in managedType.GetFields(flag))
					{
						if (info.IsDefined(typeof(除外Attribute), false))
						{
							continue;
						}

						try
						{
							fieldList.Add(new PFieldPlugin(info, this));
						}
						catch (Exception)
						{
						}

					}
				}
				return fieldList;
			}
		}

		public override string Yomigana
		{
			get
			{
				return yomigana;
			}
		}

		/// <summary>
		/// Attaches the handler to the managed object when this type declares the event. Otherwise
		/// it passes the call to the first child plugin whose type declares it, and returns false
		/// when none does.
		/// </summary>
		internal override bool BindEvent(IPObject bp, IPEvent ue, Delegate wq)
		{
			PObjectPlugin pop = bp as PObjectPlugin;
			if (this == ue.DeclaringType)
			{
				(ue as PEventInfoPlugin).AddEventHandler(pop.ManagedObject, wq);
				return true;
			}
			PObjectPlugin[] array = pop.GetChildPlugins();
			if (array != null)
			{
				foreach (PObjectPlugin ptp in array)
				{
					if (ptp != null)
					{
						if (ptp.ProduireType == ue.DeclaringType)
						{
							return ptp.ProduireType.BindEvent(ptp, ue, wq);
						}
					}
				}
			}
			return false;
		}


		/// <summary>
		/// A request for a managed Type answers with the corresponding type, which is null when no
		/// 対応型Attribute was read.
		/// </summary>
		public override bool ToManagedValue(Type managedType, out object result)
		{
			if (managedType == WKTypes.Type)
			{
				result = CorrespondType;
				return true;
			}
			return base.ToManagedValue(managedType, out result);
		}


		/// <summary>
		/// A perfect parameter match is chosen at once. Otherwise the plain match with the highest
		/// score above zero wins; for scores 1 and 3 the second indexer is chosen. With no match,
		/// the base lookup decides.
		/// </summary>
		public override bool TryGetIndexerInfo(PType[] parameters, out IPIndexerInfo selected)
		{
			if (propList == null) propList = Properties;

			selected = null;
			int Accuracy = 0;
			IPIndexerInfo behavior = null;

			foreach (IPPropertyInfo pi in propList.Values)
			{
				if (pi is IPIndexerInfo)
				{
					var pipi = pi as PIndexerInfoPlugin;

					int i;
					MatchState match = PTypeManaged.MatchParameters(pipi.Parameters, parameters, out i);
					if (match == MatchState.PerfectMatch)
					{
						selected = pipi;
						break;
					}
					else if (i > Accuracy && match == MatchState.Match)
					{
						Accuracy = i;
						behavior = pipi;
					}
				}
			}

			if (selected == null && behavior != null)
			{
				selected = behavior;
			}

			return selected != null || base.TryGetIndexerInfo(parameters, out selected);
		}

		/// <summary>
		/// Builds a display name for a managed type from its 種類Attribute name or type name. Generic
		/// types are stripped of the backtick suffix and their arguments are appended recursively,
		/// for example "Dictionary&lt;String,Int32&gt;" when no attribute names them.
		/// </summary>
		internal static string IsAssignableFromManaged(Type type)
		{
			種類Attribute ft = FindAttribute<種類Attribute>(type);
			string name = null;
			if (ft != null)
			{
				name = ft.Name;
			}
			if (name == null)
			{
				name = type.Name;
			}

			if (type.IsGenericType)
			{
				int index = name.IndexOf('`');
				if (index != -1)
				{
					name = name.Substring(0, index);
				}
				var types = type.GetGenericArguments();
				var list = new string[types.Length];
				for (int i = 0; i < list.Length; i++)
				{
					list[i] = IsAssignableFromManaged(types[i]);
				}
				name = name + "<" + string.Join(",", list) + ">";
			}
			return name;
		}

		internal static TAttribute FindAttribute<TAttribute>(ICustomAttributeProvider access) where TAttribute : Attribute
		{
			return FindAttributeInherited<TAttribute>(access, false);
		}
		/// <summary>
		/// Returns the first attribute of the requested type, searching base types when search is
		/// true, or null when none is defined.
		/// </summary>
		internal static TAttribute FindAttributeInherited<TAttribute>(ICustomAttributeProvider access, bool search) where TAttribute : Attribute
		{
			var type = typeof(TAttribute);
			if (!access.IsDefined(type, search))
			{
				return default(TAttribute);
			}
			var arr = access.GetCustomAttributes(type, search) as TAttribute[];
			if (arr.Length != 0)
			{
				return arr[0];
			}
			return default(TAttribute);

		}
	}
}
