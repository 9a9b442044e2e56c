using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Test;
using EvvaVik.ZalriNia.Framework.Web.Hosting;
using EvvaVik.ZalriNia.Framework.Web.Services.Implement;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Hosting
{
    // The web-service site as the test helpers' WebApplicationEnvironment deploys it: a Web.config, the
    // site's Service.jsvc and, in Bin, the site's and the framework's assemblies.
    internal static class ServiceSite
    {
        private static readonly string FilesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServices");

        // The site's own Web.config.
        internal static string WebConfig
        {
            get { return File.ReadAllText(Path.Combine(FilesPath, "Web.config")); }
        }

        internal static WebApplicationEnvironment Create(string rootPath, string webConfig, params WebApplicationEntry[] entries)
        {
            return WebApplicationEnvironment.Create(rootPath, new[]
            {
                Text("Web.config", webConfig),
                new WebApplicationEntry("Service.jsvc", () => File.OpenRead(Path.Combine(FilesPath, "Service.jsvc"))),
                new WebApplicationEntry(typeof(SimpleServiceMethod).Assembly),
                new WebApplicationEntry(typeof(WebApplicationHost).Assembly),
                new WebApplicationEntry(typeof(ConfigurationLoader).Assembly),
            }.Concat(entries).ToArray());
        }

        internal static WebApplicationEntry Text(string relativePath, string text)
        {
            return new WebApplicationEntry(relativePath, () => new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        // Sends raw request text on a new connection and reads the response up to the close.
        internal static string Send(IPEndPoint endPoint, string request)
        {
            using (TcpClient client = new TcpClient(endPoint.AddressFamily))
            {
                client.Connect(endPoint);
                return Exchange(client.GetStream(), request);
            }
        }

        // Writes raw request text and reads one response: the head, then Content-Length bytes of
        // body, or the rest up to the close when no length is given.
        internal static string Exchange(NetworkStream stream, string request)
        {
            stream.ReadTimeout = 30000;
            byte[] bytes = Encoding.ASCII.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            StringBuilder head = new StringBuilder();
            int b;
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal) && (b = stream.ReadByte()) != -1)
                head.Append((char)b);
            MemoryStream body = new MemoryStream();
            Match length = Regex.Match(head.ToString(), @"\r\nContent-Length: (\d+)", RegexOptions.IgnoreCase);
            if (length.Success)
            {
                byte[] buffer = new byte[int.Parse(length.Groups[1].Value)];
                for (int read = 0, count; read < buffer.Length && (count = stream.Read(buffer, read, buffer.Length - read)) > 0; read += count)
                    body.Write(buffer, read, count);
            }
            else
                stream.CopyTo(body);
            return head + Encoding.UTF8.GetString(body.ToArray());
        }
    }
}
