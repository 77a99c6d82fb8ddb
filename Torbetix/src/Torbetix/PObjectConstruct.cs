/*
 * Represents one script-defined prototype object, either static (always so for a GlobalConstruct)
 * or an ordinary instance, with its members held in a ConstructScope2 or a GlobalScope2. Creation
 * runs in a fixed order. The constructor builds the scope; InitializeInstance then picks a
 * constructor procedure from the argument types and evaluates its base-constructor arguments. It
 * next builds the inherited object, binds event procedures, runs field and assignment initializers
 * and finally the constructor body. Type tests, child lookups and conversions fall back to the
 * inherited object, and disposal runs finally code down the inheritance chain.
 */
using System;
using System.Collections.Generic;
using Torbetix.TypeModel;
using Torbetix.Ast;
using PVariable = Torbetix.Ast.PVariable;
using Parsing;
using Bindings;
using App.Invocation;

namespace Torbetix
{
	/// <summary>
	/// プロトタイプを表すオブジェクト。
	/// </summary>
	public sealed class PObjectConstruct : IPObject, IProduireValue, IPConvertable, IPManagedValue, IInspectable, IDisposable
	{
		/// <summary>
		/// Scope that holds this object's fields and runs its procedures; every procedure started
		/// here uses it as the owning scope.
		/// </summary>
		private readonly ConstructScope2 main;
		private readonly Torbetix.Ast.Construct baseConstruct;
		private readonly bool isStatic;
		/// <summary>
		/// Base object set by CreateInheritance; null when the construct has no inherited type and
		/// none was passed in.
		/// </summary>
		private IPObject inheritance;
		/// <summary>
		/// Guard for GetInspectData: it is 1 while this object's inspection is in progress, so a
		/// reference back to itself yields a placeholder instead of endless recursion.
		/// </summary>
		private int processing = 0;

		#region コンストラクタ
		internal PObjectConstruct( ScriptEngine engine, Torbetix.Ast.GlobalConstruct c )
			: this( engine, c, false )
		{
		}
		internal PObjectConstruct( ScriptEngine engine, Torbetix.Ast.Construct c, bool isStatic )
		{
			// A GlobalConstruct is always static, whatever the caller passed.
			if( c is Torbetix.Ast.GlobalConstruct )
			{
				isStatic = true;
			}
			if( isStatic )
			{
				// A static object registers itself in the root scope's TypeInstances under its
				// construct before its scope is built, so later lookups of that construct reach
				// this instance.
				engine.RootScope.TypeInstances[ c ] = this;
			}
			this.isStatic = isStatic;
			this.baseConstruct = c;
			if( c is Torbetix.Ast.GlobalConstruct )
			{
				this.main = new GlobalScope2( engine, this );
			}
			else
			{
				this.main = new ConstructScope2( engine, this, isStatic );
			}
		}
		#endregion
		#region メソッド

