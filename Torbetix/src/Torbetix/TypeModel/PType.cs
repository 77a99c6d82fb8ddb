/*
 * Describes a type to the script runtime. Subclasses supply the members, instance creation and the
 * actual property, field and method access. This base class walks the hierarchy formed by one
 * optional base type (inheritType) and an optional array of implemented types (implements) to look
 * up methods, properties, fields, events and indexers. Property reads and writes go through
 * GetPropertyValueOn and SetPropertyValueOn. These check access, resolve the declaring type, then
 * dispatch to the abstract ReadProperty or WriteProperty on that type. Static helpers rank how
 * well one type fits another for overload matching and type merging. Methods tagged 手順名 expose
 * reflection operations to scripts.
 */
using System;
using System.Collections.Generic;

using App.Invocation;
using Parsing;
using Torbetix.CoreLibrary;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// GetDocUrl reads this same kind of attribute from a type's ManagedType to find its
	/// documentation path.
	/// </summary>
	[種類("型情報", DocUrl = "/core/reflection/typeinfo.htm")]
	public abstract class PType : IProduireClass, IPConvertable
	{
		/// <summary>
		/// Returned unchanged by ToString, Name and FullName unless a subclass overrides them.
		/// </summary>
		protected internal string name;

		/// <summary>
		/// The single base type, or null at the root. Most lookups below consult it after the
		/// type's own members.
		/// </summary>
		protected internal PType inheritType;

		/// <summary>
		/// May be null or empty. When it is non-null, every element is searched recursively by the
		/// hierarchy walks, in an order that differs per lookup.
		/// </summary>
		protected internal PType[] implements;

		protected 手順定義Collection methodList;

		protected 設定項目Collection propList;

		/// <summary>
		/// Operator overloads that TryGetOperator filters by SpecialType; IsOperatable reports
		/// whether it holds any entry.
		/// </summary>
		protected 手順定義Collection operatorList;

		/// <summary>
		/// Converter cached by GetTypeConverter after its first creation; it stays null when
		/// TypeConverterType is null.
		/// </summary>
		IPConverter rl;

		protected PType()
		{
		}

		public abstract IProduireValue CreateInstance(ICreator creator, bool asStatic, params IProduireValue[] parameters);

		public abstract bool IsStatic
		{
			get;
		}

		public abstract bool CanInstancing
		{
			get;
		}

		public abstract bool IsChildCreatable
		{
			get;
		}

		public abstract bool IsWarpperType
		{
			get;
		}

		public abstract bool IsAbstract
		{
			get;
		}

		public abstract 手順定義Collection Methods
		{
			get;
		}

		public abstract 設定項目Collection Properties
		{
			get;
		}

		public abstract List<IPEvent> Events
		{
			get;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal abstract bool IsRuntimeBound();

		public abstract IPNamespace Namespace
		{
			get;
		}

		[設定項目("管理型")]
		public abstract System.Type ManagedType
		{
			get;
		}

		internal abstract void ListEvents(List<IPEvent> events);

		public abstract bool TryGetEvent(string eventName, out IPEvent eventInfo);

		internal abstract bool BindEvent(IPObject target, IPEvent eventInfo, System.Delegate handler);

		public abstract bool TryGetField(string fieldName, out IPField field);

		public abstract IPFieldList Fields
		{
			get;
		}

		/// <summary>
		/// The abstract members from here to SetFieldValue are the dispatch points that the
		/// base-class helpers below call once they have found the right member.
		/// </summary>
		internal abstract IProduireValue EvaluateSentence(IProduireValue receiver, ProcedureCallResolver resolver);

		internal abstract IProduireValue InvokeMethod(IProduireValue receiver, 手順定義 method, IScope scope, params IProduireValue[] parameters);

		internal abstract IProduireValue ReadProperty(IProduireValue receiver, IPPropertyInfo propInfo, IScope scope);

		internal abstract void WriteProperty(IProduireValue receiver, IPPropertyInfo propInfo, IProduireValue value, IScope scope);

		public abstract IProduireValue GetFieldValue(IProduireValue receiver, IPField field);

		public abstract void SetFieldValue(IProduireValue receiver, IPField field, IProduireValue value);

		public abstract bool IsComplete
		{
			get;
		}

		public abstract bool HasIndexer
		{
			get;
		}

		/// <summary>
		/// True whenever GetInheritLevel finds any path, which includes the type itself and any
		/// variant target.
		/// </summary>
		public bool IsInherit(PType pType)
		{
			return GetInheritLevel(pType) != -1;
		}

		/// <summary>
		/// Returns the number of steps from this type up to pType, or -1. For example, if C derives
		/// from B and B derives from A, then C.GetInheritLevel(A) returns B's level 1 plus one,
		/// which is 2. The base chain is tried first. Implemented types are tried only when it
		/// fails, and the first one that matches wins, even if it is not the shortest. A null pType
		/// gives -1.
		/// </summary>
		public virtual int GetInheritLevel(PType pType)
		{
			if (pType == null)
				return -1;

			if (pType == this)
				return 0;

			int level = -1;
			if (inheritType != null)
			{
				int inheritLevel = inheritType.GetInheritLevel(pType);
				if (inheritLevel != -1)
					level = inheritLevel + 1;
			}

			if (level == -1 && implements != null)
			{
				for (int i = 0; i < implements.Length; i++)
				{
					int implLevel = implements[i].GetInheritLevel(pType);
					if (implLevel != -1)
					{
						level = implLevel + 1;
						break;
					}
				}
			}

			// A variant target such as an object-like type is reached from anywhere, so it counts
			// as level 0 when no real path exists.
			if (level == -1 && IsVariant(pType))
				return 0;

			return level;
		}

		/// <summary>
		/// Collects every overload named memberName from this type, its implemented types and its
		/// bases. It takes the first overload with no complements. If there is none, it falls back
		/// to a property and then to a field of that name.
		/// </summary>
		public bool TryGetMemberInfo(string memberName, out IPMemberInfo result)
		{
			OverloadCollection overloads = new OverloadCollection();
			FindVerbInternal(memberName, true, overloads);
			if (overloads.Count > 0)
			{
				result = null;
				foreach (手順定義 method in overloads)
				{
					if (method.Complements.Length == 0)
					{
						result = method;
						break;
					}
				}

				if (result != null)
					return true;
			}

			return TryGetAttributeMember(memberName, out result);
		}

		/// <summary>
		/// Adds properties first. GetAllProperties already drops repeated names, so table.Add
		/// cannot meet a duplicate, and the seeded table makes fields that share a property's name
		/// get skipped.
		/// </summary>
		internal void ListMemberInfo(List<IPMemberInfo> list)
		{
			Dictionary<string, string> table = new Dictionary<string, string>();
			foreach (IPPropertyInfo propInfo in GetAllProperties())
			{
				list.Add(propInfo);
				table.Add(propInfo.Name, null);
			}

			ListAllMemberInfo(list, table);
		}

		/// <summary>
		/// Adds fields whose names are not yet in nameTable, then recurses into the base and then
		/// into each implemented type. The first type to contribute a name hides later ones.
		/// </summary>
		protected virtual void ListAllMemberInfo(List<IPMemberInfo> memberInfo, Dictionary<string, string> nameTable)
		{
			if (Fields != null)
			{
				foreach (IPField field in Fields)
				{
					if (!nameTable.ContainsKey(field.Name))
					{
						memberInfo.Add(field as Torbetix.Ast.フィールド変数定義);
						nameTable.Add(field.Name, null);
					}
				}
			}

			if (inheritType != null)
				inheritType.ListAllMemberInfo(memberInfo, nameTable);

			if (implements != null)
			{
				foreach (PType pType in implements)
				{
					pType.ListAllMemberInfo(memberInfo, nameTable);
				}
			}
		}

		/// <summary>
		/// Properties take precedence over fields with the same name.
		/// </summary>
		public bool TryGetAttributeMember(string memberName, out IPMemberInfo info)
		{
			IPPropertyInfo propInfo;
			if (TryGetPropertyInfo(memberName, out propInfo))
			{
				info = propInfo;
				return true;
			}

			IPField field;
			if (TryGetField(memberName, out field))
			{
				info = field;
				return true;
			}

			info = null;
			return false;
		}

		/// <summary>
		/// Recursion into ancestors happens before this type's own methods are checked, so the
		/// most-base declaration that matches wins. A type's own Methods are searched only when the
		/// procedure was not declared there, and a method must match both UniqueName and signature.
		/// </summary>
		public bool TryGetOverridedMethod(Torbetix.Ast.Procedure procedure, out 手順定義 result)
		{
			if (inheritType != null && inheritType.TryGetOverridedMethod(procedure, out result))
				return true;

			if (implements != null)
			{
				foreach (PType pType in implements)
				{
					if (pType.TryGetOverridedMethod(procedure, out result))
						return true;
				}
			}

			if (procedure.DeclaringType != this)
			{
				foreach (手順定義 method in Methods)
				{
					if (procedure.UniqueName == method.UniqueName && procedure.IsEqualSignature(method))
					{
						result = method;
						return true;
					}
				}
			}

			result = null;
			return false;
		}

		/// <summary>
		/// Here this is the type that declared overridedProcedure. The method walks up from the
		/// runtime type instanceConstruct and returns the first method with an equal signature;
		/// names are not compared. For example, with D deriving from B, a call on B with D first
		/// scans D.Methods. If nothing matches, it recurses with B, which equals this and returns
		/// overridedProcedure itself.
		/// </summary>
		public bool TryGetOverridingMethod(PType instanceConstruct, 手順定義 overridedProcedure, out 手順定義 result)
		{
			if (instanceConstruct == this)
			{
				result = overridedProcedure;
				return true;
			}

			foreach (手順定義 method in instanceConstruct.Methods)
			{
				if (overridedProcedure.IsEqualSignature(method))
				{
					result = method;
					return true;
				}
			}

			if (instanceConstruct.inheritType != null && TryGetOverridingMethod(instanceConstruct.inheritType, overridedProcedure, out result))
				return true;

			if (instanceConstruct.implements != null)
			{
				foreach (PType pType in instanceConstruct.implements)
				{
					if (TryGetOverridingMethod(pType, overridedProcedure, out result))
						return true;
				}
			}

			result = null;
			return false;
		}

		public virtual string GetDescription()
		{
			return null;
		}

		public override string ToString()
		{
			return name;
		}

		public PType InheritType
		{
			get { return inheritType; }
		}

		public PType[] Implements
		{
			get { return implements; }
			// Replaces the whole array, and every later hierarchy walk sees the new set at once.
			set { implements = value; }
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal virtual bool HasRuntimeBoundBase()
		{
			if (inheritType != null)
				return inheritType.HasRuntimeBoundBase();
			if (implements != null)
			{
				bool x = false;
				for (int i = 0; i < implements.Length; i++)
				{
					if (implements[i].HasRuntimeBoundBase())
					{
						x = true;
						break;
					}
				}

				return x;
			}

			return false;
		}

		public virtual bool IsGlobalClass
		{
			// MatchOverloads uses this to let methods of global classes through its declaring-type
			// filter.
			get { return typeof(IProduireGlobalClass).IsAssignableFrom(ManagedType); }
		}

		public bool IsPrimitive
		{
			get { return typeof(IPValueType).IsAssignableFrom(ManagedType); }
		}

		public virtual PPrimitiveType PrimitiveType
		{
			get { return PPrimitiveType.物; }
		}

		public virtual bool IsNumberType
		{
			get { return false; }
		}

		public virtual bool IsEnum
		{
			get { return false; }
		}

		public virtual bool IsInterface
		{
			get { return false; }
		}

		public virtual bool IsStruct
		{
			get { return false; }
		}

		public virtual bool IsTemporary
		{
			get { return false; }
		}

		public virtual string Yomigana
		{
			get { return null; }
		}

		public virtual bool AsUIThread
		{
			get { return false; }
		}

		public virtual bool IsArray
		{
			get { return false; }
		}

		[設定項目("名前")]
		public virtual string Name
		{
			set { }
			get { return name; }
		}

		[設定項目("完全名")]
		public virtual string FullName
		{
			get { return name; }
		}

		/// <summary>
		/// The search order is: this type's own methods, then each implemented type with its own
		/// hierarchy, then the base when inherit is set. Matches accumulate in overloads in that
		/// order.
		/// </summary>
		protected void FindVerbInternal(string verbName, bool inherit, OverloadCollection overloads)
		{
			Methods.AddMatching(verbName, overloads);
			if (implements != null)
			{
				foreach (PType pType in implements)
				{
					pType.FindVerbInternal(verbName, inherit, overloads);
				}
			}

			if (inherit && inheritType != null)
				inheritType.FindVerbInternal(verbName, inherit, overloads);
		}

		/// <summary>
		/// Fills e with the best-ranked overloads of d's verb that this type can use. When f is
		/// set, methods declared on any type this type is assignable to are allowed; otherwise only
		/// methods declared on this type are. Methods of global classes are always allowed. Entries
		/// already in e stay unless a strictly better match clears them. The return is the best
		/// match's state only when exactly one winner remains.
		/// </summary>
		internal virtual MatchState MatchOverloads(IProcedurePrototype d, List<手順定義> e, bool f)
		{
			手順定義[] g;
			if (!TryGetVerbOverloads(d.PVerb, out g))
				return MatchState.Mismatch;

			MatchResult h = default(MatchResult);
			h.State = MatchState.None;

			int i = 0;
			for (int j = 0; j < g.Length; j++)
			{
				手順定義 k = g[j];
				if (!k.DeclaringType.IsGlobalClass)
				{
					if (f)
					{
						if (!k.DeclaringType.IsAssignable(this))
							continue;
					}
					else
					{
						if (k.DeclaringType != this)
							continue;
					}
				}

				MatchResult l = k.MatchForCall(d, this);
				if (l.IsSuccess)
				{
					// A tie with the current best adds another candidate, while a better result
					// replaces the whole list. The first success is compared against the default
					// result whose state is None.
					int m = l.CompareTo(h);
					if (m == 0)
					{
						e.Add(k);
					}
					else if (m > 0)
					{
						e.Clear();
						e.Add(k);
						h = l;
					}
				}
				else
				{
					if (l.State == MatchState.MissingOne)
						i++;
				}
			}

			// Zero or several winners count as no single match. The result is MissingOne if any
			// candidate missed by one element; otherwise it is Mismatch. For example, two equally
			// good candidates with one near miss return MissingOne.
			if (e.Count != 1)
			{
				if (i > 0)
				{
					h.State = MatchState.MissingOne;
				}
				else
				{
					h.State = MatchState.Mismatch;
				}
			}

			return h.State;
		}

		/// <summary>
		/// A verb phrase uses the overload list already attached to its verb, while any other
		/// phrase is looked up by its text through the hierarchy search.
		/// </summary>
		internal bool TryGetPhraseOverloads(Torbetix.Ast.IPhrase d, out 手順定義[] e)
		{
			if (d is Torbetix.Ast.動詞字句)
			{
				Torbetix.Ast.動詞字句 f = d as Torbetix.Ast.動詞字句;
				return TryGetVerbOverloads(f.Verb, out e);
			}

			return TryGetMethodInfo(d.ActualText, out e);
		}

		/// <summary>
		/// Keeps the overloads whose declaring type accepts this type, meaning this type is that
		/// type or inherits from it. A variant declaring type also passes through the level-0 rule
		/// in GetInheritLevel. When nothing is kept, e is null and the result is false.
		/// </summary>
		internal bool TryGetVerbOverloads(動詞語 d, out 手順定義[] e)
		{
			OverloadCollection f = new OverloadCollection();
			foreach (手順定義 h in d.Overloads)
			{
				if (h.DeclaringType.IsAssignable(this))
					f.Add(h);
			}

			if (f.Count == 0)
			{
				e = null;
				return false;
			}

			e = f.ToArray();
			return true;
		}

		/// <summary>
		/// The returned order follows FindVerbInternal, so this type's own overloads come first.
		/// InvokeSimple relies on that order when it takes element 0.
		/// </summary>
		public bool TryGetMethodInfo(string verbName, out 手順定義[] methodInfos)
		{
			if (verbName == null)
				throw new ArgumentNullException("verbNameは、nullにできません。");

			OverloadCollection a = new OverloadCollection();
			FindVerbInternal(verbName, true, a);
			if (a.Count == 0)
			{
				methodInfos = null;
				return false;
			}
			methodInfos = a.ToArray();
			return true;
		}

		public virtual bool TryGetOperator(OperatorTypes operatorType, PType awayPType, out 手順定義 methodInfo)
		{
			// Reads Methods only for the side effect of its getter when methodList is unset. The
			// loop below then enumerates operatorList directly.
			if (methodList == null)
				_ = Methods;

			SpecialMethods specialType;
			switch (operatorType)
			{
				case OperatorTypes.Equal:
					specialType = SpecialMethods.Equality;
					break;
				case OperatorTypes.NotEqual:
					specialType = SpecialMethods.Inequality;
					break;
				case OperatorTypes.Plus:
					specialType = SpecialMethods.Addition;
					break;
				case OperatorTypes.Minus:
					specialType = SpecialMethods.Subtraction;
					break;
				case OperatorTypes.Multiply:
					specialType = SpecialMethods.Multiply;
					break;
				case OperatorTypes.Divide:
					specialType = SpecialMethods.Division;
					break;
				// Any other operator maps to None, so the filter then keeps only operators whose
				// SpecialType is None.
				default:
					specialType = SpecialMethods.None;
					break;
			}

			OverloadCollection a = new OverloadCollection();
			foreach (手順定義 d in operatorList)
			{
				// Only 外部手順定義 entries carry a SpecialType, so other entries in operatorList never
				// match.
				if (d is 外部手順定義)
				{
					外部手順定義 externProcInfo = d as 外部手順定義;
					if (externProcInfo.SpecialType == specialType)
						a.Add(externProcInfo);
				}
			}

			// Candidates are matched against the operand types in order: this type on the left and
			// awayPType on the right.
			PType[] ids = new PType[] { this, awayPType };
			手順定義 pi;
			if (OverloadCollection.TryFindByTypes(a, ids, true, out pi))
			{
				methodInfo = pi;
				return true;
			}

			methodInfo = null;
			return false;
		}

		/// <summary>
		/// Checks own methods first. When a base exists only the base chain is followed and the
		/// implemented types are not; without a base, any implemented type may match.
		/// </summary>
		internal bool ContainsProcedure(手順定義 d)
		{
			if (Methods.Contains(d))
				return true;

			if (inheritType != null)
				return inheritType.ContainsProcedure(d);

			if (implements != null)
			{
				bool flag = false;
				foreach (PType pType in implements)
				{
					if (pType.ContainsProcedure(d))
					{
						flag = true;
						break;
					}
				}
				return flag;
			}

			return false;
		}

		/// <summary>
		/// Walks to the root the same way HasRuntimeBoundBase does. This base version returns false
		/// at the root, so only an override can make it true.
		/// </summary>
		internal virtual bool IsMemberNameInBase(string d)
		{
			if (inheritType != null)
				return inheritType.IsMemberNameInBase(d);

			if (implements != null)
			{
				bool x = false;
				for (int i = 0; i < implements.Length; i++)
				{
					if (implements[i].IsMemberNameInBase(d))
					{
						x = true;
						break;
					}
				}
				return x;
			}

			return false;
		}

		/// <summary>
		/// True if any overload of the verb is declared on this type, on one of its ancestors, or
		/// on a variant type.
		/// </summary>
		internal bool HasInheritedOverload(動詞語 d)
		{
			foreach (手順定義 overloadItem in d.Overloads)
			{
				if (IsInherit(overloadItem.DeclaringType))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Order of lookup: this type's own Properties, then the implemented types from last to
		/// first, where the first hit wins, then the base. For example, with implements [I1, I2]
		/// that both define X, I2's X is returned. Each failed call leaves propertyInfo null, so
		/// the final non-null test gives the result.
		/// </summary>
		public bool TryGetPropertyInfo(string propertyName, out IPPropertyInfo propertyInfo)
		{
			if (! Properties.TryGetValue(propertyName, out propertyInfo)
				&& implements != null)
			{
				for (int i = implements.Length - 1; i != -1; i--)
				{
					if (implements[i].TryGetPropertyInfo(propertyName, out propertyInfo))
						break;
				}
			}

			if (propertyInfo == null && inheritType != null)
				return inheritType.TryGetPropertyInfo(propertyName, out propertyInfo);

			return propertyInfo != null;
		}

		/// <summary>
		/// Same walk as ContainsProcedure, but matching by property value instead of by method.
		/// </summary>
		internal bool ContainsProperty(IPPropertyInfo d)
		{
			if (Properties.ContainsValue(d))
				return true;

			if (inheritType != null)
				return inheritType.ContainsProperty(d);

			if (implements != null)
			{
				bool flag = false;
				for (int i = 0; i < implements.Length; i++)
				{
					if (implements[i].ContainsProperty(d))
					{
						flag = true;
						break;
					}
				}

				return flag;
			}

			return false;
		}

		/// <summary>
		/// Order: own properties, then the base chain, then the implemented types from last to
		/// first. The first entry seen for a name wins, so a derived property hides a base one with
		/// the same name.
		/// </summary>
		public IList<IPPropertyInfo> GetAllProperties()
		{
			List<IPPropertyInfo> list = new List<IPPropertyInfo>();
			Dictionary<string, string> table = new Dictionary<string, string>();
			CollectProperties(list, table);
			return list;
		}

		void CollectProperties(IList<IPPropertyInfo> list, Dictionary<string, string> table)
		{
			// An enum type contributes nothing, and neither do its ancestors, because the
			// recursion below is skipped too.
			if (IsEnum)
				return;

			foreach (KeyValuePair<string, IPPropertyInfo> kvPair in Properties)
			{
				IPPropertyInfo propInfo = kvPair.Value;
				// Entries stored under a key other than the property's own Name are skipped, so
				// each property is listed once under its real name.
				if (kvPair.Key == propInfo.Name)
				{
					if (!table.ContainsKey(propInfo.Name))
					{
						list.Add(propInfo);
						table.Add(propInfo.Name, null!);
					}
				}
			}

			if (inheritType != null)
				inheritType.CollectProperties(list, table);

			if (implements != null)
			{
				for (int i = implements.Length - 1; i > -1; i--)
				{
					implements[i].CollectProperties(list, table);
				}
			}
		}

		/// <summary>
		/// Throws when the property cannot be read. It then demands the property's security action
		/// from the scope's service container, and only when a scope is given. It re-resolves the
		/// property by name from this type, so the declaration visible here is the one used. The
		/// read is then dispatched to the type that declares it. A null receiver is not an
		/// IPObject, so static reads take the IsInherit branch.
		/// </summary>
		internal IProduireValue GetPropertyValueOn(IProduireValue d, IPPropertyInfo e, IScope f)
		{
			if (!e.CanRead)
				throw new ProduireException(307, e.Name);

			if (f != null && e.RequireAction != RequireActions.None)
				((IIreServiceContainer)f).GetSerivce<IPSecurityService>().Demand(e.RequireAction);

			if (this != e.DeclaringType)
				e = ResolvePropertyInfo(e);

			PType pType = e.DeclaringType;
			if (pType == this)
				return ReadProperty(d, e, f);

			// For a composite object, SelectPObject picks the part belonging to the declaring
			// type. The recursive call then finds pType equal to itself and reads directly.
			if (d is IPObject)
			{
				IPObject pObject;
				if ((d as IPObject).SelectPObject(pType, out pObject))
					return pType.GetPropertyValueOn(pObject, e, f);
			}
			else
			{
				if (IsInherit(pType))
					return ReadProperty(d, e, f);
			}

			throw new ArgumentException("『" + Name + "』には『" + e.Name + "』設定項目はありません。");
		}

		/// <summary>
		/// Mirrors GetPropertyValueOn for writes, including the security demand when a scope is given.
		/// </summary>
		internal void SetPropertyValueOn(IProduireValue d, IPPropertyInfo e, IProduireValue f, IScope g)
		{
			if (!e.CanWrite)
				throw new ProduireException(304, e.Name);

			if (g != null && e.RequireAction != RequireActions.None)
				((IIreServiceContainer)g).GetSerivce<IPSecurityService>().Demand(e.RequireAction);

			if (this != e.DeclaringType)
				e = ResolvePropertyInfo(e);

			PType pType = e.DeclaringType;
			if (pType == this)
			{
				WriteProperty(d, e, f, g);
				return;
			}

			if (d is IPObject)
			{
				IPObject pObject;
				if ((d as IPObject).SelectPObject(pType, out pObject))
				{
					pType.WriteProperty(pObject, e, f, g);
					return;
				}
			}
			else
			{
				if (IsInherit(pType))
				{
					WriteProperty(d, e, f, g);
					return;
				}
			}

			throw new InvalidOperationException("『" + Name + "』には『" + e.Name + "』設定項目はありません。");
		}

		/// <summary>
		/// This base version has no indexer of its own. It asks the implemented types from last to
		/// first and then the base, and subclasses that declare indexers override it.
		/// </summary>
		public virtual bool TryGetIndexerInfo(PType[] parameters, out IPIndexerInfo indexer)
		{
			indexer = null;
			if (implements != null)
			{
				for (int i = implements.Length - 1; i != -1; i--)
				{
					if (implements[i].TryGetIndexerInfo(parameters, out indexer))
						break;
				}
			}

			if (indexer == null && inheritType != null)
				return inheritType.TryGetIndexerInfo(parameters, out indexer);

			return indexer != null;
		}

		public IPEvent[] GetEvents()
		{
			List<IPEvent> list = new List<IPEvent>();
			ListEvents(list);

			return list.ToArray();
		}

		/// <summary>
		/// イベントをメンバの一覧に加えます。
		/// </summary>
		internal void ListEvents(List<IPMemberInfo> members)
		{
			members.AddRange(GetEvents());
		}

		/// <summary>
		/// Drops events without a name, and plugin events whose reflected event carries
		/// 非表示Attribute directly; inherited attributes are not checked.
		/// </summary>
		public string[] GetEventNames()
		{
			List<IPEvent> list = new List<IPEvent>();
			ListEvents(list);

			List<string> nameList = new List<string>(list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				IPEvent eventInfo = list[i];
				if (eventInfo.Name == null)
					continue;

				if (eventInfo is PEventInfoPlugin)
				{
					if ((eventInfo as PEventInfoPlugin).EventInfo.IsDefined(typeof(非表示Attribute), false))
						continue;
				}

				nameList.Add(eventInfo.Name);
			}

			return nameList.ToArray();
		}

		/// <summary>
		/// Checks own events first. When e is set it asks the base through TryGetEvent, and it asks
		/// the implemented types whether or not e is set; their own ancestors are reached only if
		/// their TryGetEvent does so.
		/// </summary>
		internal virtual bool HasEventInHierarchy(string d, bool e)
		{
			bool result = false;
			IPEvent ec;
			if (TryGetEvent(d, out ec))
			{
				return true;
			}
			if (e && inheritType != null)
			{
				result = inheritType.TryGetEvent(d, out ec);
			}
			if (!result && implements != null)
			{
				for (int i = 0; i < implements.Length; i++)
				{
					result = implements[i].TryGetEvent(d, out ec);
					if (result)
					{
						return true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Wraps the script block f and its scope g in a BlockExecutor whose delegate matches the
		/// event's handler type, then hands that delegate to the subclass's BindEvent.
		/// </summary>
		internal bool BindEventHandler(IPObject d, IPEvent e, Torbetix.Ast.ブロック句 f, ScopeBase g)
		{
			BlockExecutor handlerDelegateGenerator = new BlockExecutor(f, g);
			Delegate handler = handlerDelegateGenerator.CreateDelegate(e.EventHandlerType);
			return BindEvent(d, e, handler);
		}

		/// <summary>
		/// Order: own fields, then the base chain, then the implemented types from first to last,
		/// which is the reverse of the property order. The first field seen for a name wins.
		/// </summary>
		public IList<IPField> GetAllFields()
		{
			List<IPField> list = new List<IPField>();
			Dictionary<string, string> table = new Dictionary<string, string>();
			CollectFields(list, table);
			return list;
		}

		void CollectFields(IList<IPField> list, Dictionary<string, string> table)
		{
			if (Fields != null)
			{
				foreach (IPField ifld in Fields)
				{
					if (!(ifld.Name != ifld.Name))
					{
						if (!table.ContainsKey(ifld.Name))
						{
							list.Add(ifld);
							table.Add(ifld.Name, null!);
						}
					}
				}
			}

			if (inheritType != null)
				inheritType.CollectFields(list, table);

			if (implements != null)
			{
				for (int i = 0; i < implements.Length; i++)
				{
					implements[i].CollectFields(list, table);
				}
			}
		}

		public IProduireValue InvokeSimple(IProduireValue receiver, IScope scope, Torbetix.Ast.Procedure procedure)
		{
			return InvokeMethod(receiver, procedure, scope);
		}

		/// <summary>
		/// Calls the first overload found, with no arguments; a name with no overloads raises
		/// ProduireException(1).
		/// </summary>
		public IProduireValue InvokeSimple(IProduireValue receiver, IScope scope, string procedureName)
		{
			手順定義[] methods;
			if (TryGetMethodInfo(procedureName, out methods))
			{
				return InvokeMethod(receiver, methods[0], scope);
			}

			throw new ProduireException(1);
		}

		/// <summary>
		/// The field's value is converted to the managed type of the field's ValueType, and a field
		/// without a ValueType passes a null target type.
		/// </summary>
		public object GetFieldValueManaged(IProduireValue receiver, IPField field)
		{
			IProduireValue result = GetFieldValue(receiver, field);
			return PConverter.ToManagedValue((IPConvertable)result, field.ValueType?.ManagedType);
		}

		public void SetFieldValueManaged(IProduireValue receiver, IPField field, object value)
		{
			IProduireValue fieldValue = PConverter.CreateValue(value);
			SetFieldValue(receiver, field, fieldValue);
		}

		/// <summary>
		/// Resolves phrase e against receiver d in two stages. The first stage dispatches on the
		/// phrase kind. If that leaves result false and e is not a constant, the second stage looks
		/// up the phrase text as a property, then a field, then a method. A property read that
		/// throws ProduireException is reported to the scope and still counts as handled, with f
		/// null.
		/// </summary>
		internal virtual bool EvaluatePhrase(IProduireValue d, Torbetix.Ast.IPhrase e, out IProduireValue f, ScopeBase g)
		{
			bool result;
			if (e is Torbetix.Ast.FunctionStyleBasePhrase)
			{
				Torbetix.Ast.FunctionStyleBasePhrase phrase = e as Torbetix.Ast.FunctionStyleBasePhrase;
				手順定義[] methods;
				if (TryGetPhraseOverloads(phrase.FunctionName, out methods))
				{
					Torbetix.Ast.Sentence sentence = Torbetix.Ast.Sentence.CreateFromPhrases(phrase.GetElements(), g);
					result = InvokeSentence(sentence, d, methods, g, out f);
				}
				else {
					result = false;
					f = null;
				}
			}
			else if (e is Torbetix.Ast.変数字句)
			{
				result = false;
				f = null;
				Torbetix.Ast.変数字句 verbPhrase = e as Torbetix.Ast.変数字句;
				if (verbPhrase.Variable is Torbetix.Ast.フィールド変数定義)
				{
					Torbetix.Ast.フィールド変数定義 vd = verbPhrase.Variable as Torbetix.Ast.フィールド変数定義;
					// The field is read only when this type inherits the field's declaring type. A
					// failed access check afterwards discards the value even when it was read.
					if (IsInherit(vd.DeclaringType))
					{
						f = GetFieldValue(d, vd);
						result = true;
					}

					if (!g.CheckAccess(vd))
					{
						f = null;
						result = false;
					}
				}
			}
			else if (e is Torbetix.Ast.IExpressionPhrase)
			{
				result = false;
				f = null;
			}
			else if (e is Torbetix.Ast.設定項目名字句
						|| e is Torbetix.Ast.メンバ名字句)
			{
				IPPropertyInfo pi;
				if (TryGetPropertyInfo(e.Text, out pi))
				{
					try
					{
						f = GetPropertyValueOn(d, pi, g);
					}
					catch (ProduireException e_)
					{
						f = null;
						g.ReportError(e_);
					}

					result = true;
				}
				else {
					f = null;
					result = false;
				}
			}
			else
			{
				f = null;
				result = false;
			}

			// Fallback lookup: a double-quoted phrase is looked up by the text of its inner
			// phrase, and every other phrase by its actual text.
			if (!(e is Torbetix.Ast.IConstantPhrase) && !result)
			{
				string key;
				if (e is Torbetix.Ast.DoubleQuotedPhrase)
					key = (e as Torbetix.Ast.DoubleQuotedPhrase).ActualPhrase.Text;
				else
					key = e.ActualText;

				IPPropertyInfo pi;
				if (TryGetPropertyInfo(key, out pi))
				{
					if (g.CheckAccess(pi))
					{
						try
						{
							f = GetPropertyValueOn(d, pi, g);
						}
						catch (ProduireException e_)
						{
							f = null;
							g.ReportError(e_);
						}
						result = true;
					}
					else {
						f = null;
						result = false;
					}
				}
				else {
					IPField vrInfo;
					if (TryGetField(key, out vrInfo))
					{
						if (g.CheckAccess(vrInfo))
						{
							f = GetFieldValue(d, vrInfo);
							result = true;
						}
						else {
							f = null;
							result = false;
						}
					}
					else {
						手順定義[] methods;
						if (TryGetMethodInfo(key, out methods))
						{
							// A sentence is resolved against all overloads, an object-access
							// phrase first becomes a sentence, and a literal calls the first
							// overload with no arguments.
							if (e is Torbetix.Ast.Sentence)
							{
								Torbetix.Ast.Sentence sentence = e as Torbetix.Ast.Sentence;
								result = InvokeSentence(sentence, d, methods, g, out f);
							}
							else if (e is Torbetix.Ast.ObjectAccessPhrase)
							{
								Torbetix.Ast.Sentence sentence = Torbetix.Ast.Sentence.CreateFromPhrases((e as Torbetix.Ast.ObjectAccessPhrase).Phrases, g);
								result = InvokeSentence(sentence, d, methods, g, out f);
							}
							else if (e is Torbetix.Ast.ILiteralPhrase)
							{
								f = InvokeMethod(d, methods[0], g);
								result = true;
							}
							else {
								throw new InvalidOperationException("原因不明の値評価エラーです。");
							}
						}
						else {
							result = false;
							f = null;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The resolver picks one of the candidate procedures for the sentence's arguments. A false
		/// result with h null means none fit or no result was produced.
		/// </summary>
		bool InvokeSentence(Torbetix.Ast.Sentence d, IProduireValue e, 手順定義[] f, ScopeBase g, out IProduireValue h)
		{
			ProcedureCallResolver verbExecutionEngin = new ProcedureCallResolver(d, g, e);
			if (verbExecutionEngin.SelectProcedure(f))
			{
				return verbExecutionEngin.TryProduceResult(true, out h);
			}

			h = null;
			return false;
		}

		/// <summary>
		/// Asks whether a value of pType can be used where this type is expected. For example, with
		/// B deriving from A, A.IsAssignable(B) returns true because B.GetInheritLevel(A) is 1.
		/// Managed wrappers are unwrapped first, and null is never assignable.
		/// </summary>
		public virtual bool IsAssignable(PType pType)
		{
			if (pType == null)
				return false;

			if (pType is PTypeManaged)
				pType = PluginManager.UnwrapManagedType(pType as PTypeManaged);

			if (this == pType)
				return true;

			return pType.IsInherit(this);
		}

		public virtual bool IsVisible(VisibilityTarget target)
		{
			return true;
		}

		/// <summary>
		/// Inherited from the nearest base that has one; it is null at the root.
		/// </summary>
		public virtual Type TypeConverterType
		{
			get
			{
				if (inheritType != null)
					return inheritType.TypeConverterType;

				return null;
			}
		}

		/// <summary>
		/// Checks in order: the value type's own converter; a primitive or string-convertible value
		/// to a string target; a string value to a target parseable from strings; number to number;
		/// array to array; this type's registered converted type; and finally the general managed
		/// conversion check.
		/// </summary>
		public virtual bool CanConvertFrom(PType valueType)
		{
			Type targetType = this.ManagedType;
			Type valueManagedType = valueType.ManagedType;

			if (valueType.TypeConverterType != null)
			{
				if (valueType.GetTypeConverter().CanConvert(valueManagedType, targetType))
					return true;
			}

			bool result = (valueType.IsPrimitive || typeof(IPStringConvertable).IsAssignableFrom(valueManagedType)) && targetType == WKTypes.文字列
						  || valueManagedType == WKTypes.文字列 && PConverter.CanConvertFromString(targetType);
			if (!result && valueType.IsNumberType && this.IsNumberType)
				result = true;

			if (!result)
				result = WKTypes.配列形.IsAssignableFrom(valueManagedType) && WKTypes.配列形.IsAssignableFrom(targetType);

			PType instance;
			if (!result && PluginManager.TryGetConvertedType(targetType, out instance))
				result = instance.IsAssignable(this);

			//.NET型システムの変換可能判定。
			IPConverter converter;
			if (!result && PConverter.CanConvert(valueManagedType, targetType, out converter))
				result = true;

			return result;
		}

		internal IPConverter GetTypeConverter()
		{
			// Created once through Activator with non-public constructors allowed, then reused on
			// later calls.
			if (TypeConverterType != null && rl == null)
				rl = (IPConverter)Activator.CreateInstance(TypeConverterType, true);

			return rl;
		}

		/// <summary>
		/// A 基本物 target accepts any managed type. Otherwise the managed type must map to a known
		/// PType that is assignable or convertible, and an unmapped type gives false.
		/// </summary>
		internal bool IsAssignableFromManaged(Type d)
		{
			if (ManagedType == typeof(基本物))
				return true;

			PType pType;
			if (PluginManager.TryGetConvertedType(d, out pType))
			{
				if (IsAssignable(pType))
					return true;

				return CanConvertFrom(pType);
			}

			return false;
		}

		/// <summary>
		/// Searches only this type's own Methods and returns the first method with that unique
		/// name, or null.
		/// </summary>
		internal 手順定義 FindMethodByUniqueName(string d)
		{
			foreach (手順定義 methodInfo in Methods)
			{
				if (methodInfo.UniqueName == d)
					return methodInfo;
			}

			return null;
		}

		/// <summary>
		/// Falls back to d itself when the name is not visible from this type, so callers always
		/// get a non-null property back.
		/// </summary>
		internal IPPropertyInfo ResolvePropertyInfo(IPPropertyInfo d)
		{
			IPPropertyInfo result;
			if (TryGetPropertyInfo(d.Name, out result))
				return result;

			return d;
		}

		public string GetDocUrl()
		{
			if (ManagedType == null)
				return null;

			object[] categories = ManagedType.GetCustomAttributes(typeof(種類Attribute), false);
			if (categories.Length > 0)
				return (categories[0] as 種類Attribute).DocUrl;

			return null;
		}

		/// <summary>
		/// This base version defers to the base chain and returns null at the root.
		/// </summary>
		public virtual IPOrdinalIndexerInfo GetOrdinalProperty(string measureWord)
		{
			if (inheritType != null)
				return inheritType.GetOrdinalProperty(measureWord);

			return null;
		}

		[自分から]
		[手順名(new string[] { "インスタンスを", "作る" })]
		public IProduireValue インスタンスを作る([で] [省略] IProduireValue[] 引数, IScope scope)
		{
			// A null argument list is treated as empty. With no arguments and a ScopeBase,
			// creation goes through the scope; otherwise the creator is the scope itself or its
			// Host. Any exception, including a ProduireException, is wrapped in a new
			// ProduireException.
			if (引数 == null)
				引数 = new IProduireValue[0];

			try
			{
				if (引数.Length == 0 && scope is ScopeBase)
					return (scope as ScopeBase).CreateInstanceWithArgs(this, false);

				ICreator cEnv = scope is ICreator ? scope as ICreator : scope.Host as ICreator;
				return CreateInstance(cEnv, false, 引数);
			}
			catch (Exception e)
			{
				throw new ProduireException(e);
			}
		}

		[自分から]
		[手順名(new string[] { "配列を", "作る" })]
		public IProduireValue 配列を作る(IScope scope)
		{
			// Outside a ScopeBase this returns a plain 配列 with no element type. Inside one it
			// builds a flexible array type of this element type and stores the result in the
			// scope.
			if (!(scope is ScopeBase))
				return new 配列();

			IProduireValue result = (scope as ScopeBase).CreateInstanceWithArgs(PTypeArray.GetArrayType(this, PTypeArray.ArrayKind.Flex), false);
			if (result != null)
				(scope as ScopeBase).StoreResult(result);

			return result;
		}

		[自分から]
		[手順名(new string[] { "手順一覧を", "取得" })]
		public 手順定義[] 手順一覧を取得()
		{
			// Lists only this type's own methods; inherited ones are not included.
			List<手順定義> list = new List<手順定義>();
			foreach (手順定義 pm in Methods)
				list.Add(pm);

			return list.ToArray();
		}

		[自分から]
		[手順名(new string[] { "手順情報を", "取得" })]
		public 手順定義[] 手順情報を取得([という] string 名前)
		{
			List<手順定義> list = new List<手順定義>();
			foreach (手順定義 pm in Methods)
			{
				if (pm.UniqueName == 名前)
					list.Add(pm);
			}

			return list.ToArray();
		}

		[自分から]
		[手順名(new string[] { "設定項目一覧を", "取得" })]
		public IPPropertyInfo[] 設定項目一覧を取得()
		{
			// Lists only this type's own Properties values. Unlike GetAllProperties it neither
			// skips alias keys nor adds inherited properties.
			List<IPPropertyInfo> list = new List<IPPropertyInfo>();
			foreach (IPPropertyInfo pi in Properties.Values)
				list.Add(pi);

			return list.ToArray();
		}

		[自分から]
		[手順名(new string[] { "設定項目情報を", "取得" })]
		public IPPropertyInfo 設定項目情報を取得([という] string 名前)
		{
			// Returns null when the name is not found anywhere in the hierarchy.
			IPPropertyInfo result;
			TryGetPropertyInfo(名前, out result);

			return result;
		}

		[自分から]
		[手順名(new string[] { "取得" })]
		public IProduireValue 取得([を] string プロパティ名, IScope scope)
		{
			IPPropertyInfo propInfo;
			if (!TryGetPropertyInfo(プロパティ名, out propInfo))
				throw new ProduireException(プロパティ名 + "というプロパティが見つかりません。");

			if (!propInfo.IsStatic)
				throw new ProduireException(プロパティ名 + "は、静的プロパティではありません。");

			if (!propInfo.CanRead)
				throw new ProduireException(プロパティ名 + "は、設定専用です。");

			return GetPropertyValueOn(null, propInfo, scope);
		}

		[自分で]
		[手順名(new string[] { "設定" })]
		public void 設定([へ] string プロパティ名, [を] IProduireValue 値, IScope scope)
		{
			IPPropertyInfo propInfo;
			if (!TryGetPropertyInfo(プロパティ名, out propInfo))
				throw new ProduireException(プロパティ名 + "というプロパティが見つかりません。");

			if (!propInfo.IsStatic)
				throw new ProduireException(プロパティ名 + "は、静的プロパティではありません。");

			if (!propInfo.CanWrite)
				throw new ProduireException(プロパティ名 + "は、取得専用です。");

			SetPropertyValueOn(null, propInfo, 値, scope);
		}

		[自分から]
		[手順名(new string[] { "取得" })]
		public object 取得([助詞("にて")] IProduireValue target, [を] string プロパティ名, IScope scope)
		{
			IPPropertyInfo pi;
			if (!TryGetPropertyInfo(プロパティ名, out pi))
				throw new ProduireException(プロパティ名 + "というプロパティが見つかりません。");

			if (pi.IsStatic)
				throw new ProduireException(プロパティ名 + "は、プロパティではありません。");

			if (!pi.CanRead)
				throw new ProduireException(プロパティ名 + "は、設定専用です。");

			return GetPropertyValueOn(target, pi, scope);
		}

		[自分で]
		[手順名(new string[] { "設定" })]
		public void 設定([助詞("にて")] IProduireValue target, [へ] string プロパティ名, [を] IProduireValue 値, IScope scope)
		{
			IPPropertyInfo pi;
			if (!TryGetPropertyInfo(プロパティ名, out pi))
				throw new ProduireException(プロパティ名 + "というプロパティが見つかりません。");

			if (pi.IsStatic)
				throw new ProduireException(プロパティ名 + "は、プロパティではありません。");

			if (!pi.CanWrite)
				throw new ProduireException(プロパティ名 + "は、取得専用です。");

			SetPropertyValueOn(target, pi, 値, scope);
		}

		[自分から]
		[手順名(new string[] { "変数値を", "取得" })]
		public object 変数値を取得([助詞("にて")] IProduireValue target, [という] string 名前)
		{
			IPField field;
			if (!TryGetField(名前, out field))
				throw new ProduireException(名前 + "という変数が見つかりません。");

			return GetFieldValue(target, field);
		}

		[自分から]
		[手順名(new string[] { "変数値を", "取得" })]
		public IProduireValue 変数値を取得([という] string 名前)
		{
			IPField field;
			if (!TryGetField(名前, out field))
				throw new ProduireException(名前 + "という変数が見つかりません。");

			return GetFieldValue(null, field);
		}

		[自分で]
		[手順名(new string[] { "変数値を", "設定" })]
		public void 変数値を設定([へ] string 名前, [を] IProduireValue 値)
		{
			IPField field;
			if (!TryGetField(名前, out field))
				throw new ProduireException(名前 + "という変数が見つかりません。");

			SetFieldValue(null, field, 値);
		}

		[自分で]
		[手順名(new string[] { "変数値を", "設定" })]
		public void 変数値を設定([助詞("にて")] IProduireValue target, [へ] string 名前, [を] IProduireValue 値)
		{
			IPField field;
			if (!TryGetField(名前, out field))
				throw new ProduireException(名前 + "という変数が見つかりません。");

			SetFieldValue(target, field, 値);
		}

		[自分から]
		[手順名(new string[] { "変数情報を", "取得" })]
		public IPField 変数情報を取得([という] string 名前)
		{
			// Returns null when no field of that name is found.
			IPField result;
			TryGetField(名前, out result);

			return result;
		}

		/// <summary>
		/// Converts this type value to a managed Type, to the PType itself or to its name; any
		/// other request returns false with result null.
		/// </summary>
		public virtual bool ToManagedValue(Type managedType, out object result)
		{
			if (managedType == WKTypes.Type)
				result = ManagedType;
			else if (managedType == typeof(PType))
				result = this;
			else if (managedType == WKTypes.String)
				result = Name;
			else {
				result = null;
				return false;
			}
			return true;
		}

		public PType ProduireType
		{
			get { return this; }
		}

		public virtual bool IsOperatable
		{
			get
			{
				return operatorList != null && operatorList.Count > 0;
			}
		}

		/// <summary>
		/// メッセージに出す型の名前です。型がないときは「なんでも」とします。
		/// </summary>
		public static string GetFriendlyName(PType ptype)
		{
			return ptype == null ? "なんでも" : ptype.Name;
		}

		/// <summary>
		/// A managed type that maps to no PType falls back to its CLR Name, and a null type yields
		/// the same text as a null PType.
		/// </summary>
		public static string GetFriendlyName(Type managed)
		{
			if (managed == null)
				return GetFriendlyName((PType)null);
			PType ptype = PluginManager.ConvertType(managed);
			return ptype != null ? GetFriendlyName(ptype) : managed.Name;
		}

		/// <summary>
		/// Null is always variant. A type defined in script (Construct) never is, even when its
		/// managed type is object-like, and every other type is judged by its managed type.
		/// </summary>
		public static bool IsVariant(PType ptype)
		{
			if (ptype == null)
				return true;

			if (ptype is Torbetix.Ast.Construct)
				return false;

			return IsVariant(ptype.ManagedType);
		}

		public static bool IsVariant(Type managed)
		{
			if (managed == null)
				return true;

			if (managed == WKTypes.Object)
				return true;

			if (managed == typeof(Torbetix.CoreLibrary.基本物))
				return true;

			if (managed == WKTypes.IProduireValue)
				return true;

			if (managed == typeof(IPValueType))
				return true;

			return false;
		}

		/// <summary>
		/// Finds a common type for two values, with equal inputs returning the first. For numbers
		/// the wider kind wins, for example 整数 with 長整数 gives 長整数. Otherwise ptype1 climbs its base
		/// chain until it accepts ptype2. Without a base, it recurses through its most specific
		/// implemented type. When nothing fits, the IProduireValue type is returned.
		/// </summary>
		public static PType MergeType(PType ptype1, PType ptype2)
		{
			if (ptype1 == ptype2)
				return ptype1;

			PType result;
			if (ptype1.IsNumberType && ptype2 != null && ptype2.IsNumberType)
			{
				// A positive n means ptype1 is the narrower of a known pair, and a negative n
				// means it is the wider. Zero, meaning the same kind or an unlisted pair, prefers
				// a fixed-decimal side and then the general 数値 type.
				int n = GetComparingNumberType(ptype1, ptype2);
				if (n < 0)
					return ptype1;

				if (n > 0)
					return ptype2;

				if (ptype1.PrimitiveType == PPrimitiveType.固定小数)
					return ptype1;

				if (ptype2.PrimitiveType == PPrimitiveType.固定小数)
					return ptype2;

				return PluginManager.ConvertType(WKTypes.数値);
			}

			if (ptype1.IsAssignable(ptype2))
				result = ptype1;
			else {
				if (ptype1.InheritType != null)
				{
					result = MergeType(ptype1.InheritType, ptype2);
				}
				else {
					result = null;
					PType[] implIds = ptype1.Implements;
					if (implIds != null)
					{
						// v[i] counts the siblings that implIds[i] accepts, and the one accepting
						// the fewest is the most specific. For example, with [I1, I2] where I1
						// accepts I2, v is [1, 0] and I2 is picked; ties keep the earlier index.
						int[] v = new int[implIds.Length];
						int minCount = implIds.Length;

						int minIndex = -1;
						for (int i = 0; i < implIds.Length; i++)
						{
							for (int j = 0; j < implIds.Length; j++)
							{
								if (i != j)
								{
									if (implIds[i].IsAssignable(implIds[j]))
										v[i]++;
								}
							}

							if (minCount > v[i])
							{
								minCount = v[i];
								minIndex = i;
							}
						}

						// minCount starts above any possible count, so minIndex stays -1 only for
						// an empty array.
						if (minIndex != -1)
							result = MergeType(implIds[minIndex], ptype2);
					}

					if (result == null)
						result = PluginManager.ConvertType(WKTypes.IProduireValue);
				}
			}

			return result;
		}

		/// <summary>
		/// Ranks value type e against target type d in this order: same type Perfect; subtype
		/// Matched; variant target Matched; variant value Positive; delegate Perfect; numeric
		/// widening Matched; array Matched; convertible or both primitive Positive; otherwise
		/// Mismatched. A null d is variant and gives Matched.
		/// </summary>
		internal static MatchLevels GetMatchLevel(PType d, PType e)
		{
			if (d != null && d.IsAssignable(e))
			{
				if (d == e)
					return MatchLevels.Perfect;

				return MatchLevels.Matched;
			}

			if (IsVariant(d))
				return MatchLevels.Matched;

			if (IsVariant(e))
				return MatchLevels.Positive;

			if (IsDelegateCompatible(d, e))
				return MatchLevels.Perfect;

			if (IsNumberAssignable(d, e))
				return MatchLevels.Matched;

			if (PTypeArray.IsArrayAssignable(e, d))
				return MatchLevels.Matched;

			if (d.CanConvertFrom(e) || d.IsPrimitive && e.IsPrimitive)
				return MatchLevels.Positive;

			return MatchLevels.Mismatched;
		}

		/// <summary>
		/// Like GetMatchLevel but with a managed target type. An object target always matches, a
		/// null value type is Positive, and arrays compare their element types recursively.
		/// </summary>
		internal static MatchLevels GetMatchLevelForType(Type d, PType e)
		{
			if (d == WKTypes.Object)
				return MatchLevels.Matched;

			if (e == null)
				return MatchLevels.Positive;

			PType propType = PTypeManaged.GetInstance(d);
			if (propType.IsAssignable(e))
				return MatchLevels.Perfect;

			if (e.IsInherit(propType))
				return MatchLevels.Perfect;

			if (d.IsAssignableFrom(e.ManagedType))
				return MatchLevels.Perfect;

			if (PluginManager.TryGetConvertedType(d, out propType))
			{
				if (propType.IsAssignable(e))
					return MatchLevels.Perfect;

				if (propType.CanConvertFrom(e))
					return MatchLevels.Matched;

				return MatchLevels.Mismatched;
			}

			if (d.IsArray && e.IsArray)
				return GetMatchLevelForType(d.GetElementType(), (e as PTypeArray).ElementPType);

			// An enum target accepts any string-convertible value at Matched level.
			if (d.IsEnum && typeof(IPStringConvertable).IsAssignableFrom(e.ManagedType))
				return MatchLevels.Matched;

			return MatchLevels.Mismatched;
		}

		internal static bool IsDelegateCompatible(PType d, PType e)
		{
			if (d == null || e == null)
				return false;

			return d.ManagedType == typeof(PDelegate) && typeof(IProduireDelegate).IsAssignableFrom(e.ManagedType);
		}

		/// <summary>
		/// Tests a fixed list of narrower-then-wider pairs in order, and the first pair the two
		/// kinds form decides the result. Same kinds, or pairs not listed such as 短整数 with 長整数,
		/// give 0.
		/// </summary>
		static int GetComparingNumberType(PType ptype1, PType ptype2)
		{
			int n = CompareNumberKinds(ptype1, ptype2, PPrimitiveType.短整数, PPrimitiveType.整数);
			if (n != 0)
				return n;

			n = CompareNumberKinds(ptype1, ptype2, PPrimitiveType.短整数, PPrimitiveType.浮動小数);
			if (n != 0)
				return n;

			n = CompareNumberKinds(ptype1, ptype2, PPrimitiveType.整数, PPrimitiveType.長整数);
			if (n != 0)
				return n;

			n = CompareNumberKinds(ptype1, ptype2, PPrimitiveType.整数, PPrimitiveType.浮動小数);
			if (n != 0)
				return n;

			n = CompareNumberKinds(ptype1, ptype2, PPrimitiveType.整数, PPrimitiveType.倍浮動小数);
			if (n != 0)
				return n;

			n = CompareNumberKinds(ptype1, ptype2, PPrimitiveType.浮動小数, PPrimitiveType.倍浮動小数);
			if (n != 0)
				return n;

			return 0;
		}

		/// <summary>
		/// Returns 1 when d is the narrower kind f and e the wider kind g, -1 for the reverse, and
		/// 0 when the two kinds do not form this pair.
		/// </summary>
		static int CompareNumberKinds(PType d, PType e, PPrimitiveType f, PPrimitiveType g)
		{
			bool h1 = f == d.PrimitiveType;
			bool h2 = f == e.PrimitiveType;
			bool l1 = g == d.PrimitiveType;
			bool l2 = g == e.PrimitiveType;

			if (h1 && l2)
				return 1;

			if (l1 && h2)
				return -1;

			return 0;
		}

		/// <summary>
		/// True for the same kind, or when the target is the wider member of a listed pair. For
		/// example, a 長整数 target with a 整数 value gives -1 from the (整数, 長整数) pair, so the result is
		/// true.
		/// </summary>
		public static bool IsNumberAssignable(PType target, PType value)
		{
			if (target == null || value == null)
				return false;

			if (!target.IsNumberType || !value.IsNumberType)
				return false;

			PPrimitiveType targetNumberKind = target.PrimitiveType;
			PPrimitiveType valueNumberKind = value.PrimitiveType;

			if (targetNumberKind == valueNumberKind)
				return true;

			if (GetComparingNumberType(target, value) < 0)
				return true;

			return false;
		}

		/// <summary>
		/// Returns the wrapped managed object, or the value itself for script-class values, and
		/// null for anything else.
		/// </summary>
		internal static object? GetManagedValue(IProduireValue d)
		{
			if (d is IPManagedValue)
				return (d as IPManagedValue).ManagedObject;

			if (d is IProduireClass)
				return d;

			return null;
		}

		internal static Type GetUnreferencedType(Type d)
		{
			// The FullName of a by-reference type ends in '&'; dropping it and resolving the name
			// by string gives the underlying type.
			if (d.IsByRef)
				d = Type.GetType(d.FullName.Substring(0, d.FullName.Length - 1));

			return d;
		}

		internal static bool IsEitherAssignable(PType d, PType e)
		{
			if (d != null && d.IsAssignable(e))
				return true;

			if (e != null && e.IsAssignable(d))
				return true;

			return false;
		}

		/// <summary>
		/// A variant target scores only Positive here, lower than the Matched it gets from
		/// GetMatchLevel.
		/// </summary>
		internal static MatchLevels GetConvertibleMatch(PType d, PType e)
		{
			if (IsVariant(d))
				return MatchLevels.Positive;

			if (d.IsAssignable(e))
				return MatchLevels.Perfect;

			if (d.CanConvertFrom(e))
				return MatchLevels.Matched;

			return MatchLevels.Mismatched;
		}

		public static object GetPropertyValueManaged(IPObject target, IPPropertyInfo propInfo, IScope callerScope)
		{
			return PConverter.ToManagedValue((IPConvertable)target.ProduireType.GetPropertyValueOn(target, propInfo, callerScope), propInfo.ManagedType);
		}

		/// <summary>
		/// Passes no scope, so GetPropertyValueOn skips its security demand; the value is
		/// dispatched through the target's own type.
		/// </summary>
		public static T GetPropertyValueManaged<T>(IPObject target, IPPropertyInfo propInfo)
		{
			return (T)PConverter.ToManagedValue((IPConvertable)target.ProduireType.GetPropertyValueOn(target, propInfo, null), typeof(T));
		}

		/// <summary>
		/// The managed value is wrapped first, then written through the receiver's own type with
		/// the caller's scope.
		/// </summary>
		public static void SetPropertyValueManaged(IProduireValue receiver, IPPropertyInfo propInfo, object value, IScope callerScope)
		{
			IProduireValue propValue = PConverter.CreateValue(value);
			receiver.ProduireType.SetPropertyValueOn(receiver, propInfo, propValue, callerScope);
		}

		/// <summary>
		/// Each supplied argument is converted to the matching indexer parameter type. The flag is
		/// passed through to ConvertTo unchanged, and the managed result is wrapped again as a
		/// script value.
		/// </summary>
		internal static IProduireValue GetIndexedValue(IProduireValue d, IPIndexerInfo e, IProduireValue[] f, bool g)
		{
			System.Reflection.ParameterInfo[] parameters = e.Parameters;
			object[] args = new object[parameters.Length];
			for (int i = 0; i < f.Length; i++)
			{
				args[i] = PConverter.ConvertTo(f[i], parameters[i].ParameterType, g);
			}

			return PConverter.CreateValue(e.GetIndexerValue(d, args));
		}

		internal static void SetIndexedValue(IProduireValue d, IPIndexerInfo e, IProduireValue[] f, IProduireValue g, bool h)
		{
			System.Reflection.ParameterInfo[] parameters = e.Parameters;
			object[] args = new object[parameters.Length];
			for (int i = 0; i < f.Length; i++)
			{
				args[i] = PConverter.ConvertTo(f[i], parameters[i].ParameterType, h);
			}

			// The assigned value is converted to the indexer's property type with the same flag as
			// the arguments.
			object value = PConverter.ConvertTo(g, e.PropertyType, h);
			e.SetIndexerValue(d, args, value);
		}

		public static bool IsTypeOf(PType pType, PPrimitiveType kind)
		{
			if (pType == null)
				return false;

			return pType.PrimitiveType == kind;
		}

		public static bool IsStringType(PType pType)
		{
			if (pType == null)
				return false;

			return pType.PrimitiveType == PPrimitiveType.文字列;
		}

		public static bool IsNumber(PType pType)
		{
			// True only for plugin-backed types that report IsNumberType.
			return pType is PTypePlugin && pType.IsNumberType;
		}

		/// <summary>
		/// A null input gives null. A null element leaves a null entry, which the matching helpers
		/// then treat as variant.
		/// </summary>
		internal static PType[] GetProduireTypes(IProduireValue[] d)
		{
			if (d == null)
				return null;

			PType[] idArray = new PType[d.Length];
			for (int i = 0, c = idArray.Length; i < c; i++)
			{
				if (d[i] != null)
					idArray[i] = d[i].ProduireType;
			}

			return idArray;
		}

		/// <summary>
		/// Applies the same three checks in the same order as GetConvertibleMatch.
		/// </summary>
		internal static MatchLevels GetConvertibleMatch2(PType d, PType e)
		{
			if (IsVariant(d))
				return MatchLevels.Positive;

			if (d.IsAssignable(e))
				return MatchLevels.Perfect;

			if (d.CanConvertFrom(e))
				return MatchLevels.Matched;

			return MatchLevels.Mismatched;
		}
	}
}
