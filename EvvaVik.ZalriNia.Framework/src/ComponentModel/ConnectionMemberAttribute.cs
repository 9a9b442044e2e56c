namespace EvvaVik.ZalriNia.Framework.ComponentModel {
	using System;
	using System.Data;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Represents a connection member attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ConnectionMemberAttribute : Attribute {
		/// <summary>
		/// Declarations.
		/// </summary>
		private readonly string connectionName;
		/// <summary>
		/// Hidden from debugger variable windows. The value is only stored here and is not tied to
		/// any connection object.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isOpen;
	
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the ConnectionMemberAttribute class.
		/// </summary>
		/// <param name="connectionName">Connection string name.</param>
		public ConnectionMemberAttribute(string connectionName) {
			// Null becomes empty so that ConnectionName never returns null.
			if (connectionName == null)
				connectionName = string.Empty;

			this.connectionName = connectionName;
		}

		#endregion

		#region Property

		/// <summary>
		/// Gets the connection string name.
		/// </summary>
		/// <value>Connection string name.</value>
		public string ConnectionName {
			get { return connectionName; }
		}

		/// <summary>
		/// Gets and sets a value indicates whether the connection is open.
		/// </summary>
		/// <value>Return <c>true</c> if the connection is open, otherwise <c>false</c>.</value>
		public bool IsOpen {
			get { return isOpen; }
			// This is mutable state on an attribute instance. Attribute instances returned by
			// reflection lookups are usually new each time, so a value set here may not be seen by
			// a later lookup.
			set { isOpen = value; }
		}

		#endregion
	}
}