		internal bool InitializeInstance( ScopeBase scope, IProduireValue[] args, IPObject inheritanceObject )
		{
			PType[] types;
			FixedProcedure construct;
			// 引数を型配列に変換する
			if( args != null && args.Length > 0 )
			{
				// Argument types are collected only to choose the constructor; a null argument
				// leaves its slot null.
				types = new PType[ args.Length ];
				for( int i = 0; i < types.Length; i++ )
				{
					if( args[ i ] != null )
					{
						types[ i ] = args[ i ].ProduireType;
					}
				}
			}
			else
			{
				types = null;
			}

			// コンストラクタを決定
			construct = this.baseConstruct.GetEntryCode( types );
			// プロトタイプ宣言を検査
			if( construct == null )
			{
				// When nothing matches, the error is raised only if the construct declares at
				// least one FixedProcedure. A construct with none proceeds with construct left
				// null.
				int count = 0;
				for( int i = 0; i < this.baseConstruct.CodeList.Count; i++ )
				{
					if( this.baseConstruct.CodeList[ i ] is Torbetix.Ast.FixedProcedure )
					{
						count++;
					}
				}
				if( count > 0 )
				{
					throw new ProduireException( 125, new object[]
					{
						this.baseConstruct.Name
					} );
				}
			}
			// Access rules apply only to non-static objects; a failed check returns false before
			// anything is initialized.
			if( construct != null && ( !this.isStatic ) && ( !scope.CheckAccess( construct ) ) )
			{
				return false;
			}
			#region コンストラクタの実引数を評価
			// コンストラクタの引数を評価する。
			IProduireValue[] conArgs;
			if( construct != null && construct.ConstructorParamList != null )
			{
				List<Torbetix.Ast.IPhrase> phrases = construct.ConstructorParamList;

				conArgs = new IProduireValue[ phrases.Count ];
				for( int i = 0; i < phrases.Count; i++ )
				{
					// A parameter phrase that names a constructor argument is copied straight from
					// args by its allocationIndex, so an index of 1 takes args[1]. Any other
					// phrase is evaluated in this object's scope, and a failed evaluation aborts
					// with false.
					if( phrases[ i ] is Torbetix.Ast.変数字句 &&
						( phrases[ i ] as Torbetix.Ast.変数字句 ).Variable is Torbetix.Ast.PArgVariable )
					{
						int index = ( ( phrases[ i ] as Torbetix.Ast.変数字句 ).Variable as Torbetix.Ast.PArgVariable ).allocationIndex;
						conArgs[ i ] = args[ index ];
					}
					else
					{
						if( this.main.TryEvaluateOrdinal( phrases[ i ], out conArgs[ i ] ) == false )
						{
							return false;
						}
					}
				}
			}
			else
			{
				conArgs = null;
			}
			#endregion
			#region プロトタイプを初期化
			// The evaluated conArgs go to the creation of the inherited type, while the
			// constructor body later receives the original args.
			this.CreateInheritance( scope, conArgs, inheritanceObject );

			// An empty event object name binds each event-handler procedure, by its full name, to
			// this object's own events.
			this.BindEventProcedures( this, "" );

			var engine = scope.Engine;
			// Returns false without running any initializer when the call depth check fails.
			if( this.main.CheckCallDepth() == false )
			{
				return false;
			}

			// 静的な初期化処理
			var runner = new ScriptRunner( engine );

			foreach( var element in this.baseConstruct.CodeList )
			{
				// Declarations are skipped, and executable statements in CodeList run in source
				// order. currentStatement is set first so that errors are reported against the
				// statement being run.
				if( ( element is Torbetix.Ast.IDeclarationCode ) == false )
				{
					this.main.currentStatement = element as IStatement;
					if( element is Torbetix.Ast.DeclareFieldStatement )
					{
						var field = element as Torbetix.Ast.DeclareFieldStatement;
						// A static object runs both static and instance field initializers; an
						// instance object runs only those not marked static.
						if( field.IsStatic == this.isStatic || field.IsStatic == false )
						{
							this.ProcessStaticInitialization( field, runner );
						}
					}
					else if( element is Torbetix.Ast.変数宣言句 )
					{
						var varDeclare = element as Torbetix.Ast.変数宣言句;
						this.ProcessStaticInitialization( varDeclare, runner );
					}
					else if( element is Torbetix.Ast.代入文 )
					{
						var ass = element as Torbetix.Ast.代入文;
						this.ProcessStaticInitialization( ass, runner );
					}
					// Checked after each statement, so a stop request halts initialization and
					// skips the constructor.
					if( engine.EngineStatus == EngineState.Stop )
					{
						return false;
					}
				}
			}
			#endregion

			#region コンストラクタを評価
			if( construct != null )
			{
				var exec = new ProcedureScope( construct, this.main, scope );
				try
				{
					// Errors from the constructor body are reported through the procedure scope
					// rather than thrown, so InitializeInstance still returns true.
					exec.RunProcedure( runner, args );
				}
				catch( ProduireException e )
				{
					exec.ReportError( e );
				}
			}
			#endregion
			#region ファイナライザ
			if( this.baseConstruct.FinallyCode != null )
			{
				// Only objects with finally code are registered, so the scope later disposes them
				// and Dispose runs RunFinally.
				scope.RegisterDisposable( this );
			}
			#endregion
			return true;
		}

		/// <summary>
		/// プロトタイプ初期化処理を行う
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="args"></param>
		/// <param name="inheritanceObject"></param>
		internal void CreateInheritance( ScopeBase scope, IProduireValue[] args,
			IPObject inheritanceObject )
		{
			// プロトタイプ継承を行う
			if( inheritanceObject != null )
			{
				// An object passed in by the caller becomes the base as is, and args are not used.
				this.inheritance = inheritanceObject;
				if( main != null )
				{
					this.main.SetInheritedScope( scope.Engine, this.inheritance );
				}
			}
			else if( this.baseConstruct.InheritType != null )
			{
				// Otherwise the base is created from InheritType with the evaluated constructor
				// arguments; a result that is not an IPObject raises error 305 with the inherited
				// type's name.
				this.inheritance = this.baseConstruct.InheritType.CreateInstance( scope.Engine, false, args ) as IPObject;
				if( this.inheritance == null )
				{
					throw new ProduireException( 305, new object[]
					{
						this.baseConstruct.InheritType.Name
					} );
				}
				else
				{
					if( main != null )
					{
						this.main.SetInheritedScope( scope.Engine, this.inheritance );
					}
				}
			}
		}

