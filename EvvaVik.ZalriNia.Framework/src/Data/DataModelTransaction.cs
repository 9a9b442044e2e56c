/*
 * Wraps an existing ICommonDbTransaction and forwards its properties and adapter and command
 * creation to it, so callers can work inside the transaction. Commit and Rollback through the
 * interface always throw InvalidOperationException, so code holding the wrapper cannot end the
 * transaction itself. Committing goes only through the internal CommitInternal. Dispose passes on
 * to the wrapped transaction.
 */
using System;
using System.Data;
using System.Data.Common;

using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data
{
	/// <summary>
	/// Represents a Transaction on a DataModel Connection using the DataModel Broker Classes.
	/// </summary>
	/// <remarks>
	/// Designed to be used only as Transaction Wrapper in DataModel.ExecuteWithTransaction.
	/// </remarks>
	internal class DataModelTransaction : ICommonDbTransaction
	{
		#region Fields

		/// <summary>
		/// The wrapped transaction that every member forwards to. This class disposes it, so it
		/// ends when the wrapper is disposed.
		/// </summary>
		private readonly ICommonDbTransaction transaction;

		#endregion

		#region Construction

		/// <summary>
		/// Create a new DataModelTransaction instance.
		/// </summary>
		/// <param name="transaction">DataModel.Transaction.</param>
		internal DataModelTransaction(ICommonDbTransaction transaction)
		{
			this.transaction = transaction;
		}

		#endregion

		#region Properties

		IDbTransaction ICommonDbTransaction.NativeDbTransaction
		{
			get { return transaction.NativeDbTransaction; }
		}

		ICommonDbConnection ICommonDbTransaction.Connection
		{
			get { return transaction.Connection; }
		}

		bool ICommonDbTransaction.IsAvailable
		{
			get { return transaction.IsAvailable; }
		}

		TagCollection ICommonDbTransaction.Tags
		{
			get { return transaction.Tags; }
		}

		IDbConnection IDbTransaction.Connection
		{
			// The cast picks the IDbConnection-typed Connection of the base interface, which
			// ICommonDbTransaction.Connection hides with an ICommonDbConnection of the same name.
			get { return ((IDbTransaction)transaction).Connection; }
		}

		IsolationLevel IDbTransaction.IsolationLevel
		{
			get { return transaction.IsolationLevel; }
		} 

		#endregion

		#region Public methods

		#region IDisposable

		/// <summary>
		/// Releases the resources used by the DataModelTransaction.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region ICommonDbTransaction

		#region CreateAdapter

		ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(string name)
		{
			return transaction.CreateAdapter(name);
		}

		ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(string name, SqlStatementOption statementOption)
		{
			return transaction.CreateAdapter(name, statementOption);
		}

		ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(SqlTemplate sqlTemplate, string name)
		{
			return transaction.CreateAdapter(sqlTemplate, name);
		}

		ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
		{
			return transaction.CreateAdapter(sqlTemplate, name, statementOption);
		}

		ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(SqlStatement sqlStatement)
		{
			return transaction.CreateAdapter(sqlStatement);
		}

		#endregion

		#region CreateCommand

		ICommonDbCommand ICommonDbTransaction.CreateCommand(string name)
		{
			// Null is passed as the statement option, so this goes through the wrapped
			// two-argument overload rather than a one-argument one.
			return transaction.CreateCommand(name, null);
		}

		ICommonDbCommand ICommonDbTransaction.CreateCommand(string name, SqlStatementOption statementOption)
		{
			return transaction.CreateCommand(name, statementOption);
		}

		ICommonDbCommand ICommonDbTransaction.CreateCommand(SqlTemplate sqlTemplate, string name)
		{
			return transaction.CreateCommand(sqlTemplate, name);
		}

		ICommonDbCommand ICommonDbTransaction.CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
		{
			return transaction.CreateCommand(sqlTemplate, name, statementOption);
		}

		ICommonDbCommand ICommonDbTransaction.CreateCommand(SqlStatement sqlStatement)
		{
			return transaction.CreateCommand(sqlStatement);
		}

		#endregion

		#endregion

		#region IDbTransaction

		void IDbTransaction.Commit()
		{
			// Always throws, so a caller handed this wrapper cannot commit. Only CommitInternal
			// commits.
			throw new InvalidOperationException(Resources.InvalidOperation_DataModelTransaction_CannotCommit);
		}

		void IDbTransaction.Rollback()
		{
			// Always throws. This class has no rollback path of its own.
			throw new InvalidOperationException(Resources.InvalidOperation_DataModelTransaction_CannotRollback);
		}

		#endregion

		#endregion

		#region Internal methods

		/// <summary>
		/// Call Commit on DataModel.Transaction.
		/// </summary>
		internal void CommitInternal()
		{
			// The only member that commits the wrapped transaction. Being internal, it is
			// reachable only from this assembly.
			transaction.Commit();
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Releases the resources used by the DataModelTransaction.
		/// </summary>
		/// <param name="disposing">True if disposing, False if finalizing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// When finalizing (disposing is false), the wrapped managed transaction is left alone,
			// since it may already have been finalized.
			if (!disposing) return;

			//Release our resources
			transaction.Dispose();
		}

		#endregion
	}
}
