namespace EvvaVik.ZalriNia.Framework.Web
{
	using EvvaVik.ZalriNia.Framework.Diagnostics;
	using System.Web;

	/// <summary>
	/// Defines a consumer of browser's HTTP request.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This interface just unifies the logger exposing property.
	/// </para>
	/// </remarks>
	public interface IWebHandler
	{
		/// <summary>
		/// Logger used by the handler for this request's diagnostics.
		/// </summary>
		ILogger Logger { get; }
	}
}
