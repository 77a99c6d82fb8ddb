/*
 * Provides the shared base for interpreter scopes. It runs statement lists, evaluates phrases
 * through value handlers the engine hands out, and assigns values to variables, properties, fields
 * and indexed elements. It also resolves variables up a chain of parent scopes, creates instances,
 * and turns exceptions into formatted error reports. ExecuteStatements drives ExecuteStatement,
 * which dispatches each statement to an engine statement handler or a value handler and catches
 * failures into the Report methods. Those methods format a message, append FormatLocation and end
 * in RaiseError, which fills errorInfo or passes the error to the engine. Derived scopes supply
 * the abstract lookups, and most virtual lookups here fall back to parentScope.
 */
using System;
using System.Collections.Generic;
using Torbetix.Ast;
using Torbetix;
using Torbetix.TypeModel;
using System.IO;
using Torbetix.CoreLibrary;
using System.Diagnostics;
using Parsing;

namespace App.Invocation
{
	/// <summary>
	/// Implements several engine interfaces on one object, so the same scope can be handed wherever
	/// the engine wants a variable table, procedure resolver, scope, service container or creator.
	/// parentScope is only read in this class, so derived scopes build the chain.
	/// </summary>
	internal abstract class ScopeBase
		: IVariableTable, IProcedureResolver, Torbetix.IScope, Torbetix.IIreServiceContainer, Torbetix.ICreator
	{
		// Variable キャッシュ
		protected readonly VariableTable localVariables = new VariableTable();
		/// <summary>
		/// Fixed at construction; it supplies statement and value handlers, the engine state that
		/// every Report method checks, the root scope with its cached instances, and services.
		/// </summary>
		internal readonly ScriptEngine Engine;
		/// <summary>
		/// Fetched once in the constructor. When the engine has no DebuggerHostService it is null,
		/// and both pause hooks in statement execution are skipped.
		/// </summary>
		private DebuggerHostService debuggerHost;
		/// <summary>
		/// Next scope outward. Variable stores and reads, disposable registration, procedure
		/// matching and call frames fall back to it, and null marks the top of the chain.
		/// </summary>
		protected ScopeBase parentScope;

		protected ScopeBase( ScriptEngine t )
		{
			Engine = t;
			debuggerHost = t.GetSerivce<DebuggerHostService>();
		}

		/// <summary>
		/// Read by IsFixed and written by SetChanged. While true, ReportErrorAt and
		/// ReportErrorNumberAt return without raising anything, and ParseAndEvaluate relies on this
		/// to evaluate quietly.
		/// </summary>
		private bool isFixed;
		/// <summary>
		/// Target for captured errors; when set, RaiseError copies the error number, message, file
		/// name and line number into its fields.
		/// </summary>
		internal Torbetix.CoreLibrary.エラー情報 errorInfo;
		/// <summary>
		/// Only read here, through CallDepth and CheckCallDepth; derived scopes keep the count.
		/// </summary>
		protected int callDepth;

		/// <summary>
		/// Created lazily on the first ParseAndEvaluate call and then reused for later expression
		/// text.
		/// </summary>
		private ScriptParser parser;

		/// <summary>
		/// Statement or phrase now being processed. Report methods without an explicit statement
		/// locate errors with it, and TryEvaluateInner and TryEvaluateAs&lt;T&gt; overwrite it with
		/// the phrase they evaluate.
		/// </summary>
		internal Torbetix.Ast.IStatement currentStatement;

		/// <summary>
		/// Runs each statement in order and checks the engine status after each one. The block ends
		/// when ExecuteStatement returns false because the debugger asked to pause, when
		/// executionState is not Lowest, or when the status is anything other than Running, Pause
		/// or ErrorOneSkip.
		/// </summary>
		internal void ExecuteStatements( Torbetix.Ast.StatementCollection ast )
		{
			// A Stop status is kept so an earlier stop request is not overwritten; any other
			// status is reset to Running for this block.
			if(  Engine.engineState != Torbetix.EngineState.Stop )
			{
				Engine.engineState = Torbetix.EngineState.Running;
			}
			bool earlyRet = false;
			// 一連の実行
			Torbetix.Ast.IStatement lastStatement = currentStatement;

			// One runner serves the whole block, so anything a handler queues on it runs right
			// after that statement and before the status check.
			Torbetix.ScriptRunner Runner = new ScriptRunner( Engine );

			foreach( Torbetix.Ast.IStatement statement in ast )
			{
				if( !ExecuteStatement( statement ,Runner ) )
				{
					break;
				}
				// Runs what the statement queued (block bodies); an empty runner would end the engine.
				while( Runner.HasNext )
					Runner.ExecuteNext();
				switch( Engine.EngineStatus )
				{
					case EngineState.Running:
						// Any executionState other than Lowest ends the block early while the
						// engine keeps running. RaiseError sets Higher when errorInfo is set, so
						// a captured error also ends the block here.
						if ( executionState != TokenPriority.Lowest )
							earlyRet = true;
						break;
					// While paused, the statement just run is handed to the debugger host again,
					// and the loop then moves on to the next statement.
					case EngineState.Pause:
						if ( debuggerHost != null )
							debuggerHost.OnStatement( this, statement );
						break;
					// The one-time skip state is consumed here. Reports made while it was set were
					// dropped by the Report methods, and the engine returns to Running so the
					// block continues.
					case EngineState.ErrorOneSkip:
						Engine.engineState = EngineState.Running;
						break;
					// Stop and any other status end the block.
					default:
						earlyRet = true;
						break;
				}
				if ( earlyRet )
					break;

			}

			// Restores the statement saved before the loop, so errors reported after this nested
			// block returns still point at the caller's statement.
			currentStatement = lastStatement;
		}
		/// <summary>
		/// Written through the virtual SetExecutionState and compared against Lowest after every
		/// statement in ExecuteStatements.
		/// </summary>
		protected TokenPriority executionState;

		/// <summary>
		/// Returns false only when the debugger asks to pause before the statement. Errors are
		/// reported and still return true, so ExecuteStatements goes on to its status check, which
		/// decides whether to stop.
		/// </summary>
		internal bool ExecuteStatement( Torbetix.Ast.IStatement statement, Torbetix.ScriptRunner Runner )
		{
			// コメント行と空行は無視
			if( Torbetix.Ast.PPhrase.IsWhiteSpaceNewLine( statement ) )
				return true;

			// Annotations and the two punctuation phrase types carry no action; they are skipped
			// before currentStatement is touched.
			switch( statement.PhraseType )
			{
				case Torbetix.PhraseTypes.アノテーション文:
				case Torbetix.PhraseTypes.ピリオド字句:
				case Torbetix.PhraseTypes.句点字句:
					return true;
			}

			// Set before the debugger hook and the handler, so errors raised while this statement
			// runs are located at it.
			currentStatement = statement;
			if ( debuggerHost != null )
			{
				// Control statements do not trigger the per-statement debugger hook here.
				if ( ! ( statement is IControlStatement ))
				{
					if ( debuggerHost.OnStatement( this, statement ) )
						return false;	// 一時停止
				}
			}

			try
			{
				// 冒頭に動作が不明なものの、字句の定型パターンによって処理するもの。
				StatementAction i;
				// Handlers that the engine registered for fixed statement patterns take priority
				// over plain evaluation, and their result is not stored.
				if ( Engine.TryGetStatementHandler( statement, out i ) )
				{
					i( statement, Runner, this );
					return true;
				}

				// 普通にオブジェクトを実行する
				if ( statement is Torbetix.Ast.IPhrase )
				{
					Torbetix.Ast.IPhrase Phrase = ( Torbetix.Ast.IPhrase )statement;

					Torbetix.IProduireValue value;
					// Evaluates the phrase as a whole statement. The result is stored through
					// StoreResult only when the handler reports success.
					if ( this.Engine.GetValueHandler( Phrase )( Phrase, out value, false, this ) )
					{
						this.StoreResult( value );
					}
				}
			}
			catch ( Torbetix.ProduireException exception )
			{
				// The catch order matters. A ProduireException keeps its own number and arguments,
				// a missing file is reported with its file name, and anything else becomes error
				// 901 through ReportExceptionStatement, which unwraps TargetInvocationException.
				this.ReportError( exception );
			}
			catch ( System.IO.FileNotFoundException fileNot )
			{
				this.ReportException( fileNot );
			}
			catch ( System.Exception e )
			{
				this.ReportExceptionStatement( statement, e );
			}
			return true;
		}

		/// <summary>
		/// 省略可能なパラメーターを持つ可能性のある手順呼び出しを実行します。
		/// </summary>
		/// <param name="procedureCall">手順呼び出しの式</param>
		/// <param name="procedureResult">手順呼び出し結果</param>
		/// <param name="hasReturn">戻り値が必要な場合はtrue</param>
		/// <returns>実行に成功した場合は真。引数の解析などに失敗した場合は偽</returns>
		internal bool EvaluateCall( Torbetix.Ast.IPrototypeExpression procedureCall, out Torbetix.IProduireValue procedureResult,  bool hasReturn )
		{
			// 目的の手順を検索
			ProcedureCallResolver callEntry = VariableResolver.ResolveVariable( procedureCall, this, hasReturn );

			// A null resolver means no procedure matched. The method then returns false with a
			// null result instead of raising an error.
			if ( callEntry == null )
			{
				procedureResult = null;
				return false;
			}

			// The call is evaluated for its value. A procedure with no return value, or a call
			// with no receiver object, is thrown to the caller as a ProduireException instead of
			// being reported.
			if ( ! callEntry.GetCurrentProcedure().HasReturnValue )
			{
				throw new Torbetix.ProduireException( 109, procedureCall.動詞字句.Text );
			}
			if ( callEntry.GetReceiver() == null )
			{
				throw new Torbetix.ProduireException( 116, procedureCall.動詞字句.Text );
			}

			return callEntry.TryProduceResult( true, out procedureResult );
		}
		/// <summary>
		/// Assigns valuePhrase to the member named by castleKeyPhrase. An object access evaluates
		/// its receiver and uses the member bound to the phrase, falling back to a lookup by name.
		/// Any other phrase names an attribute member of ThisObject. Properties get a value
		/// evaluated for their managed type; fields get an ordinal evaluation.
		/// </summary>
		internal void AssignTo( Torbetix.Ast.IPhrase castleKeyPhrase, Torbetix.Ast.IPhrase valuePhrase )
		{
			Torbetix.IProduireValue Object;
			Torbetix.TypeModel.IPMemberInfo memberInfo;

			if ( castleKeyPhrase is Torbetix.Ast.ObjectAccessPhrase )
			{
				Torbetix.Ast.ObjectAccessPhrase memberPhrase = ( Torbetix.Ast.ObjectAccessPhrase )castleKeyPhrase;
				if( ! this.TryEvaluate( memberPhrase.ReceiverPhrase, out Object ) )
				{
					this.ReportErrorNumber( 119, memberPhrase.ReceiverPhrase.Text );
				}
				if ( Object == null )
				{
					this.ReportErrorNumber( 119, memberPhrase.ReceiverPhrase.Text );
					return;
				}

				if ( castleKeyPhrase is Torbetix.Ast.設定項目アクセス句 )
				{
					memberInfo = ( ( Torbetix.Ast.設定項目アクセス句 )castleKeyPhrase ).PropertyInfo;
					// The bound member is discarded when the receiver's type is not assignable to
					// its declaring type, so the name lookup below runs against the receiver's
					// actual type.
					if ( ! memberInfo.DeclaringType.IsAssignable( Object.ProduireType ) )
						memberInfo = null;
				}
				else if ( castleKeyPhrase is Torbetix.Ast.フィールドアクセス句 )
				{
					memberInfo = ( ( Torbetix.Ast.フィールドアクセス句 )castleKeyPhrase ).FieldVariable;
					if ( ! memberInfo.DeclaringType.IsAssignable( Object.ProduireType ) )
						memberInfo = null;
				}
				else
				{
					memberInfo = null;
				}

				if ( memberInfo == null)
				{
					string Name = memberPhrase.MemberPhrase.ActualText;
					// 情報が得られなかったら、以後が動かないので、ここで止める
					if ( ! Object.ProduireType.TryGetAttributeMember( Name, out memberInfo ) )
					{
						this.ReportErrorNumber( 302, new object[]{Object.ProduireType.Name, Name}  );
						return;
					}
				}
			}
			else
			{
				string ObjectName = castleKeyPhrase.Text;
				Object = this.ThisObject();
				if ( ! Object.ProduireType.TryGetAttributeMember( ObjectName, out memberInfo ) )
				{
					this.ReportErrorNumber( 302, new object[]{Object.ProduireType.Name, ObjectName}  );
					return;
				}
			}

			// Only property writes go through SetPropertyValue and so can reach the designer
			// notification; field writes call SetFieldValue directly.
			if ( memberInfo is Torbetix.TypeModel.IPPropertyInfo  PropertyInfo )
			{
				Torbetix.IProduireValue AssignValue;
				if( this.TryEvaluateAs( valuePhrase, PropertyInfo.ManagedType, out AssignValue ) )
				{
					this.SetPropertyValue( Object, PropertyInfo, AssignValue );
				}
			}
			else
			{
				if ( this.TryEvaluateOrdinal( valuePhrase, out var AssignValue ) )
				{
					Object.ProduireType.SetFieldValue( Object, memberInfo as Torbetix.Ast.フィールド変数定義, AssignValue );
				}
			}
		}

		/// <summary>
		/// For a plugin property on an IPObject while a designer site service is registered, the
		/// designer is notified first. A localizable property is then not written by this method.
		/// Every other case writes through the receiver type's SetPropertyValueOn, passing this
		/// scope.
		/// </summary>
		private void SetPropertyValue( Torbetix.IProduireValue Object, Torbetix.TypeModel.IPPropertyInfo PropertyInfo, Torbetix.IProduireValue AssignValue )
		{
			// TorbetixDesigner連携処理
			if ( ( Object is Torbetix.IPObject  ) && ( PropertyInfo is Torbetix.TypeModel.PPropertyInfoPlugin ) )
			{
				Torbetix.IPDesignerSite PDesigner = Engine.GetSerivce<Torbetix.IPDesignerSite>();
				if ( PDesigner != null && PropertyInfo is Torbetix.TypeModel.PPropertyInfoPlugin spi )
				{
					// 設定項目の設定を通知
					PDesigner.NotifySetPropertyValue( Object as Torbetix.IPObject, spi, AssignValue );
					if ( spi.IsLocalizable )
					{
						return;
					}
				}
			}
			Object.ProduireType.SetPropertyValueOn( Object, PropertyInfo, AssignValue, this );
		}

		/// <summary>
		/// オブジェクト変数を追加
		/// </summary>
		/// <param name="targetName"></param>
		/// <param name="value"></param>
		internal void BindName( PVariableName targetName, Torbetix.IPObject value )
		{
			// コンポーネントをDesiningModeにしている場合、コンポーネントにも名前設定
			if ( value.ManagedObject is System.ComponentModel.IComponent )
			{
				// When the managed object is a component with a site, the site's name is set to
				// the variable name as well.
				System.ComponentModel.IComponent component = ( System.ComponentModel.IComponent )value.ManagedObject;
				if ( component.Site != null )
					component.Site.Name = ( string )targetName;
			}

			// After the value is stored, ThisObject binds its event procedures to the object under
			// the same name.
			targetName.SetValue<IPObject>( value );
			this.ThisObject().BindEventProcedures( value, ( string )targetName );
		}

		/// <summary>
		/// Tries the member-specific paths first: property access, field access, and a bare
		/// property name. If none of them assigns, it falls back by target shape: indexer access,
		/// object access, function-style phrase, then a plain AssignValue. Returns whether an
		/// assignment happened, and stores the assigned value as the scope result when storeResult
		/// is set.
		/// </summary>
		internal bool AssignPhrase( Torbetix.Ast.IPhrase target, Torbetix.Ast.IPhrase valuePhrase, bool storeResult )
		{
			Torbetix.IProduireValue value;
			bool assigned = false;
			switch ( target.PhraseType )
			{
				case Torbetix.PhraseTypes.設定項目アクセス句:
					Torbetix.Ast.設定項目アクセス句 propertyAccess = ( Torbetix.Ast.設定項目アクセス句 )target;
					if ( this.AssignPropertyAccess( propertyAccess, valuePhrase, out value ) )
						assigned = true;
					break;
				case Torbetix.PhraseTypes.フィールドアクセス句:
					Torbetix.Ast.フィールドアクセス句 fieldAccess = ( Torbetix.Ast.フィールドアクセス句 )target;
					if ( this.AssignFieldAccess( fieldAccess, valuePhrase, out value ) )
						assigned = true;
					break;
				case Torbetix.PhraseTypes.設定項目名字句:
					Torbetix.Ast.設定項目名字句 propertyName = ( Torbetix.Ast.設定項目名字句 )target;
					// A bare property name targets the current object construct.
					if ( this.AssignProperty( this.GetObjectConstruct(), propertyName.PropertyInfo, valuePhrase, out value ) )
						assigned = true;
					break;
				default:
					value = null;
					break;
			}

			if ( ! assigned )
			{
				// Indexer targets evaluate the value first and let AssignValue route the write to
				// AssignElement.
				if ( target is Torbetix.Ast.インデクサアクセス句 || target is Torbetix.Ast.零インデクサアクセス句 )
				{
					if ( this.TryEvaluateOrdinal( valuePhrase, out value ) )
						assigned = this.AssignValue( target, value );
				}
				else if ( target is Torbetix.Ast.ObjectAccessPhrase objectAccess )
				{
					Torbetix.IProduireValue receiver;
					Torbetix.Ast.IPhrase actualReceiver = Torbetix.Ast.PPhrase.GetActual( objectAccess.ReceiverPhrase );
					// For a variable receiver, an unset or null value means there is no object
					// yet. Member-name accesses report error 312, while other accesses go to
					// AssignValue, which can create the container.
					if ( actualReceiver is Torbetix.Ast.変数字句 variablePhrase )
					{
						if ( ! this.TryGetVariableValue( variablePhrase.Variable, out receiver ) || receiver == null )
						{
							Torbetix.Ast.IPhrase member = objectAccess.MemberPhrase;
							if ( member is Torbetix.Ast.種類メンバ名字句 || member is Torbetix.Ast.メンバ名字句 )
							{
								this.ReportErrorNumberAt( objectAccess, 312, new object[]{ objectAccess.ReceiverPhrase, member } );
								return false;
							}
							if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
								return false;
							this.AssignValue( objectAccess, value );
							assigned = true;
						}
					}
					else if ( ! this.TryEvaluate( actualReceiver, out receiver ) )
					{
						this.ReportErrorNumberAt( objectAccess.ReceiverPhrase, 119, objectAccess.ReceiverPhrase.Text );
						return false;
					}

					if ( ! assigned )
					{
						// With a receiver in hand, indexed types go through AssignValue, managed
						// types set the member by its text, and script types look the member up,
						// check access and convert the value before writing.
						Torbetix.TypeModel.PType receiverType = receiver.ProduireType;
						if ( receiverType.HasIndexer )
						{
							if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
								return false;
							this.AssignValue( objectAccess, value );
							assigned = true;
						}
						else if ( receiverType is Torbetix.TypeModel.PTypeManaged managedType )
						{
							if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
								return false;
							managedType.SetMemberValue( receiver, objectAccess.MemberPhrase.ActualText, value );
							assigned = true;
						}
						else
						{
							Torbetix.TypeModel.IPMemberInfo memberInfo;
							if ( ! receiverType.TryGetAttributeMember( objectAccess.MemberPhrase.ActualText, out memberInfo ) )
							{
								throw new Torbetix.ProduireException( 302, new object[]{ receiverType.Name, objectAccess.MemberPhrase.Text } );
							}
							if ( ! this.CheckAccess( memberInfo ) )
								return false;
							if ( memberInfo is Torbetix.TypeModel.IPPropertyInfo propertyInfo )
							{
								if ( ! this.TryEvaluateAs( valuePhrase, propertyInfo.ManagedType, out value ) )
									return false;
								this.SetPropertyValue( receiver, propertyInfo, value );
							}
							else
							{
								Torbetix.Ast.フィールド変数定義 field = memberInfo as Torbetix.Ast.フィールド変数定義;
								if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
									return false;
								// Field values are converted to the field's declared type; if
								// conversion fails, error 115 is reported with the field type,
								// field name and value type names.
								if ( ! field.TryConvertValue( ref value ) )
								{
									this.ReportErrorNumber( 115, new object[]{ field.ValueType.Name, field.Name, value.ProduireType.Name } );
									return false;
								}
								receiverType.SetFieldValue( receiver, field, value );
							}
							assigned = true;
						}
					}
				}
				else if ( target is Torbetix.Ast.FunctionStyleBasePhrase functionPhrase )
				{
					Torbetix.IProduireValue function;
					// Same pattern for function-style targets. An unset variable goes to
					// AssignValue, an indexed value goes to AssignIndexed, and a name that is not
					// an expression becomes a plain assignment.
					Torbetix.Ast.IPhrase actualName = Torbetix.Ast.PPhrase.GetActual( functionPhrase.FunctionName );
					if ( actualName is Torbetix.Ast.変数字句 functionVariable )
					{
						if ( ! this.TryGetVariableValue( functionVariable.Variable, out function ) )
						{
							if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
								return false;
							this.AssignValue( functionPhrase, value );
							assigned = true;
						}
					}
					else if ( ! this.TryEvaluate( functionPhrase.FunctionName, out function ) )
					{
						this.ReportErrorNumberAt( functionPhrase.FunctionName, 119, functionPhrase.FunctionName.Text );
						return false;
					}

					if ( ! assigned )
					{
						if ( function != null && function.ProduireType.HasIndexer )
						{
							if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
								return false;
							assigned = this.AssignIndexed( function, functionPhrase, functionPhrase.FunctionName, functionPhrase.ParameterPhrase, value, false );
						}
						else if ( functionPhrase.FunctionName is Torbetix.Ast.設定項目名字句 )
						{
							string name = functionPhrase.FunctionName.Text;
							Torbetix.TypeModel.IPMemberInfo member;
							// A property name is assigned only when the construct has no attribute
							// member of that name; an existing member reports error 124.
							if ( ! this.Construct().TryGetAttributeMember( name, out member ) )
							{
								if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
									return false;
								this.AssignValue( target, value );
								assigned = true;
							}
							else
							{
								this.ReportErrorAt( functionPhrase.FunctionName, new Torbetix.ProduireException( 124 ) );
								return false;
							}
						}
						else if ( ! ( functionPhrase.FunctionName is Torbetix.Ast.IExpressionPhrase ) )
						{
							if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
								return false;
							this.AssignValue( target, value );
							assigned = true;
						}
						else
						{
							this.ReportErrorNumber( 124, functionPhrase.FunctionName );
							return false;
						}
					}
				}
				else
				{
					if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
						return false;
					this.AssignValue( target, value );
					assigned = true;
				}
			}

			// value holds whatever the chosen branch evaluated, which may be null.
			if ( assigned && storeResult )
			{
				this.StoreResult( value );
			}
			return assigned;
		}

		/// <summary>
		/// Evaluates the index phrase, splitting a comma list into several indexes. For array types
		/// it converts the value to the element type, then writes through a matching indexer, or
		/// through SetPItem for a 配列形 without one. Returns false after reporting when evaluation,
		/// conversion or index resolution fails.
		/// </summary>
		private bool AssignIndexed( Torbetix.IProduireValue target, Torbetix.Ast.IPhrase phrase, Torbetix.Ast.IPhrase receiverPhrase, Torbetix.Ast.IPhrase indexPhrase, Torbetix.IProduireValue value, bool isNoneZero )
		{
			Torbetix.TypeModel.PType type = target.ProduireType;
			Torbetix.Ast.IPhrase[] indexPhrases;
			if ( indexPhrase is Torbetix.Ast.カンマ列挙句 commaList )
			{
				indexPhrases = commaList.GetElements();
			}
			else
			{
				indexPhrases = new Torbetix.Ast.IPhrase[] { indexPhrase };
			}

			Torbetix.IProduireValue[] indexes;
			if ( ! this.TryEvaluateAll( indexPhrases, out indexes ) )
				return false;
			if ( indexes == null )
			{
				this.ReportErrorNumber( 130, "この種類" );
				return false;
			}

			if ( type is Torbetix.TypeModel.PTypeArray arrayType && value != null )
			{
				// The element type is looked up by the number of indexes given.
				Torbetix.TypeModel.PType elementType = arrayType.GetElementPType( indexes.Length );
				if ( ! Torbetix.PConverter._ConvertValue( elementType, ref value ) )
				{
					this.ReportErrorNumberAt( phrase, 131, new object[]{ elementType.Name, phrase.ActualText, value.ProduireType.Name } );
					return false;
				}
			}

			// The indexer is chosen by the runtime types of the evaluated indexes, so the same
			// target can take different indexers for different index kinds.
			Torbetix.TypeModel.PType[] indexTypes = PType.GetProduireTypes( indexes );
			Torbetix.TypeModel.IPIndexerInfo indexerInfo;
			if ( target.ProduireType.TryGetIndexerInfo( indexTypes, out indexerInfo ) )
			{
				try
				{
					// A ProduireException from the indexer is reported here and turned into a
					// false return, not propagated.
					PType.SetIndexedValue( target, indexerInfo, indexes, value, true );
				}
				catch ( Torbetix.ProduireException pe )
				{
					this.ReportError( pe );
					return false;
				}
			}
			else
			{
				if ( ! ( target is Torbetix.CoreLibrary.配列形 ) )
				{
					// Without a matching indexer, only 配列形 values can be written; isNoneZero is
					// passed to ToIndexes for them.
					this.ReportErrorNumber( 130 );
					return false;
				}
				( ( Torbetix.CoreLibrary.配列形 )target ).SetPItem( Torbetix.TypeModel.PTypeArray.ToIndexes( indexes, isNoneZero ), value );
			}
			return true;
		}

		/// <summary>
		/// A null type or a null value passes unchanged. Otherwise an assignable value is accepted
		/// as it is, and a convertible value is replaced by the converted one; the &amp;&amp; binds
		/// tighter than ||, so the converter runs only when the value is not directly assignable.
		/// </summary>
		protected bool TryConvertValue( ref Torbetix.IProduireValue value, Torbetix.TypeModel.PType type )
		{
			if ( type == null )
				return true;
			if ( value == null )
				return true;
			Torbetix.TypeModel.PType valueType = value.ProduireType;
			return type.IsAssignable( valueType ) || type.CanConvertFrom( valueType ) && Torbetix.PConverter._ConvertTo( type, value, out value );
		}

		/// <summary>
		/// Evaluates the receiver and delegates to AssignField with the field bound to the access
		/// phrase.
		/// </summary>
		private bool AssignFieldAccess( Torbetix.Ast.フィールドアクセス句 fieldAccess, Torbetix.Ast.IPhrase valuePhrase, out Torbetix.IProduireValue value )
		{
			Torbetix.IProduireValue receiver;
			if ( ! this.TryEvaluate( fieldAccess.ReceiverPhrase, out receiver ) )
			{
				this.ReportErrorNumberAt( fieldAccess.ReceiverPhrase, 119, fieldAccess.ReceiverPhrase.Text );
				value = null;
				return true;
			}
			Torbetix.Ast.フィールド変数定義 field = fieldAccess.FieldVariable;
			return this.AssignField( receiver, field, valuePhrase, out value );
		}

		private bool AssignPropertyAccess( Torbetix.Ast.設定項目アクセス句 propertyAccess, Torbetix.Ast.IPhrase valuePhrase, out Torbetix.IProduireValue value )
		{
			Torbetix.IProduireValue receiver;
			if ( ! this.TryEvaluate( propertyAccess.ReceiverPhrase, out receiver ) || receiver == null )
			{
				this.ReportErrorAt( propertyAccess.ReceiverPhrase, new Torbetix.ProduireException( 119, new object[]{ propertyAccess.ReceiverPhrase.Text } ) );
				value = null;
				return true;
			}
			Torbetix.TypeModel.IPPropertyInfo propertyInfo = propertyAccess.PropertyInfo;
			return this.AssignProperty( receiver, propertyInfo, valuePhrase, out value );
		}

		/// <summary>
		/// Returns false only when the receiver's type does not fit the field's declaring type,
		/// which lets AssignPhrase try its fallbacks. An access denial is reported by CheckAccess
		/// and still returns true with a null value.
		/// </summary>
		private bool AssignField( Torbetix.IProduireValue target, Torbetix.TypeModel.IPField field, Torbetix.Ast.IPhrase valuePhrase, out Torbetix.IProduireValue value )
		{
			if ( ! field.DeclaringType.IsAssignable( target.ProduireType ) )
			{
				value = null;
				return false;
			}
			if ( this.CheckAccess( field ) )
			{
				if ( ! this.TryEvaluateOrdinal( valuePhrase, out value ) )
					return false;
				target.ProduireType.SetFieldValue( target, field, value );
			}
			else
			{
				value = null;
			}
			return true;
		}

		/// <summary>
		/// A failed access check or a failed evaluation returns false here, which sends
		/// AssignPhrase on to its fallback paths.
		/// </summary>
		private bool AssignProperty( Torbetix.IProduireValue target, Torbetix.TypeModel.IPPropertyInfo propertyInfo, Torbetix.Ast.IPhrase valuePhrase, out Torbetix.IProduireValue value )
		{
			if ( ! propertyInfo.DeclaringType.IsAssignable( target.ProduireType ) )
			{
				value = null;
				return false;
			}
			if ( this.CheckAccess( propertyInfo ) && this.TryEvaluateOrdinal( valuePhrase, out value ) )
			{
				this.SetPropertyValue( target, propertyInfo, value );
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Routes an already evaluated value to its target by phrase shape. Constants are rejected,
		/// enclosures are unwrapped, and declarations and variables are converted and stored.
		/// Ordinals go through AssignIndexed, plain names are declared as variables, indexer and
		/// object accesses go to AssignElement or member setters, and procedure calls are rejected
		/// with error 128.
		/// </summary>
		internal bool AssignValue( Torbetix.Ast.IPhrase target, Torbetix.IProduireValue value )
		{
			if ( target is Torbetix.Ast.IConstantPhrase && ! ( target is Torbetix.Ast.IPTypeToken ) )
			{
				this.ReportErrorNumber( 121 );
				return false;
			}
			// Unwrapping comes after the constant check, so that check sees the outer phrase.
			if ( Torbetix.Ast.囲い句.IsEnclosure( target ) )
			{
				target = Torbetix.Ast.PPhrase.GetActual( target );
			}

			if ( target is Torbetix.Ast.変数宣言句 declaration )
			{
				Torbetix.Ast.PVariable variable = declaration.Variable;
				// The unconverted value is kept, so the error message names the type that was
				// supplied.
				Torbetix.IProduireValue originalValue = value;
				if ( ! variable.TryConvertValue( ref value ) )
				{
					this.ReportErrorNumber( 115, new object[]{ variable.ValueType.Name, variable.Name, originalValue.ProduireType.Name } );
					return false;
				}
				// In this class StoreVariableValue throws instead of returning false when no scope
				// holds the variable; only an override that returns false leads to
				// StoreNewVariable.
				if ( ! this.StoreVariableValue( variable, value ) )
				{
					this.StoreNewVariable( variable, value );
				}
				return variable != null;
			}

			if ( target is Torbetix.Ast.変数字句 variablePhrase )
			{
				Torbetix.Ast.PVariable variable = variablePhrase.Variable;
				if ( ! variable.TryConvertValue( ref value ) )
				{
					string typeName = value != null ? value.ProduireType.Name : "無";
					this.ReportErrorNumber( 115, new object[]{ variable.ValueType.Name, variable.Name, typeName } );
					return false;
				}
				// Variables that are also members must pass the access check before they are
				// stored.
				if ( variable is Torbetix.TypeModel.IPMemberInfo member && ! this.CheckAccess( member ) )
				{
					return false;
				}
				if ( ! this.StoreVariableValue( variable, value ) )
				{
					this.StoreNewVariable( variable, value );
				}
				return variable != null;
			}

			if ( target is Torbetix.Ast.主序数詞句 ordinalPhrase )
			{
				Torbetix.IProduireValue receiver;
				if ( ! this.TryEvaluate( ordinalPhrase.ReceiverPhrase, out receiver ) )
				{
					this.ReportErrorNumberAt( ordinalPhrase.ReceiverPhrase, 127, ordinalPhrase.ReceiverPhrase.ActualText );
					return false;
				}
				Torbetix.TypeModel.PType indexType = ordinalPhrase.Index.GetPType();
				// A null receiver variable indexed with a numeric 番 ordinal gets a new array of
				// the variable's declared array type, which is stored back before the element is
				// written.
				if ( receiver == null && ordinalPhrase.ReceiverPhrase is Torbetix.Ast.変数字句 receiverVariable && ordinalPhrase.MeasureWord == "番" && indexType != null && indexType.IsNumberType )
				{
					receiver = Torbetix.CoreLibrary.配列形.Create( receiverVariable.Variable.ValueType as Torbetix.TypeModel.PTypeArray, null );
					this.StoreVariableValue( receiverVariable.Variable, receiver );
				}
				if ( receiver != null && receiver.ProduireType.HasIndexer )
				{
					this.AssignIndexed( receiver, ordinalPhrase, ordinalPhrase.ReceiverPhrase, ordinalPhrase.Index, value, false );
				}
				else
				{
					this.ReportErrorNumberAt( ordinalPhrase.ReceiverPhrase, 124 );
				}
				return false;
			}

			// A phrase that is not an expression is treated as a variable name and declared with
			// the value; the suplant flag comes from whether the current file is modified.
			if ( ! ( target is Torbetix.Ast.IExpressionPhrase ) )
			{
				return this.DeclareVariable( target.Text, value, this.Construct().ProduireFile.isModified ) != null;
			}

			if ( target is Torbetix.Ast.インデクサアクセス句 indexerAccess )
			{
				// isNoneZero is forwarded to AssignElement, where it adds one to numeric indexes.
				bool isNoneZero = target is Torbetix.Ast.零インデクサアクセス句;
				return this.AssignElement( indexerAccess.ReceiverPhrase, indexerAccess.MemberPhrase, value, isNoneZero );
			}

			if ( target is Torbetix.Ast.ObjectAccessPhrase objectAccess )
			{
				Torbetix.IProduireValue receiver;
				if ( ! this.TryEvaluate( objectAccess.ReceiverPhrase, out receiver ) )
				{
					this.ReportErrorNumberAt( objectAccess.ReceiverPhrase, 119, objectAccess.ReceiverPhrase.ActualText );
					return false;
				}
				// A receiver that evaluates to null goes to AssignElement, which may create an
				// array or a 辞書 and store it back.
				if ( receiver == null )
				{
					return this.AssignElement( objectAccess.ReceiverPhrase, objectAccess.MemberPhrase, value, false );
				}
				if ( receiver.ProduireType.HasIndexer )
				{
					this.AssignIndexed( receiver, objectAccess, objectAccess.ReceiverPhrase, objectAccess.MemberPhrase, value, false );
				}
				else
				{
					string memberName = objectAccess.MemberPhrase.ActualText;
					Torbetix.TypeModel.IPMemberInfo memberInfo;
					// An unknown member name here throws InvalidOperationException instead of
					// reporting an error.
					if ( ! receiver.ProduireType.TryGetAttributeMember( memberName, out memberInfo ) )
					{
						throw new System.InvalidOperationException();
					}
					if ( ! this.CheckAccess( memberInfo ) )
						return false;
					if ( memberInfo is Torbetix.TypeModel.IPPropertyInfo propertyInfo )
					{
						this.SetPropertyValue( receiver, propertyInfo, value );
					}
					else if ( memberInfo is Torbetix.Ast.フィールド変数定義 field )
					{
						if ( ! Torbetix.PConverter._ConvertValue( field, ref value ) )
						{
							this.ReportErrorNumber( 115, new object[]{ field.ValueType.Name, field.Name, value.ProduireType.Name } );
							return false;
						}
						receiver.ProduireType.SetFieldValue( receiver, field, value );
					}
				}
				return true;
			}

			if ( target is Torbetix.Ast.FunctionStyleBasePhrase functionPhrase )
			{
				Torbetix.Ast.IPhrase functionName = functionPhrase.FunctionName;
				Torbetix.IProduireValue function;
				if ( ! this.TryEvaluate( functionName, out function ) )
				{
					this.ReportErrorNumberAt( functionName, 127 );
					return false;
				}
				if ( function != null && function.ProduireType.HasIndexer )
				{
					this.AssignIndexed( function, functionPhrase, functionName, functionPhrase.ParameterPhrase, value, false );
				}
				else
				{
					// A function name that is not an expression is treated as a container variable
					// and indexed through AssignElement.
					if ( ! ( functionName is Torbetix.Ast.IExpressionPhrase ) )
					{
						return this.AssignElement( functionName, functionPhrase.ParameterPhrase, value, false );
					}
					this.ReportErrorNumberAt( functionName, 124, functionName.ActualText );
					return false;
				}
				return true;
			}

			if ( target is Torbetix.Ast.ProcedureCallExpression )
			{
				this.ReportErrorNumberAt( target, 128 );
				return false;
			}
			return this.DeclareVariable( target.Text, value, this.Construct().ProduireFile.isModified ) != null;
		}

		/// <summary>
		/// Local variables that no scope holds are created in this scope's own table; other kinds
		/// are declared by name through DeclareVariable.
		/// </summary>
		private void StoreNewVariable( Torbetix.Ast.PVariable variable, Torbetix.IProduireValue value )
		{
			if ( variable is Torbetix.Ast.PLocalVariable )
			{
				localVariables.SetValue( variable, value );
				return;
			}
			this.DeclareVariable( variable.Name, value, this.Construct().ProduireFile.isModified );
		}


		// 変数操作
		/////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// 変数に代入可能かどうかを判断したうえで変数を操作
		/// </summary>
		internal bool AssignTypedVariable( Torbetix.Ast.PVariable Variable, Torbetix.IProduireValue value )
		{
			// 読み取り専用であったり、不正な値型は代入してはならない
			if( Variable.GetTypingMode() == Torbetix.Ast.TypingMode.Static )
			{
				// Statically typed variables are converted to their declared type, except
				// by-reference arguments, which keep the value as passed; a null ValueType skips
				// the conversion.
				if ( Variable.Kind != Torbetix.Ast.VariableKind.Argument || ! ( ( Torbetix.Ast.PArgVariable )Variable ).IsByRef )
				{
					if ( Variable.ValueType != null )
						PConverter._ConvertTo( Variable.ValueType, value, out value );
				}
			}
			return this.StoreVariableValue( Variable, value );
		}

		/// <summary>
		/// Writes into the first scope up the chain whose local table already contains the
		/// variable; reaching the top without a match throws ArgumentException with the variable
		/// name.
		/// </summary>
		protected virtual bool StoreVariableValue( Torbetix.Ast.PVariable variable, Torbetix.IProduireValue value )
		{
			if ( this.localVariables.ContainsVariable( variable ) )
			{
				localVariables.SetValue( variable, value );
			}
			else if ( this.parentScope != null )
			{
				return this.parentScope.StoreVariableValue( variable, value );
			}
			else
			{
				throw new System.ArgumentException( "不適切な変数操作です。" + variable.Name );
			}
			return true;
		}

		/// <summary>
		/// Writes rightValue at the index in valuePhrase inside the container named by
		/// firstVariablePhrase. A comma list writes a multi-dimensional 配列形 entry. A numeric index
		/// writes into a 配列形 or a 表配列 row. Other indexes go to a 辞書 or to a matching indexer.
		/// Containers created here are stored back into the variable at the end.
		/// </summary>
		private bool AssignElement( Torbetix.Ast.IPhrase firstVariablePhrase, Torbetix.Ast.IPhrase valuePhrase, Torbetix.IProduireValue rightValue, bool isNoneZero )
		{
			var realFirstVariablePhrase = Torbetix.Ast.PPhrase.GetActual( firstVariablePhrase );
			Torbetix.Ast.PVariable firstVariable;
			Torbetix.IProduireValue array;
			// The container variable comes from a variable phrase; it is left null for
			// expressions, which are evaluated instead, and otherwise found by name or declared
			// with a null value.
			if ( realFirstVariablePhrase is Torbetix.Ast.変数字句 variablePhrase )
			{
				firstVariable = variablePhrase.Variable;
			}
			else if ( realFirstVariablePhrase is Torbetix.Ast.IExpressionPhrase  )
			{
				firstVariable = null;
			}
			else
			{
				var variableName = firstVariablePhrase.ActualText;
				if ( ! this.TryGetVariable3( variableName, out firstVariable ))
				{
					firstVariable = this.DeclareVariable( variableName, null , this.Construct().ProduireFile.isModified );
				}
			}
			if ( firstVariable != null )
			{
				// Statically typed containers must have an indexer type; dynamic ones are checked
				// only by whichever branch below matches the value found.
				if ( firstVariable.GetTypingMode() == Torbetix.Ast.TypingMode.Static )
				{
					if ( ! ( firstVariable.ValueType.HasIndexer ) )
					{
						this.ReportMessage( "PSE-29", "要素アクセスできないオブジェクトです。" );
						return false;
					}
				}
				this.TryGetVariableValue( firstVariable, out array );
			}
			else
			{
				if ( ! this.TryEvaluateOrdinal( realFirstVariablePhrase, out array ) )
				{
					return false;
				}
			}

			
			bool hasMakeArray = false;
			if ( valuePhrase is Torbetix.Ast.カンマ列挙句 カンマ列挙句 )
			{
				Torbetix.CoreLibrary.配列形 配列 = array as Torbetix.CoreLibrary.配列形;
				// A missing container becomes a new 配列 and is marked to be stored back.
				if ( array == null )
				{
					配列 = new Torbetix.CoreLibrary.配列();
					array = 配列;
					hasMakeArray = true;
				}

				if ( 配列 == null )
				{
					this.ReportMessage( "PSE-30", "配列ではない対象に要素は代入できません。");
					return false;
				}
				Torbetix.IProduireValue[] elements;
				if ( ! this.TryEvaluateAll( カンマ列挙句.GetElements(), out elements ) )
					return false;
				if ( elements == null )
				{
					this.ReportErrorNumber( 130, "この種類" );
					return false;
				}
				配列.SetPItem( Torbetix.TypeModel.PTypeArray.ToIndexes( elements, isNoneZero ), rightValue );
			}
			else
			{
				Torbetix.IProduireValue opIndex;
				if ( ! this.TryEvaluateOrdinal( valuePhrase, out opIndex ) )
				{
					return false;
				}
				if ( opIndex == null )
				{
					this.ReportMessageAt( valuePhrase, "PSE-31",  "添字は無にできません。" );
					return false;
				}

				if ( opIndex is Torbetix.CoreLibrary.数値 )
				{
					// Numeric indexes go through ToInt. With isNoneZero an index of 0 becomes 1,
					// so a 0 index writes item 1.
					int num = ( ( Torbetix.CoreLibrary.数値 )opIndex ).ToInt();
					if ( isNoneZero )
						num++;
					if( array == null )
					{
						if ( firstVariable == null )
						{
							this.ReportErrorNumberAt( firstVariablePhrase, 119, firstVariablePhrase.ActualText );
							return false;
						}
						// A null container for a numeric index is created from the variable's
						// declared type; with no variable there is nowhere to store it, so error
						// 119 is reported.
						array = Torbetix.CoreLibrary.配列形.Create( firstVariable.ValueType ,null );
						hasMakeArray = true;
					}
					if( array is Torbetix.CoreLibrary.配列形  )
					{
						( ( Torbetix.CoreLibrary.配列形 )array ).SetPItem( num, rightValue );
					}
					else if( array is Torbetix.CoreLibrary.表配列  )
					{
						Torbetix.CoreLibrary.表配列 tbl = array as Torbetix.CoreLibrary.表配列;
						// A 表配列 takes only a 配列 as a row; any other value is reported.
						if ( rightValue is Torbetix.CoreLibrary.配列 )
						{
							tbl[ num ] = ( Torbetix.CoreLibrary.配列 )rightValue;
						}
						else
						{
							this.ReportError( new ProduireException( firstVariable.Name + "に、行の内容として配列以外の内容を入れることはできません。" ) );
						}
					}
					else if ( array is Torbetix.CoreLibrary.辞書 )
					{
						this.ReportMessageAt( valuePhrase, "PSE-33", firstVariable.Name + "は、辞書です。\r\n辞書に対して、添字で指定できません。" );
					}
                    else
					{
						this.ReportMessage( "PSE-34", firstVariable.Name + "は、配列ではありません。" );
					}
				}
				else if ( array is Torbetix.CoreLibrary.辞書 || array == null )
				{
					Torbetix.CoreLibrary.辞書 辞書;

					if ( array == null )
					{
						辞書 = new Torbetix.CoreLibrary.辞書();
						array = 辞書;
						hasMakeArray = true;
					}
					else
					{
						辞書 = array as Torbetix.CoreLibrary.辞書;
					}
					辞書[opIndex] = rightValue;
				}
				else
				{
					// Other containers need an indexer that accepts the index's runtime type.
					IProduireValue[] xx = new IProduireValue[]{ opIndex };
					PType[] pTypes = PType.GetProduireTypes( xx );
					if ( !array.ProduireType.TryGetIndexerInfo( pTypes, out IPIndexerInfo indexerInfo ) )
					{
						this.ReportMessageAt( valuePhrase, "PSE-35", "配列の要素の指定に数値以外の添字は指定できません。" );
						return false;
					}

					try
					{
						PType.SetIndexedValue( array, indexerInfo, xx, rightValue, true );
					}
					catch ( Torbetix.ProduireException pe )
					{
						this.ReportError( pe );
					}
				}
			}
			
			// Stored back only when this method created the container, so an existing container is
			// changed in place.
			if ( hasMakeArray )
			{
				this.StoreVariableValue( firstVariable, array );
			}

			return true;
		}

		/// <summary>
		/// Dispatches on the variable kind to the per-kind readers; any other kind yields false
		/// with a null value.
		/// </summary>
		public bool TryGetVariableValue( Torbetix.Ast.PVariable t, out Torbetix.IProduireValue y)
		{
			switch ( t.Kind )
			{
			case Torbetix.Ast.VariableKind.Argument:
				Torbetix.Ast.PArgVariable argVariable = ( Torbetix.Ast.PArgVariable )t;
				return this.TryGetArgumentValue( argVariable, out y );
			case Torbetix.Ast.VariableKind.Local:
				Torbetix.Ast.PLocalVariable localVariable = ( Torbetix.Ast.PLocalVariable )t;
				return TryGetLocalValue( localVariable, out y );
			case Torbetix.Ast.VariableKind.Field:
				Torbetix.Ast.フィールド変数定義 fieldVariable = ( Torbetix.Ast.フィールド変数定義 )t;
				return TryGetFieldValue( fieldVariable, out y );
			case Torbetix.Ast.VariableKind.Inner:
				Torbetix.Ast.PInnerVariable innerVariable = ( Torbetix.Ast.PInnerVariable )t;
				return TryGetInnerValue( innerVariable, out y );
			}
			y = null;
			return false;
		}
		/// <summary>
		/// フィールド指示変数値を取得
		/// </summary>
		/// <param name="Variable"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public virtual bool TryGetFieldValue( Torbetix.Ast.フィールド変数定義 Variable, out Torbetix.IProduireValue Value )
		{
			// The base scope holds no field or argument storage and defers to the parent; with no
			// parent the variable is unresolved.
			if ( this.parentScope != null )
			{
				return this.parentScope.TryGetVariableValue( Variable, out Value );
			}
			Value = null;
			return false;
		}
		public virtual bool TryGetArgumentValue( Torbetix.Ast.PArgVariable Variable, out Torbetix.IProduireValue Value )
		{
			if ( this.parentScope != null )
			{
				return this.parentScope.TryGetVariableValue( Variable, out Value );
			}
			Value = null;
			return false;
		}

		public virtual bool TryGetInnerValue( Torbetix.Ast.PInnerVariable Variable, out Torbetix.IProduireValue Value )
		{
			return this.TryReadVariable( Variable, out Value );
		}

		/// <summary>
		/// Looks in this scope's table unless the variable is marked IsAllocated, then asks the
		/// parent chain, and finally resolves the name through TryGetVariable3 and reads that
		/// variable from this scope's own table.
		/// </summary>
		public bool TryReadVariable( Torbetix.Ast.PVariable arg, out Torbetix.IProduireValue Value )
		{
			bool success;
			if ( arg.IsAllocated )
			{
				success = false;
				Value = null;
			}
			else
			{
				success = localVariables.TryGetValue( arg, out Value );
			}

			if ( ! success )
			{
				// 親の変数で検索
				if ( this.parentScope != null )
				{
					success = this.parentScope.TryGetVariableValue( arg, out Value );
				}
				if ( ! success )
				{// 分かりづらいが、Executer = VariableOwner という事実を使って、グローバル変数を参照できる
					if (  this.TryGetVariable3( arg.Name, out arg ) )
					{
						// arg has been replaced by the variable found by name, so this lookup uses
						// that variable as the key, not the one passed in.
						success = this.localVariables.TryGetValue(arg, out Value );
					}
				}
			}
			return success; 
		}

		/// <summary>
		/// 指定された字句の型を返します。見つからなかったらnull
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		internal Torbetix.TypeModel.PType ResolveType( Torbetix.Ast.IPhrase obj )
		{
			// A double-quoted phrase is resolved by its inner phrase. Type tokens carry their type
			// directly, and anything else is looked up by text in the current file's references.
			Torbetix.Ast.IPhrase tagPhrase;
			if ( obj is Torbetix.Ast.DoubleQuotedPhrase )
				tagPhrase = ( ( Torbetix.Ast.DoubleQuotedPhrase)obj).ActualPhrase;
			else
				tagPhrase = obj;
			if ( tagPhrase is Torbetix.Ast.IPTypeToken )
				return ( ( Torbetix.Ast.IPTypeToken ) tagPhrase ).ProduireType;
			return this.References().GetProduireType( tagPhrase.Text );
		}

		/// <summary>
		/// 指定した名前の変数を探します。存在しない場合はnullが返されます。
		/// </summary>
		/// <param name="VariableName"></param>
		/// <returns></returns>
		internal Torbetix.Ast.PVariable FindVariable( string VariableName )
		{
			Torbetix.Ast.PVariable v;
			this.TryGetVariable3( VariableName, out v );
			return v;
		}
		/// <summary>
		/// Searches this scope through TryGetVariable2, then each parent in turn, so the innermost
		/// scope that knows the name wins.
		/// </summary>
		public bool TryGetVariable3( string Name, out Torbetix.Ast.PVariable kVariable)
		{
			if( ! this.TryGetVariable2( Name, out kVariable ) )
			{
				if( this.parentScope == null || ! parentScope.TryGetVariable3( Name, out kVariable ) )
				{
					return false;
				}
			}
			return true;
		}

		public void NotifyTypeRegistered( Torbetix.TypeModel.PType t )
		{
		}

		/// <summary>
		/// 相対的に優先変数を取得
		/// </summary>
		internal VariableTable LocalScope()
		{
			return this.localVariables;
		}

		/// <summary>
		/// メンバーの呼び出し規約を確認
		/// </summary>
		/// <param name="member"></param>
		/// <returns></returns>
		internal bool CheckAccess( Torbetix.TypeModel.IPMemberInfo member )
		{
			// Private members are reachable only when ThisObject's type equals the declaring type,
			// and protected members only when it inherits from it. A denial reports error 112 with
			// the member name and returns false; other modifiers pass.
			bool b = true;
			switch ( member.Modifier )
			{
			case Torbetix.Ast.AccessModifiers.Private:
				if ( this.ThisObject().ProduireType != member.DeclaringType )
				{
					this.ReportErrorNumber( 112, member.Name );
					b = false;
				}
				break;
			case Torbetix.Ast.AccessModifiers.Protected:
				if ( ! this.ThisObject().ProduireType.IsInherit( member.DeclaringType ) )
				{
					this.ReportErrorNumber( 112, member.Name );
					b = false;
				}
				break;
			}
			return b;
		}

		internal IProduireValue GetNamedObject( string t )
		{
			// Resolves the name as a type in the current file's references and returns that type's
			// root instance, or null for an unknown name.
			PType type = this.CurrentFile().References.GetProduireType( t );
			if ( type == null )
				return null;
			return this.GetRootObject( type );
		}

		/// <summary>
		/// Returns the engine-wide instance cached per type in RootScope.TypeInstances, creating
		/// and caching it when it is missing or removed. A type with no cache entry is handled only
		/// when it is static; otherwise the result is null.
		/// </summary>
		internal Torbetix.IProduireValue GetRootObject( PType type )
		{
			// 物の始めを探して返し、なければ作って返す
			if ( Engine.RootScope.TypeInstances.TryGetValue( type, out IProduireValue objectValue ) || type.IsStatic )
			{
				Torbetix.IPObject pObject = objectValue as Torbetix.IPObject;
				if ( pObject == null || pObject.IsRemoved )
				{
					// Inside a non-global construct, a FixedProcedure running on an object of this
					// same type may not create its root instance; error 113 is reported and null
					// is returned.
					if ( ( ! this.Construct().IsGlobalClass ) && this.CurrentProcedure() is FixedProcedure && type == this.ThisObject().ProduireType )
					{
						this.ReportErrorNumber( 113, type.Name );
						return null;
					}

					try
					{
						pObject = this.CreateInstanceWithArgs( type, true ) as Torbetix.IPObject;
					}
					catch ( ProduireException pe )
					{
						this.ReportError( pe );
					}
					// The cache entry is written even when creation failed. It then holds null,
					// and the next call tries again.
					Engine.RootScope.TypeInstances[type] = pObject;
				}
				return pObject;
			}

			return null;
		}

		/// <summary>
		/// 指定した型のオブジェクトを返します。
		/// 指定した型として存在してあるインスタンスが見つからなかった場合、
		/// 新規でインスタンス化して返します。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T GetManagedObject<T>() where T : Torbetix.IProduireClass
		{
			// IPObject results are unwrapped to their managed object before the cast; other values
			// are cast directly.
			PType ptype = this.CurrentFile().References.GetProduireType( typeof( T) );
			Torbetix.IProduireValue value = this.GetRootObject( ptype );
			if ( value == null )
				return default(T);
			if ( value is Torbetix.IPObject )
			{
				return ( T )( ( Torbetix.IPObject )value ).ManagedObject;
			}
			return ( T )value;
		}


		/// <summary>
		/// Unwraps the phrase with GetActual, evaluates it through the engine's value handler, and
		/// resolves a POrdinalReceiver into a plain value. Unlike TryEvaluateInner it reports
		/// nothing itself on failure and leaves currentStatement alone.
		/// </summary>
		internal bool TryEvaluate( Torbetix.Ast.IPhrase t, out Torbetix.IProduireValue retValue )
		{
			if ( t == null )
			{
				retValue = null;
				return false;
			}
			t = PPhrase.GetActual( t );
			if ( t == null )
			{
				retValue = null;
				return false;
			}
			var tryFunc = Engine.GetValueHandler( t );
			bool success = tryFunc( t, out retValue, true, this );

			if ( retValue is Torbetix.POrdinalReceiver current )
			{
				retValue = Torbetix.PConverter.CreateValue( current.ResolveValue() );
			}
			return success;
		}

		/// <summary>
		/// Evaluates left to right and stops at the first failure, or as soon as the engine leaves
		/// Running, for example after an error; values evaluated so far stay in the array.
		/// </summary>
		internal bool TryEvaluateAll( Torbetix.Ast.IPhrase[] elements, out Torbetix.IProduireValue[] values)
		{
			values = new Torbetix.IProduireValue[elements.Length];
			for( int i = 0; i < elements.Length; i++ )
			{
				if ( ! this.TryEvaluateOrdinal( elements[ i ], out values[ i ] ) )
					return false;

				// エラーが起きた場合は終わる
				if ( this.GetEngineState() != EngineState.Running )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Adds one entry for this scope: the current statement's range and text length, or the
		/// procedure's range with length 0 when no statement is set. A scope sitting on a control
		/// statement adds nothing.
		/// </summary>
		internal virtual void CollectCallees( List<Torbetix.InspectorCalleeInfo> retVal )
		{
			if ( this.currentStatement is Torbetix.Ast.IControlStatement )
                return;
			Torbetix.Ast.CodeRange range;
			int funcLen;
			if( this.currentStatement != null )
			{
				range = this.currentStatement.Range;
				funcLen = this.currentStatement.TextLength;
			}
			else
			{
				range = this.CurrentProcedure().Range;
				funcLen = 0;
			}
			retVal.Add( new Torbetix.InspectorCalleeInfo( this.CurrentProcedure(), range , funcLen ) );
		}

		internal bool CheckCallDepth()
		{
			// Error 120 names the current procedure's verb, or はじめ when there is no procedure.
			if( this.CallDepth() == 1000 )
			{
				this.ReportErrorNumber( 120, this.CurrentProcedure() != null ? this.CurrentProcedure().VerbName : "はじめ" );
				return false;
			}

			return true;
		}

		internal TokenPriority ExecutionState()
		{
			return executionState;
		}

		internal int CallDepth()
		{
			return callDepth;
		}

		public Torbetix.IreHost Host
		{
			get
			{
				return Engine;
			}
		}

		/// <exception cref="ProduireException"></exception>
		/// <param name="objectMembers"></param>
		internal Torbetix.IProduireValue CreateInstanceOf( Torbetix.Ast.IPhrase objectMembers, params Torbetix.Ast.IPhrase[] parameters )
		{
			// An unknown type throws error 305, and an abstract or non-instantiable type throws
			// 126; both are thrown rather than reported.
			PType type = this.ResolveType( objectMembers );
			if ( type == null ){
				throw new ProduireException( 305, objectMembers.Text );
			}
			if ( type.IsAbstract || ! type.CanInstancing ){
				throw new ProduireException( 126, type.Name );
			}

			return this.CreateInstanceWithArgs( type, false, parameters );
		}

		internal Torbetix.IProduireValue CreateInstanceOfType<T>( params Torbetix.Ast.IPhrase[] parameters )
		{
			var type = this.References().GetProduireType( typeof( T ) );
			if ( type == null )
				throw new ProduireException( 305, typeof(T).Name );

			return this.CreateInstanceWithArgs( type, false, parameters );
		}

		internal Torbetix.IProduireValue CreateInstanceByName( string typeFullName, params Torbetix.Ast.IPhrase[] parameters )
		{
			// 検索する
			var type = this.References().GetProduireType( typeFullName );
			if ( type == null )
				throw new ProduireException( 305, typeFullName );

			return CreateInstanceWithArgs( type, false, parameters );
		}
		/// <summary>
		/// Evaluates each argument phrase in order and returns null if any evaluation fails or the
		/// engine leaves Running; no phrases means a null argument array. Script constructs get
		/// this scope when they are created, other types only the engine. An IDisposable managed
		/// result is registered for disposal up the scope chain.
		/// </summary>
		internal Torbetix.IProduireValue CreateInstanceWithArgs( PType type, bool Preserved, params Torbetix.Ast.IPhrase[] parameters )
		{
			Torbetix.IProduireValue[] args;
			if ( parameters != null && parameters.Length > 0 )
			{
				args = new Torbetix.IProduireValue[ parameters.Length ];
				for ( int num = 0; num < args.Length; num++ )
				{
					if ( !this.TryEvaluateOrdinal( parameters[ num ], out args[ num ] ) )
						return null;

					if ( this.GetEngineState() != EngineState.Running )
						return null;
				}
			}
			else
				args = null;

			Torbetix.IProduireValue retObject;
			if ( type is Torbetix.Ast.Construct )
				retObject = ( ( Torbetix.Ast.Construct )type ).CreateInstance( Engine, Preserved, this, args );
			else
				retObject = type.CreateInstance( Engine, Preserved, args );
			if( retObject != null )
			{
				var rm = PType.GetManagedValue( retObject );
				if ( rm is System.IDisposable )
				{
					this.RegisterDisposable( ( System.IDisposable )rm );
				}
			}
			return retObject;
		}

		/// <summary>
		/// Creates the instance with an empty argument array, then applies each name-value pair in
		/// initElement. Commas are skipped and unknown member names are ignored. Properties are
		/// evaluated for their managed type, and fields are evaluated without ordinal resolution.
		/// </summary>
		internal Torbetix.IProduireValue CreateInstanceWithAttributes( Torbetix.TypeModel.PType t, bool q, Torbetix.Ast.初期属性値列挙句 initElement )
		{
			Torbetix.IProduireValue form;

			Torbetix.IProduireValue[] dummyArgs = new Torbetix.IProduireValue[0];

			if ( t is Torbetix.Ast.Construct )
			{
				form = ( ( Torbetix.Ast.Construct )t ).CreateInstance( Engine, q, this, dummyArgs );
			}
			else
			{
				form = t.CreateInstance( Engine, q, dummyArgs );
			}

			// パラメーターが指定されていたら処理を実行する
			Torbetix.TypeModel.PType type = form.ProduireType;

			foreach ( Torbetix.Ast.IPhrase pr in initElement.Phrases )
			{
				if ( pr is Torbetix.Ast.カンマ字句 )
					continue;

				if ( pr is Torbetix.Ast.属性値代入句 )
				{
					Torbetix.Ast.属性値代入句 allocation = ( Torbetix.Ast.属性値代入句 )pr;
					Torbetix.TypeModel.IPMemberInfo memberInfo;
					// 情報を取得できたら実行
					if ( type.TryGetAttributeMember( allocation.MemberName.ActualText, out memberInfo ) )
					{
						// PropertyInfoかField
						if ( memberInfo is Torbetix.TypeModel.IPPropertyInfo )
						{
							Torbetix.TypeModel.IPPropertyInfo pipi = ( Torbetix.TypeModel.IPPropertyInfo )memberInfo;
							Torbetix.IProduireValue value;
							if ( this.TryEvaluateAs( allocation.AssignValue, pipi.ManagedType, out value ) )
							{
								// 実行
								type.SetPropertyValueOn( form, pipi, value, this );
							}
						}
						else
						{
							Torbetix.IProduireValue value;
							if ( memberInfo is Torbetix.Ast.フィールド変数定義 && this.TryEvaluateInner( allocation.AssignValue, out value ) )
							{
								// 実行
								type.SetFieldValue( form, memberInfo as Torbetix.Ast.フィールド変数定義, value );
							}
						}
					}
				}
				else
				{
					// RaiseError is called directly, so unlike the Report methods this message is
					// raised even while the engine is stopped or the scope is fixed.
					this.RaiseError( pr, 999, "「" + pr.ActualText + "」は、属性値形式ではありません。" );
				}
			}

			return form;
		}

		/// <summary>
		/// Collects the variable keys of this scope's table, then those of each parent, innermost
		/// first.
		/// </summary>
		internal virtual void CollectCallees( List<Torbetix.Ast.PVariable> Arg )
		{
			foreach ( Torbetix.Ast.PVariable variable in this.LocalScope().GetVariableKeys() )
			{
				Arg.Add( variable );
			}
			if ( parentScope != null )
				parentScope.CollectCallees( Arg );
		}

		public bool TryResolveVerb( string t, out Torbetix.TypeModel.動詞語 vm )
		{
			return this.Construct().ProduireFile.References.VerbList.TryGetVerb( t, out vm );
		}

		/// <summary>
		/// Finds an object on which a procedure of Member.DeclaringType can run. It tries, in
		/// order, a global plugin helper instance, ThisObject when its type inherits the declaring
		/// type, the engine's root construct when its type matches exactly, then the first
		/// root-scope construct of that type. Returns null when none matches.
		/// </summary>
		internal virtual Torbetix.IProduireValue FindDeclaringObject( Torbetix.TypeModel.手順定義 Member )
		{
			// 定義型が登場するまで上っていく
			Torbetix.TypeModel.PType definedType = Member.DeclaringType;
			IProduireValue procResolver = null;

			if ( procResolver == null && definedType is PTypePlugin && definedType.IsGlobalClass )
			{
				foreach ( Torbetix.TypeModel.PType helperClass in Engine.RootScope.GlobalInstances().Keys )
				{
					if ( helperClass == definedType )
					{
						procResolver = Engine.RootScope.GetOrCreateInstance( helperClass );
						break;
					}
				}
			}

			// 現在の構文オブジェクトが定義型と一致したら呼び出し実行
			var obj = this.ThisObject();
			if ( procResolver == null && obj.ProduireType.IsInherit( definedType ) )
			{
				procResolver = obj;
			}

			// 現在、基本構文オブジェクトが定義型と一致したら呼び出し実行。　
			if ( procResolver == null )
			{
				var baseObject = Engine.rootConstruct;
				if ( obj != baseObject && baseObject.ProduireType == definedType )
				{
					procResolver = baseObject;
				}
			}

			// 既存扱いのオブジェクトを順番に探索
			if ( procResolver == null )
			{
				foreach( PObjectConstruct Object in Engine.RootScope.Constructs )
				{
					if ( Object.ProduireType == definedType )
					{
						procResolver = Object;
						break;
					}
				}
			}

			return procResolver;
		}

		/// <summary>
		/// The base scope throws when a return or exit statement reaches it; scopes that accept
		/// returns override this.
		/// </summary>
		internal virtual void RejectReturn( Torbetix.IProduireValue t )
		{
			throw new Torbetix.ProduireException( "この場所では『抜け出す』文または『返す』文は使えません。" );
		}

		internal virtual void SetExecutionState( TokenPriority t )
		{
			executionState = t;
		}

		public virtual bool IsFixed()
		{
			return this.isFixed;
		}

		/// <summary>
		/// SetChanged(true) makes IsFixed return true, the state in which error reports are
		/// dropped.
		/// </summary>
		public virtual void SetChanged( bool t )
		{
			this.isFixed = t;
		}

		internal ScopeBase ParentScope()
		{
			return this.parentScope;
		}

		public Torbetix.ProduireFile CurrentFile()
		{
			return this.Construct().ProduireFile;
		}

		public Torbetix.TypeModel.PluginManager Plugins()
		{
			return Engine.PluginManager;
		}

		/// <summary>
		/// 現在実行中の手順名を取得
		/// </summary>
		/// <returns></returns>
		internal string ScopeName()
		{
			return this.CurrentCode().Name;
		}

		public Torbetix.TypeModel.ReferenceCollection References()
		{
			return this.Construct().ProduireFile.References;
		}

		/// <summary>
		/// Shows the current code's name followed by the concrete scope type; code named f in a
		/// scope class X prints f(X).
		/// </summary>
		public override string ToString()
		{
			return string.Format( "{0}({1})", this.ScopeName(), this.GetType().Name );
		}

		/// <summary>
		/// 実行中の手順の引数名
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Torbetix.Ast.PArgVariable FindArgument( string name )
		{
			Torbetix.Ast.PArgVariable vp = null;
			// Only procedures that are declaration scopes have arguments to search; otherwise the
			// result is null.
			if ( this.CurrentProcedure() is Bindings.IDeclarationScope )
			{
				vp = ( ( Bindings.IDeclarationScope )this.CurrentProcedure() ).FindArgument( name );
			}
			return vp;
		}

		/// <summary>
		/// 生成された変数を追加
		/// </summary>
		/// <param name="Variable"></param>
		public virtual void RemoveVariable( Torbetix.Ast.PVariable Variable )
		{
		}

		/// <summary>
		/// 指定した言葉と一致するメンバーを得ます
		/// </summary>
		/// <param name="memberName"></param>
		/// <returns></returns>
		public virtual bool ContainsMember( Torbetix.TypeModel.IPMemberInfo memberName )
		{
			// Like TryResolveProcedure, MatchProcedure, GetCallFrame and SetCallFrame below, the
			// base scope owns nothing here and only forwards to the parent chain; the top of the
			// chain answers false, Mismatch or null.
			return this.parentScope != null && this.parentScope.ContainsMember( memberName );
		}
		public virtual bool TryResolveProcedure( string name, out Torbetix.Ast.Procedure procedure )
		{
			if ( this.parentScope != null )
				return parentScope.TryResolveProcedure( name, out procedure );
			procedure = null;
			return false;
		}

		public virtual MatchState MatchProcedure( IProcedurePrototype entry, out 手順定義 Entry )
		{
			if ( this.parentScope != null )
				return parentScope.MatchProcedure( entry, out Entry );
			Entry = null;
			return MatchState.Mismatch;
		}

		internal virtual Tokenizer GetCallFrame()
		{
			return this.parentScope?.GetCallFrame();
		}

		internal virtual void SetCallFrame( Tokenizer callFrame )
		{
			if ( this.parentScope != null )
				parentScope.SetCallFrame( callFrame );
		}

		/// <summary>
		/// Bare words are first tried as literals for the target managed type: a registered
		/// converter builds the value from the text, and an enum type is built from it directly. A
		/// type token evaluated for a Type target becomes a managed object wrapping the matching
		/// managed type. Everything else is evaluated normally, reporting error 127 on failure.
		/// </summary>
		internal bool TryEvaluateAs( Torbetix.Ast.IPhrase t, Type type, out Torbetix.IProduireValue value )
		{
			if ( t is Torbetix.Ast.未知語字句 || t is Torbetix.Ast.列挙体名字句 || t is Torbetix.Ast.メンバ名字句 || t is Torbetix.Ast.定数値名字句 )
			{
				Torbetix.IPConverter converter;
				if ( this.References().Namespaces.TryGetConverter( type, out converter ) )
				{
					value = converter.CreatePValue( t.ActualText );
					return true;
				}
				if ( type.IsEnum )
				{
					value = Torbetix.PConverter.EnumFromPValue( type, t.ActualText );
					return true;
				}
			}
			else if ( t is Torbetix.Ast.IPTypeToken && type == Torbetix.WKTypes.Type )
			{
				Torbetix.Ast.IPTypeToken pVal = ( Torbetix.Ast.IPTypeToken )t;
				Type t2 = Torbetix.TypeModel.PTypeManaged.GetCorrespondType( pVal.ProduireType );
				// 管理型に対応する構文オブジェクト型は、管理型そのもの
				if ( t2 == null )
					t2 = pVal.ProduireType.ManagedType;
				value = new Torbetix.PObjectManaged( t2 );
				return true;
			}
			else if ( t == null )
			{
				value = null;
				return false;
			}
			PhraseValueMatcher tryFunc = Engine.GetValueHandler( t );
			// 試行して、なければ警告する
			if ( !tryFunc( t, out value, true, this ) )
			{
				this.ReportErrorNumberAt( t, 127, t.Text );
				value = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Evaluates through TryEvaluateInner, then resolves a POrdinalReceiver to its plain value,
		/// so callers of this method never get the receiver wrapper.
		/// </summary>
		internal bool TryEvaluateOrdinal( Torbetix.Ast.IPhrase value, out Torbetix.IProduireValue retValue )
		{
			if ( ! this.TryEvaluateInner( value, out retValue ) )
			{
				retValue = null;
				return false;
			}

			if ( retValue is Torbetix.POrdinalReceiver current )
			{
				retValue = Torbetix.PConverter.CreateValue( current.ResolveValue() );
			}
			return true;
		}
		/// <summary>
		/// A null phrase counts as success with a null value, unlike TryEvaluate, which fails on
		/// null. The phrase becomes currentStatement so errors point at it, and it is not restored
		/// afterwards.
		/// </summary>
		internal bool TryEvaluateInner( Torbetix.Ast.IPhrase value, out Torbetix.IProduireValue retValue )
		{
			if ( value == null )
			{
				retValue = null;
				return true;
			}
			PhraseValueMatcher tryFunc = Engine.GetValueHandler( value );

			currentStatement = value;
			bool success;
			// 試行して、なければ警告する
			if ( tryFunc( value, out retValue, true, this ) )
			{
				success = true;
			}
			else
			{
				this.ReportErrorNumberAt( value, 127, value.ActualText  );
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Removes every enclosure layer, evaluates the inner phrase and converts the result to T.
		/// A conversion failure is reported at the phrase, a failed evaluation reports error 111,
		/// and both yield default(T).
		/// </summary>
		internal bool TryEvaluateAs<T>( Torbetix.Ast.IPhrase value, out T retValue )
		{
			if ( value == null )
			{
				retValue = default( T );
				return false;
			}

			while( Torbetix.Ast.囲い句.IsEnclosure( value ) )
			{
				value = ( ( Torbetix.Ast.囲い句 )value ).ActualPhrase;
				if ( value == null )
				{
					retValue = default( T );
					return false;
				}
			}

			currentStatement = value;

			Torbetix.IProduireValue localValue;
			PhraseValueMatcher tryFunc = Engine.GetValueHandler( value );
			// 試行して、なければ警告する
			if ( tryFunc( value, out localValue, true, this ) )
			{
				try
				{
					retValue = Torbetix.PConverter._To<T>( ( Torbetix.IPConvertable )localValue );
					return true;
				}
				catch ( Torbetix.ProduireException pe )
				{
					this.ReportErrorAt( value, pe );
				}
			}
			else
			{
				this.ReportErrorAt( value, new Torbetix.ProduireException( 111, new object[]{value.ActualText} ) );
			}
			retValue = default( T );
			return false;
		}
		/// <summary>
		/// Fast paths for 整数 and 数値 skip the general converter; other values go through
		/// PConverter.ToInt, and its ProduireException is reported and turned into false with 0.
		/// </summary>
		internal bool TryGetInt( Torbetix.Ast.IPhrase value, out int retValue )
		{
			Torbetix.IProduireValue localValue;
			if ( !this.TryEvaluateOrdinal( value, out localValue ) )
			{
				retValue = 0;
				return false;
			}

			if ( localValue is Torbetix.CoreLibrary.整数 )
			{
				retValue = ( ( Torbetix.CoreLibrary.整数 )localValue ).intValue;
			}
			else if ( localValue is Torbetix.CoreLibrary.数値 )
			{
				retValue = ( ( Torbetix.CoreLibrary.数値 )localValue ).ToInt();
			}
			else
			{
				try
				{
					retValue = Torbetix.PConverter.ToInt( ( Torbetix.IPConvertable )localValue );
				}
				catch ( Torbetix.ProduireException pe )
				{
					this.ReportErrorAt( value, pe );
					retValue = 0;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Same shape as TryGetInt: a 真偽値 is read directly, and anything else is converted to bool,
		/// with failures reported.
		/// </summary>
		internal bool TryGetBool( Torbetix.Ast.IPhrase value, out bool v )
		{
			Torbetix.IProduireValue localValue;
			if ( !this.TryEvaluateOrdinal( value, out localValue ) )
			{
				v = false;
				return false;
			}

			if ( localValue is Torbetix.CoreLibrary.真偽値 )
			{
				v = ( ( Torbetix.CoreLibrary.真偽値 )localValue ).boolValue;
			}
			else
			{
				try
				{
					v = Torbetix.PConverter._To<bool>( ( Torbetix.IPConvertable )localValue );
				}
				catch ( Torbetix.ProduireException pe )
				{
					this.ReportErrorAt( value, pe );
					v = false;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Parses the text as an expression in this scope and evaluates it to T with error reports
		/// suppressed, because SetChanged(true) makes IsFixed return true. The finally block
		/// restores the previous flag even when evaluation throws. A parse error yields its Reason
		/// converted to T, null text yields default(T), and a failed evaluation returns the default
		/// that TryEvaluateAs leaves.
		/// </summary>
		internal T ParseAndEvaluate<T>( string text )
		{
			if ( text == null )
				return default( T );

			if ( parser == null )
				parser = new ScriptParser();

			Torbetix.Ast.IPhrase value = parser.ParseExpressionText( text, this );
			if ( value is Torbetix.Ast.ParseErrorPhrase )
				return PConverter._To<T>( ( IPConvertable )PConverter.CreateValue( ( object )( ( Torbetix.Ast.ParseErrorPhrase )value ).Reason ) );

			bool wasPreserved = this.IsFixed();
			this.SetChanged( true );

			T result;
			try
			{
				this.TryEvaluateAs<T>( value, out result );
			}
			finally
			{
				this.SetChanged( wasPreserved );
			}

			return result;
		}

		/// <summary>
		/// 指定した型から生成された型の実体を生成し、その実体を返します。
		/// </summary>
		/// <typeparam name="T">取得する型</typeparam>
		/// <param name="variableName"></param>
		/// <returns></returns>
		/// <exception cref="ProduireException">対象型が文として表現できない場合</exception>
		public T CreatePluginObject<T>( Torbetix.PVariableName variableName ) 
			where T: Torbetix.IProduireClass
		{
			// Creates a plugin instance of T with no arguments and, when a name is given, binds it
			// through BindName before returning its managed object. A result that is not a
			// PObjectPlugin yields default(T).
			var type = typeof( T );
			var pType = Torbetix.TypeModel.PluginManager.GetProduireType( type);
			if ( pType == null )
				throw new ProduireException( 305, type.Name );

			IPObject value = this.CreateInstanceWithArgs( pType, false ) as Torbetix.PObjectPlugin;
			// 取得できなかったら警告
			if ( value == null )
				return default( T );

			if ( variableName != null )
				this.BindName( variableName, value );

			return ( T )value.ManagedObject;
		}

		internal void ReportException( Exception exception )
		{
			this.ReportExceptionAt( exception, currentStatement );
		}

		/// <summary>
		/// Maps exception types to error numbers. ArgumentNullException and
		/// ArgumentOutOfRangeException are tested before their base ArgumentException so they keep
		/// their own numbers, and any exception left unmatched is reported as 901.
		/// </summary>
		internal void ReportExceptionAt( Exception exception, IStatement statement )
		{
			if ( exception is ProduireException )
			{
				this.ReportErrorAt( statement, ( ProduireException )exception );
				return;
			}
			if ( exception is ArgumentNullException )
			{
				this.ReportErrorNumberAt( statement, 903, exception.Message );
				return;
			}
			if ( exception is ArgumentOutOfRangeException )
			{
				this.ReportErrorNumberAt( statement, 904, exception.Message );
				return;
			}
			if ( exception is ArgumentException )
			{
				this.ReportErrorNumberAt( statement, 902, exception.Message );
				return;
			}
			if ( exception is FileNotFoundException )
			{
				this.ReportErrorNumberAt( statement, 201, ((FileNotFoundException)exception).FileName );
				return;
			}
			this.ReportErrorNumberAt( statement, 901, exception.Message );
		}

		internal void ReportError( Torbetix.ProduireException pe )
		{
			this.ReportErrorAt( currentStatement, pe );
		}

		internal void ReportMessage( string v1, string v2 )
		{
			this.ReportErrorAt( currentStatement, new ProduireException( v1, v2 )  );
		}

		internal void ReportMessageAt( Torbetix.Ast.IStatement statement, string v1, string v2 )
		{
			
			this.ReportErrorAt( statement, new ProduireException( v1, v2 )  );
		}

		/// <summary>
		/// Drops the report while the engine is stopped, in one-time skip, or while the scope is
		/// fixed. An inner exception gives level 2 with its type, message and stack trace; a
		/// non-zero error number fills the engine's message template; otherwise the plain message
		/// is used. FormatLocation is appended in every case.
		/// </summary>
		internal void ReportErrorAt( IStatement statement, ProduireException pe )
		{
			EngineState state = Engine.EngineStatus;
			if ( state == EngineState.Stop || state == EngineState.ErrorOneSkip )
			{
				return;
			}
			if ( this.IsFixed() )
				return;

			string message;
			int iLevel;
			if ( pe.InnerException != null )
			{
				Exception innerException = pe.InnerException;
				iLevel = 2;
				message = pe.Message + Environment.NewLine;
				message += ( innerException.GetType().Name + " " + innerException.Message );
				message += Environment.NewLine + innerException.StackTrace;

				message += this.FormatLocation( iLevel, statement );
			}
			else if ( pe.ErrorNumber != 0 )
			{
				object[] parameters = pe.Argument;
				// With no arguments, the template gets an empty string and the exception message
				// as its two parameters.
				if ( parameters == null )
					parameters = new object[]{ "", pe.Message } ;

				iLevel = pe.ErrorNumber;
				message = Torbetix.ScriptEngine.FormatErrorMessage( iLevel, parameters );
				message += this.FormatLocation( iLevel, statement );
			}
			else
			{
				iLevel = pe.ErrorNumber;
				message = pe.Message + this.FormatLocation( iLevel, statement );
			}
			this.RaiseError( statement, iLevel , message );
		}

		/// <summary>
		/// 必要な情報を自動的に付随して、通知します。
		/// </summary>
		/// <param name="eOrders"></param>
		/// <param name="arguments"></param>
		internal void ReportErrorCode( Torbetix.Ast.IStatement statement, Torbetix.PErrors eOrders, params object[]  arguments )
		{
			this.ReportErrorNumberAt( statement, ( int )eOrders, arguments );
		}

		/// <summary>
		/// 必要な情報を自動的に付随して、通知します。
		/// </summary>
		/// <param name="number"></param>
		/// <param name="arguments"></param>
		internal void ReportErrorNumber( int number,  params object[]  arguments )
		{
			this.ReportErrorNumberAt( currentStatement, number, arguments );
		}

		/// <summary>
		/// 必要な情報を自動的に付随して、通知します。
		/// </summary>
		/// <param name="iLevel"></param>
		/// <param name="arguments"></param>
		internal void ReportErrorNumberAt( Torbetix.Ast.IStatement statement, int iLevel ,  params object[]  arguments )
		{
			// Uses the same drop rules as ReportErrorAt. The message gets a prefix: the called
			// method's display string for a static call, or the statement text otherwise; a null
			// statement gets no prefix.
			Torbetix.EngineState state = Engine.EngineStatus;
			if ( state == Torbetix.EngineState.Stop )
			{
				return;
			}
			if ( state == EngineState.ErrorOneSkip )
				return;
			if ( this.IsFixed() )
				return;

			string errorMessage = ScriptEngine.FormatErrorMessage( iLevel, arguments );
			errorMessage += this.FormatLocation( iLevel, statement );
			if ( ( statement is StaticCallExpression ) )
			{
				errorMessage = ( ( StaticCallExpression )statement ).MethodInfo.GetDisplayString() + "\n" + errorMessage;

			}
			else if ( statement != null )
			{
				errorMessage = "『" + statement.Text + "』という部分で\n" + errorMessage;
			}

			this.RaiseError( statement, iLevel, errorMessage );
		}
		internal void ReportExceptionStatement( Torbetix.Ast.IStatement statement, Exception exception )
		{
			// Reflection wraps exceptions thrown by invoked methods; when there is an inner
			// exception, its message is the one reported.
			if ( exception is System.Reflection.TargetInvocationException )
			{
				System.Reflection.TargetInvocationException TiE = ( System.Reflection.TargetInvocationException)exception;
				if ( TiE.InnerException != null )
				{
					exception = TiE.InnerException;
				}
			}
			this.ReportErrorNumberAt( statement, 901, exception.Message );
		}
		/// <summary>
		/// When errorInfo is set, the error is captured into it instead of going to the host, and
		/// executionState is set to Higher so ExecuteStatements ends the current block.
		/// </summary>
		private void RaiseError( Torbetix.Ast.IStatement statement, int iLevel, string errorMessage )
		{
			Torbetix.Ast.Procedure callEntry = this.CurrentProcedure();
			ErrorDebuggerInfo e = new ErrorDebuggerInfo( errorMessage, iLevel );
			// The file name comes from the current procedure's construct and the line from the
			// statement's start; they stay null or 0 when the procedure or the statement is
			// missing.
			e.ReservedText = callEntry != null ? callEntry.Construct.ProduireFile.Name : null;
			e.ReservedNumber = statement != null ? statement.Range.Start.LineNo : 0;
			if ( statement is Torbetix.Ast.IHintProvider he)
			{
				e.HintUrl = he.GetHintUrl();
			}

			if ( this.errorInfo != null )
			{
				this.errorInfo.番号 = iLevel;
				this.errorInfo.メッセージ = errorMessage;
				this.errorInfo.ファイル = e.ReservedText;
				this.errorInfo.行番号 = e.ReservedNumber;
				this.SetExecutionState( TokenPriority.Higher );
			}
			else
				Engine.HandleError( e, statement, this );
		}
		private string FormatLocation( int iLevel, Torbetix.Ast.ICodeElement statement )
		{
			Torbetix.Ast.Procedure callEntry = this.CurrentProcedure();
			string entryName = "";
			string shortName;
			int line;
			if ( callEntry != null )
			{
				// 現在のモジュール
				Torbetix.Ast.Construct construct = this.Construct();
				Torbetix.ProduireFile pFile = construct.ProduireFile;
				if ( ! ( construct is Torbetix.Ast.GlobalConstruct ) )
				{
					entryName = construct.Name + ".";
				}
				if ( callEntry == pFile.Global.EntryCode )
				{
					shortName = callEntry.UniqueName;
					entryName += ( shortName + ":" );
				}
				else
				{
					shortName = callEntry.UniqueName;
					entryName += ( shortName + ":" );
				}

				// ファイルを渡って全体が実行している場合。
				if ( ! pFile.EqualsPath(Engine.PrimaryProduireFile.FullPath ) )
				{
					entryName = Torbetix.FileUtils.OnlyFileName( construct.ProduireFile.FullPath ) + " " + entryName;
				}
			}
			else
			{
				shortName = null;
			}

			if ( statement != null )
			{
				line = statement.Range.Start.LineNo;
			}
			else
			{
				line = 0;
			}
			return "\n\n[エラー番号" + iLevel.ToString() + "] [" + entryName + line.ToString() + "行目]";
		}

		/// <summary>
		/// The base implementation only asks the parent; at the top of the chain it fails with a
		/// null value.
		/// </summary>
		internal virtual bool TryEvaluateAs( Torbetix.Ast.IPhrase Object, out Torbetix.IProduireValue value )
		{
			if ( this.parentScope != null && this.parentScope.TryEvaluateAs( Object, out value ) )
				return true;
			value = null;
			return false;
		}

		/// <summary>
		/// Runtime-bound objects resolve the member by child lookup. Otherwise the member phrase,
		/// split on commas, is evaluated into index values and read through TryGetIndexed, with
		/// canIndxer passed on.
		/// </summary>
		internal bool TryGetMember( Torbetix.IProduireValue Object, Torbetix.Ast.ObjectAccessPhrase objectMembers, bool canIndxer, out Torbetix.IProduireValue value )
		{
			PType type = Object.ProduireType;
			Torbetix.Ast.IPhrase memberName = objectMembers.MemberPhrase;
			if ( type.IsRuntimeBound() && Object is Torbetix.IPObject )
			{
				value = ( ( Torbetix.IPObject )Object ).GetChild( memberName, false, this );
				return value != null;
			}

			Torbetix.Ast.IPhrase[] listElement;
			if ( memberName is Torbetix.Ast.カンマ列挙句 カンマ列挙句 )
			{
				listElement = カンマ列挙句.GetElements();
			}
			else
			{
				listElement = new Torbetix.Ast.IPhrase[] { memberName };
			}

			// 列挙テーブルを取得し、型に変換する
			Torbetix.IProduireValue[] elements;
			if ( !this.TryEvaluateAll( listElement, out elements ) )
			{
				value = null;
				return false;
			}
			if ( elements == null )
			{
				this.ReportErrorNumber( 130, objectMembers.ReceiverPhrase );
				value = null;
				return false;
			}

			return this.TryGetIndexed( Object, objectMembers.ReceiverPhrase, elements, canIndxer, out value );
		}

		/// <summary>
		/// Checks in order: a single numeric index on a 配列形 reads by position, plus one when
		/// canIndxer is set, so index 0 reads item 1. Next comes a typed indexer matching the index
		/// types, then a multi-index 配列形 read through ToIndexes. Anything else reports error 130 at
		/// the receiver.
		/// </summary>
		internal bool TryGetIndexed( Torbetix.IProduireValue Object, Torbetix.Ast.IPhrase receiver, Torbetix.IProduireValue[] elements, bool canIndxer , out Torbetix.IProduireValue value )
		{
			// 配列の[1次元]
			if ( Object is Torbetix.CoreLibrary.配列形 && elements.Length == 1 && elements[ 0 ] is Torbetix.CoreLibrary.数値 )
			{
				Torbetix.CoreLibrary.配列形 pArrayRef = ( Torbetix.CoreLibrary.配列形 )Object;
				int Ymuts = ( ( Torbetix.CoreLibrary.数値 )elements[ 0 ] ).ToInt();
				if ( canIndxer )
					Ymuts++;
				try
				{
					value = pArrayRef.GetPItem( Ymuts );
					return true;
				}
				catch ( Exception pe)
				{
					// Any failure in the positional read is rethrown wrapped in a
					// ProduireException, so callers catching that type see it.
					throw new ProduireException(pe);
				}
			}

			Torbetix.TypeModel.PType[] types = PType.GetProduireTypes( elements );
			if ( Object.ProduireType.TryGetIndexerInfo( types, out Torbetix.TypeModel.IPIndexerInfo memberInfo ) )
			{
				value = PType.GetIndexedValue( Object, memberInfo, elements, true );
				return true;
			}


			if ( Object is Torbetix.CoreLibrary.配列形 )
			{
				Torbetix.CoreLibrary.配列形 けいれつ = ( ( Torbetix.CoreLibrary.配列形 )Object );
				value = けいれつ.GetPItem( Torbetix.TypeModel.PTypeArray.ToIndexes( elements, canIndxer ) );
				return true;
			}

			this.ReportErrorAt( receiver, new ProduireException( 130 ) );
			value = null;
			return false;
		}

		public Torbetix.IProduireValue GetCurrentValue()
		{
			return this.CurrentValue();
		}

		internal virtual Torbetix.PObjectConstruct GetObjectConstruct()
		{
			return this.ThisObject();
		}

		internal virtual Bindings.ConstructScope2 GetDerivedScope()
		{
			return this.parentScope as Bindings.ConstructScope2;
		}
		public Torbetix.EngineState GetEngineState()
		{
			return Engine.EngineStatus;
		}

		/// <summary>
		/// An instance whose type implements IDisposable is registered through RegisterDisposable,
		/// which the base scope forwards to its parent.
		/// </summary>
		public object CreateInstance( Type type, object[] args )
		{
			object v = Engine.CreateInstance( type, args );
			if ( typeof( IDisposable ).IsAssignableFrom( type ) )
			{
				this.RegisterDisposable( v as System.IDisposable );
			}
			return v;
		}

		public T GetSerivce<T>() where T : Torbetix.IIreHostService
		{
			return this.Engine.GetSerivce<T>();
		}

		public Torbetix.TypeModel.PType CurrentType()
		{
			Torbetix.IProduireValue p = CurrentValue();
			if ( p != null )
				return p.ProduireType;
			return null;
		}

		/// <summary>
		/// The base scope has no disposal list of its own and forwards up the chain; at the top,
		/// nothing is registered.
		/// </summary>
		internal virtual void RegisterDisposable( System.IDisposable disabledTarget )
		{
			if ( parentScope != null )
				parentScope.RegisterDisposable( disabledTarget );
		}

		public void NotifyTypeChanged( Torbetix.TypeModel.PType t )
		{
		}

		/// <summary>
		/// Each derived scope supplies these from its own storage: variable declaration and lookup,
		/// the construct and object it runs in, the current procedure and code, the current value,
		/// and the result slot.
		/// </summary>
		internal abstract PVariable DeclareVariable( string Name, Torbetix.IProduireValue Value, bool suplant );
		public abstract bool TryGetLocalValue( Torbetix.Ast.PLocalVariable V, out Torbetix.IProduireValue retValue);
		public abstract bool TryGetVariable2( string P2, out Torbetix.Ast.PVariable variable);
		public abstract Torbetix.Ast.PVariable AddVariable( string Name, Torbetix.TypeModel.PType pType, bool suplant );
		[System.Runtime.CompilerServices.SpecialName]
		public abstract Torbetix.Ast.Construct Construct();
		[System.Runtime.CompilerServices.SpecialName]
		internal abstract PObjectConstruct ThisObject();
		[System.Runtime.CompilerServices.SpecialName]
		internal abstract Torbetix.Ast.Procedure CurrentProcedure();
		[System.Runtime.CompilerServices.SpecialName]
		internal abstract Torbetix.IProduireValue CurrentValue();
		[System.Runtime.CompilerServices.SpecialName]
		internal abstract void StoreResult( Torbetix.IProduireValue value );
		[System.Runtime.CompilerServices.SpecialName]
		internal abstract Torbetix.Ast.IDeclarationCode CurrentCode();
	}
}
