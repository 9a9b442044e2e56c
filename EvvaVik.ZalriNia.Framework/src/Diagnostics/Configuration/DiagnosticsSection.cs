/*
 * Configuration section holding the diagnostics loggers list, loaded once and exposed through the
 * static Current accessor.
 */
using System.Configuration;
using EvvaVik.ZalriNia.Framework.Configuration;

namespace EvvaVik.ZalriNia.Framework.Diagnostics.Configuration
{
	public class DiagnosticsSection : ConfigurationSection
	{
		/// <summary>
		/// Read once at type initialization; when the section is absent an empty default section is
		/// used instead, so Current is never null.
		/// </summary>
		private static readonly DiagnosticsSection CurrentInstance = ConfigurationLoader.GetSection<DiagnosticsSection>(SectionName, false) ?? new DiagnosticsSection();

		public const string SectionName = "evvavik.zalrinia/diagnostics";
		private const string LoggersElementName = "loggers";

		public DiagnosticsSection()
		{
		}

		public static DiagnosticsSection Current
		{
			get
			{
				return CurrentInstance;
			}
		}

		[ConfigurationProperty(LoggersElementName)]
		public LoggingHelperElementCollection Loggers
		{
			get
			{
				return (LoggingHelperElementCollection)this[LoggersElementName];
			}
		}
	}
}
