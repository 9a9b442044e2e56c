/*
 * Wraps a provider-specific ADO.NET command so that its SQL text is built lazily from a
 * SqlStatement template, using the connection's zone and statement options and, when the template
 * needs them, the current parameter values. Setting the connection or statement, or changing a
 * parameter the template depends on, clears the native CommandText; EnsureCommandText rebuilds it
 * on the next read or execution. Every Execute* call runs through ExecuteCommandVerbose. That path
 * first opens the connection if it is closed and converts empty strings to DBNull when configured,
 * then runs the native call. Failures of a statement-based command are wrapped with the statement
 * and parameter literals.
 */
namespace EvvaVik.ZalriNia.Framework.Data.Common
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Threading;

	using EvvaVik.ZalriNia.Framework.Configuration;
	using EvvaVik.ZalriNia.Framework.Properties;
	using EvvaVik.ZalriNia.Framework.Reflection;

	/// <summary>
	/// The seven type arguments tie the native command to matching framework wrapper types, so the
	/// provider's factory results can be cast to the concrete types and checked.
	/// </summary>
	[SuppressMessage( "Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "OK, Needs." )]
	public abstract class CommonDbCommand<T, TProvider, TConnection, TTransaction, TParameterCollection, TParameter, TDataReader> : Component, ICommonDbCommand
		where T : class, IDbCommand
		where TProvider : class, ICommonDbProvider
		where TConnection : class, ICommonDbConnection
		where TTransaction : class, ICommonDbTransaction
		where TParameterCollection : class, ICommonDbParameterCollection
		where TParameter : class, ICommonDbParameter
		where TDataReader : class, ICommonDbDataReader
	{
		/// <summary>
		/// The full app-setting key is this prefix followed by the SqlStatement name, giving each
		/// named statement its own optional timeout.
		/// </summary>
		private const string TimeoutPrefixSettingName = "EvvaVik.ZalriNia.Framework.Data.Command.Timeout:";

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private readonly TProvider provider;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private readonly T command;

		/// <summary>
		/// Held in a field so that the same delegate instance is the one attached to the parameter
		/// collection's ParameterChanged event.
		/// </summary>
		private readonly EventHandler<CommandParameterEventArgs> parameterChangedHandler;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private TConnection connection;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private TTransaction transaction;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private TParameterCollection parameters;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private SqlStatement sqlStatement;

		/// <summary>
		/// True when the last built command text depends on parameter values, so that a parameter
		/// change must force a rebuild.
		/// </summary>
		private bool statementBuilderUseParameter;
		/// <summary>
		/// Set only by an explicit CommandTimeout assignment; once set, timeouts configured per
		/// statement are no longer loaded.
		/// </summary>
		private bool commandTimeoutSet;

		/// <summary>
		/// Counter of the CommandEventArgs that started the timing, so OnCommandExecuted logs
		/// elapsed time only for the matching execution.
		/// </summary>
		private int checkPointCounter;
		private Stopwatch executingStopwatch;

		protected CommonDbCommand( TProvider provider, T command )
		{
			this.provider = provider;
			this.command = command;
			this.parameterChangedHandler = new EventHandler<CommandParameterEventArgs>( ParameterChangedHandler );
		}

		public event EventHandler<CommandParameterEventArgs> ParameterChanged;

		public event EventHandler<CommandEventArgs> CommandExecuting;

		public event EventHandler<CommandEventArgs> CommandExecuted;

		public virtual T NativeDbCommand
		{
			get
			{
				return this.command;
			}
		}

		public virtual TConnection Connection
		{
			get
			{
				return this.connection;
			}
			set
			{
				// Re-assigning the same connection returns early so already built command text is
				// kept.
				if( this.connection == value )
				{
					return;
				}

				this.connection = value;

				// A null value clears the native command's connection as well.
				this.command.Connection = value != null ? value.NativeDbConnection : null;

				// Built text depends on the connection's zone and statement options, so it must be
				// rebuilt for a new connection.
				RevokeCommandText();
			}
		}

		public virtual TTransaction Transaction
		{
			get
			{
				return this.transaction;
			}
			set
			{
				this.transaction = value;

				// A null value clears the native command's transaction as well.
				this.command.Transaction = value != null ? value.NativeDbTransaction : null;
			}
		}

		[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "OK." )]
		public virtual TParameterCollection Parameters
		{
			get
			{
				// Created on first access through the provider; a result that is not a
				// TParameterCollection is reported as an invalid provider implementation.
				if( this.parameters == null )
				{
					this.parameters = this.provider.CreateParameterCollection( this ) as TParameterCollection;
					if( this.parameters == null )
					{
						throw new InvalidImplementException( Resources.InvalidImplement_CommonDbCommand_CreateParameterCollection );
					}

					// Subscribes by event name, so parameter changes reach OnParameterChanged and
					// can invalidate parameter-dependent command text.
					EventAccessor.AddEventHandler( this.parameters, "ParameterChanged", this.parameterChangedHandler );
				}

				return this.parameters;
			}
		}

		public virtual SqlStatement SqlStatement
		{
			get
			{
				return this.sqlStatement;
			}
			set
			{
				if( this.sqlStatement == value )
				{
					return;
				}

				this.sqlStatement = value;

				// Clearing happens even when the new value is null, leaving the native command
				// with no text.
				RevokeCommandText();

				// The timeout from configuration replaces the native value each time a new
				// statement is assigned, unless CommandTimeout was set explicitly.
				if( ( value != null ) && !this.commandTimeoutSet )
				{
					LoadSqlStatementTimeout( value.Name );
				}
			}
		}

		public virtual string CommandText
		{
			get
			{
				// Passes false, so without a connection the native text is returned as is
				// (possibly null) instead of throwing.
				EnsureCommandText( false );

				return this.command.CommandText;
			}
		}

		public virtual int CommandTimeout
		{
			get
			{
				return this.command.CommandTimeout;
			}
			set
			{
				this.command.CommandTimeout = value;

				// After this, assigning another SqlStatement leaves the timeout unchanged.
				this.commandTimeoutSet = true;
			}
		}

		public virtual CommandType CommandType
		{
			get
			{
				return this.command.CommandType;
			}
			set
			{
				this.command.CommandType = value;
			}
		}

		public virtual UpdateRowSource UpdatedRowSource
		{
			get
			{
				return this.command.UpdatedRowSource;
			}
			set
			{
				this.command.UpdatedRowSource = value;
			}
		}

		IDbCommand ICommonDbCommand.NativeDbCommand
		{
			get
			{
				return this.NativeDbCommand;
			}
		}

		ICommonDbConnection ICommonDbCommand.Connection
		{
			get
			{
				return this.Connection;
			}
			set
			{
				// Converts the interface-typed value to TConnection through
				// Utility.EnsureArgumentType before the typed setter runs.
				this.Connection = Utility.EnsureArgumentType<TConnection>( value, "value" );
			}
		}

		ICommonDbTransaction ICommonDbCommand.Transaction
		{
			get
			{
				return this.Transaction;
			}
			set
			{
				this.Transaction = Utility.EnsureArgumentType<TTransaction>( value, "value" );
			}
		}

		ICommonDbParameterCollection ICommonDbCommand.Parameters
		{
			get
			{
				return this.Parameters;
			}
		}

		[SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Exists same member." )]
		string IDbCommand.CommandText
		{
			get
			{
				return this.CommandText;
			}
			set
			{
				// Command text comes only from SqlStatement, so setting it through IDbCommand is
				// rejected.
				throw new NotSupportedException( Resources.NotSupported_PropertyIsReadOnly );
			}
		}

		IDbConnection IDbCommand.Connection
		{
			get
			{
				return this.Connection;
			}
			set
			{
				this.Connection = Utility.EnsureArgumentType<TConnection>( value, "value" );
			}
		}

		IDataParameterCollection IDbCommand.Parameters
		{
			get
			{
				return this.Parameters;
			}
		}

		IDbTransaction IDbCommand.Transaction
		{
			get
			{
				return this.Transaction;
			}
			set
			{
				this.Transaction = Utility.EnsureArgumentType<TTransaction>( value, "value" );
			}
		}

		protected virtual TProvider Provider
		{
			get
			{
				return this.provider;
			}
		}

		public virtual TParameter CreateParameter()
		{
			// The provider returns a general parameter; anything not of type TParameter is treated
			// as an invalid implementation.
			TParameter result = this.provider.CreateParameter() as TParameter;

			if( result == null )
			{
				throw new InvalidImplementException( Resources.InvalidImplement_CommonDbCommand_CreateParameter );
			}

			return result;
		}

		public virtual TDataReader ExecuteReader()
		{
			return ExecuteReader( CommandBehavior.Default );
		}

		public virtual TDataReader ExecuteReader( CommandBehavior behavior )
		{
			// Reader creation is delegated to the provider, which receives this wrapper and the
			// behavior.
			return this.ExecuteCommandVerbose<TDataReader>(
				() =>
				{
					TDataReader result = this.provider.CreateDataReader( this, behavior ) as TDataReader;

					if( result == null )
					{
						throw new InvalidImplementException( Resources.InvalidImplement_CommonDbCommand_CreateDataReader );
					}

					return result;
				},
				"ExecuteReader" );
		}

		public virtual int ExecuteNonQuery()
		{
			return this.ExecuteCommandVerbose<int>( () => this.command.ExecuteNonQuery(), "ExecuteNonQuery" );
		}

		public virtual object ExecuteScalar()
		{
			return this.ExecuteCommandVerbose<object>( () => this.command.ExecuteScalar(), "ExecuteScalar" );
		}

		public virtual void Prepare()
		{
			this.command.Prepare();
		}

		public virtual void Cancel()
		{
			this.command.Cancel();
		}

		ICommonDbParameter ICommonDbCommand.CreateParameter()
		{
			return this.CreateParameter();
		}

		ICommonDbDataReader ICommonDbCommand.ExecuteReader()
		{
			return this.ExecuteReader();
		}

		ICommonDbDataReader ICommonDbCommand.ExecuteReader( CommandBehavior behavior )
		{
			return this.ExecuteReader( behavior );
		}

		IDbDataParameter IDbCommand.CreateParameter()
		{
			return this.CreateParameter();
		}

		IDataReader IDbCommand.ExecuteReader()
		{
			return this.ExecuteReader();
		}

		IDataReader IDbCommand.ExecuteReader( CommandBehavior behavior )
		{
			return this.ExecuteReader( behavior );
		}

		protected internal virtual void OnParameterChanged( CommandParameterEventArgs e )
		{
			// Only parameter-dependent text is revoked; text built without parameters survives
			// parameter edits.
			if( this.statementBuilderUseParameter )
			{
				RevokeCommandText();
			}

			var handler = this.ParameterChanged;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected internal virtual void OnCommandExecuting( CommandEventArgs e )
		{
			// Text is built before opening, and a missing connection throws here rather than at
			// the native call.
			EnsureCommandText( true );

			EnsureOpen();

			// When the connection setting EmptyToNull is on, each zero-length string parameter
			// value is replaced by DBNull.Value before execution, e.g. "" becomes DBNull while " "
			// is kept.
			if( ( this.parameters != null ) && this.connection.ConnectionSetting.EmptyToNull )
			{
				foreach( ICommonDbParameter parameter in (IEnumerable<ICommonDbParameter>)this.parameters )
				{
					var value = parameter.Value as string;
					if( ( value != null ) && ( value.Length == 0 ) )
					{
						parameter.Value = DBNull.Value;
					}
				}
			}

			// Timing is started only when data debug logging is enabled; the stopwatch is reused
			// across executions by resetting it.
			if( Logging.Data.DebugEnabled() )
			{
				CommonDbDebugging.Log( this.Connection.Utility, this, e );

				this.checkPointCounter = e.Counter;

				if( this.executingStopwatch == null )
				{
					this.executingStopwatch = Stopwatch.StartNew();
				}
				else
				{
					this.executingStopwatch.Reset();
					this.executingStopwatch.Start();
				}
			}

			var handler = this.CommandExecuting;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected internal virtual void OnCommandExecuted( CommandEventArgs e )
		{
			// The counter must match the one recorded at start, so a different execution's event
			// does not stop or log this timing.
			if( Logging.Data.DebugEnabled() && ( this.checkPointCounter == e.Counter ) )
			{
				this.executingStopwatch.Stop();

				CommonDbDebugging.Log( this.Connection.Utility, this, e, this.executingStopwatch.Elapsed );
			}

			var handler = this.CommandExecuted;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					// Only the native command is disposed; the connection and transaction are left
					// to their owners.
					this.command.Dispose();
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		protected void EnsureOpen()
		{
			if( this.connection == null )
			{
				throw new InvalidOperationException( Resources.InvalidOperation_CommonDbCommand_ConnectionIsNull );
			}

			// Only a Closed connection is opened; other states are passed through unchanged.
			if( this.connection.State == ConnectionState.Closed )
			{
				this.connection.Open();
			}
		}

		protected void RevokeCommandText()
		{
			this.command.CommandText = null;

			this.statementBuilderUseParameter = false;
		}

		protected void EnsureCommandText( bool throwOnError )
		{
			// Rebuilds only when a statement is set and the native text is empty, so text is built
			// at most once until it is revoked.
			if( this.sqlStatement != null
				&& String.IsNullOrEmpty( this.command.CommandText ) )
			{
				if( this.connection == null )
				{
					if( throwOnError )
					{
						throw new InvalidOperationException( Resources.InvalidOperation_CommonDbCommand_ConnectionIsNull );
					}

					return;
				}

				this.command.CommandText = BuildCommandText();
			}
		}

		protected virtual string BuildCommandText()
		{
			// Statement options are the template's own combined with the connection's; parameter
			// values are supplied only if the collection was ever created.
			var option = new SqlStatementBuildOption(
							this.connection.ConnectionSetting.Zone,
							SqlStatementOption.Combine( this.sqlStatement.SqlStatementOption, this.connection.ConnectionSetting.StatementOption ),
							this.parameters != null ? new SqlStatementParameterValueDictionary( this.parameters ) : null );

			var sqlStatementBuilder = new SqlStatementBuilder( this.sqlStatement.SqlTemplate, option );

			// Recorded before resolving so OnParameterChanged knows whether edits must trigger a
			// rebuild.
			this.statementBuilderUseParameter = sqlStatementBuilder.NeedParameter( this.sqlStatement.Name );

			var result = sqlStatementBuilder.Resolve( this.sqlStatement.Name );
			// A null or empty result means the named block was not found for this zone and
			// template path.
			if( String.IsNullOrEmpty( result ) )
			{
				throw new SqlStatementBlockNotFoundException( Resources.SqlStatementBlockNotFound_Default, sqlStatementBuilder.Path, this.sqlStatement.Name, sqlStatementBuilder.SqlStatementBuildOption.Zone );
			}

			return result;
		}

		private void LoadSqlStatementTimeout( string name )
		{
			// Missing, non-integer or negative settings are ignored and leave the current timeout
			// in place; e.g. "30" sets 30, "-1" or "abc" change nothing.
			var setting = ConfigurationLoader.AppSettings[
							TimeoutPrefixSettingName + name];
			if( String.IsNullOrEmpty( setting ) )
			{
				return;
			}

			int timeoutValue;
			if( !Int32.TryParse( setting, NumberStyles.Integer, CultureInfo.InvariantCulture, out timeoutValue ) )
			{
				return;
			}

			if( timeoutValue < 0 )
			{
				return;
			}

			// commandTimeoutSet is not set here, so a later statement can still replace this
			// configured value.
			this.command.CommandTimeout = timeoutValue;
		}

		private TResult ExecuteCommandVerbose<TResult>( Func<TResult> action, string eventName )
		{
			var e = new CommandEventArgs( eventName );

			OnCommandExecuting( e );

			// If the action throws, the exception propagates and OnCommandExecuted is not raised
			// for this execution.
			var result = ExecuteCommand<TResult>( action );

			OnCommandExecuted( e );

			return result;
		}

		private TResult ExecuteCommand<TResult>( Func<TResult> action )
		{
			// Without a SqlStatement, exceptions from the native call pass through unwrapped.
			if( this.sqlStatement == null )
			{
				return action();
			}

			try
			{
				return action();
			}
			catch( Exception exception )
			{
				// Wraps the failure with the statement and the parameter literals, keeping the
				// original as the inner exception.
				throw new SqlStatementCommandException(
						exception.Message,
						this.sqlStatement,
						CommonDbDebugging.GetParameterLiterals( this.Connection.Utility, this ),
						exception );
			}
		}

		private void ParameterChangedHandler( object source, CommandParameterEventArgs e )
		{
			OnParameterChanged( e );
		}
	}
}
