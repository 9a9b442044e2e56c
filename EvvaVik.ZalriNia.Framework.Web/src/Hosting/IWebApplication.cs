using System;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	/// <summary>
	/// Represents an application model information hosted in a web server.
	/// </summary>
	/// <remarks>
	/// Hosting is the reversed model of servicing module and application 
	/// instead. A hoster can manage the lifetime and resource of its 
	/// applications.
	/// </remarks>
	public interface IWebApplication
	{
		/// <summary>
		/// Occurs when the application is needed to shutdown.
		/// </summary>
		event WebApplicationStopEventHandler Stop;

		/// <summary>
		/// Gets the identifier of the application.
		/// </summary>
		/// <value>The application identifier.</value>
		string ApplicationId { get; }

		/// <summary>
		/// Gets the application virtual path.
		/// </summary>
		/// <value>The application virtual path.</value>
		/// <remarks>
		/// <para>
		/// The application virtual path contains the information of the 
		/// human relative path of an application which is independent with 
		/// physical hosting drive and path.
		/// </para>
		/// <para>
		/// A library path is '/', and an application path is anything 
		/// differs from '/'.
		/// </para>
		/// </remarks>
		string VirtualPath { get; }

		/// <summary>
		/// Gets the application physical path.
		/// </summary>
		/// <value>The application physical path.</value>
		string PhysicalPath { get; }

		/// <summary>
		/// Gets the authenticated process token of the application.
		/// </summary>
		/// <value>
		/// The token of the process.
		/// -or-
		/// <c>0</c> if the process has no token.
		/// </value>
		IntPtr ProcessToken { get; }

		/// <summary>
		/// Gets the authenticated process user of the application.
		/// </summary>
		/// <value>
		/// The user name identified by the process.
		/// </value>
		string ProcessUser { get; }

		/// <summary>
		/// Processes the specified HTTP request.
		/// </summary>
		/// <param name="connection">The connection.</param>
		void ProcessRequest(IWebWorkerConnection connection);
	}
}
