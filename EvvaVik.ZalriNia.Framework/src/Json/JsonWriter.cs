/*
 * Writes JSON tokens to an inner TextWriter, tracking nesting with a current context and a stack
 * of enclosing ones. Every value write calls WritingMember first, which emits the comma, newline
 * and indentation the current context needs, and WroteMember afterwards, which records that the
 * container now has a member. Begin and end calls must pair up, and array, object and
 * property-name methods called in the wrong context throw InvalidOperationException. Settings
 * select indentation, YAML-friendly spacing after separators, quoting of large numbers and the
 * date formats.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Json
{
	public class JsonWriter : TextWriter
	{
		/// <summary>
		/// Matches every character JSON requires to be escaped inside a string: control characters
		/// U+0000 to U+001F, the double quote and the backslash.
		/// </summary>
		static readonly Regex SpecialCharsRegex = new Regex(@"[\u0000-\u001F\u0022\u005C]", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		readonly TextWriter writer;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly JsonWriterSettings settings;

		/// <summary>
		/// Null when the configured indent is empty, which switches off newlines and indentation
		/// and gives compact output.
		/// </summary>
		readonly string indentValue;

		/// <summary>
		/// Each container has a state before and after its first member, so WritingMember knows
		/// whether a comma is due; PropertyValue is the state between a property name and its
		/// value.
		/// </summary>
		enum ContextType
		{
			Root,
			RootMemberExists,

			ArrayLiteral,
			ArrayLiteralMemberExists,

			ObjectLiteral,
			ObjectLiteralMemberExists,

			PropertyValue,
		}

		/// <summary>
		/// Holds the enclosing contexts; the current one lives in contextType and is pushed only
		/// when a new container opens.
		/// </summary>
		readonly Stack<ContextType> stack = new Stack<ContextType>();
		ContextType contextType;

		/// <summary>
		/// Number of open containers; WriteIndent writes indentValue this many times.
		/// </summary>
		int indentLevel;

		#region Constructor

		public JsonWriter(TextWriter writer)
			: this(writer, null)
		{
		}

		public JsonWriter(TextWriter writer, JsonWriterSettings settings)
			: base(writer != null ? writer.FormatProvider : null)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			this.writer = writer;
			this.settings = settings ?? new JsonWriterSettings();

			this.indentValue = (this.settings.Indent.Length > 0) ? this.settings.Indent : null;
		}

		#endregion

		#region Properties

		public override IFormatProvider FormatProvider
		{
			// A provider in the settings wins over the one taken from the inner writer.
			get { return settings.FormatProvider ?? base.FormatProvider; }
		}

		public override Encoding Encoding
		{
			get { return writer.Encoding; }
		}

		public JsonWriterSettings Settings
		{
			get { return settings; }
		}

		#endregion

		#region TextWriter Members

		/// <summary>
		/// These overrides forward text to the inner writer unchanged and leave the context state
		/// alone, so they add no separators or quoting.
		/// </summary>
		public override void Write(char value)
		{
			writer.Write(value);
		}
		public override void Write(char[] buffer)
		{
			writer.Write(buffer);
		}
		public override void Write(char[] buffer, int index, int count)
		{
			writer.Write(buffer, index, count);
		}

		public override void Write(string value)
		{
			writer.Write(value);
		}

		public override void WriteLine()
		{
			writer.WriteLine();
		}

		#endregion

		#region write functions

		// array

		public virtual void WriteBeginArrayLiteral()
		{
			// An array may open at the root, as an array element or as a property value, but not
			// directly inside an object, where a name must come first.
			switch (contextType)
			{
				case ContextType.Root:
				case ContextType.ArrayLiteral:
				case ContextType.ArrayLiteralMemberExists:
				case ContextType.PropertyValue:
					break;

				default:
					throw new InvalidOperationException(Resources.InvalidOperation_JsonWriter_InvalidState);
			}

			WritingMember();
			Write('[');

			IncrementIndent();

			// The outgoing context is saved so WriteEndArrayLiteral can restore it and mark it as
			// holding a member.
			PushContextType(ContextType.ArrayLiteral);
		}

		public virtual void WriteEndArrayLiteral()
		{
			switch (contextType)
			{
				case ContextType.ArrayLiteral:
				case ContextType.ArrayLiteralMemberExists:
					break;

				default:
					throw new InvalidOperationException(Resources.InvalidOperation_JsonWriter_InvalidState);
			}

			// The indent is lowered before the closing bracket so it lines up with the opening
			// line; an empty array stays as [] on one line.
			DecrementIndent();

			Write(']');

			// Restoring the parent also marks it as having a member, so a PropertyValue parent
			// becomes ObjectLiteralMemberExists and the next property gets a comma.
			PopContextType();
		}

		// object

		public virtual void WriteBeginObjectLiteral()
		{
			switch (contextType)
			{
				case ContextType.Root:
				case ContextType.ArrayLiteral:
				case ContextType.ArrayLiteralMemberExists:
				case ContextType.PropertyValue:
					break;

				default:
					throw new InvalidOperationException(Resources.InvalidOperation_JsonWriter_InvalidState);
			}

			WritingMember();
			Write('{');

			IncrementIndent();

			PushContextType(ContextType.ObjectLiteral);
		}

		public virtual void WriteEndObjectLiteral()
		{
			switch (contextType)
			{
				case ContextType.ObjectLiteral:
				case ContextType.ObjectLiteralMemberExists:
					break;

				default:
					throw new InvalidOperationException(Resources.InvalidOperation_JsonWriter_InvalidState);
			}

			DecrementIndent();

			Write('}');

			PopContextType();
		}

		public virtual void WritePropertyName(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			switch (contextType)
			{
				case ContextType.ObjectLiteral:
				case ContextType.ObjectLiteralMemberExists:
					break;

				default:
					throw new InvalidOperationException(Resources.InvalidOperation_JsonWriter_InvalidState);
			}

			WritingMember();

			// The name is quoted and escaped the same way as a string value.
			WriteLiteralImpl(value);

			if (settings.YamlCompatibility)
				Write(": ");
			else
				Write(':');

			// The value that follows sees PropertyValue, so WritingMember adds no comma, newline
			// or indent and the value stays on the name's line.
			contextType = ContextType.PropertyValue;
		}

		#region literal

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "OK, Use lower case.")]
		public virtual void WriteLiteral(bool value)
		{
			WritingMember();

			// bool.ToString gives True or False; lowercasing yields the JSON true and false.
			Write(value.ToString(FormatProvider).ToLowerInvariant());

			WroteMember();
		}

		public virtual void WriteLiteral(char value)
		{
			WritingMember();

			WriteLiteralImpl(value.ToString(FormatProvider));

			WroteMember();
		}
		public virtual void WriteLiteral(char[] value)
		{
			WritingMember();

			if (value == null)
				WriteNullLiteralImpl();
			else
				WriteLiteralImpl(new string(value));

			WroteMember();
		}
		public virtual void WriteLiteral(char[] value, int startIndex, int length)
		{
			WritingMember();

			if (value == null)
				WriteNullLiteralImpl();
			else
				WriteLiteralImpl(new string(value, startIndex, length));

			WroteMember();
		}

		public virtual void WriteLiteral(byte value)
		{
			WritingMember();

			// Widened to int so the base TextWriter formats it with FormatProvider and sends the
			// text back through Write(string) to the inner writer, unquoted.
			base.Write((int) value);

			WroteMember();
		}

		[CLSCompliant(false)]
		public virtual void WriteLiteral(sbyte value)
		{
			WritingMember();

			base.Write((int) value);

			WroteMember();
		}

		public virtual void WriteLiteral(short value)
		{
			WritingMember();

			base.Write((int) value);

			WroteMember();
		}

		[CLSCompliant(false)]
		public virtual void WriteLiteral(ushort value)
		{
			WritingMember();

			base.Write((int) value);

			WroteMember();
		}

		public virtual void WriteLiteral(int value)
		{
			WritingMember();

			base.Write(value);

			WroteMember();
		}

		[CLSCompliant(false)]
		public virtual void WriteLiteral(uint value)
		{
			WritingMember();

			base.Write(value);

			WroteMember();
		}

		public virtual void WriteLiteral(long value)
		{
			WritingMember();

			// With BigNumericToString the number is written as a quoted string, e.g. 12 becomes
			// "12"; otherwise it is a bare number.
			if (settings.BigNumericToString)
				WriteLiteralImpl(value.ToString(FormatProvider));
			else
				base.Write(value);

			WroteMember();
		}

		[CLSCompliant(false)]
		public virtual void WriteLiteral(ulong value)
		{
			WritingMember();

			if (settings.BigNumericToString)
				WriteLiteralImpl(value.ToString(FormatProvider));
			else
				base.Write(value);

			WroteMember();
		}

		public virtual void WriteLiteral(float value)
		{
			WritingMember();

			// Unlike double, a float is never quoted, whatever BigNumericToString says.
			base.Write(value);

			WroteMember();
		}

		public virtual void WriteLiteral(double value)
		{
			WritingMember();

			if (settings.BigNumericToString)
				WriteLiteralImpl(value.ToString(FormatProvider));
			else
				base.Write(value);

			WroteMember();
		}

		public virtual void WriteLiteral(decimal value)
		{
			WritingMember();

			if (settings.BigNumericToString)
				WriteLiteralImpl(value.ToString(FormatProvider));
			else
				base.Write(value);

			WroteMember();
		}

		public virtual void WriteLiteral(DateTime value)
		{
			WritingMember();

			// An Unspecified kind uses the format without time zone; Utc and Local values use the
			// format with it. The text is quoted.
			WriteLiteralImpl(value.ToString((value.Kind == DateTimeKind.Unspecified) ? settings.DateTimeFormatWithoutTimeZone : settings.DateTimeFormatWithTimeZone, FormatProvider));

			WroteMember();
		}

		public virtual void WriteLiteral(object value)
		{
			// Dispatches on the runtime type to the typed overloads, so boxed values get the same
			// output as unboxed ones.
			if (value == null)
			{
				WriteNullLiteral();
			}
			else if (value is bool)
			{
				WriteLiteral((bool) value);
			}
			else if (value is byte)
			{
				WriteLiteral((byte) value);
			}
			else if (value is sbyte)
			{
				WriteLiteral((sbyte) value);
			}
			else if (value is short)
			{
				WriteLiteral((short) value);
			}
			else if (value is ushort)
			{
				WriteLiteral((ushort) value);
			}
			else if (value is int)
			{
				WriteLiteral((int) value);
			}
			else if (value is uint)
			{
				WriteLiteral((uint) value);
			}
			else if (value is long)
			{
				WriteLiteral((long) value);
			}
			else if (value is ulong)
			{
				WriteLiteral((ulong) value);
			}
			else if (value is float)
			{
				WriteLiteral((float) value);
			}
			else if (value is double)
			{
				WriteLiteral((double) value);
			}
			else if (value is decimal)
			{
				WriteLiteral((decimal) value);
			}
			else if (value is Enum)
			{
				// A defined enum value is written as its quoted name, e.g. DayOfWeek.Monday as
				// "Monday"; an undefined value or a flag combination without its own name is
				// written as a bare number, e.g. (DayOfWeek)9 as 9.
				if (Enum.IsDefined(value.GetType(), value))
				{
					WriteLiteral(value.ToString());
				}
				else
				{
					WriteRawValue(((Enum) value).ToString("D"));
				}
			}
			else if (value is DateTime)
			{
				WriteLiteral((DateTime) value);
			}
			else
			{
				// Any other type falls back to its ToString text as a quoted string.
				WriteLiteral(value.ToString());
			}
		}

		public virtual void WriteLiteral(string value)
		{
			WritingMember();

			if (value == null)
				WriteNullLiteralImpl();
			else
				WriteLiteralImpl(value);

			WroteMember();
		}

		public virtual void WriteLiteral(string format, params object[] args)
		{
			WritingMember();

			// The formatted text is quoted and escaped like any other string.
			WriteLiteralImpl(string.Format(FormatProvider, format, args));

			WroteMember();
		}

		#endregion

		public virtual void WriteNullLiteral()
		{
			WritingMember();

			WriteNullLiteralImpl();

			WroteMember();
		}

		/// <summary>
		/// Writes the text with no quoting or escaping, yet still emits separators and updates the
		/// context like any value.
		/// </summary>
		public virtual void WriteRawValue(string value)
		{
			WritingMember();

			Write(value);

			WroteMember();
		}

		#endregion

		#region specific type literal write functions

		/// <summary>
		/// Converts to a JSON boolean: numbers and enums are true when nonzero and strings when
		/// non-empty, so "0" gives true; null gives null and any other type throws
		/// InvalidCastException.
		/// </summary>
		public virtual void WriteBooleanLiteral(object value)
		{
			if (value == null)
			{
				WriteNullLiteral();
				return;
			}

			if (value is bool)
			{
				WriteLiteral((bool) value);
			}
			else if (value is byte)
			{
				WriteLiteral(((byte) value) != 0);
			}
			else if (value is sbyte)
			{
				WriteLiteral(((sbyte) value) != 0);
			}
			else if (value is short)
			{
				WriteLiteral(((short) value) != 0);
			}
			else if (value is ushort)
			{
				WriteLiteral(((ushort) value) != 0);
			}
			else if (value is int)
			{
				WriteLiteral(((int) value) != 0);
			}
			else if (value is uint)
			{
				WriteLiteral(((uint) value) != 0);
			}
			else if (value is long)
			{
				WriteLiteral(((long) value) != 0);
			}
			else if (value is ulong)
			{
				WriteLiteral(((ulong) value) != 0);
			}
			else if (value is float)
			{
				WriteLiteral(((float) value) != 0);
			}
			else if (value is double)
			{
				WriteLiteral(((double) value) != 0);
			}
			else if (value is decimal)
			{
				WriteLiteral(((decimal) value) != 0);
			}
			else if (value is Enum)
			{
				// Signed enums widen to Int64 and unsigned ones to UInt64, so every value fits.
				switch (Convert.GetTypeCode(value))
				{
					case TypeCode.SByte:
					case TypeCode.Int16:
					case TypeCode.Int32:
					case TypeCode.Int64:
						WriteLiteral(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0);
						break;

					case TypeCode.Byte:
					case TypeCode.UInt16:
					case TypeCode.UInt32:
					case TypeCode.UInt64:
						WriteLiteral(Convert.ToUInt64(value, CultureInfo.InvariantCulture) != 0);
						break;

					default:
						throw new InvalidCastException(Resources.InvalidCast_JsonWriter_IsNotBoolean);
				}
			}
			else if (value is string)
			{
				WriteLiteral(((string) value).Length > 0);
			}
			else
			{
				throw new InvalidCastException(Resources.InvalidCast_JsonWriter_IsNotBoolean);
			}
		}

		public virtual void WriteNumberLiteral(object value)
		{
			WriteNumberLiteral(value, 0);
		}
		/// <summary>
		/// Converts to a JSON number: bool becomes 1 or 0, an enum its underlying value and a
		/// DateTime seconds since the epoch with the given decimal digits; other non-null types
		/// throw InvalidCastException.
		/// </summary>
		public virtual void WriteNumberLiteral(object value, int posixTimeDecimalDigits)
		{
			if (value == null)
			{
				WriteNullLiteral();
				return;
			}

			if (value is bool)
			{
				WriteLiteral(((bool) value) ? 1 : 0);
			}
			else if (value is byte)
			{
				WriteLiteral((byte) value);
			}
			else if (value is sbyte)
			{
				WriteLiteral((sbyte) value);
			}
			else if (value is short)
			{
				WriteLiteral((short) value);
			}
			else if (value is ushort)
			{
				WriteLiteral((ushort) value);
			}
			else if (value is int)
			{
				WriteLiteral((int) value);
			}
			else if (value is uint)
			{
				WriteLiteral((uint) value);
			}
			else if (value is long)
			{
				WriteLiteral((long) value);
			}
			else if (value is ulong)
			{
				WriteLiteral((ulong) value);
			}
			else if (value is float)
			{
				WriteLiteral((float) value);
			}
			else if (value is double)
			{
				WriteLiteral((double) value);
			}
			else if (value is decimal)
			{
				WriteLiteral((decimal) value);
			}
			else if (value is Enum)
			{
				WriteRawValue(((Enum) value).ToString("D"));
			}
			else if (value is DateTime)
			{
				WritePosixTimeLiteral((DateTime) value, posixTimeDecimalDigits);
			}
			else
			{
				throw new InvalidCastException(Resources.InvalidCast_JsonWriter_IsNotNumber);
			}
		}

		public virtual void WriteStringLiteral(object value)
		{
			WriteStringLiteral(value, null);
		}
		/// <summary>
		/// A format is applied only when the value is IFormattable, e.g. 3.5 with "F2" under an
		/// invariant provider gives "3.50"; otherwise ToString is used, with bool lowercased to
		/// true or false.
		/// </summary>
		public virtual void WriteStringLiteral(object value, string format)
		{
			if (value == null)
			{
				WriteNullLiteral();
				return;
			}

			if (format != null)
			{
				IFormattable formattable = value as IFormattable;

				if (formattable != null)
				{
					WriteLiteral(formattable.ToString(format, FormatProvider));
					return;
				}
			}

			if (value is bool)
			{
				WriteLiteral(((bool) value).ToString(FormatProvider).ToLowerInvariant());
			}
			else
			{
				WriteLiteral(value.ToString());
			}
		}

		public virtual void WritePosixTimeLiteral(DateTime? value, int posixTimeDecimalDigits)
		{
			if (value == null)
			{
				WriteNullLiteral();
				return;
			}

			// Ticks count 100-nanosecond steps, 10^7 per second, after converting to UTC and
			// subtracting JsonUtility.EpochTicks.
			long ticks = value.Value.ToUniversalTime().Ticks - JsonUtility.EpochTicks;

			if (posixTimeDecimalDigits == 0)
			{
				// Whole seconds; integer division truncates toward zero, so times before the epoch
				// are rounded toward it.
				WriteLiteral(ticks / TimeSpan.TicksPerSecond);
			}
			else if (posixTimeDecimalDigits < 0)
			{
				// A negative digit count coarsens the unit. For -3, the ticks are divided by 10^10
				// and the result is thousands of seconds.
				WriteLiteral(ticks / (long) Math.Pow(10, 7 - posixTimeDecimalDigits));
			}
			else
			{
				// With 3 digits, ticks are divided by 10^4 to whole milliseconds, e.g. 15,000,000
				// becomes 1,500, and then by 1,000.0 to give the double 1.5.
				ticks /= (long) Math.Pow(10, 7 - posixTimeDecimalDigits);

				WriteLiteral(ticks / Math.Pow(10, posixTimeDecimalDigits));
			}
		}

		#endregion

		#region private

		static string EscapeSpecialChar(Match match)
		{
			char ch = match.Value[0];

			switch (ch)
			{
				case '\"':
					return "\\\"";
				case '\\':
					return "\\\\";
				case '\b':
					return "\\b";
				case '\f':
					return "\\f";
				case '\n':
					return "\\n";
				case '\r':
					return "\\r";
				case '\t':
					return "\\t";

				default:
					return @"\u" + ((int) ch).ToString("X4", CultureInfo.InvariantCulture);
			}
		}

		void WriteLiteralImpl(string value)
		{
			Write('\"');

			// The match test lets strings without special characters be written without building a
			// replaced copy.
			if (SpecialCharsRegex.IsMatch(value))
				Write(SpecialCharsRegex.Replace(value, EscapeSpecialChar));
			else
				Write(value);

			Write('\"');
		}

		void WriteNullLiteralImpl()
		{
			Write("null");
		}
		void WriteIndent()
		{
			for (int i = 0; i < indentLevel; i++)
			{
				Write(indentValue);
			}
		}

		void PushContextType(ContextType newContextType)
		{
			stack.Push(contextType);

			contextType = newContextType;
		}
		void PopContextType()
		{
			// Pop would throw on an empty stack, but both callers pop only after their context
			// check confirms a container is open.
			contextType = stack.Pop();

			WroteMember();
		}

		/// <summary>
		/// Prepares for the next value: the first member of a container, or a further value at the
		/// root, starts a new line when indenting; later members get a comma, followed by a newline
		/// when indenting or a space in YAML mode; a property value gets nothing, not even an
		/// indent.
		/// </summary>
		void WritingMember()
		{
			switch (contextType)
			{
				case ContextType.RootMemberExists:
				case ContextType.ArrayLiteral:
				case ContextType.ObjectLiteral:
					if (indentValue != null)
						WriteLine();
					break;

				case ContextType.ArrayLiteralMemberExists:
				case ContextType.ObjectLiteralMemberExists:
					if (indentValue != null)
					{
						WriteLine(',');
					}
					 else
					{
						if (settings.YamlCompatibility)
							Write(", ");
						else
							Write(',');
					}
					break;

				case ContextType.PropertyValue:
					return;
			}

			// Root and the first-member cases reach this point; at root the level is 0, so nothing
			// is written.
			if (indentValue != null)
				WriteIndent();
		}

		void WroteMember()
		{
			// ObjectLiteral has no case because object values always arrive through PropertyValue;
			// the MemberExists states stay as they are.
			switch (contextType)
			{
				case ContextType.Root:
					contextType = ContextType.RootMemberExists;
					break;

				case ContextType.ArrayLiteral:
					contextType = ContextType.ArrayLiteralMemberExists;
					break;

				case ContextType.PropertyValue:
					contextType = ContextType.ObjectLiteralMemberExists;
					break;
			}
		}

		void IncrementIndent()
		{
			indentLevel++;
		}
		void DecrementIndent()
		{
			// With a two-space indent, [1,2] is written as "[", "\n  1,", "\n  2", "\n" and "]";
			// the level drops to 0 here, so the bracket gets no indent.
			indentLevel--;

			if (indentValue == null)
				return;

			switch (contextType)
			{
				case ContextType.RootMemberExists:
				case ContextType.ArrayLiteralMemberExists:
				case ContextType.ObjectLiteralMemberExists:
					WriteLine();
					WriteIndent();
					break;
			}
		}

		#endregion
	}
}