		private void ProcessStaticInitialization( Torbetix.Ast.IStatement statement, ScriptRunner runner )
		{
			var engine = this.main.Engine;
			try
			{
				StatementAction invoker;
				// A registered statement handler is preferred; otherwise a phrase is evaluated for
				// its side effects and its result is discarded.
				if( engine.TryGetStatementHandler( statement, out invoker ) )
				{
					invoker.Invoke( statement, runner, this.main );
				}
				else if( statement is Torbetix.Ast.IPhrase )
				{
					var phrase = statement as Torbetix.Ast.IPhrase;
					IProduireValue result;
					var func = engine.GetValueHandler( phrase );
					func.Invoke( phrase, out result, false, this.main );
				}
			}
			catch( ProduireException thisException )
			{
				// Failures are reported through the scope and not rethrown, so one failing
				// initializer does not stop the rest.
				this.main.ReportError( thisException );
			}
			catch( Exception thisException )
			{
				this.main.ReportException( thisException );
			}
		}

		internal IProduireValue RunDefaultProcedure()
		{
			// Runs the construct's default procedure in this object's scope with no arguments and
			// returns its result.
			var procRun = new ProcedureScope( this.baseConstruct.DefaultProcedure, this.main );
			var runner = new ScriptRunner( procRun.Engine );
			return procRun.RunProcedure( runner, new IProduireValue[ 0 ] );
		}
		#endregion

		#region IPObject メンバ

		public bool EqualReference( IPObject pobject )
		{
			return pobject == this;
		}

		public bool SelectPObject( PType searchType, out IPObject result )
		{
			// Matches in order: this object's own construct, then anything the inherited object
			// matches (which may hand back the base object rather than this), then any implemented
			// interface.
			if( this.baseConstruct == searchType )
			{
				result = this;
				return true;
			}
			if( this.inheritance != null && this.inheritance.SelectPObject( searchType, out result ) )
			{
				return true;
			}
			var ifaces = this.baseConstruct.Implements;
			if( ifaces != null )
			{
				for( int i = 0; i < ifaces.Length; i++ )
				{
					if( ifaces[ i ] == searchType )
					{
						result = this;
						return true;
					}
				}
			}
			result = null;
			return false;
		}

