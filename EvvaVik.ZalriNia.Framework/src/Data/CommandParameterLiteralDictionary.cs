using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Data
{
	/// <summary>
	/// Read-only map from parameter name to its SQL literal; it is serializable, so it can travel
	/// with a <see cref="SqlStatementCommandException"/>.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	public class CommandParameterLiteralDictionary : System.Collections.ObjectModel.ReadOnlyDictionary<string, string>
	{
		public CommandParameterLiteralDictionary(IDictionary<string, string> dictionary)
			: base(dictionary)
		{
		}
	}
}
