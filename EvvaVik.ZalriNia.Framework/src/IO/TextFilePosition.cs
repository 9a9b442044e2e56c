/*
 * Holds an immutable line and column pair with value equality, so two separately built positions
 * with the same numbers compare equal.
 */
namespace EvvaVik.ZalriNia.Framework.IO {
	using System;
	using System.Diagnostics;

	[Serializable]
	[DebuggerDisplay( @"\{{lineNumber}:{columnNumber}\}" )]
	public class TextFilePosition {
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private readonly long lineNumber;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private readonly int columnNumber;

		public TextFilePosition( long lineNumber, int columnNumber ) {
			this.lineNumber = lineNumber;
			this.columnNumber = columnNumber;
		}

		public long LineNumber {
			get { return this.lineNumber; }
		}

		public int ColumnNumber {
			get { return this.columnNumber; }
		}

		/// <summary>
		/// Two null references are equal, and a null compared with a non-null is not; otherwise the
		/// comparison goes through Equals.
		/// </summary>
		public static bool operator ==( TextFilePosition o1, TextFilePosition o2 ) {
			return ReferenceEquals( o1, null ) ? ReferenceEquals( o2, null ) : o1.Equals( o2 );
		}

		public static bool operator !=( TextFilePosition o1, TextFilePosition o2 ) {
			return !( o1 == o2 );
		}

		public override int GetHashCode() {
			return (int)( this.lineNumber >> 32 ) ^ (int)( this.lineNumber & 0xFFFFFFFF ) ^ this.columnNumber;
		}

		public override bool Equals( object obj ) {
			var value = obj as TextFilePosition;

			return ( value != null ) && ( ( this.lineNumber == value.lineNumber ) && ( this.columnNumber == value.columnNumber ) );
		}

		public override string ToString() {
			return this.lineNumber + "," + this.columnNumber;
		}
	}
}
