/*
 * Holds the uninstall command's options: the service name, which falls back to the service context
 * name when null, and the installer log path. Utility.Uninstall reads both.
 */
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
	internal sealed class ServiceUninstallSettings
	{
		[CommandLineArgumentMember("name", ArgumentShortName = "n", IsRequiredOption = true)]
		[ServiceDescription("Description_ServiceUninstallSettings_ServiceName")]
		private readonly string serviceName;

		[CommandLineArgumentMember("log", ArgumentShortName = "l", IsRequiredOption = true)]
		[ServiceDescription("Description_ServiceUninstallSettings_LogPath")]
		private readonly string logPath;

		internal string ServiceName { get { return serviceName; } }
		internal string LogPath { get { return logPath; } }
	}
}
