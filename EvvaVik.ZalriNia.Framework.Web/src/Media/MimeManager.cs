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
        /// The extension is given with its dot, as Path.GetExtension returns it; an unknown one
        /// gives application/octet-stream.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            return MimeMapping.GetMimeMapping(extension);
        }
    }
}
