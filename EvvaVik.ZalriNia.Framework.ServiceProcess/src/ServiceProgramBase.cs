/*
 * Base for a service executable's entry point: a subclass supplies the service factory, the usage
 * text and the install defaults, and Run picks a mode from the first argument. Service mode runs
 * under the Windows service context, debug mode runs an ApplicationServiceContext in this process,
 * and install and uninstall are passed on to Utility.
 */
using System;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;
using System.ServiceProcess;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
	public abstract class ServiceProgramBase
	{
		protected ServiceProgramBase() {
		}

		protected abstract IService CreateService(ServiceContext context);
		protected abstract void PrintUsage();

		/// <summary>
		/// The three Default properties feed only Utility.Install, filling in any option the
		/// install command leaves out.
		/// </summary>
		protected virtual ServiceAccount DefaultServiceAccount {
			get { return ServiceAccount.LocalSystem; }
		}

		protected virtual ServiceStartMode DefaultStartMode {
			get { return ServiceStartMode.Manual; }
		}

		protected virtual string DefaultDescription {
			get { return null; }
		}

		public ServiceProgramResult Run(string serviceContextName, string[] args, ILogger logger) {
			// If args[0] is neither a help switch nor a command name, the mode stays Service and
			// args are not shifted; Enum.Parse also accepts numbers, so one matching no member
			// reaches the default branch.
			var commandType = ServiceProgramCommandType.Service;
			if (args.Length > 0) {
				var typeCandidate = args[0];
				if (Utility.IsUsage(typeCandidate)) {
					CallPrintUsage();
					return ServiceProgramResult.Success;
				}
				try {
					commandType = (ServiceProgramCommandType)Enum.Parse(typeof(ServiceProgramCommandType), typeCandidate, true);
					args = ShiftArray(args, 1);
				}
				catch (ArgumentException) {
				}
			}
			switch (commandType) {
				case ServiceProgramCommandType.Service:
					return ServiceStart(serviceContextName, logger);
				case ServiceProgramCommandType.Debug:
					return DebugStart(serviceContextName, args, logger);
				case ServiceProgramCommandType.Install:
					return Utility.Install(serviceContextName, DefaultServiceAccount, DefaultStartMode, DefaultDescription, args);
				case ServiceProgramCommandType.Uninstall:
					return Utility.Uninstall(serviceContextName, args);
				default:
					CallPrintUsage();
					return ServiceProgramResult.UnknownArguments;
			}
		}

		/// <summary>
		/// Drops the first shift items: ["install", "-n", "svc"] with shift 1 gives ["-n", "svc"],
		/// and a shift at or past the length gives an empty array.
		/// </summary>
		static string[] ShiftArray(string[] values, int shift) {
			var count = values.Length - shift;
			if (count <= 0) {
				return new string[0];
			}
			var destination = new string[count];
			Array.Copy(values, shift, destination, 0, count);
			return destination;
		}

		/// <summary>
		/// Prints each exception of the inner chain, outermost first, with type, message, the
		/// property values LoggingHelper collects and any stack trace.
		/// </summary>
		static void PrintError(Exception exception) {
			while (exception != null) {
				Console.Out.WriteLine(Resources.Message_ServiceProgramBase_ExceptionHeader, exception.GetType().FullName, exception.Message);
				LoggingHelper.CollectPropertyValues(exception, (name, index, value) => {
					if (index != null) {
						Console.Out.WriteLine(Resources.Message_ServiceProgramBase_ExceptionPropertyWithIndex, name, index, value);
					}
					else {
						Console.Out.WriteLine(Resources.Message_ServiceProgramBase_ExceptionProperty, name, value);
					}
				});
				var stackTrace = exception.StackTrace;
				if (!String.IsNullOrEmpty(stackTrace)) {
					Console.Out.WriteLine(Resources.Message_ServiceProgramBase_ExceptionStackTrace, stackTrace);
				}
				exception = exception.InnerException;
			}
		}

		/// <summary>
		/// Errors from the subclass's PrintUsage are printed instead of escaping from Run.
		/// </summary>
		void CallPrintUsage() {
			try {
				PrintUsage();
			}
			catch (Exception exception) {
				PrintError(exception);
			}
		}

		/// <summary>
		/// The exit code from ServiceOperator.Run is discarded, so this reports Success unless the
		/// run throws.
		/// </summary>
		ServiceProgramResult ServiceStart(string serviceContextName, ILogger logger) {
			ServiceOperator.Run(ServiceContextType.WindowsService, serviceContextName, CreateService, logger);
			return ServiceProgramResult.Success;
		}

		ServiceProgramResult DebugStart(string serviceContextName, string[] args, ILogger logger) {
			try {
				ApplicationServiceSettings settings;
				// A help switch counts as success, a bad argument gives UnknownArguments, and
				// empty args give default settings.
				switch (Utility.ParseSettings(serviceContextName, ServiceProgramCommandType.Debug, args, out settings)) {
					case SettingsParseResult.Usage:
						return ServiceProgramResult.Success;
					case SettingsParseResult.Error:
						return ServiceProgramResult.UnknownArguments;
					default:
						var applicationContext = new ApplicationServiceContext(serviceContextName, settings, logger);
						ServiceOperator.Run(applicationContext, CreateService);
						break;
				}
			}
			catch (Exception exception) {
				PrintError(exception);
				return ServiceProgramResult.Error;
			}
			return ServiceProgramResult.Success;
		}
	}
}