		internal void BindEventProcedures( IPObject produceObject, string eventObjectName )
		{
			PType produceObjectType = produceObject.ProduireType;
			// No events are bound while a designer site service is present.
			if( this.main.Engine.GetSerivce<IPDesignerSite>() != null )
			{
				return;
			}
			Procedure[] inits = this.baseConstruct.GetProcedures( Procedure.ProcedureKinds.EventHandle );
			// Nothing is bound when there are no event handlers or the object name is null.
			if( inits.Length == 0 || eventObjectName == null )
			{
				return;
			}
			List<EventProcedurePair> initEventPairs = new List<EventProcedurePair>();
			foreach( Procedure init in inits )
			{
				string name = init.Name;
				if( eventObjectName.Length == 0 )
				{
					// The binding result is ignored in this mode, so a handler whose name matches
					// no event is left unbound without an error.
					this.LoadEventByName( produceObject, name, init );
				}
				else
				{
					int index;
					string eventName;

					// Names without 'が' are skipped. The object part may end at the first or the
					// last 'が', or the name may start with the object name plus 'の'. For object
					// 'X', 'XがY' gives event 'Y'; 'XのYがZ' gives 'YがZ', because neither 'が' prefix
					// equals 'X'.
					index = name.IndexOf( 'が' );
					if( index != -1 )
					{
						int index2 = name.LastIndexOf( 'が' );
						if( NamingComparer.Default.Equals( name.Substring( 0, index ), eventObjectName ) )
						{
							eventName = name.Substring( index + 1, name.Length - index - 1 );
						}
						else if( NamingComparer.Default.Equals( name.Substring( 0, index2 ), eventObjectName ) )
						{
							eventName = name.Substring( index2 + 1, name.Length - index2 - 1 );
						}
						else
						{
							string eventNamespace = eventObjectName + "の";
							if( name.Length > eventNamespace.Length &&
								NamingComparer.Default.Equals( name.Substring( 0, eventNamespace.Length ), eventNamespace ) )
							{
								index = eventObjectName.Length + 1;
								eventName = name.Substring( index, name.Length - index );
							}
							else
							{
								eventName = null;
							}
						}
						if( eventName != null )
						{
							initEventPairs.Add( new EventProcedurePair( eventName, init ) );
						}
					}
				}
			}
			// 取得できたイベントの数は合っている？
			foreach( EventProcedurePair pair in initEventPairs )
			{
				// All names are parsed before any is bound; the first one the object's type cannot
				// bind throws error 306 with the type name and event name.
				if( !this.LoadEventByName( produceObject, pair.EventName, pair.Procedure ) )
				{
					throw new ProduireException( 306, new object[]
					{
						produceObjectType.Name,
						pair.EventName
					} );
				}
			}
		}
		/// <summary>
		/// 指定されたオブジェクトのメンバに指定されたイベントを登録します。
		/// </summary>
		/// <param name="produceObject">インスタンス。</param>
		/// <param name="name">イベント名</param>
		/// <param name="procedure">イベントハンドル</param>
		private bool LoadEventByName( IPObject produceObject, string name, Procedure procedure )
		{
			PType type = produceObject.ProduireType;
			IPEvent info;
			// False when the object's type has no event with that name; otherwise the scope's
			// BindEvent decides.
			if( type.TryGetEvent( name, out info ) )
			{
				return this.main.BindEvent( produceObject, info, procedure );
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 指定された手順をこのインスタンス上で実行します。
		/// </summary>
		/// <param name="procedure">実行する手順。</param>
		/// <param name="args">マネージドの引数。</param>
		/// <returns>実行結果。手順でない場合は null。</returns>
		internal object InvokeProcedure( 手順定義 procedure, object[] args )
		{
			if( procedure is Procedure )
			{
				var exec = new ProcedureScope( procedure as Procedure, this.main );
				var runner = new ScriptRunner( exec.Engine );
				IProduireValue[] values = new IProduireValue[ args.Length ];
				for( int i = 0; i < args.Length; i++ )
				{
					// Each managed argument is converted with PConverter.CreateValue, in order,
					// before the procedure runs in this object's scope.
					values[ i ] = PConverter.CreateValue( args[ i ] );
				}
				return exec.RunProcedure( runner, values );
			}
			// A procedure that is not a Procedure yields null without running.
			return null;
		}

		public bool Run( Procedure procedure )
		{
			var exec = new ProcedureScope( procedure, this.main );
			var runner = new ScriptRunner( exec.Engine );
			exec.RunProcedure( runner, new IProduireValue[ 0 ] );
			// Returns false when the execution state after the run equals TokenPriority.Highest.
			return exec.ExecutionState() != TokenPriority.Highest;
		}

		public IPObject GetChild( Torbetix.Ast.IPhrase phrase, bool recursive, IScope scope )
		{
			// Child lookups are delegated only to the inherited object; without one the result is
			// null.
			return ( this.inheritance == null ) ? null : this.inheritance.GetChild( phrase, recursive, scope );
		}

		#endregion

		#region IProduceValue の実装
		public bool ToManagedValue( Type managedType, out object result )
		{
			// Order matters. IProduireValue and any IPObject-compatible type give this object, and
			// string gives GetDebugName. Only then does an inherited object take over. With a base
			// present, even a null managedType is passed to PConverter.ConvertTo, and the result
			// counts as success.
			if( WKTypes.IProduireValue == managedType )
			{
				result = this;
			}
			else if( WKTypes.IPObject.IsAssignableFrom( managedType ) )
			{
				result = this;
			}
			else if( managedType == WKTypes.String )
			{
				result = this.GetDebugName();
			}
			else if( this.inheritance != null )
			{
				result = PConverter.ConvertTo( this.inheritance, managedType );
			}
			else if( managedType == null )
			{
				result = this;
			}
			else
			{
				result = null;
				return false;
			}
			return true;
		}

		public IInspectData GetInspectData()
		{
			// Re-entry while this object is already being inspected returns a placeholder naming
			// the construct.
			if( this.processing == 1 )
			{
				return new StringInspectData( "[循環するため省略](" + this.baseConstruct.Name + ")" );
			}
			this.processing++;
			List<IInspectData> result = new List<IInspectData>();
			List<PVariable> allFields = new List<PVariable>();
			foreach( PVariable label in this.baseConstruct.Fields )
			{
				allFields.Add( label );
			}
			// ローカル変数領域に持っているフィールドも見に行く
			foreach( PVariable label in this.main.LocalScope().GetVariableKeys() )
			{
				if( allFields.Contains( label ) == false )
				{
					allFields.Add( label );
				}
			}
			foreach( PVariable label in allFields )
			{
				IProduireValue value;
				this.main.TryGetVariableValue( label, out value );
				// Each entry is labelled with the field name. A nested list gets 'name ：' prefixed
				// to its title; a string becomes 'name=data'; another value becomes 'name=' plus
				// its text; a missing value becomes 'name=無'.
				if( value is IInspectable )
				{
					IInspectData elem = ( value as IInspectable ).GetInspectData();
					if( elem is ListInspectData )
					{
						ListInspectData list = elem as ListInspectData;

						list.Name = label.Name + " ：" + list.Name;
					}
					else if( elem is StringInspectData )
					{
						StringInspectData data = elem as StringInspectData;
						elem = new StringInspectData( label.Name + "=" + data.Data );
					}
					result.Add( elem );
				}
				else if( value is PObjectPlugin )
				{
					result.Add( new VirtualInspectData( label.Name, "", value as IInspectable ) );
				}
				else if( value != null )
				{
					result.Add( new StringInspectData( label.Name + "=" + PConverter.ToString( value ) ) );
				}
				else
				{
					result.Add( new StringInspectData( label.Name + "=" + "無" ) );
				}
			}
			if( this.inheritance is PObjectConstruct )
			{
				// A script-defined base is shown as one nested entry rather than merged into this
				// object's fields.
				result.Add( new VirtualInspectData( "", "継承されたメンバ(" + this.inheritance.ProduireType.Name + ")", this.inheritance as PObjectConstruct ) );
			}
			this.processing--;
			return new ListInspectData( this.baseConstruct.name, result );
		}

		public string GetDebugName()
		{
			IPField nameProp;
			// When the construct has a field named 内容, its value supplies the debug name;
			// otherwise the construct name is used.
			if( this.baseConstruct.TryGetField( "内容", out nameProp ) )
			{
				return PConverter.ToString( this.baseConstruct.GetFieldValue( this, nameProp ) as IPConvertable );
			}
			return this.baseConstruct.Name;
		}
		#endregion
		#region プロパティ
		public PType ProduireType
		{
			get { return this.baseConstruct; }
		}
		public Torbetix.Ast.Construct BaseConstruct
		{
			get { return this.baseConstruct; }
		}
		internal ConstructScope2 GetExecutor()
		{
			return this.main;
		}

		public bool IsStatic
		{
			get { return this.isStatic; }
		}
		public IPObject Inheritance
		{
			get { return this.inheritance; }
		}

		public object ManagedObject
		{
			// Null when there is no inherited object.
			get { return this.inheritance?.ManagedObject; }
		}

		public bool IsRemoved
		{
			// Counts as removed only when the inherited object is removed.
			get { return this.inheritance != null && this.inheritance.IsRemoved; }
		}
		#endregion

		#region Dispose
		internal void RunFinally()
		{
			var finCode = this.baseConstruct.FinallyCode;
			if( finCode != null )
			{
				// The finally code runs only when the call depth check passes; the base cleanup
				// below runs either way.
				var started = this.main.CheckCallDepth();

				if( started )
				{
					var code = new ProcedureScope( finCode, this.main );
					var runner = new ScriptRunner( code.Engine );

					code.RunProcedure( runner, new IProduireValue[ 0 ] );
				}
			}
			// A plugin base is released to the PluginCache, and a script-defined base runs its own
			// finally code, so cleanup proceeds from this object down the inheritance chain.
			if( this.inheritance is PObjectPlugin )
			{
				this.main.GetSerivce<PluginCache>().Release( this.inheritance as PObjectPlugin );
			}
			else if( this.inheritance is PObjectConstruct )
			{
				( this.inheritance as PObjectConstruct ).RunFinally();
			}
		}

		public void Dispose()
		{
			this.RunFinally();
			// For a global object, GetCurrentValue is called on its GlobalScope2 after the finally
			// code.
			if( this.main is GlobalScope2 )
			{
				( this.main as GlobalScope2 ).GetCurrentValue();
			}
		}
		#endregion
	}
}
