using System;

namespace EvvaVik.ZalriNia.Framework.Data {
	/// <summary>
	/// One use of the transaction of a <see cref="DataModelManager"/>; the transaction is committed
	/// when the last open scope is disposed, if every scope was marked to commit and none asked to
	/// ignore the marks.
	/// </summary>
	public abstract class TransactionScope : IDisposable {
		/// <summary>
		/// The transaction shared by the open scopes.
		/// </summary>
		public abstract ICommonDbTransaction Transaction {
			get;
		}

		/// <summary>
		/// The manager that owns the transaction.
		/// </summary>
		public abstract object Origin {
			get;
		}

		/// <summary>
		/// The manager that opened this scope.
		/// </summary>
		public abstract object Owner {
			get;
		}

		/// <summary>
		/// Marks the work of this scope as done, so that it does not hold back the commit.
		/// </summary>
		public abstract void MarkToCommit();

		/// <summary>
		/// Keeps the transaction from being committed, whatever the marks say.
		/// </summary>
		public abstract void IgnoreCommitMark();

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
		}
	}
}
