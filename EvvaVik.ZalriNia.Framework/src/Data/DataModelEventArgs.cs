using System;
using System.Collections;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Data {
	/// <summary>
	/// Represents event argument from data model.
	/// </summary>
	public class DataModelEventArgs : EventArgs {
		#region Private Class Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int eventCode;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string message;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IDictionary data;
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="eventCode">Event code.</param>
		public DataModelEventArgs(int eventCode)
			: this(eventCode, null, null) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="eventCode">Event code.</param>
		/// <param name="message">Message.</param>
		public DataModelEventArgs(int eventCode, string message)
			: this(eventCode, message, null) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="eventCode">Event code.</param>
		/// <param name="message">Message.</param>
		/// <param name="data">Additional data.</param>
		public DataModelEventArgs(int eventCode, string message, IDictionary data) {
			this.eventCode = eventCode;
			this.message = message;
			// Data is never null, so handlers can add entries without checking.
			this.data = data ?? new Hashtable();
		}

		#region Public Properties

		// PUBLIC PROPERTIES:

		/// <summary>
		/// Event code.
		/// </summary>
		public virtual int EventCode {
			get { return eventCode; }
		}

		/// <summary>
		/// Description message.
		/// </summary>
		public virtual string Message {
			get { return message; }
		}

		/// <summary>
		/// Additional data.
		/// </summary>
		public virtual IDictionary Data {
			get { return data; }
		}
		#endregion
	}
}
