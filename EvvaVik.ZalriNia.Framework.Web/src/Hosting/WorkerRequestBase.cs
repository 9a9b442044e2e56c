/*
 * Adapts ASP.NET's HttpWorkerRequest to a hosted web application. The application's virtual and
 * physical roots answer the app-path and MapPath queries. Header queries read a
 * WebHeaderCollection that each derived class supplies. On the first GetFilePath or GetPathInfo
 * call, the path from GetUriPath is split once into the part naming an existing file under the
 * physical root and the trailing path info, and both parts are cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Web;
using System.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    public abstract class WorkerRequestBase : HttpWorkerRequest, IDisposable
    {
        #region Fields

        /// <summary>
        /// Supplies VirtualPath and PhysicalPath, the prefixes used by every path split and mapping
        /// below.
        /// </summary>
        private readonly IWebApplication webApplication;
        /// <summary>
        /// Stays null until SetupFilePathAndPathInfo fills it together with pathInfo, or until
        /// SetFilePath assigns it.
        /// </summary>
        private string filePath;
        private string pathInfo;

        #endregion

        #region Constructors

        protected WorkerRequestBase(IWebApplication webApplication)
        {
            this.webApplication = webApplication;
        }

        #endregion

        #region Methods

        public override string GetFilePath()
        {
            // Null means not computed yet. After setup it is never null, because an unmatched
            // request still gets the unescaped URI path.
            if (filePath == null)
            {
                SetupFilePathAndPathInfo();
            }

            return filePath;
        }

        public override string GetPathInfo()
        {
            if (pathInfo == null)
            {
                SetupFilePathAndPathInfo();
            }

            return pathInfo;
        }

        public override string GetAppPath()
        {
            return webApplication.VirtualPath;
        }

        public override string GetAppPathTranslated()
        {
            return webApplication.PhysicalPath;
        }

        /// <summary>
        /// The index is turned into a header name through the static known-header table. Get joins
        /// repeated values with commas. When there is no header collection, every header query
        /// returns null.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            WebHeaderCollection requestHeaders = GetRequestHeaders();

            if (requestHeaders == null)
            {
                return null;
            }

            string headerName = HttpWorkerRequest.GetKnownRequestHeaderName(index);

            return requestHeaders.Get(headerName);
        }

        public override string GetUnknownRequestHeader(string name)
        {
            WebHeaderCollection requestHeaders = GetRequestHeaders();

            if (requestHeaders == null)
            {
                return null;
            }

            return requestHeaders.Get(name);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            WebHeaderCollection requestHeaders = GetRequestHeaders();

            if (requestHeaders == null)
            {
                return null;
            }

            List<string[]> unknownHeaders = new List<string[]>();

            for (int i = 0; i < requestHeaders.Count; i++)
            {
                string headerName = requestHeaders.GetKey(i);

                // -1 means the name is not in ASP.NET's known-header table, so only headers that
                // GetKnownRequestHeader cannot serve are listed here.
                if (HttpWorkerRequest.GetKnownRequestHeaderIndex(headerName) == -1)
                {
                    // there must be one instance of array[2] here for each value, not one array[2+n] per header
                    foreach (string headerValue in requestHeaders.GetValues(i))
                    {
                        unknownHeaders.Add(new[] { headerName, headerValue });
                    }
                }
            }

            return unknownHeaders.ToArray();
        }

        /// <summary>
        /// Maps against the application's physical path, because HostingEnvironment.MapPath comes
        /// back here on Mono. A path outside the application gives null.
        /// </summary>
        public override string MapPath(string path)
        {
            string appPath = webApplication.VirtualPath;
            // The prefix match ignores case, so "/App/x" maps under an application at "/app".
            if (!path.StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // The leading slash is trimmed because Path.Combine returns a rooted second argument
            // unchanged, which would drop the physical root. For "/app/img/a.png" under "/app",
            // the root is combined with "img/a.png" using the platform separator.
            return Path.Combine(webApplication.PhysicalPath, path.Substring(appPath.Length).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        protected abstract WebHeaderCollection GetRequestHeaders();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An empty hook for derived classes; Dispose calls it with true and then suppresses
        /// finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        internal void SetFilePath(string newFilePath)
        {
            filePath = newFilePath;
        }

        private void SetupFilePathAndPathInfo()
        {
            // Sets the defaults: the unescaped path becomes filePath and pathInfo is empty. Every
            // early return below leaves these in place.
            filePath = Uri.UnescapeDataString(GetUriPath() ?? string.Empty);
            pathInfo = string.Empty;

            string appPath = webApplication.VirtualPath;

            if (!filePath.StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string relativePath = filePath.Substring(appPath.Length);

            // A request for the application root itself has nothing to split.
            if (relativePath.Length <= 0)
            {
                return;
            }

            string appPathTranslated = webApplication.PhysicalPath;
            string physicalPath = MapPath(appPath + relativePath);

            if (physicalPath == null)
            {
                return;
            }

            string physicalPathFull;

            // If GetFullPath rejects the path, the split ends and the defaults stand.
            try
            {
                physicalPathFull = Path.GetFullPath(physicalPath);
            }
            catch (SecurityException)
            {
                return;
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (NotSupportedException)
            {
                return;
            }
            catch (PathTooLongException)
            {
                return;
            }

            // ".." segments are resolved first and the physical root is then required as a prefix,
            // so a decoded path that climbs out of the application is never split against outside
            // files.
            if (!physicalPathFull.StartsWith(appPathTranslated, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string partialPath = string.Empty;

            // Moves one trailing segment at a time onto pathInfo until a file exists. For
            // "/app/page.aspx/extra/x" under "/app", the full path is checked first. Next comes
            // "/page.aspx/extra" with "/x", then "/page.aspx" with "/extra/x". If that file
            // exists, filePath becomes "/app/page.aspx" and pathInfo "/extra/x".
            while (true)
            {
                if (File.Exists(physicalPath))
                {
                    filePath = appPath + relativePath;
                    pathInfo = partialPath;

                    return;
                }

                int index = relativePath.LastIndexOf('/');
                // Index 0 means only the first segment is left and it is not a file, so the
                // defaults stand.
                if (index <= 0)
                {
                    return;
                }

                partialPath = relativePath.Substring(index) + partialPath;
                relativePath = relativePath.Substring(0, index);

                physicalPath = MapPath(appPath + relativePath);
            }
        }

        #endregion
    }
}
