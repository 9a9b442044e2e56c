/*
 * Exception that records the variable it concerns and an optional hint, and folds both into
 * Message through a resource format when either is set. Constructors without a message use a
 * default resource text. Both fields survive binary serialization: GetObjectData stores them under
 * fixed keys and the protected constructor reads them back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Text
{
	[Serializable]
	public class VariableException : Exception
	{
		#region Fields

		/// <summary>
		/// Keys shared by GetObjectData and the serialization constructor; changing either one
		/// breaks reading data written with the other.
		/// </summary>
		const string VariableSerializationName = @"Variable_Variable";
		const string HintSerializationName = @"Variable_Hint";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly string variable;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly string hint;

		#endregion

		#region Constructor

		public VariableException()
			:
				base(Resources.Variable_Default)
		{
		}

		public VariableException(string variable)
			:
				base(Resources.Variable_Default)
		{
			this.variable = variable;
		}
		public VariableException(string variable, string hint)
			:
				base(Resources.Variable_Default)
		{
			this.variable = variable;
			this.hint = hint;
		}
		/// <summary>
		/// Three strings put the message first, unlike the two-string overload, which takes the
		/// variable and then the hint.
		/// </summary>
		public VariableException(string message, string variable, string hint)
			:
				base(message)
		{
			this.variable = variable;
			this.hint = hint;
		}

		public VariableException(string variable, Exception innerException)
			:
				base(Resources.Variable_Default, innerException)
		{
			this.variable = variable;
		}
		public VariableException(string variable, string hint, Exception innerException)
			:
				base(Resources.Variable_Default, innerException)
		{
			this.variable = variable;
			this.hint = hint;
		}
		public VariableException(string message, string variable, string hint, Exception innerException)
			:
				base(message, innerException)
		{
			this.variable = variable;
			this.hint = hint;
		}

		protected VariableException(SerializationInfo info, StreamingContext context)
			:
				base(info, context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// A null field stored by GetObjectData comes back as null.
			variable = info.GetString(VariableSerializationName);
			hint = info.GetString(HintSerializationName);
		}

		#endregion

		#region Properties

		public string Variable
		{
			get { return variable; }
		}

		public string Hint
		{
			get { return hint; }
		}

		#endregion

		#region Exception

		public override string Message
		{
			get
			{
				// The plain message is kept only when both are null or empty; otherwise it is
				// formatted with the base message, variable and hint, either of which may be null.
				if (string.IsNullOrEmpty(variable) && string.IsNullOrEmpty(hint))
					return base.Message;

				return Utility.Format(Resources.Variable_MessageFormat, base.Message, variable, hint);
			}
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// The base call stores the standard exception state first.
			base.GetObjectData(info, context);

			info.AddValue(VariableSerializationName, variable);
			info.AddValue(HintSerializationName, hint);
		}

		#endregion
	}
}
