using System;

namespace EvvaVik.ZalriNia.Framework.Web.Modules
{
	/// <summary>
	/// Values are the HTTP status codes returned; 491 and 591 are outside the standard HTTP codes.
	/// </summary>
	public enum ServiceErrorStatus
	{
		BadRequest = 400,
		Unauthorized = 401,
		Forbidden = 403,
		NotFound = 404,
		MethodNotAllowed = 405,
		RequestTimeout = 408,
		RequestEntityTooLarge = 413,
		RequestUriTooLong = 414,
		RequestParameterNotFound = 491,
		/// <summary>
		/// Exception while running application modules.
		/// </summary>
		InternalServerError = 500,
		/// <summary>
		/// Application exit while handling requests. The exit reason 
		/// may be caused by detected runtime deadlock or self-abort.
		/// </summary>
		ServiceUnavailable = 503,
		/// <summary>
		/// Exception occurs on deep layer, i.e. (thread pool).
		/// </summary>
		RuntimeErrorRequestAbort = 591,
	}
}
