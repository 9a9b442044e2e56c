namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    using System;
    using System.Net;

    using EvvaVik.ZalriNia.Framework.Web.Properties;


    internal partial class ServerWorkerConnection
    {
        /// <summary>
        /// Parses the header lines that follow the request line. A line without a name and a
        /// colon, or one that the header collection refuses, is answered with 400.
        /// </summary>
        private Boolean ParseRequestHeaders()
        {
            var requestHeaders = new WebHeaderCollection();
            foreach (var line in this.requestInfo.AllRawRequestHeaders.Split(HeaderSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                var colonIndex = line.IndexOf(':');
                var added = false;
                if (colonIndex > 0)
                {
                    try
                    {
                        requestHeaders.Add(line.Substring(0, colonIndex), line.Substring(colonIndex + 1).Trim());
                        added = true;
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                if (!added)
                {
                    this.NotifyRejectRequest(Resources.RejectRequest_InvalidRequestHeaderFormat, line);
                    this.SendBadRequest();
                    return false;
                }
            }
            this.requestInfo.RequestHeaders = requestHeaders;
            return true;
        }
    }
}
