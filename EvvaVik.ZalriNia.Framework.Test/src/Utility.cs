#define CODE_ANALYSIS

using System;
using System.Configuration;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Test {

	/// <summary>
	/// Static helpers shared by the tests; configuration is read once, when the class is first
	/// used.
	/// </summary>
	static class Utility {
		/// <summary>
		/// Gets the configuration settings.
		/// </summary>
		/// <value>The configuration settings.</value>
		internal static NameValueCollection Configuration {
			get { return ConfigurationInstance; }
		}

		/// <summary>
		/// Gets a <see cref="string"/> to write test output to which is unique to the currently executing test.
		/// </summary>
		/// <remarks>
		/// The file name is formed by formatting the full name of the current test with <paramref name="fileNameFormat"/>.
		/// If the full name contains characters that are invalid in file names, or the resulting path exceeds the
		/// maximum path length, the part of the name before "(" (or "Test") followed by "_#&lt;HashCodeInHexadecimal&gt;"
		/// is used instead. Any missing directories of the resulting path are created.
		/// </remarks>
		/// <param name="baseDirectory">The base directory to prepend to the resulting <see cref="string"/>.</param>
		/// <param name="fileNameFormat">The format of the file name.</param>
		/// <returns>
		///	Path to be used for test output.
		/// </returns>
		[SuppressMessage("ReSharper", "ExceptionNotDocumented", Justification = "OK.")]
		internal static string GetTestOutputFilePath(string baseDirectory, string fileNameFormat) {
			
			TestContext.TestAdapter test = TestContext.CurrentContext.Test;

			// Determine the base directory if none was given;
			if (String.IsNullOrEmpty(baseDirectory)) {
				baseDirectory = TestContext.CurrentContext.TestDirectory;
			} else if (!Path.IsPathRooted(baseDirectory)) {
				baseDirectory = Path.Combine(TestContext.CurrentContext.TestDirectory, baseDirectory);
			}

			// create test output file path
			string testOutputFilePath = null;
			string testName;
			if (test.MethodName == null) {
				// With no test method, the name comes from the local time to the tenth of a
				// microsecond plus the thread id, so parallel runs outside a method still get
				// different names.
				testName = DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff", CultureInfo.InvariantCulture);
				testName += Thread.CurrentThread.ManagedThreadId.ToString("0", CultureInfo.InvariantCulture);
			} else {
				// Inside a test the full name is tried first; it includes parameter values, so
				// each test case of a parameterized test gets its own file.
				testName = test.FullName;
				// Check if the full name is a valid file path
				if (testName.IndexOfAny(Path.GetInvalidFileNameChars()) == -1) {
					// Calculate the maximal output file path length; 
					// Max path = 260; minus the base directory length, minus extra slash;
					int availableLength = 260 - baseDirectory.Length - 1;
					// The check below measures only the formatted name, not the combined path, so
					// a name that fits here can still lead to a long full path.
					string fileName = String.Format(CultureInfo.InvariantCulture, fileNameFormat, testName);
					// Check if the output file path is valid
					if (availableLength > fileName.Length) {
						testOutputFilePath = fileName;
					}
				}
				// Falls back when the name holds invalid characters or is too long. Example:
				// "A.B.T(\"x/y\")" becomes "A.B.T_#" plus eight hex digits of its hash code; a
				// name without "(" becomes "Test_#" plus the hash.
				if (testOutputFilePath == null) {
					// Fix output file path
					int left = testName.IndexOf('(');
					// String hash codes are not stable across runtimes or processes, so the same
					// test may get a different fallback name on another run.
					testName = (left != -1 ? testName.Substring(0, left) : "Test") + "_#" + testName.GetHashCode().ToString("X8", CultureInfo.InvariantCulture);
				}
			}
			if (testOutputFilePath == null) {
				testOutputFilePath = String.Format(CultureInfo.InvariantCulture, fileNameFormat, testName);
			}
			string withBase = Path.Combine(baseDirectory, testOutputFilePath);
			// create necessary directories
			string directory = Path.GetDirectoryName(withBase);
			// The format may contain subfolders, so the folder of the full path is created rather
			// than the base directory alone.
			if (directory != null && !Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}
			return withBase;
		}

		#region Web

		/// <summary>
		/// Reads the encoding attribute of an XML declaration. The "?" is unescaped, so it makes
		/// "&lt;" optional instead of matching a literal "?".
		/// </summary>
		private static readonly Regex XmlEncodingRegex = new Regex("<?xml[^>]*encoding\\s*=\\s*[\"'](?<encoding>[^\"']+)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Finds the whole meta element that carries http-equiv="content-type"; the charset is then
		/// read only from that element's text.
		/// </summary>
		private static readonly Regex HtmlContentTypeMetaRegex = new Regex("<meta\\s+([^<>]*\\s)?http-equiv\\s*=\\s*[\"']content-type[\"'][^<>]*>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

		/// <summary>
		/// Needs whitespace before "content", so the http-equiv attribute value "content-type" is
		/// not taken for it.
		/// </summary>
		private static readonly Regex ContentTypeCharsetRegex = new Regex("\\s+content\\s*=\\s*[\"']\\s*text/(html|xml|xhtml)(\\+[^;\"']+)?\\s*;\\s*charset\\s*=\\s*(?<encoding>[^\"'\\s]+)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

		/// <summary>
		/// An XML declaration wins over a meta tag. A missing declaration, a missing or
		/// charset-less meta tag, or an unknown encoding name all give UTF-8.
		/// </summary>
		internal static Encoding DetectHtmlEncoding(string value) {
			Match match = XmlEncodingRegex.Match(value);
			if (!match.Success) {
				match = HtmlContentTypeMetaRegex.Match(value);
				if (!match.Success) {
					return Encoding.UTF8;
				}
				match = ContentTypeCharsetRegex.Match(match.Value);
				if (!match.Success) {
					return Encoding.UTF8;
				}
			}
			string encodingName = match.Groups["encoding"].Value;
			try {
				return Encoding.GetEncoding(encodingName);
			} catch (ArgumentException) {
				return Encoding.UTF8;
			}
		}

		#endregion Web

		#region Private Data

		/// <summary>
		/// Falls back to an empty collection when the "testSettings" section is absent, so lookups
		/// give null instead of failing on the section itself.
		/// </summary>
		readonly static NameValueCollection ConfigurationInstance = ConfigurationManager.GetSection("testSettings") as NameValueCollection
			?? new NameValueCollection();

		#endregion
	}
}
