/*
 * Waits, from its constructor, until a web application reached over real HTTP answers a GET for
 * Trace.axd under BaseUri, so a test can send requests as soon as construction returns. The
 * constructor first calls the overridable Start hook and then polls through the Request override,
 * which goes straight to HttpWebRequest.GetResponse. Refused connections are retried with a pause
 * between tries, and any other failure ends the wait at once. The timeout, retry count and pause
 * come from app settings and fall back to the constants. Restart is not supported.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Threading;

using Resources = EvvaVik.ZalriNia.Framework.Test.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Test
{
    public class GeneralWebServer : WebServer
    {
        private const string PingPath = "Trace.axd";

        /// <summary>
        /// Each of these settings is read from AppSettings whenever its property is used. A missing
        /// or empty value gives the constant below it. A value that int.TryParse rejects, such as
        /// "5s", throws ConfigurationErrorsException naming the key and the value.
        /// </summary>
        private const string StartCheckTimeoutSettingKey = "UnitTest.WebApplication.StartCheck.Timeout";
        /// <summary>
        /// Milliseconds assigned to HttpWebRequest.Timeout, so 60000 gives each probe up to a
        /// minute.
        /// </summary>
        private const int StartCheckTimeoutSettingDefault = 60000;
        private const string StartCheckRetryCountSettingKey = "UnitTest.WebApplication.StartCheck.RetryCount";
        /// <summary>
        /// Retries after the first attempt: the loop counts i from this value down to 0, so the
        /// default 3 means four attempts.
        /// </summary>
        private const int StartCheckRetryCountSettingDefault = 3;
        private const string StartCheckRetryIntervalSettingKey = "UnitTest.WebApplication.StartCheck.RetryInterval";
        /// <summary>
        /// Pause in milliseconds before retrying after a refused connection.
        /// </summary>
        private const int StartCheckRetryIntervalSettingDefault = 1000;

        private static int StartCheckTimeout
        {
            get
            {
                string settingValue = ConfigurationManager.AppSettings[StartCheckTimeoutSettingKey];
                if (!string.IsNullOrEmpty(settingValue))
                {
                    int actualValue;
                    if (int.TryParse(settingValue, out actualValue))
                    {
                        return actualValue;
                    }
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ConfigurationErrors_InvalidValue, StartCheckTimeoutSettingKey, settingValue));
                }

                return StartCheckTimeoutSettingDefault;
            }
        }

        private static int StartCheckRetryCount
        {
            get
            {
                string settingValue = ConfigurationManager.AppSettings[StartCheckRetryCountSettingKey];
                if (!string.IsNullOrEmpty(settingValue))
                {
                    int actualValue;
                    if (int.TryParse(settingValue, out actualValue))
                    {
                        return actualValue;
                    }
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ConfigurationErrors_InvalidValue, StartCheckRetryCountSettingKey, settingValue));
                }

                return StartCheckRetryCountSettingDefault;
            }
        }

        private static int StartCheckRetryInterval
        {
            get
            {
                string settingValue = ConfigurationManager.AppSettings[StartCheckRetryIntervalSettingKey];
                if (!string.IsNullOrEmpty(settingValue))
                {
                    int actualValue;
                    if (int.TryParse(settingValue, out actualValue))
                    {
                        return actualValue;
                    }
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ConfigurationErrors_InvalidValue, StartCheckRetryIntervalSettingKey, settingValue));
                }

                return StartCheckRetryIntervalSettingDefault;
            }
        }

        public GeneralWebServer()
        {
            // Start runs from the base constructor, so an override executes before the derived
            // class's constructor body.
            this.WaitForStart();
        }

        public override HttpWebResponse Request(HttpWebRequest request)
        {
            // For an error status, GetResponse throws WebException with ProtocolError, which
            // WaitForStart dumps and rethrows.
            return (HttpWebResponse)request.GetResponse();
        }

        public override void Restart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empty hook for subclasses that must launch the server; WaitForStart calls it once,
        /// before the first probe.
        /// </summary>
        protected virtual void Start()
        {
        }

        private void WaitForStart()
        {
            this.Start();

            // With the defaults, attempts run at i = 3, 2, 1 and 0. Three refused connections cost
            // three 1000 ms sleeps, and a fourth refusal is rethrown.
            for (int i = StartCheckRetryCount; i >= 0; i--)
            {
                // Polls Trace.axd under the base URI; any successful response counts as started.
                // A request can be sent only once, so each attempt makes its own.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.BaseUri + PingPath);
                request.Method = "GET";
                request.ProtocolVersion = HttpVersion.Version11;
                // Each attempt gets the full timeout. A probe that times out reports
                // WebExceptionStatus.Timeout, which is not retried.
                request.Timeout = StartCheckTimeout;

                try
                {
                    // Disposing the response at once frees the connection. The break leaves the
                    // for loop and ends the wait.
                    using (this.Request(request))
                    {
                        break;
                    }
                }
                catch (WebException we)
                {
                    switch (we.Status)
                    {
                        // A refused connection means the server is not listening yet, so it waits
                        // and retries; on the last pass the exception is rethrown.
                        case WebExceptionStatus.ConnectFailure:
                            if (i == 0)
                            {
                                // This break only leaves the switch, so control reaches the
                                // rethrow below.
                                break;
                            }
                            Thread.Sleep(StartCheckRetryInterval);
                            continue;
                        // An HTTP error status means the server did answer, so its response is
                        // written to Trace before the exception is rethrown, and the test log
                        // shows why startup failed.
                        case WebExceptionStatus.ProtocolError:
                            if (we.Response != null)
                            {
                                Dump(we.Response);
                            }
                            break;
                    }

                    // Every status other than a connection failure, and a connection failure on the
                    // last pass, ends the wait with the original exception.
                    throw;
                }
            }
        }
    }
}
