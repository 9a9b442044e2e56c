/*
 * Maps one named logging configuration element onto a .NET configuration entry. Its properties
 * cover an app-domain data name, a trace source name, an event log name and category, a console
 * stream target for each of four levels, and a nested collection of extra trace listener names.
 * Every property reads and writes the base element indexer under the same string constant that its
 * ConfigurationProperty attribute declares. Values set in code and values loaded from
 * configuration therefore share one store.
 */
using EvvaVik.ZalriNia.Framework.Configuration;

using EvvaVik.ZalriNia.Framework.Diagnostics;
using System.Configuration;

namespace EvvaVik.ZalriNia.Framework.Diagnostics.Configuration {
	/// <summary>
	/// The escaped braces appear literally, so the debugger shows an element as {Name = value}.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("\\{Name = {Name}\\}")]
	public class LoggingHelperElement : AnonymouseParameterGenericConfigurationElement<string> {
		/// <summary>
		/// The empty constructor lets the element be created with no values and then filled from
		/// the attributes that are read.
		/// </summary>
		public LoggingHelperElement() { }
		/// <summary>
		/// Name is stored through the indexer, just as a loaded value would be.
		/// </summary>
		public LoggingHelperElement(string name)
		{
			this.Name = name;
		}
		/// <summary>
		/// The indexer key and the attribute name must be the same string, which is why each
		/// property uses one constant for both; changing only one of them would break the lookup.
		/// </summary>
		const string NameAttributeName = "name";
		/// <summary>
		/// Name is marked as the element's key and as required, so the element cannot be loaded
		/// without it.
		/// </summary>
		[ConfigurationProperty(NameAttributeName, Options = ConfigurationPropertyOptions.IsKey | ConfigurationPropertyOptions.IsRequired)]
		public string Name {
			get {
				return (string)base[NameAttributeName];
			}
			set {
				base[NameAttributeName] = value;
			}
		}

		const string AppDomainDataNameAttributeName = "appDomainDataName";
		[ConfigurationProperty(AppDomainDataNameAttributeName)]
		public string AppDomainDataName {
			get {
				return (string)base[AppDomainDataNameAttributeName];
			}
			set {
				base[AppDomainDataNameAttributeName] = value;
			}
		}

		const string TraceSourceNameAttributeName = "traceSourceName";
		[ConfigurationProperty(TraceSourceNameAttributeName)]
		public string TraceSourceName {
			get {
				return (string)base[TraceSourceNameAttributeName];
			}
			set {
				base[TraceSourceNameAttributeName] = value;
			}
		}

		const string EventLogNameAttributeName = "eventLogName";
		[ConfigurationProperty(EventLogNameAttributeName)]
		public string EventLogName {
			get {
				return (string)base[EventLogNameAttributeName];
			}
			set {
				base[EventLogNameAttributeName] = value;
			}
		}

		const string EventLogCategoryAttributeName = "eventLogCategory";
		/// <summary>
		/// When the attribute is absent, the getter returns this default rather than null.
		/// </summary>
		const string EventLogCategoryDefaultValue = "Application";
		[ConfigurationProperty(EventLogCategoryAttributeName, DefaultValue = EventLogCategoryDefaultValue)]
		public string EventLogCategory {
			get {
				return (string)base[EventLogCategoryAttributeName];
			}
			set {
				base[EventLogCategoryAttributeName] = value;
			}
		}

		const string ConsoleLogVerboseAttributeName = "consoleLogVerbose";
		/// <summary>
		/// Each level's console target is set on its own, and a level that is not configured gets
		/// ConsoleStreamTarget.None.
		/// </summary>
		[ConfigurationProperty(ConsoleLogVerboseAttributeName, DefaultValue = ConsoleStreamTarget.None)]
		public ConsoleStreamTarget ConsoleLogVerbose {
			get {
				return (ConsoleStreamTarget)base[ConsoleLogVerboseAttributeName];
			}
			set {
				base[ConsoleLogVerboseAttributeName] = value;
			}
		}

		const string ConsoleLogInformationAttributeName = "consoleLogInformation";
		[ConfigurationProperty(ConsoleLogInformationAttributeName, DefaultValue = ConsoleStreamTarget.None)]
		public ConsoleStreamTarget ConsoleLogInformation {
			get {
				return (ConsoleStreamTarget)base[ConsoleLogInformationAttributeName];
			}
			set {
				base[ConsoleLogInformationAttributeName] = value;
			}
		}

		const string ConsoleLogWarningAttributeName = "consoleLogWarning";
		[ConfigurationProperty(ConsoleLogWarningAttributeName, DefaultValue = ConsoleStreamTarget.None)]
		public ConsoleStreamTarget ConsoleLogWarning {
			get {
				return (ConsoleStreamTarget)base[ConsoleLogWarningAttributeName];
			}
			set {
				base[ConsoleLogWarningAttributeName] = value;
			}
		}

		const string ConsoleLogErrorAttributeName = "consoleLogError";
		[ConfigurationProperty(ConsoleLogErrorAttributeName, DefaultValue = ConsoleStreamTarget.None)]
		public ConsoleStreamTarget ConsoleLogError {
			get {
				return (ConsoleStreamTarget)base[ConsoleLogErrorAttributeName];
			}
			set {
				base[ConsoleLogErrorAttributeName] = value;
			}
		}

		/// <summary>
		/// There is no setter, so the collection's contents come only from the nested
		/// additionalTraceListeners element or from changes made to the returned collection.
		/// </summary>
		const string AdditionalTraceListenersElementName = "additionalTraceListeners";
		[ConfigurationProperty(AdditionalTraceListenersElementName)]
		public NameElementCollection AdditionalTraceListeners {
			get {
				return (NameElementCollection)base[AdditionalTraceListenersElementName];
			}
		}
	}
}
