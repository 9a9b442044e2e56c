using System;
using System.Web;

namespace EvvaVik.ZalriNia.Framework.Media
{
    /// <summary>
    /// MIME types by file extension, as System.Web.MimeMapping knows them.
    /// </summary>
    public static class MimeManager
    {
        public const string ApplicationOctetStream = "application/octet-stream";

        /// <summary>
        /// The extension may be given with or without its dot; an unknown one gives
        /// application/octet-stream.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            return MimeMapping.GetMimeMapping(extension.StartsWith(".", StringComparison.Ordinal) ? extension : "." + extension);
        }
    }
}
