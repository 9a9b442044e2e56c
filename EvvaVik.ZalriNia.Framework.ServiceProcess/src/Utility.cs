/*
 * Helpers behind the install, uninstall and debug commands: they recognize help switches, parse
 * arguments into settings objects, drive a TransactedInstaller, and report usage and errors. A
 * message box is used only when no console buffer exists and the session is interactive; otherwise
 * output goes to the console.
 */
using System;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
	static class Utility
	{
		/// <summary>
		/// IsUsage compares these without case, so "/HELP" and "Help" also count.
		/// </summary>
		static readonly string[] HelpArgumentValues =
			new[] { "/?", "-?", "/h", "-h", "/help", "-help", "--help", "help" };

		internal static int? ConsoleBufferWidth {
			get {
				try {
					// Mono reports a width of 0 instead of throwing when there is no console buffer.
					var width = Console.BufferWidth;
					// A width of zero or less is treated like an IOException and gives null,
					// meaning no usable console buffer.
					return width > 0 ? width : (int?)null;
				}
				catch (IOException) {
					return null;
				}
			}
		}

		internal static bool IsUsage(string value) {
			foreach (var item in HelpArgumentValues) {
				if (String.Equals(value, item, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Help requests and parse failures return before any installer is built; a parser
		/// exception other than CommandLineArgumentException is not caught here and reaches the
		/// caller.
		/// </summary>
		internal static ServiceProgramResult Install(string serviceContextName, ServiceAccount defaultServiceAccount, ServiceStartMode defaultStartMode, string defaultDescription, string[] args) {
			ServiceInstallSettings settings;
			switch (ParseSettings(serviceContextName, ServiceProgramCommandType.Install, args, out settings)) {
				case SettingsParseResult.Usage:
					return ServiceProgramResult.Success;
				case SettingsParseResult.Error:
					return ServiceProgramResult.UnknownArguments;
				default:
					try {
						// TransactedInstaller runs both installers as one transaction and rolls
						// back those already done if a later one fails.
						using (var ti = new TransactedInstaller()) {
							// Service Process installer
							ti.Installers.Add(new ServiceProcessInstaller {
								// NetworkService does not need user account and password
								Account = settings.Account ?? defaultServiceAccount,
								Username = settings.User,
								Password = settings.Password
							});
							// Service installer
							ti.Installers.Add(new ServiceInstaller {
								ServiceName = settings.ServiceName ?? serviceContextName,
								DisplayName = settings.DisplayName,
								Description = settings.Description ?? defaultDescription,
								StartType = settings.StartMode ?? defaultStartMode
							});

							ti.Context = new InstallContext(settings.LogPath, new string[0]);
							// ServiceInstaller registers this path as the service's executable, so
							// the entry assembly becomes the service program.
							ti.Context.Parameters["assemblypath"] = GetAssemblyPath();
							ti.Install(new Hashtable());
						}
					}
					catch (Exception exception) {
						PrintError(serviceContextName, exception);
						return ServiceProgramResult.Error;
					}
					return ServiceProgramResult.Success;
			}
		}

		/// <summary>
		/// Works like Install with a single ServiceInstaller, so only the name, or the service
		/// context name when null, identifies the service to remove.
		/// </summary>
		internal static ServiceProgramResult Uninstall(string serviceContextName, string[] args) {
			ServiceUninstallSettings settings;
			switch (ParseSettings(serviceContextName, ServiceProgramCommandType.Uninstall, args, out settings)) {
				case SettingsParseResult.Usage:
					return ServiceProgramResult.Success;
				case SettingsParseResult.Error:
					return ServiceProgramResult.UnknownArguments;
				default:
					try {
						using (var ti = new TransactedInstaller()) {
							ti.Installers.Add(new ServiceInstaller {
								ServiceName = settings.ServiceName ?? serviceContextName,
							});

							ti.Context = new InstallContext(settings.LogPath, new string[0]);
							ti.Context.Parameters["assemblypath"] = GetAssemblyPath();
							ti.Uninstall(null);
						}
					}
					catch (Exception exception) {
						PrintError(serviceContextName, exception);
						return ServiceProgramResult.Error;
					}
					return ServiceProgramResult.Success;
			}
		}

		/// <summary>
		/// Empty or null args skip the parser and return new T() as success, so required options go
		/// unchecked. A leading help switch prints T's usage and returns null settings, and a
		/// CommandLineArgumentException is printed and gives Error.
		/// </summary>
		internal static SettingsParseResult ParseSettings<T>(string serviceContextName, ServiceProgramCommandType commandType, string[] args, out T settings)
			where T : class, new() {
			if (args == null || args.Length == 0) {
				settings = new T();
				return SettingsParseResult.Success;
			}
			if (IsUsage(args[0])) {
				PrintUsage(serviceContextName, commandType, typeof(T));
				settings = default(T);
				return SettingsParseResult.Usage;
			}
			try {
				settings = CommandLineArgumentParser.Parse<T>(args);
				return SettingsParseResult.Success;
			}
			catch (CommandLineArgumentException exception) {
				PrintError(serviceContextName, exception);
			}
			settings = default(T);
			return SettingsParseResult.Error;
		}

		static void PrintUsage(string serviceName, ServiceProgramCommandType commandType, Type type) {
			var consoleBufferWidth = ConsoleBufferWidth;
			// Fills the usage resource with the executable's file name, the lower-case command
			// name and the settings type's option list, wrapped to the console width when one is
			// known.
			var message = String.Format(CultureInfo.CurrentCulture, Resources.Message_InstallerUsage,
				   Path.GetFileName(GetAssemblyPath()),
				   commandType.ToString().ToLowerInvariant(),
				   consoleBufferWidth != null
					   ? CommandLineArgumentParser.CreateUsage(type, consoleBufferWidth.Value)
					   : CommandLineArgumentParser.CreateUsage(type));
			PrintMessage(serviceName, MessageType.Information, message);
		}

		static void PrintError(string title, Exception ex) {
			var messageCollection = new List<string>();
			while (ex != null) {
				messageCollection.Add(ex.Message);
				ex = ex.InnerException;
			}
			// Messages are gathered from outer to inner and then reversed, so the innermost cause
			// comes first, with a blank line between each: an outer "A" wrapping "B" prints "B", a
			// blank line, then "A".
			messageCollection.Reverse();
			PrintMessage(title, MessageType.Error, String.Join(Environment.NewLine + Environment.NewLine, messageCollection.ToArray()));
		}

		static void PrintMessage(string title, MessageType messageType, string message) {
			if (ConsoleBufferWidth == null && Environment.UserInteractive) {
				MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, (System.Windows.Forms.MessageBoxIcon)messageType);
			}
			else {
				// Written without a trailing newline.
				Console.Write(message);
			}
		}

		static string GetAssemblyPath() {
			// Under Mono the process's main module is the mono binary, not this program.
			return Assembly.GetEntryAssembly().Location;
		}

		/// <summary>
		/// PrintMessage casts these values straight to MessageBoxIcon, so each must keep the value
		/// of the icon it names.
		/// </summary>
		enum MessageType
		{
			Information = 0x40,	// MessageBoxIcon.Information
			Error = 0x10,		// MessageBoxIcon.Error
		}
	}
}
