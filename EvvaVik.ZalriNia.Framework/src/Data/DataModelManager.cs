/*
 * Shares one database transaction among related data model managers and relays notify events among
 * them. A manager is built on a connection, on an existing transaction, or on another manager; one
 * built from another manager routes its transactions through the root manager and takes the notify
 * handlers subscribed at that moment. EnsureTransaction hands out a disposable scope that adds a
 * reference to the root's TransactionManager. The first reference begins a transaction on the
 * connection. Disposing the last scope commits, unless a scope was disposed without MarkToCommit
 * or asked to ignore the commit mark, and then disposes the transaction it began.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using LoggingTargets = EvvaVik.ZalriNia.Framework.Diagnostics.LoggingTargets;
using Resources = EvvaVik.ZalriNia.Framework.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Data {
	/// <summary>
	/// Manager for data model.
	/// </summary>
	public abstract class DataModelManager {
		private readonly ICommonDbConnection connection;
		private readonly ICommonDbTransaction transaction;
		/// <summary>
		/// Root manager whose TransactionManager this manager uses; null when this manager is
		/// itself the root.
		/// </summary>
		private readonly DataModelManager managerForTransaction;
		/// <summary>
		/// Created on the first GetTransactionManager call and then reused, so every scope of this
		/// root counts against the same reference count.
		/// </summary>
		private TransactionManager transactionManager;

		private EventHandler<DataModelEventArgs> notifyHandler;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <exception cref="ArgumentNullException">A <paramref name="connection"/> of argument is <c>null</c>.</exception>
		protected DataModelManager(ICommonDbConnection connection) {
			if (connection == null)
				throw new ArgumentNullException("connection");
			this.connection = connection;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="transaction">Transaction.</param>
		/// <exception cref="ArgumentNullException">A <paramref name="transaction"/> of argument is <c>null</c>.</exception>
		protected DataModelManager(ICommonDbTransaction transaction) {
			if (transaction == null)
				throw new ArgumentNullException("transaction");
			this.transaction = transaction;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manager">Manager for share the transaction.</param>
		/// <exception cref="ArgumentNullException">A <paramref name="manager"/> of argument is <c>null</c>.</exception>
		protected DataModelManager(DataModelManager manager) {
			if (manager == null)
				throw new ArgumentNullException("manager");
			// Flattens chains so every manager points at the same root: if A is the root, B is
			// built from A and C from B, then C stores A, not B.
			managerForTransaction = (manager.managerForTransaction ?? manager);
			// Copies only the handlers attached to the source right now; handlers added to the
			// source later are not seen by this manager.
			Notify += manager.notifyHandler;
		}

		#region Public Events

		// PUBLIC EVENTS:

		/// <summary>
		/// Notify event from data model.
		/// </summary>
		public event EventHandler<DataModelEventArgs> Notify {
			add {
				EventHandler<DataModelEventArgs> original;
				EventHandler<DataModelEventArgs> latest = notifyHandler;
				// Lock-free update: retries until no other thread replaced notifyHandler between
				// the read and the CompareExchange, so concurrent subscriptions are not lost.
				do {
					original = latest;
					var replaced = (EventHandler<DataModelEventArgs>)Delegate.Combine(original, value);
					latest = System.Threading.Interlocked.CompareExchange(ref notifyHandler, replaced, original);
				}
				while (!ReferenceEquals(latest, original));
			}
			remove {
				EventHandler<DataModelEventArgs> original;
				EventHandler<DataModelEventArgs> latest = notifyHandler;
				do {
					original = latest;
					var replaced = (EventHandler<DataModelEventArgs>)Delegate.Remove(original, value);
					latest = System.Threading.Interlocked.CompareExchange(ref notifyHandler, replaced, original);
				}
				while (!ReferenceEquals(latest, original));
			}
		}
		#endregion

		#region Protected Methods

		// PROTECTED METHODS:

		/// <summary>
		/// Raises the <see cref="Notify"/> event.
		/// </summary>
		/// <param name="e">Event argument.</param>
		protected virtual void OnNotify(DataModelEventArgs e) {
			// Reads the field once so a concurrent remove between the null check and the call
			// cannot leave a null delegate to invoke.
			var eventHandler = notifyHandler;
			if (eventHandler != null)
				eventHandler(this, e);
		}

		/// <summary>
		/// Ensures creation of the transaction and returns a scope instance.
		/// </summary>
		/// <exception cref="InvalidOperationException">The creation of a transaction was failure.</exception>
		/// <returns><see cref="TransactionScope"/> instance.</returns>
		protected TransactionScope EnsureTransaction() {
			// The scope always comes from the root's transaction manager, while this manager is
			// recorded as its owner.
			return (managerForTransaction ?? this).CreateTransactionScope(this);
		}
		#endregion

		#region Private Methods

		// PRIVATE METHODS:

		/// <summary>
		/// Creates a scope of the transaction.
		/// </summary>
		/// <param name="owner">Owner of the scope.</param>
		/// <returns>Created scope.</returns>
		/// <exception cref="InvalidOperationException">The creation of a transaction was failure.</exception>
		private TransactionScope CreateTransactionScope(DataModelManager owner) {
			return new TransactionScopeImpl(GetTransactionManager(), owner);
		}

		/// <summary>
		/// Get instance of manager for the transaction of this manager.
		/// </summary>
		/// <returns>Manager for the transaction.</returns>
		private TransactionManager GetTransactionManager() {
			return transactionManager ?? (transactionManager = new TransactionManager(this, connection, transaction));
		}

		#endregion

		#region Inner Classes

		// INNER CLASSES:

		private sealed class TransactionScopeImpl : TransactionScope {
			private readonly TransactionManager transactionManager;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly DataModelManager owner;
			private bool commitable;
			private bool ignoreCommit;
			private bool alreadyDisposed;

			internal TransactionScopeImpl(TransactionManager transactionManager, DataModelManager owner) {
				this.transactionManager = transactionManager;
				this.owner = owner;
				transactionManager.AddReference();
			}

			public override ICommonDbTransaction Transaction {
				get { return transactionManager.Transaction; }
			}

			public override object Origin {
				get { return transactionManager.Manager; }
			}

			public override object Owner {
				get { return owner; }
			}

			public override void MarkToCommit() {
				commitable = true;
			}

			public override void IgnoreCommitMark() {
				ignoreCommit = true;
			}

			protected override void Dispose(bool disposing) {
				try {
					// The flag makes a second Dispose a no-op, so one scope never releases its
					// reference twice.
					if (disposing && !alreadyDisposed) {
						alreadyDisposed = true;
						transactionManager.RemoveReference(commitable, ignoreCommit);
					}
				}
				finally {
					base.Dispose(disposing);
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "OK, Dose not need dispose.")]
		private sealed class TransactionManager {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly DataModelManager manager;
			private readonly ICommonDbConnection connection;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private ICommonDbTransaction transaction;
			private bool commitable;
			private bool ignoreCommit;
			private int referenceCount;

			internal TransactionManager(DataModelManager manager, ICommonDbConnection connection, ICommonDbTransaction transaction) {
				this.manager = manager;
				// With an external transaction, connection stays null, so AddReference begins
				// nothing and TryCommit neither commits nor disposes that transaction.
				if (transaction == null) {
					this.connection = connection;
				}
				else {
					this.transaction = transaction;
				}
			}

			internal DataModelManager Manager {
				get { return manager; }
			}

			internal ICommonDbTransaction Transaction {
				get { return transaction; }
			}

			internal void AddReference() {
				// Only the 0 to 1 step begins a transaction and resets the commit flags; nested
				// scopes just raise the count.
				if (referenceCount++ != 0)
					return;
				if (connection != null) {
					try {
						transaction = new DataModelTransaction(connection.BeginTransaction());
					}
					catch {
						// Undoes the increment so the next scope tries BeginTransaction again
						// instead of seeing a count that is not zero.
						referenceCount--;
						throw;
					}
				}
				commitable = true;
				ignoreCommit = false;
			}

			internal void RemoveReference(bool success, bool ignore) {
				// Report if committing is necessary but it is not committed.
				if (!success && commitable) {
					commitable = false;
					if (Logging.Data.DebugEnabled()) {
						Logging.Data.Information(LoggingTargets.Trace, Logging.DataDataModelManagerCannotCommit, Resources.Log_Data_DataModelManager_HasNotBeenCommittedWithStackTrace, manager.GetType().Name, new StackTrace(3, true).ToString().TrimEnd());
					}
					else {
						Logging.Data.Information(LoggingTargets.Trace, Logging.DataDataModelManagerCannotCommit, Resources.Log_Data_DataModelManager_HasNotBeenCommitted, manager.GetType().Name);
					}
				}
				if (ignore)
					ignoreCommit = true;
				// Example: two nested scopes give a count of 2; the inner one is disposed
				// unmarked, so commitable becomes false; the outer one is marked, the count
				// reaches 0, TryCommit returns early and the transaction is disposed without
				// committing.
				if (--referenceCount == 0) {
					TryCommit();
				}
			}

			private void TryCommit() {
				try {
					if (ignoreCommit)
						return;
					if (!commitable)
						return;
					if (connection != null) {
						var concreteTransaction = (DataModelTransaction)transaction;
						concreteTransaction.CommitInternal();
					}
				}
				finally {
					// Runs whether or not the commit ran or threw; clearing the field lets the
					// next first reference begin a fresh transaction.
					if (connection != null && transaction != null) {
						try {
							transaction.Dispose();
						}
						finally {
							transaction = null;
						}
					}
				}
			}
		}

		#endregion
	}
}
