/*
 * Starts a service through a ServiceContext: the context runs the service the creator builds, and
 * its ExitCode becomes the return value. The second overload first builds the context with
 * ServiceContext.Create.
 */
using System;
using System.ServiceProcess;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
	public static class ServiceOperator
	{
		public static int Run(ServiceContext context, ServiceCreator serviceCreator) {
			if (context == null) {
				throw new ArgumentNullException("context");
			}
			if (serviceCreator == null) {
				throw new ArgumentNullException("serviceCreator");
			}
			context.Run(serviceCreator);
			return context.ExitCode;
		}

		public static int Run(ServiceContextType type, string serviceContextName, ServiceCreator serviceCreator, ILogger logger) {
			return ServiceOperator.Run(ServiceContext.Create(type, serviceContextName, logger), serviceCreator);
		}
	}
}
