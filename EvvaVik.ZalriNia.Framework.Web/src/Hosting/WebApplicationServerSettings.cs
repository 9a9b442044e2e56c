/*
 * Holds the options for a web application server, each with a default value. The setters validate
 * their input, so a bad value fails when it is assigned rather than later. The getters return the
 * stored values, except ThreadPool, which falls back to the shared default pool when none has been
 * set.
 */
using System;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Threading;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	public class WebApplicationServerSettings
	{
		/// <summary>
		/// Built once for the type from the resource application name and this assembly's version,
		/// joined by a slash.
		/// </summary>
		private static readonly string DefaultServerName = Resources.WebApplicationServer_ApplicationName + "/" + typeof(WebApplicationServer).Assembly.GetName().Version;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IThreadPool		threadPool;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string			hostName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int				listenBacklog		= int.MaxValue;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string			serverName			= DefaultServerName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int				maxRequestHeaderLength				= 16 * 1024;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int				keepAliveTimeout	= 30000000;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int				receiveTimeout		= 30000;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int				sendTimeout			= 30000;

		//--------------------------------------------------

		public WebApplicationServerSettings()
		{
		}

		public int ListenBacklog
		{
			get
			{
				return listenBacklog;
			}
			set
			{
				// Negative backlogs are rejected; the default is int.MaxValue.
				if (value > int.MaxValue || value < 0)
				{
					throw new ArgumentOutOfRangeException("value", value, Resources.ArgumentOutOfRange_InvalidBacklog);
				}

				listenBacklog = value;
			}
		}

		public IThreadPool ThreadPool
		{
			get
			{
				IThreadPool pool = this.threadPool;

				// A null field means no pool was chosen, so assigning null restores the shared
				// default.
				if (pool == null)
				{
					pool = GeneralThreadPool.Default;
				}

				return pool;
			}
			set
			{
				this.threadPool = value;
			}
		}

		public string HostName
		{
			get
			{
				return hostName;
			}
			set
			{
				// Null is accepted and clears the host name. An empty string is rejected, and so
				// is any name that Uri.CheckHostName cannot classify, such as one containing a
				// space.
				if (value != null)
				{
					if (value.Length == 0)
					{
						throw new ArgumentException(Resources.Argument_IsEmpty, "value");
					}

					if (Uri.CheckHostName(value) == UriHostNameType.Unknown)
					{
						throw new ArgumentException(Resources.Argument_InvalidHostName, "value");
					}
				}

				hostName = value;
			}
		}

		public string ServerName
		{
			get
			{
				return serverName;
			}
			set
			{
				// There is no validation here, so a null or empty name is stored as given.
				serverName = value;
			}
		}

		public int MaxRequestHeaderLength
		{
			get
			{
				return this.maxRequestHeaderLength;
			}
			set
			{
				// Zero is rejected along with negative values; the default is 16 * 1024 = 16384.
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException(Resources.ArgumentOutOfRange_NeedPosNum);
				}

				this.maxRequestHeaderLength = value;
			}
		}

		public int KeepAliveTimeout
		{
			get
			{
				return keepAliveTimeout;
			}
			set
			{
				// Accepts -1 or any non-negative value; -2 and below throw.
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("value", value, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
				}
				keepAliveTimeout = value;
			}
		}

		public int ReceiveTimeout
		{
			get
			{
				return this.receiveTimeout;
			}
			set
			{
				// Uses the same -1-or-non-negative rule as KeepAliveTimeout.
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("value", value, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
				}

				this.receiveTimeout = value;
			}
		}

		public int SendTimeout
		{
			get
			{
				return this.sendTimeout;
			}
			set
			{
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("value", value, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
				}

				this.sendTimeout = value;
			}
		}
	}
}
