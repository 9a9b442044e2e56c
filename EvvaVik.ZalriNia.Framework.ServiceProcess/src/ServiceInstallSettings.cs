/*
 * Holds the install command's options, which Utility.Install fills through ParseSettings and
 * CommandLineArgumentParser and then copies into a ServiceProcessInstaller and a ServiceInstaller.
 * Nothing in this class assigns the fields. When the command gets no arguments, ParseSettings
 * builds it with new T(), so every value stays null and Install falls back to the program's
 * defaults or to the service context name.
 */
using System.ServiceProcess;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
	internal sealed class ServiceInstallSettings
	{
		[CommandLineArgumentMember("name", ArgumentShortName = "n", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_ServiceName")]
		private readonly string serviceName;

		[CommandLineArgumentMember("display-name", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_DisplayName")]
		private readonly string displayName;

		[CommandLineArgumentMember("description", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_Description")]
		private readonly string description;

		/// <summary>
		/// Nullable so that an omitted option can be told apart from a real start mode; Install
		/// replaces null with the DefaultStartMode it receives.
		/// </summary>
		[CommandLineArgumentMember("start", ArgumentShortName = "s", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_StartMode")]
		private readonly ServiceStartMode? startMode;

		/// <summary>
		/// Null falls back to DefaultServiceAccount in Install, while user and password go to the
		/// ServiceProcessInstaller as given, null included.
		/// </summary>
		[CommandLineArgumentMember("account", ArgumentShortName = "a", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_Account")]
		private readonly ServiceAccount? account;

		[CommandLineArgumentMember("user", ArgumentShortName = "u", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_User")]
		private readonly string user;

		[CommandLineArgumentMember("password", ArgumentShortName = "p", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_Password")]
		private readonly string password;

		/// <summary>
		/// Passed to InstallContext as its log file path.
		/// </summary>
		[CommandLineArgumentMember("log", ArgumentShortName = "l", IsRequiredOption = true)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[ServiceDescription("Description_ServiceInstallSettings_LogPath")]
		private readonly string logPath;

		internal string ServiceName { get { return serviceName; } }
		internal string DisplayName { get { return displayName; } }
		internal string Description { get { return description; } }
		internal ServiceStartMode? StartMode { get { return startMode; } }
		internal ServiceAccount? Account { get { return account; } }
		internal string User { get { return user; } }
		internal string Password { get { return password; } }
		internal string LogPath { get { return logPath; } }
	}
}
