/*
 * Configuration collection of LoggingHelperElement entries whose keys are the elements' Name
 * values, supplied to the generic base collection through GetRawElementKey.
 */
using System.Configuration;

namespace EvvaVik.ZalriNia.Framework.Diagnostics.Configuration
{
	[System.Diagnostics.DebuggerDisplay("Count = {Count}")]
	public class LoggingHelperElementCollection : EvvaVik.ZalriNia.Framework.Configuration.GenericConfigurationElementCollection<string, LoggingHelperElement>
	{
		public LoggingHelperElementCollection()
		{
		}

		protected override string GetRawElementKey(LoggingHelperElement element)
		{
			return element.Name;
		}
	}
}
