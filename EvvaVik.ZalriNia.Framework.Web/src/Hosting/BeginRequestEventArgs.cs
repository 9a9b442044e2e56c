/*
 * Passes one incoming request's HTTP verb, raw URL, HTTP version and headers to handlers of a
 * request-start event, alongside the counter and endpoints kept by the RequestEventArgs base.
 * Every value is set once in the constructor and exposed read-only. The header collection is
 * stored by reference, so later changes made through the caller's instance stay visible here.
 */
using System.Diagnostics;
using System.Net;
using EvvaVik.ZalriNia.Framework.Web.Services;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	[DebuggerDisplay(@"\{RequestCounter = {RequestCounter} HttpVerbName = {httpVerbName} RawUrl = {rawUrl}\}")]
	public class BeginRequestEventArgs : RequestEventArgs
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string httpVerbName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string rawUrl;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string httpVersion;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly WebHeaderCollection requestHeaders;

		public BeginRequestEventArgs(int requestCounter, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, string httpVerbName, string rawUrl, string httpVersion, WebHeaderCollection requestHeaders)
			: base(requestCounter, localEndPoint, remoteEndPoint)
		{
			this.httpVerbName	= httpVerbName;
			this.rawUrl			= rawUrl;
			this.httpVersion	= httpVersion;
			this.requestHeaders	= requestHeaders;
		}

		public string HttpVerbName
		{
			get
			{
				return httpVerbName;
			}
		}

		public string RawUrl
		{
			get
			{
				return rawUrl;
			}
		}

		public string HttpVersion
		{
			get
			{
				return httpVersion;
			}
		}

		public WebHeaderCollection RequestHeaders
		{
			get
			{
				return requestHeaders;
			}
		}
	}
}
