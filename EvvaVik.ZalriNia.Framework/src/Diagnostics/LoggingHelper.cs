using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Text;
using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics.Configuration;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// Implements Tracing, EventLog and Console output.
    /// </summary>
    [DebuggerDisplay(@"\{Name = {loggerName}\}")]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "OK, Dose not dispose traceLog.")]
    public class LoggingHelper : MarshalByRefObject, ITraceSourceLogger, ITraceLogLogger, IEventLogLogger, IConsoleLogger, ILogger
    {
        private readonly string loggerName;
        private readonly TraceSource traceSource;
        private readonly TraceLog traceLog;
        private readonly EventLog eventLog;
        private readonly IConsole console;
        private readonly bool traceEventOverrode;
        private readonly bool ignoreAll;

#pragma warning disable 1591    // Disable warning "Missing XML comment for publicly visible type or member 'Type_or_Member'"

        #region LoggingHelper.Null

        /// <summary>
        /// Gets <see cref="LoggingHelper"/> that ignored all messages.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly ILogger Null = new LoggingHelper((TraceSource)null, (EventLog)null, (IConsole)null);

        #endregion

        /// <summary>
        /// Parameter signature of the protected virtual TraceEvent. It must match that method's
        /// parameter list exactly, or IsTraceEventOverrode never finds an override.
        /// </summary>
        private static readonly Type[] TraceEventArgumentTypes = new Type[] { typeof(TraceEventType), typeof(int), typeof(string) };

        #region LoggingHelper(TraceSource traceSource)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="traceSource"><see cref="TraceSource"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(TraceSource traceSource)
            : this(traceSource, null, null)
        {
        }

        #endregion
        #region LoggingHelper(EventLog eventLog)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="eventLog"><see cref="EventLog"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(EventLog eventLog)
            : this(null, eventLog, null)
        {
        }

        #endregion
        #region LoggingHelper(IConsole console)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="console"><see cref="IConsole"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(IConsole console)
            : this(null, null, console)
        {
        }

        #endregion
        #region LoggingHelper(TraceSource traceSource, EventLog eventLog)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="traceSource"><see cref="TraceSource"/> instance for the logger output. Can be null.</param>
        /// <param name="eventLog"><see cref="EventLog"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(TraceSource traceSource, EventLog eventLog)
            : this(traceSource, eventLog, null)
        {
        }

        #endregion
        #region LoggingHelper(TraceSource traceSource, IConsole console)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="traceSource"><see cref="TraceSource"/> instance for the logger output. Can be null.</param>
        /// <param name="console"><see cref="IConsole"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(TraceSource traceSource, IConsole console)
            : this(traceSource, null, console)
        {
        }

        #endregion
        #region LoggingHelper(EventLog eventLog, IConsole console)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="eventLog"><see cref="EventLog"/> instance for the logger output. Can be null.</param>
        /// <param name="console"><see cref="IConsole"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(EventLog eventLog, IConsole console)
            : this(null, eventLog, console)
        {
        }

        #endregion
        #region LoggingHelper(TraceSource traceSource, EventLog eventLog, IConsole console)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="traceSource"><see cref="TraceSource"/> instance for the logger output. Can be null.</param>
        /// <param name="eventLog"><see cref="EventLog"/> instance for the logger output. Can be null.</param>
        /// <param name="console"><see cref="IConsole"/> instance for the logger output. Can be null.</param>
        public LoggingHelper(TraceSource traceSource, EventLog eventLog, IConsole console)
        {
            this.traceSource = traceSource;
            this.eventLog = eventLog;
            this.console = console;

            // A TraceLog wrapper exists only when a TraceSource is given. All trace output and the
            // Enabled checks go through traceLog rather than traceSource.
            this.traceLog = (traceSource != null ? new TraceLog(traceSource) : null);
            // Runs last so that the override check and ignoreAll see the final target fields. Both
            // values are readonly and can only be set here, in the constructor.
            this.Initialize(out this.traceEventOverrode, out this.ignoreAll);
        }

        #endregion
        #region LoggingHelper(LoggingHelperElement loggingHelperElement)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="loggingHelperElement"><see cref="LoggingHelperElement"/> for the logger output.</param>
        /// <exception cref="ConfigurationErrorsException">
        /// <para>The diagnostics section has not been loaded.</para>
        /// </exception>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe Trace.Listeners.Get().")]
        public LoggingHelper(LoggingHelperElement loggingHelperElement)
        {
            // With a null element no target is created, so the instance ends up ignoring all
            // messages unless a subclass overrides TraceEvent.
            if (loggingHelperElement != null)
            {
                // Initializes from loggingHelperElement's properties.

                this.loggerName = loggingHelperElement.Name;

                // A TraceSource and its TraceLog are created only for a non-empty TraceSourceName.
                // An empty name leaves trace output off.
                if (!String.IsNullOrEmpty(loggingHelperElement.TraceSourceName))
                {
                    this.traceSource = new TraceSource(loggingHelperElement.TraceSourceName);
                    this.traceLog = new TraceLog(traceSource);
                }


//判断是否共享

                // Tries getting "parent" logger instance from AppDomain data slot if it exists.
                bool sharedLogger = false;
                // When AppDomainDataName is set and the slot holds an ILogger, this instance
                // shares that logger's event log, console and trace log instead of building its
                // own from the element.
                if (!String.IsNullOrEmpty(loggingHelperElement.AppDomainDataName))
                {
                    // "as" leaves appDomainLogger null for an empty slot or a value of any other
                    // type, and the element's own settings are then used.
                    ILogger appDomainLogger = AppDomain.CurrentDomain.GetData(loggingHelperElement.AppDomainDataName) as ILogger;
                    if (appDomainLogger != null)
                    {
                        TraceLog appDomainTraceLog;
                        // Takes the parent's targets through its explicit interfaces. Any
                        // interface the parent does not implement leaves the matching field null.
                        Initialize(appDomainLogger, out appDomainTraceLog, out this.eventLog, out this.console);
                        if (appDomainTraceLog != null)
                        {
                            // When this element also names its own TraceSource, a TraceLog
                            // combining it with the parent's trace log is used. Otherwise the
                            // parent's trace log is taken as is.
                            this.traceLog = (traceSource != null ? new TraceLog(traceSource, appDomainTraceLog) : appDomainTraceLog);
                        }

                        // Marks the shared case so the element's listener, event log and console
                        // settings below are not applied on top of the parent's targets.
                        sharedLogger = true;
                    }
                }

                // Only a logger that did not attach to an AppDomain logger builds its own targets
                // from configuration.
                if (!sharedLogger)
                {
                    // Additional listeners can only be attached when this element created its own
                    // TraceSource.
                    if (traceSource != null)
                    {
                        // Adds reference trace listeners.
                        NameElementCollection additionalTraceListeners = loggingHelperElement.AdditionalTraceListeners;
                        if (additionalTraceListeners != null && additionalTraceListeners.Count > 0)
                        {
                            foreach (NameElement element in additionalTraceListeners)
                            {
                                // Listeners are looked up by name in the global Trace.Listeners
                                // collection. Names that are not registered there are skipped
                                // without error.
                                TraceListener listener = Trace.Listeners[element.Name];
                                if (listener != null)
                                {
                                    // The same listener instance is shared with Trace.Listeners,
                                    // not copied. Output to it from both paths ends up in one
                                    // place.
                                    this.traceSource.Listeners.Add(listener);
                                }
                            }
                        }
                    }

                    // The event log is created only when a source name is configured.
                    // EventLogCategory is used as the log name and may be empty.
                    if (!String.IsNullOrEmpty(loggingHelperElement.EventLogName))
                    {
                        this.eventLog = new EventLog
                        {
                            Source = loggingHelperElement.EventLogName,
                            Log = loggingHelperElement.EventLogCategory
                        };
                    }

                    // A console target is created only when at least one of the four levels is not
                    // None. When all four are None, console stays null and the console checks
                    // below are skipped.
                    if (loggingHelperElement.ConsoleLogError != ConsoleStreamTarget.None
                        || loggingHelperElement.ConsoleLogWarning != ConsoleStreamTarget.None
                        || loggingHelperElement.ConsoleLogInformation != ConsoleStreamTarget.None
                        || loggingHelperElement.ConsoleLogVerbose != ConsoleStreamTarget.None)
                    {
                        // Argument order is verbose, information, warning, error. This is the
                        // reverse of the order in the condition above.
                        this.console = new ConsoleLogger(loggingHelperElement.ConsoleLogVerbose, loggingHelperElement.ConsoleLogInformation, loggingHelperElement.ConsoleLogWarning, loggingHelperElement.ConsoleLogError);
                    }
                }
            }

            // Runs for both the shared and the configured path, and also for a null element.
            this.Initialize(out this.traceEventOverrode, out this.ignoreAll);
        }

        #endregion
        #region LoggingHelper(ILogger logger)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> instance to be shared with new instance.</param>
        public LoggingHelper(ILogger logger)
        {
            // A null logger leaves all targets null and skips Initialize, so both the
            // traceEventOverrode and ignoreAll flags keep their default value, false.
            if (logger != null)
            {
                // Shares the given logger's trace log, event log and console instances.
                // traceSource is not taken over and stays null, so the TraceSource cast on this
                // instance returns null.
                Initialize(logger, out this.traceLog, out this.eventLog, out this.console);
                this.Initialize(out this.traceEventOverrode, out this.ignoreAll);
            }
        }

        #endregion
        #region LoggingHelper(string loggerName)

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingHelper"/> class.
        /// </summary>
        /// <param name="loggerName">LoggerName element name of the diagnostics configuration section.</param>
        /// <exception cref="ConfigurationException">
        /// <para>The diagnostics configuration section has not been loaded.</para>
        /// <para>-or-</para>
        /// <para>The specific logger was not found in the diagnostics configuration section.</para>
        /// </exception>
        /// <remarks>
        /// <para>This is useful to create instance without reference diagnostics configuration section.</para>
        /// These code are equivalence:
        /// <needcode>
        /// <para>
        /// <code language="cs"><![CDATA[
        /// LoggingHelperElement loggingHelperElement = DiagnosticsSection.Current.Loggers["ApplicationLogger"];
        /// LoggingHelper logger = new LoggingHelper(loggingHelperElement);
        /// ]]></code>
        /// </para>
        /// <para>
        /// <code language="cs"><![CDATA[
        /// LoggingHelper logger = new LoggingHelper("ApplicationLogger");
        /// ]]></code>
        /// </para>
        /// </needcode>
        /// </remarks>
        public LoggingHelper(string loggerName)
            : this(GetLoggingHelperElement(loggerName))
        {
            // Runs after the chained constructor, so the passed name replaces whatever name the
            // configuration element supplied. ToString then shows this name.
            this.loggerName = loggerName;
        }

        #endregion

        #region ITraceSourceLogger Members

        /// <summary>
        /// Gets the tracing <see cref="TraceSource"/> that the <see cref="LoggingHelper"/> instance has.
        /// </summary>
        /// <value>“Read-only” <see cref="TraceSource"/> object.</value>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        TraceSource ITraceSourceLogger.TraceSource
        {
            get
            {
                return this.traceSource;
            }
        }

        #endregion
        #region ITraceLogLogger Members

        /// <summary>
        /// Gets the <see cref="TraceLog"/> that the <see cref="LoggingHelper"/> instance has.
        /// </summary>
        /// <value>“Read-only” <see cref="TraceLog"/> object.</value>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        TraceLog ITraceLogLogger.TraceLog
        {
            get
            {
                return this.traceLog;
            }
        }

        #endregion
        #region IEventLogLogger Members

        /// <summary>
        /// Gets the Win32 Event Log <see cref="EventLog"/> that the <see cref="LoggingHelper"/> instance has.
        /// </summary>
        /// <value>“Read-only” <see cref="EventLog"/> object.</value>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        EventLog IEventLogLogger.EventLog
        {
            get
            {
                return this.eventLog;
            }
        }

        #endregion
        #region IConsoleLogger Members

        /// <summary>
        /// Gets the <see cref="IConsole"/> that the <see cref="LoggingHelper"/> instance has.
        /// </summary>
        /// <value>“Read-only” <see cref="IConsole"/> object.</value>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        IConsole IConsoleLogger.Console
        {
            get
            {
                return this.console;
            }
        }

        #endregion

        #region explicit operator TraceSource(LoggingHelper value)

        /// <summary>
        /// Explicit cast from an instance of the <see cref="LoggingHelper"/> type to an instance of the <see cref="TraceSource"/> type.
        /// </summary>
        /// <param name="value">An instance of the <see cref="LoggingHelper"/> type to cast from.</param>
        /// <returns>An instance of the <see cref="TraceSource"/> type that is the result of the conversion.</returns>
        public static explicit operator TraceSource(LoggingHelper value)
        {
            // The cast goes through the explicit interface property because that property is not
            // publicly visible on the class. It may return null.
            return ((ITraceSourceLogger)value).TraceSource;
        }

        #endregion
        #region explicit operator TraceLog(LoggingHelper value)

        /// <summary>
        /// Explicit cast from an instance of the <see cref="LoggingHelper"/> type to an instance of the <see cref="TraceLog"/> type.
        /// </summary>
        /// <param name="value">An instance of the <see cref="LoggingHelper"/> type to cast from.</param>
        /// <returns>An instance of the <see cref="TraceLog"/> type that is the result of the conversion.</returns>
        public static explicit operator TraceLog(LoggingHelper value)
        {
            return ((ITraceLogLogger)value).TraceLog;
        }

        #endregion
        #region explicit operator EventLog(LoggingHelper value)

        /// <summary>
        /// Explicit cast from an instance of the <see cref="LoggingHelper"/> type to an instance of the <see cref="EventLog"/> type.
        /// </summary>
        /// <param name="value">An instance of the <see cref="LoggingHelper"/> type to cast from.</param>
        /// <returns>An instance of the <see cref="EventLog"/> type that is the result of the conversion.</returns>
        public static explicit operator EventLog(LoggingHelper value)
        {
            return ((IEventLogLogger)value).EventLog;
        }

        #endregion
        #region explicit operator ConsoleLogger(LoggingHelper value)

        /// <summary>
        /// Explicit cast from an instance of the <see cref="LoggingHelper"/> type to an instance of the <see cref="ConsoleLogger"/> type.
        /// </summary>
        /// <param name="value">An instance of the <see cref="LoggingHelper"/> type to cast from.</param>
        /// <returns>An instance of the <see cref="ConsoleLogger"/> type that is the result of the conversion or a null reference.</returns>
        public static explicit operator ConsoleLogger(LoggingHelper value)
        {
            // Returns null when the console is a different IConsole implementation, or when it is
            // absent.
            return ((IConsoleLogger)value).Console as ConsoleLogger;
        }

        #endregion

        #region CollectPropertyValues(Exception exception, ExceptionPropertyCallback callback)

        /// <summary>
        /// Collects property values of the specific <see cref="Exception"/> instance.
        /// </summary>
        /// <param name="exception"><see cref="Exception"/> instance to be collected.</param>
        /// <param name="callback">The callback method for collecting property values.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="callback"/> is null.</para>
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
        public static void CollectPropertyValues(Exception exception, ExceptionPropertyCallback callback)
        {
            // The callback is validated before the null check on the exception, so a null callback
            // throws even for a null exception.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

			// A null exception produces no callbacks at all.
			if(exception==null) return;

            // Accessors are cached per exception type, so reflection over the properties runs once
            // per type. A null result means the type has no property to report.
            ICollection<MemberValueAccessor> accessors = CacheManager.Get(exception.GetType());
			if(accessors==null) return;

            foreach (MemberValueAccessor accessor in accessors)
            {
                object value;
                try
                {
                    value = accessor.GetValue(exception);
                    // Strings implement IEnumerable and are excluded here, so they are reported as
                    // a single value rather than character by character.
                    if (value != null && !(value is String))
                    {
                        IDictionary dictionary = value as IDictionary;
                        if (dictionary != null)
                        {
                            // Dictionary-valued properties such as Data report one callback per
                            // entry, with the entry key as the index.
                            foreach (DictionaryEntry entry in dictionary)
                            {
                                callback(accessor.Name, entry.Key, entry.Value);
                            }
                            // Skips the final single-value callback, since the entries have
                            // already been reported.
                            continue;
                        }

                        IEnumerable enumerable = value as IEnumerable;
                        if (enumerable != null)
                        {
                            // Other sequences report one callback per item, indexed from 0.
                            // Example: a property holding three items gives indexes 0, 1 and 2.
                            int index = 0;
                            foreach (object item in enumerable)
                            {
                                callback(accessor.Name, index++, item);
                            }
                            // Skips the final single-value callback once the items have been
                            // reported. An empty sequence reports nothing for this property.
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A getter or enumeration that throws is reported as a formatted error text in
                    // place of the value, so one failing property does not stop the rest from
                    // being reported. The callback itself also runs inside this try.
                    value = String.Format(CultureInfo.CurrentCulture, Properties.Resources.LoggingHelper_ExceptionPropertyCannotCorrect, ex.Message);
                }

                // Reached for null values, for strings, for non-enumerable values and after a
                // caught failure. The index is null, so the unindexed format is chosen.
                callback(accessor.Name, null, value);
            }
        }

        #endregion

		#region ToString()

		/// <summary>
		/// Returns a string that represents current object.
		/// </summary>
		/// <returns>A string that represents current object.</returns>
		public override string ToString()
		{
			// A logger built without a name is shown only by its type name. Otherwise the format
			// is type name, '@', logger name.
			if (loggerName == null)
			{
				return this.GetType().ToString();
			}
			else
			{
				return this.GetType().ToString() + "@" + loggerName;
			}
		}

		#endregion

        #region DebugEnabled()

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Verbose flag is set using the AND (&amp;) operator.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool DebugEnabled()
        {
            return DebugEnabled(LoggingTargets.All);
        }

        #endregion
        #region DebugEnabled(LoggingTargets targets)

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <param name="targets">A bitwise combination of the enumeration values.</param>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Verbose flag is set using the AND (&amp;) operator.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool DebugEnabled(LoggingTargets targets)
        {
            // The event log is not checked here, because debug messages are never written to the
            // event log.
            return ((targets & LoggingTargets.Trace) != 0 && this.traceLog != null && traceLog.ShouldTrace(TraceEventType.Verbose))
                || ((targets & LoggingTargets.Console) != 0 && this.console != null && this.console.ShouldTrace(TraceEventType.Verbose));
        }

        #endregion

        #region InformationEnabled()

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Information flag is set using the AND (&amp;) operator.
        /// If an EventLog is set, object is created to write entry.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool InformationEnabled()
        {
            return InformationEnabled(LoggingTargets.All);
        }

        #endregion
        #region InformationEnabled(LoggingTargets targets)

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <param name="targets">A bitwise combination of the enumeration values.</param>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Information flag is set using the AND (&amp;) operator.
        /// If an EventLog is set, object is created to write entry.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool InformationEnabled(LoggingTargets targets)
        {
            // The event log counts as enabled whenever it exists. There is no level filter for it,
            // unlike trace and console.
            return ((targets & LoggingTargets.Trace) != 0 && this.traceLog != null && traceLog.ShouldTrace(TraceEventType.Information))
                || ((targets & LoggingTargets.EventLog) != 0 && this.eventLog != null)
                || ((targets & LoggingTargets.Console) != 0 && this.console != null && this.console.ShouldTrace(TraceEventType.Information));
        }

        #endregion

        #region WarningEnabled()

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Warning flag is set using the AND (&amp;) operator.
        /// If an EventLog is set, object is created to write entry.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool WarningEnabled()
        {
            return WarningEnabled(LoggingTargets.All);
        }

        #endregion
        #region WarningEnabled(LoggingTargets targets)

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <param name="targets">A bitwise combination of the enumeration values.</param>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Warning flag is set using the AND (&amp;) operator.
        /// If an EventLog is set, object is created to write entry.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool WarningEnabled(LoggingTargets targets)
        {
            return ((targets & LoggingTargets.Trace) != 0 && this.traceLog != null && traceLog.ShouldTrace(TraceEventType.Warning))
                || ((targets & LoggingTargets.EventLog) != 0 && this.eventLog != null)
                || ((targets & LoggingTargets.Console) != 0 && this.console != null && this.console.ShouldTrace(TraceEventType.Warning));
        }

        #endregion

        #region ErrorEnabled()

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Error flag is set using the AND (&amp;) operator.
        /// If an EventLog is set, object is created to write entry.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool ErrorEnabled()
        {
            return ErrorEnabled(LoggingTargets.All);
        }

        #endregion
        #region ErrorEnabled(LoggingTargets targets)

        /// <summary>
        /// Determines whether the specific <see cref="LoggingTargets"/> is set for the <see cref="ILogger"/>.
        /// </summary>
        /// <param name="targets">A bitwise combination of the enumeration values.</param>
        /// <returns>true if the specific <see cref="LoggingTargets"/> is set; otherwise false.</returns>
        /// <remarks>
        /// If TraceSource is set, try to look for the Switch's value for the TraceSource, then check if the Error flag is set using the AND (&amp;) operator.
        /// If an EventLog is set, object is created to write entry.
        /// If an IConsole is set, object is created to write entry.
        /// </remarks>
        public bool ErrorEnabled(LoggingTargets targets)
        {
            return ((targets & LoggingTargets.Trace) != 0 && this.traceLog != null && traceLog.ShouldTrace(TraceEventType.Error))
                || ((targets & LoggingTargets.EventLog) != 0 && this.eventLog != null)
                || ((targets & LoggingTargets.Console) != 0 && this.console != null && this.console.ShouldTrace(TraceEventType.Error));
        }

        #endregion

        #region Debug(int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        public void Debug(int id, string message)
        {
            Debug(LoggingTargets.All, id, message);
        }

        #endregion
        #region Debug(int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        public void Debug(int id, string message, Exception exception)
        {
            Debug(LoggingTargets.All, id, message, exception);
        }

        #endregion
        #region Debug(int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        public void Debug(int id, string format, params object[] args)
        {
            Debug(LoggingTargets.All, id, format, args);
        }

        #endregion
        #region Debug(LoggingTargets targets, int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// </remarks>
        public void Debug(LoggingTargets targets, int id, string message)
        {
            if (this.ignoreAll)
            {
                return;
            }

            // Each target is written only when it exists and its flag is set in targets. A call
            // with a targets value that has no flags set reaches only the TraceEvent override.
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Verbose, id, message);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Verbose, id, message);
            }

            // The override receives every message regardless of targets, and it is called after
            // the built-in targets have been written.
            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Verbose, id, message);
            }
        }

        #endregion
        #region Debug(LoggingTargets targets, int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// "InnerException" of the exception will be appended to the message.
        /// </remarks>
        public void Debug(LoggingTargets targets, int id, string message, Exception exception)
        {
            if (this.ignoreAll)
            {
                return;
            }

            // Formatting walks the whole InnerException chain. It is done once and the result is
            // reused by every target below.
            string text = FormatMessage(message, exception);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Verbose, id, text);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                // The console receives the plain message, and the trace log and the override
                // receive the formatted exception text.
                this.console.TraceEvent(TraceEventType.Verbose, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Verbose, id, text);
            }
        }

        #endregion
        #region Debug(LoggingTargets targets, int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// This is more efficient when formatting a string is really needed.
        /// </remarks>
        public void Debug(LoggingTargets targets, int id, string format, params object[] args)
        {
            if (this.ignoreAll)
            {
                return;
            }

            // String.Format runs even if the trace and console levels would filter the message,
            // because there is no Enabled check here. A malformed format string or missing
            // arguments throw FormatException to the caller.
            string message = FormatMessage(format, args);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Verbose, id, message);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Verbose, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Verbose, id, message);
            }
        }

        #endregion

        #region Information(int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        public void Information(int id, string message)
        {
            Information(LoggingTargets.All, id, message);
        }

        #endregion
        #region Information(int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        public void Information(int id, string message, Exception exception)
        {
            Information(LoggingTargets.All, id, message, exception);
        }

        #endregion
        #region Information(int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        public void Information(int id, string format, params object[] args)
        {
            Information(LoggingTargets.All, id, format, args);
        }

        #endregion
        #region Information(LoggingTargets targets, int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// </remarks>
        public void Information(LoggingTargets targets, int id, string message)
        {
            if (this.ignoreAll)
            {
                return;
            }

            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Information, id, message);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                // Event log failures are swallowed inside WriteEntry, so a missing source or
                // missing rights never interrupts logging to the other targets.
                WriteEntry(message, EventLogEntryType.Information, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Information, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Information, id, message);
            }
        }

        #endregion
        #region Information(LoggingTargets targets, int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// The console target receives only the message without the exception details.
        /// "InnerException" of the exception will be appended to the message.
        /// </remarks>
        public void Information(LoggingTargets targets, int id, string message, Exception exception)
        {
            if (this.ignoreAll)
            {
                return;
            }

            // Same ordering as in Debug: format once, then the trace log, event log, console and
            // override, each gated on its own target.
            string text = FormatMessage(message, exception);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Information, id, text);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(text, EventLogEntryType.Information, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Information, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Information, id, text);
            }
        }

        #endregion
        #region Information(LoggingTargets targets, int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// This is more efficient when formatting a string is really needed.
        /// </remarks>
        public void Information(LoggingTargets targets, int id, string format, params object[] args)
        {
            if (this.ignoreAll)
            {
                return;
            }

            string message = FormatMessage(format, args);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Information, id, message);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(message, EventLogEntryType.Information, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Information, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Information, id, message);
            }
        }

        #endregion

        #region Warning(int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        public void Warning(int id, string message)
        {
            Warning(LoggingTargets.All, id, message);
        }

        #endregion
        #region Warning(int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        public void Warning(int id, string message, Exception exception)
        {
            Warning(LoggingTargets.All, id, message, exception);
        }

        #endregion
        #region Warning(int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        public void Warning(int id, string format, params object[] args)
        {
            Warning(LoggingTargets.All, id, format, args);
        }

        #endregion
        #region Warning(LoggingTargets targets, int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// </remarks>
        public void Warning(LoggingTargets targets, int id, string message)
        {
            if (this.ignoreAll)
            {
                return;
            }

            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Warning, id, message);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(message, EventLogEntryType.Warning, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Warning, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Warning, id, message);
            }
        }

        #endregion
        #region Warning(LoggingTargets targets, int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// The console target receives only the message without the exception details.
        /// "InnerException" of the exception will be appended to the message.
        /// </remarks>
        public void Warning(LoggingTargets targets, int id, string message, Exception exception)
        {
            if (this.ignoreAll)
            {
                return;
            }

            string text = FormatMessage(message, exception);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Warning, id, text);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(text, EventLogEntryType.Warning, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Warning, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Warning, id, text);
            }
        }

        #endregion
        #region Warning(LoggingTargets targets, int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// This is more efficient when formatting a string is really needed.
        /// </remarks>
        public void Warning(LoggingTargets targets, int id, string format, params object[] args)
        {
            if (this.ignoreAll)
            {
                return;
            }

            string message = FormatMessage(format, args);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Warning, id, message);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(message, EventLogEntryType.Warning, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Warning, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Warning, id, message);
            }
        }

        #endregion

        #region Error(int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        public void Error(int id, string message)
        {
            Error(LoggingTargets.All, id, message);
        }

        #endregion
        #region Error(int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        public void Error(int id, string message, Exception exception)
        {
            Error(LoggingTargets.All, id, message, exception);
        }

        #endregion
        #region Error(int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        public void Error(int id, string format, params object[] args)
        {
            Error(LoggingTargets.All, id, format, args);
        }

        #endregion
        #region Error(LoggingTargets targets, int id, string message)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// </remarks>
        public void Error(LoggingTargets targets, int id, string message)
        {
            if (this.ignoreAll)
            {
                return;
            }

            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Error, id, message);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(message, EventLogEntryType.Error, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Error, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Error, id, message);
            }
        }

        #endregion
        #region Error(LoggingTargets targets, int id, string message, Exception exception)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        /// <param name="exception">Exception to write message.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// The console target receives only the message without the exception details.
        /// "InnerException" of the exception will be appended to the message.
        /// </remarks>
        public void Error(LoggingTargets targets, int id, string message, Exception exception)
        {
            if (this.ignoreAll)
            {
                return;
            }

            string text = FormatMessage(message, exception);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Error, id, text);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(text, EventLogEntryType.Error, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Error, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Error, id, text);
            }
        }

        #endregion
        #region Error(LoggingTargets targets, int id, string format, params object[] args)

        /// <summary>
        /// Writes an event that contains the specific informational message.
        /// </summary>
        /// <param name="targets">Supported logging targets.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="format">Format of string to write.</param>
        /// <param name="args">Object string arrays.</param>
        /// <remarks>
        /// Sends to <see cref="System.Diagnostics.TraceSource"/>, <see cref="System.Diagnostics.EventLog"/> and <see cref="EvvaVik.ZalriNia.Framework.Diagnostics.IConsole"/>.
        /// This is more efficient when formatting a string is really needed.
        /// </remarks>
        public void Error(LoggingTargets targets, int id, string format, params object[] args)
        {
            if (this.ignoreAll)
            {
                return;
            }

            string message = FormatMessage(format, args);
            if (traceLog != null && (targets & LoggingTargets.Trace) != 0)
            {
                traceLog.TraceEvent(TraceEventType.Error, id, message);
            }

            if (this.eventLog != null && (targets & LoggingTargets.EventLog) != 0)
            {
                WriteEntry(message, EventLogEntryType.Error, id);
            }

            if (this.console != null && (targets & LoggingTargets.Console) != 0)
            {
                this.console.TraceEvent(TraceEventType.Error, id, message);
            }

            if (this.traceEventOverrode)
            {
                this.TraceEvent(TraceEventType.Error, id, message);
            }
        }

        #endregion

