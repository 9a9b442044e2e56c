namespace EvvaVik.ZalriNia.Framework.IO
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// File, path and stream helpers shared by the core library and the other parts.
    /// </summary>
    public static class IOUtility
    {
        /// <summary>
        /// Encodings told apart by their byte order mark; UTF-32 LE comes before UTF-16 LE because
        /// its mark starts with the same two bytes.
        /// </summary>
        private static readonly Encoding[] BomEncodings = new Encoding[]
        {
            new UTF32Encoding(false, true),
            new UTF32Encoding(true, true),
            new UTF8Encoding(true),
            new UnicodeEncoding(false, true),
            new UnicodeEncoding(true, true),
        };

        /// <summary>
        /// Returns the encoding whose byte order mark starts the given bytes, or null when they
        /// start with none.
        /// </summary>
        public static Encoding DetectEncoding(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            foreach (var encoding in BomEncodings)
            {
                var preamble = encoding.GetPreamble();
                if (count < preamble.Length)
                    continue;
                var i = 0;
                while (i < preamble.Length && buffer[offset + i] == preamble[i])
                    i++;
                if (i == preamble.Length)
                    return encoding;
            }
            return null;
        }

        /// <summary>
        /// Joins two paths, file paths or URLs, with one separator between them. The second is
        /// returned alone when it is rooted, an absolute URI or an application-relative "~/" path.
        /// </summary>
        public static string CombinePath(string path1, string path2)
        {
            if (path1 == null)
                throw new ArgumentNullException("path1");
            if (path2 == null)
                throw new ArgumentNullException("path2");

            if (path2.Length == 0)
                return path1;
            if (path1.Length == 0 || IsAbsolutePath(path2))
                return path2;
            if (IsDirectorySeparator(path1[path1.Length - 1]))
                return path1 + path2;
            // A path written with '/' (a URL or virtual path) keeps '/'.
            return path1 + (path1.IndexOf('/') >= 0 ? '/' : Path.DirectorySeparatorChar) + path2;
        }

        /// <summary>
        /// Resolves <paramref name="relativePath"/> against the folder of the file
        /// <paramref name="basePath"/>, which may be a local path or a URI such as file:///…
        /// An absolute path, a path with a scheme, or a missing base leaves the path as it is.
        /// </summary>
        public static string CreatePath(string basePath, string relativePath)
        {
            if (relativePath == null)
                throw new ArgumentNullException("relativePath");

            if (string.IsNullOrEmpty(basePath) || IsAbsolutePath(relativePath) || HasScheme(relativePath))
                return relativePath;

            Uri baseUri;
            if (HasScheme(basePath) && Uri.TryCreate(basePath, UriKind.Absolute, out baseUri))
            {
                if (!baseUri.IsFile)
                    return new Uri(baseUri, relativePath).ToString();
                basePath = baseUri.LocalPath;
            }

            var directory = Path.GetDirectoryName(Path.GetFullPath(basePath));
            return Path.GetFullPath(Path.Combine(directory ?? string.Empty, relativePath));
        }

        /// <summary>
        /// Deletes every file and folder inside <paramref name="path"/>; the folder itself stays.
        /// </summary>
        public static void DeleteAllEntries(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            var directory = new DirectoryInfo(path);
            foreach (var file in directory.GetFiles())
                file.Delete();
            foreach (var subdirectory in directory.GetDirectories())
                subdirectory.Delete(true);
        }

        /// <summary>
        /// Copies the rest of <paramref name="source"/> to <paramref name="destination"/> and
        /// returns the number of bytes copied.
        /// </summary>
        public static long Copy(Stream source, Stream destination, int bufferSize)
        {
            return Copy(source, destination, -1L, bufferSize);
        }

        /// <summary>
        /// Copies at most <paramref name="length"/> bytes (all of them for -1) from
        /// <paramref name="source"/> to <paramref name="destination"/> and returns the number of
        /// bytes copied, which is less only when the source ends first.
        /// </summary>
        public static long Copy(Stream source, Stream destination, long length, int bufferSize)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", bufferSize, Properties.Resources.ArgumentOutOfRange_NeedPosNum);

            var buffer = new byte[bufferSize];
            var total = 0L;
            while (length < 0L || total < length)
            {
                var count = length < 0L ? bufferSize : (int)Math.Min(bufferSize, length - total);
                var read = source.Read(buffer, 0, count);
                if (read <= 0)
                    break;
                destination.Write(buffer, 0, read);
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Throws the exception that matches a Win32 error code met on <paramref name="path"/>.
        /// </summary>
        internal static void ThrowWinIOError(int errorCode, string path)
        {
            var message = NativeMethods.GetWin32ErrorMessage(errorCode);
            switch (errorCode)
            {
                case 2: // ERROR_FILE_NOT_FOUND
                    throw new FileNotFoundException(message, path);
                case 3: // ERROR_PATH_NOT_FOUND
                    throw new DirectoryNotFoundException(message);
                case 5: // ERROR_ACCESS_DENIED
                    throw new UnauthorizedAccessException(message);
                case 206: // ERROR_FILENAME_EXCED_RANGE
                    throw new PathTooLongException(message);
                case 995: // ERROR_OPERATION_ABORTED
                    throw new OperationCanceledException(message);
                default:
                    throw new IOException(message, unchecked((int)0x80070000 | errorCode));
            }
        }

        /// <summary>
        /// A slash and a backslash count on every platform: between them they are the separators of
        /// Windows and Unix, so Path's own separator characters add nothing.
        /// </summary>
        internal static bool IsDirectorySeparator(char value)
        {
            return value == '/' || value == '\\';
        }

        private static bool IsAbsolutePath(string path)
        {
            return Path.IsPathRooted(path) || IsDirectorySeparator(path[0]) || path.StartsWith("~/", StringComparison.Ordinal) ||
                path.IndexOf("://", StringComparison.Ordinal) > 0;
        }

        /// <summary>
        /// True for "scheme:rest" with a scheme of two or more letters, so a drive letter such as
        /// "C:" does not count.
        /// </summary>
        private static bool HasScheme(string path)
        {
            var colon = path.IndexOf(':');
            if (colon < 2)
                return false;
            for (var i = 0; i < colon; i++)
            {
                var ch = path[i];
                if (!(char.IsLetterOrDigit(ch) || ((ch == '+' || ch == '-' || ch == '.') && i > 0)))
                    return false;
            }
            return char.IsLetter(path[0]);
        }
    }
}
