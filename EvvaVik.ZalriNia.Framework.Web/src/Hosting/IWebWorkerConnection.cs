using System;
using System.Net;
using System.Runtime.InteropServices;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	/// <summary>
	/// A single client connection used by the host to read one request and write its response.
	/// </summary>
	public interface IWebWorkerConnection
	{
		#region Connection

		string HostName { get; }

		IPEndPoint LocalEndPoint { get; }

		IPEndPoint RemoteEndPoint { get; }

		bool Connected { get; }

		/// <summary>
		/// Number of requests served on this connection so far.
		/// </summary>
		int RequestCounter { get; }

		#endregion

		#region Request

		Uri TargetUri { get; }

		string HttpVerbName { get; }

		string RawUrl { get; }

		/// <summary>
		/// The query string as raw bytes, left undecoded.
		/// </summary>
		byte[] RawQueryString { get; }

		string HttpVersion { get; }

		WebHeaderCollection RequestHeaders { get; }

		string AllRawHeaders { get; }

		/// <summary>
		/// Reading POST body
		/// </summary>
		int ReadRequestBody([In, Out]byte[] buffer, int offset, int size);

		#endregion

		#region Response

		/// <summary>
		/// Gets a value indicating whether response headers have been sent to the client
		/// </summary>
		/// <value>
		///    <c>true</c> if [response headers sent]; otherwise, <c>false</c>.
		/// </value>
		bool ResponseHeadersSent { get; }

		bool ResponseEnded { get; }

		/// <summary>
		/// Gets the size of connection's receive data buffer
		/// </summary>
		int ReceiveBufferSize { get; }

		/// <summary>
		/// Gets the size of connection's send data buffer
		/// </summary>
		int SendBufferSize { get; }

		/// <summary>
		/// Headers are passed as one preformatted string; a null content length leaves the length
		/// unset.
		/// </summary>
		void WriteResponseHeaders(HttpStatusCode statusCode, string statusDescription, 
			string headers, long? contentLength);

		void WriteResponseBody(byte[] buffer, int offset, int length);

		/// <summary>
		/// Marks the response complete; body writes are expected to come before this.
		/// </summary>
		void EndOfResponse();

		#endregion

		void Close();
	}

	/// <summary>
	/// Body reader with the same shape as ReadRequestBody.
	/// </summary>
	public delegate int ReadEntityBodyDelegate([In, Out]byte[] buffer, int offset, int size);
}