#pragma warning restore 1591

        #region TraceEvent(TraceEventType eventType, int id, string message)

        /// <summary>
        /// Writes a trace event to the trace listeners in the <see cref="TraceSource.Listeners"/> collection
        /// using the specified event type, event identifier, and message.
        /// </summary>
        /// <param name="eventType">One of the TraceEventType enumeration, which identifies the type of event that caused the trace.</param>
        /// <param name="id">A trace identifier number.</param>
        /// <param name="message">Message string to write.</param>
        protected virtual void TraceEvent(TraceEventType eventType, int id, string message)
        {
        }

        #endregion

        #region GetLoggingHelperElement(string loggerName)

        /// <summary>
        /// Returns an instance of the <see cref="LoggingHelperElement"/> type from current diagnostics configuration section.
        /// </summary>
        /// <param name="loggerName">LoggerName element name of the diagnostics configuration section.</param>
        /// <returns>An instance of the <see cref="LoggingHelperElement"/> type.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="loggerName"/> is null.</para>
        /// </exception>
        /// <exception cref="ConfigurationException">
        /// <para>The diagnostics configuration section has not been loaded.</para>
        /// <para>-or-</para>
        /// <para>The specific logger was not found in the diagnostics configuration section.</para>
        /// </exception>
        private static LoggingHelperElement GetLoggingHelperElement(string loggerName)
        {
            // A null name is rejected up front with ArgumentNullException. Section and lookup
            // failures come from DiagnosticsSection instead.
            if (loggerName == null)
            {
                throw new ArgumentNullException("loggerName");
            }

            // The section is read as it currently is, so a logger name missing from configuration
            // surfaces as that section's exception.
            return DiagnosticsSection.Current.Loggers[loggerName];
        }

        #endregion
        #region FormatMessage(string format, params object[] args)

        /// <summary>
        /// Replaces one or more format items in a specified format with the string representation of a corresponding objects in a specified array.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">An <see cref="object"/> array containing zero or more objects to format.</param>
        /// <returns>A copy of format in which the format items have been replaced by the <see cref="string"/> representation of the corresponding objects in args.</returns>
        private static string FormatMessage(string format, params object[] args)
        {
            // Uses the current culture, so numbers and dates in messages follow the thread culture
            // of the caller.
            return String.Format(CultureInfo.CurrentCulture, format, args);
        }

        #endregion
        #region FormatMessage(string message, Exception exception)

        /// <summary>
        /// Replaces one or more format items in a specified format with the string representation of a corresponding objects in a specified array.
        /// </summary>
        /// <param name="message">Message string.</param>
        /// <param name="exception">Exception to write message.</param>
        /// <returns>
        /// A copy of message in which the format items have been replaced by the information about corresponding objects in exception and its inner exception.
        /// </returns>
        private static string FormatMessage(string message, Exception exception)
        {
            // Collects one block per exception in the chain, outermost first. Example: an outer
            // exception with one inner exception gives two blocks separated by a blank line.
            StringBuilder builder = new StringBuilder();

            string stackTrace;
            // The callback is created once and reused for every exception in the chain. It
            // captures builder, so every property line is appended to the same text.
            ExceptionPropertyCallback callback = null;
            for (; exception != null; exception = exception.InnerException)
            {
                // A line break goes in only between blocks, so the text does not start with an
                // empty line.
                if (builder.Length > 0)
                {
                    builder.AppendLine();
                }

                //--- exception headline ---
                builder.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.LoggingHelper_ExceptionHeader, exception.GetType().FullName, exception.Message);
                builder.AppendLine();

                // Copy of the loop variable passed to CollectPropertyValues, which receives it
                // separately from the variable the loop advances.
                Exception value = exception;
                if (callback == null)
                {
                    callback = delegate(string name, object index, object value2)
                    {
                        // Indexed entries come from dictionaries (keyed) or sequences (0-based).
                        // Values with a null index use the plain property format.
                        if (index != null)
                        {
                            builder.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.LoggingHelper_ExceptionPropertyWithIndex, name, index, value2);
                        }
                        else
                        {
                            builder.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.LoggingHelper_ExceptionProperty, name, value2);
                        }

                        builder.AppendLine();
                    };
                }

                //--- iterate all properties ---
                CollectPropertyValues(value, callback);

                //--- stack trace ---
                stackTrace = exception.StackTrace;
                // Exceptions that were never thrown have no stack trace, and the section is then
                // left out.
                if (!String.IsNullOrEmpty(stackTrace))
                {
                    builder.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.LoggingHelper_ExceptionStackTrace, stackTrace);
                }
            }

            // The caller's message and the collected exception text are combined by one resource
            // format. With a null exception the builder is empty and only the message part carries
            // content.
            return String.Format(CultureInfo.CurrentCulture, Properties.Resources.LoggingHelper_Exception, message, builder);
        }

        #endregion
        #region Initialize(ILogger baseLogger, out TraceLog newTraceLog, out EventLog newEventLog, out IConsole newConsole)

        /// <summary>
        /// Initializes other objects from existing <see cref="ILogger"/> instance.
        /// </summary>
        /// <param name="baseLogger">The logger instance that provides objects.</param>
        /// <param name="newTraceLog">Returns the new <see cref="TraceLog"/> instance.</param>
        /// <param name="newEventLog">Returns the new <see cref="EventLog"/> instance.</param>
        /// <param name="newConsole">Returns the new <see cref="IConsole"/> instance.</param>
        private static void Initialize(ILogger baseLogger, out TraceLog newTraceLog, out EventLog newEventLog, out IConsole newConsole)
        {
            // Each target is taken only if the base logger implements the matching interface.
            // Otherwise that target stays null.
            ITraceLogLogger traceLogLogger = baseLogger as ITraceLogLogger;
            newTraceLog = (traceLogLogger != null ? traceLogLogger.TraceLog : null);

            IEventLogLogger eventLogLogger = baseLogger as IEventLogLogger;
            newEventLog = (eventLogLogger != null ? eventLogLogger.EventLog : null);

            IConsoleLogger consoleLogger = baseLogger as IConsoleLogger;
            newConsole = (consoleLogger != null ? consoleLogger.Console : null);
        }

        #endregion
        #region Initialize(out bool newTraceEventOverrode, out bool newIgnoreAll)

        /// <summary>
        /// Initializes from other objects.
        /// </summary>
        /// <param name="newTraceEventOverrode"><see cref="traceEventOverrode"/> value.</param>
        /// <param name="newIgnoreAll"><see cref="ignoreAll"/> value.</param>
        private void Initialize(out bool newTraceEventOverrode, out bool newIgnoreAll)
        {
            // Must run after traceLog, eventLog and console are assigned, because newIgnoreAll is
            // derived from them. Each constructor calls this as its last step.
            newTraceEventOverrode = this.IsTraceEventOverrode();
            // ignoreAll is true only when there is no target at all and no TraceEvent override.
            // Every Debug, Information, Warning and Error method then returns at once without
            // formatting anything. A subclass override alone keeps the instance active even with
            // no targets.
            newIgnoreAll = (traceLog == null && eventLog == null && console == null && !newTraceEventOverrode);
        }

        #endregion
        #region WriteEntry(string message, EventLogEntryType type, int eventId)

        /// <summary>
        /// Writes an entry with a message text, application-specific event identifier, event type, and application-specific subcategory to the event log.
        /// </summary>
        /// <param name="message">Message string to write.</param>
        /// <param name="type">Specifies the event type of the event log entry.</param>
        /// <param name="eventId">Application-specific identifier for the event entry.</param>
        private void WriteEntry(string message, EventLogEntryType type, int eventId)
        {
            // Only Win32Exception and SecurityException are suppressed, for example when the
            // source cannot be written or registered. Other exceptions, such as an invalid
            // argument, still reach the caller.
            try
            {
                this.eventLog.WriteEntry(message, type, eventId);
            }
            catch (Win32Exception)
            {
            }
            catch (SecurityException)
            {
            }
        }

        #endregion
        #region IsTraceEventOverrode()

        /// <summary>
        /// Checks if <see cref="TraceEvent(TraceEventType, int, string)"/> method was overrode.
        /// </summary>
        /// <returns>true if <see cref="TraceEvent(TraceEventType, int, string)"/> method was overrode; otherwise false.</returns>
        private bool IsTraceEventOverrode()
        {
            Type type = this.GetType();
            // The base type itself never counts as overriding, so the reflection lookup is skipped
            // for plain LoggingHelper instances.
            if (type == typeof(LoggingHelper))
            {
                return false;
            }

            // Looks up the protected TraceEvent overload by its exact parameter list
            // (TraceEventType, int, string), using TraceEventArgumentTypes. On a subclass that
            // overrides it, the returned method's DeclaringType is the subclass, so the check
            // below yields true. When the method is only inherited, DeclaringType stays
            // LoggingHelper.
            MethodInfo method = type.GetMethod("TraceEvent", BindingFlags.NonPublic | BindingFlags.Instance, null, TraceEventArgumentTypes, null);
            if (method == null)
            {
                return false;
            }

            // Example: class AppLogger : LoggingHelper that overrides TraceEvent gives
            // DeclaringType AppLogger, which is true. A subclass that leaves TraceEvent alone
            // gives LoggingHelper, which is false.
            return method.DeclaringType != typeof(LoggingHelper);
        }

        #endregion

        /// <summary>
        /// The cache is keyed by exception type and named after this class. The factory returns
        /// null when a type has no reportable property, and CollectPropertyValues checks for that.
        /// </summary>
        private static readonly ObjectCacheManager<Type, ICollection<MemberValueAccessor>> CacheManager = new ObjectCacheManager<Type, ICollection<MemberValueAccessor>>(typeof(LoggingHelper).FullName,
            delegate(Type type)
            {
                List<MemberValueAccessor> list = null;

                // NonPublic is included so that protected properties declared by exception
                // subclasses are reported too.
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // Prefers the public getter and falls back to a non-public one, so properties
                    // with a protected getter are also considered.
                    MethodInfo getMethod = property.GetGetMethod(false) ?? property.GetGetMethod(true);
                    // Private and internal getters are excluded, leaving public, protected and
                    // protected internal ones.
                    if (getMethod != null && !getMethod.IsPrivate && !getMethod.IsAssembly)
                    {
                        switch (property.Name)
                        {
                            // These are skipped because FormatMessage writes the message and stack
                            // trace itself and walks InnerException as a chain. Listing them again
                            // would duplicate output or recurse.
                            case "HelpLink":
                            case "InnerException":
                            case "Message":
                            case "StackTrace":
                            case "TargetSite":
                                continue;
                        }

                        // Indexers are skipped, because they cannot be read without index
                        // arguments.
                        if (property.GetIndexParameters().Length <= 0)
                        {
                            if (list == null)
                            {
                                // The list is created lazily, so a type without a reportable
                                // property yields null rather than an empty list.
                                list = new List<MemberValueAccessor>();
                            }

                            list.Add(MemberValueAccessor.GetInstance(property));
                        }
                    }
                }

                return list;
            });
    }
}
