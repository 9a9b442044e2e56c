using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace EvvaVik.ZalriNia.Framework.Csv {
	/// <summary>
	/// Utility for executing operation of CSV.
	/// </summary>
	/// <version> 2.0.0.0 2011/02/20 </version>
	public static class CsvOperator {
		#region Public Class Methods

		/// <summary>
		/// Read all lines from CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for reading.</typeparam>
		/// <param name="reader">Target TextReader to reading.</param>
		/// <returns>List of beans.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidOperationException">Operation error, (Reading operation etc.).</exception>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static IList<T> ReadAll<T>(TextReader reader) {
			return ReadAll<T>(reader, null);
		}

		/// <summary>
		/// Read all lines from CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for reading.</typeparam>
		/// <param name="reader">Target TextReader to reading.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <returns>List of beans.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidOperationException">Operation error, (Reading operation etc.).</exception>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static IList<T> ReadAll<T>(TextReader reader, CsvBeanReaderSettings settings) {
			return ReadAll<T>(reader, settings, true, null);
		}

		/// <summary>
		/// Read all lines from CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for reading.</typeparam>
		/// <param name="reader">Target TextReader to reading.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <param name="readHeader">Whether to read header line.</param>
		/// <param name="validate">Validator.</param>
		/// <returns>List of beans.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidOperationException">Operation error, (Reading operation etc.).</exception>
		public static IList<T> ReadAll<T>(TextReader reader, CsvBeanReaderSettings settings, bool readHeader, CsvValidate<T> validate) {
			if (reader == null)
				throw new ArgumentNullException("reader");
			var result = new List<T>();
			using (var beanReader = new CsvBeanReader<T>(reader, settings, true)) {
				// A missing header line means empty input, and an empty list is returned.
				if (readHeader && !beanReader.ReadHeaderLine())
					return result;
				T bean;
				while (beanReader.ReadColumnsLine(out bean)) {
					// A validator returning false drops that bean and keeps reading. It also
					// receives the line number.
					if (validate == null || validate(beanReader.LineNumber, bean))
						result.Add(bean);
				}
			}
			return result;
		}

		/// <summary>
		/// Read one line of data from CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for reading.</typeparam>
		/// <param name="reader">Target TextReader to reading.</param>
		/// <returns>Bean. If it is corresponding to EOF, it will return the <c>null</c>.</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Read<T>(TextReader reader) {
			return Read<T>(reader, null);
		}

		/// <summary>
		/// Read one line of data from CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for reading.</typeparam>
		/// <param name="reader">Target TextReader to reading.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <returns>Bean. If it is corresponding to EOF, it will return the <c>null</c>.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidOperationException">Operation error, (Reading operation etc.).</exception>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Read<T>(TextReader reader, CsvReaderSettings settings) {
			if (reader == null)
				throw new ArgumentNullException("reader");
			using (var beanReader = new CsvReader(reader, settings, true)) {
				// Only one line is consumed. At EOF default(T) is returned, which is not null for
				// value types.
				return beanReader.ReadLine() ? beanReader.ReadColumns<T>() : default(T);
			}
		}

		/// <summary>
		/// Write all lines to CSV.
		/// </summary>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="beans">List of beans.</param>
		/// <returns>Number of beans were written successfully.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static int WriteAll(TextWriter writer, IEnumerable beans) {
			return WriteAll(writer, beans, null, true);
		}

		/// <summary>
		/// Write all lines to CSV.
		/// </summary>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="beans">List of beans.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <param name="outputHeader">Whether to output header line.</param>
		/// <returns>Number of beans were written successfully.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static int WriteAll(TextWriter writer, IEnumerable beans, CsvBeanWriterSettings settings, bool outputHeader) {
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (beans == null)
				return 0;
			// The first element is fetched before the writer is created, so an empty sequence
			// writes nothing, not even a header.
			var e = beans.GetEnumerator();
			if (!e.MoveNext())
				return 0;
			using (var beanWriter = new CsvWriter(writer, settings, true)) {
				// Leading null elements are counted and written as empty lines after the header.
				var leadingNulls = 0;
				while (e.Current == null) {
					leadingNulls++;
					if (!e.MoveNext()) {
						for (var i = 0; i < leadingNulls; i++)
							beanWriter.WriteLine();
						return 0;
					}
				}
				// The column layout comes from the runtime type of the first non-null element and
				// is used for every later element.
				var beanInfo = CsvBeanInfoManager.Get(e.Current.GetType());
				var columnInfos = beanInfo.GetFilteredColumnInfos(beanInfo, settings != null ? settings.MultiColumnLabelsDictionary : null, settings != null ? settings.ColumnFilter : null);
				if (outputHeader) {
					beanWriter.WriteHeader(beanInfo, columnInfos, settings != null ? settings.ColumnLabelResolver : null);
					beanWriter.WriteLine();
				}
				for (var i = 0; i < leadingNulls; i++)
					beanWriter.WriteLine();
				var count = 0;
				do {
					var bean = e.Current;
					// A null element writes an empty line and is not counted. In a do-while,
					// continue still reaches the MoveNext condition.
					if (bean == null) {
						beanWriter.WriteLine();
						continue;
					}
					count++;
					beanWriter.WriteColumns(bean, columnInfos);
					beanWriter.WriteLine();
				} while (e.MoveNext());
				// The count excludes null rows, so it can be lower than the number of data lines
				// written.
				return count;
			}
		}

		/// <summary>
		/// Write all lines to CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for writing.</typeparam>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="beans">List of beans.</param>
		/// <returns>Number of beans were written successfully.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static int WriteAll<T>(TextWriter writer, IEnumerable<T> beans) {
			return WriteAll(writer, beans, null, true);
		}

		/// <summary>
		/// Write all lines to CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for writing.</typeparam>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="beans">List of beans.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <param name="outputHeader">Whether to output header line.</param>
		/// <returns>Number of beans were written successfully.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static int WriteAll<T>(TextWriter writer, IEnumerable<T> beans, CsvBeanWriterSettings settings, bool outputHeader) {
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (beans == null)
				return 0;
			// The enumerator is disposed even when the sequence is empty.
			using (var enumerator = beans.GetEnumerator()) {
				if (!enumerator.MoveNext())
					return 0;
				using (var beanWriter = new CsvBeanWriter<T>(writer, settings, true)) {
					if (outputHeader) {
						beanWriter.WriteHeaderLine();
					}
					var count = 0;
					do {
						var bean = enumerator.Current;
						// For value types the boxed comparison is never equal, so every element is
						// written. Only null references become empty lines.
						if (Object.ReferenceEquals(bean, default(T))) {
							beanWriter.WriteLine();
							continue;
						}
						count++;
						beanWriter.WriteColumns(bean);
						beanWriter.WriteLine();
					} while (enumerator.MoveNext());
					return count;
				}
			}
		}

		/// <summary>
		/// Write all lines to CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for writing.</typeparam>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="feed">Delegate of bean data feeding.</param>
		/// <returns>Number of beans were written successfully.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static int WriteAll<T>(TextWriter writer, CsvBeanFeedDelegate<T> feed) {
			return WriteAll(writer, feed, null, true);
		}

		/// <summary>
		/// Write all lines to CSV.
		/// </summary>
		/// <typeparam name="T">Type of instance for writing.</typeparam>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="feed">Delegate of bean data feeding.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <param name="outputHeader">Whether to output header line.</param>
		/// <returns>Number of beans were written successfully.</returns>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static int WriteAll<T>(TextWriter writer, CsvBeanFeedDelegate<T> feed, CsvBeanWriterSettings settings, bool outputHeader) {
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (feed == null)
				throw new ArgumentNullException("feed");
			T bean;
			// If the feed yields nothing at first, nothing is written, not even a header.
			if (!feed(out bean))
				return 0;
			using (var beanWriter = new CsvBeanWriter<T>(writer, settings, true)) {
				if (outputHeader)
					beanWriter.WriteHeaderLine();
				var count = 0;
				do {
					// A null bean writes an empty line. continue then asks the feed for the next
					// one.
					if (Object.ReferenceEquals(bean, default(T))) {
						beanWriter.WriteLine();
						continue;
					}
					count++;
					beanWriter.WriteColumnsLine(bean);
				} while (feed(out bean));
				return count;
			}
		}

		/// <summary>
		/// Write one line of data to CSV.
		/// </summary>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="bean">Writing bean.</param>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static void Write(TextWriter writer, object bean) {
			Write(writer, bean, null);
		}

		/// <summary>
		/// Write one line of data to CSV.
		/// </summary>
		/// <param name="writer">Target TextWriter to writing.</param>
		/// <param name="bean">Writing bean.</param>
		/// <param name="settings">Object that specifies the different settings.</param>
		/// <exception cref="ArgumentException">Argument error.</exception>
		/// <exception cref="InvalidCastException">Format error.</exception>
		/// <exception cref="InvalidOperationException">Writing operation error.</exception>
		public static void Write(TextWriter writer, object bean, CsvBeanWriterSettings settings) {
			if (writer == null)
				throw new ArgumentNullException("writer");
			// A null bean writes nothing.
			if (bean == null)
				return;
			using (var beanWriter = new CsvWriter(writer, settings, true)) {
				var beanInfo = CsvBeanInfoManager.Get(bean.GetType());
				var columnInfos = beanInfo.GetFilteredColumnInfos(beanInfo, settings != null ? settings.MultiColumnLabelsDictionary : null, settings != null ? settings.ColumnFilter : null);
				// No header and no line ending are written here.
				beanWriter.WriteColumns(bean, columnInfos);
			}
		}
		#endregion
	}
}
