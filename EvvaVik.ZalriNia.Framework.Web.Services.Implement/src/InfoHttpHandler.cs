/*
 * HTTP handler that answers each request with a UTF-8 plain-text body of five request path values,
 * one per line as Name=value with CRLF endings. ProcessRequest reads the values from the request
 * and hands them to the static FormatBody, which callers can also use to build the same text from
 * their own strings.
 */
using System.Globalization;
using System.Text;
using System.Web;

namespace EvvaVik.ZalriNia.Framework.Web.Services.Implement
{
    public class InfoHttpHandler : IHttpHandler
    {
        public InfoHttpHandler()
        {
        }

        public bool IsReusable
        {
            // False tells ASP.NET not to reuse one instance for other requests.
            get { return false; }
        }

        public static string FormatBody( string rawUrl, string filePath, string appRelativeCurrentExecutionFilePath, string pathInfo, string queryString )
        {
            // Each value is inserted as given; for example, rawUrl "/a?x=1" gives a first line
            // "RawUrl=/a?x=1".
            return string.Format( CultureInfo.CurrentCulture,
                "RawUrl={0}\r\n" + "FilePath={1}\r\n" + "AppRelativeCurrentExecutionFilePath={2}\r\n" + "PathInfo={3}\r\n" + "QueryString={4}\r\n",
             rawUrl, filePath, appRelativeCurrentExecutionFilePath, pathInfo, queryString );
        }

        public void ProcessRequest( HttpContext context )
        {
            var request = context.Request;
            var body = FormatBody(
                request.RawUrl,
                request.FilePath,
                request.AppRelativeCurrentExecutionFilePath,
                request.PathInfo,
                request.QueryString.ToString() );

            var response = context.Response;
            response.ContentType = "text/plain";
            response.ContentEncoding = Encoding.UTF8;
            response.Write( body );
        }
    }
}
