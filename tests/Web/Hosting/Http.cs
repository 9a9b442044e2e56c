using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using EvvaVik.ZalriNia.Framework.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Hosting
{
    // Request bodies and response texts of the test sites.
    internal static class Http
    {
        // Gives the request the text as its body (UTF-8), with its Content-Length.
        internal static void SetBody(WebApplicationHostRequest request, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            request.RawHeaders.Add(HttpRequestHeader.ContentLength, bytes.Length.ToString(CultureInfo.InvariantCulture));
            request.ReadEntityBodyDelegate = new Body(bytes).Read;
        }

        // The body of the response as text; closes the response.
        internal static string ReadBody(WebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        // A request body, copied into the site's domain with the request.
        [Serializable]
        private sealed class Body
        {
            private readonly byte[] bytes;
            private int position;

            internal Body(byte[] bytes)
            {
                this.bytes = bytes;
            }

            public int Read([In, Out] byte[] buffer, int offset, int size)
            {
                int count = Math.Min(size, bytes.Length - position);
                Buffer.BlockCopy(bytes, position, buffer, offset, count);
                position += count;
                return count;
            }
        }
    }
}
