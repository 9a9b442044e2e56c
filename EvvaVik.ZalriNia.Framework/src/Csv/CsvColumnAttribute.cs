/*
 * Marks a field or property as a CSV column and carries its conversion options. The constructor
 * that takes only a member type is for special members and leaves the index at 0. The constructors
 * that take an index are for positional values and accept only Value or MultiColumnValues. The
 * label passes once through an overridable localization step when it is first read. The remaining
 * options are plain settable properties for named arguments.
 */
namespace EvvaVik.ZalriNia.Framework.Csv {

	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using EvvaVik.ZalriNia.Framework.Properties;


	[SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = "OK, Inheritable.")]
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class CsvColumnAttribute : Attribute {

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly CsvMemberType memberType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly int index;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string label;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Type type;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Type elementType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string format;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool isRawValue;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string splitRegex;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		StringSplitOptions splitOptions;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string joinSeparator;

		bool labelLocalized;

		/// <summary>
		/// Example: CsvMemberType.LineNumber is accepted. Value, MultiColumnValues and any
		/// undefined number throw ArgumentException, because those kinds need an index.
		/// </summary>
		public CsvColumnAttribute(CsvMemberType memberType) {
			if (
				!Enum.IsDefined(typeof(CsvMemberType), memberType)
				|| memberType == CsvMemberType.Value
				|| memberType == CsvMemberType.MultiColumnValues) {
				throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "memberType", memberType, typeof(CsvMemberType).FullName), "memberType");
			}
			this.memberType = memberType;
		}

		public CsvColumnAttribute(int index)
			: this(index, (string)null) {
		}

		public CsvColumnAttribute(int index, string label)
			: this(index, label, CsvMemberType.Value) {
		}

		public CsvColumnAttribute(int index, CsvMemberType memberType)
			: this(index, (string)null, memberType) {
		}

		public CsvColumnAttribute(int index, string label, CsvMemberType memberType) {
			// Example: index -1 throws ArgumentOutOfRangeException.
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, Resources.ArgumentOutOfRange_NeedNonNegNum);
			// The indexed form accepts only the two positional kinds, which is the opposite check
			// from the member-type-only constructor.
			if (
				!Enum.IsDefined(typeof(CsvMemberType), memberType)
				|| !(memberType == CsvMemberType.Value || memberType == CsvMemberType.MultiColumnValues)) {
				throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "memberType", memberType, typeof(CsvMemberType).FullName), "memberType");
			}
			this.index = index;
			this.label = label;
			this.memberType = memberType;
		}

		public CsvMemberType MemberType {
			get { return memberType; }
		}

		public int Index {
			get { return index; }
		}

		public string Label {
			get {
				// The first read replaces the stored label with the localized text, unless that
				// text is null. Later reads return the stored result without calling the hook
				// again.
				if (!labelLocalized) {
					labelLocalized = true;
					string localized = GetLocalizedLabelString(label);
					if (localized != null)
						label = localized;
				}
 				return label; 
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods",
			Justification = "OK, 'Type' is simple.")]
		public Type Type {
			get { return type; }
			set { type = value; }
		}

		public Type ElementType {
			get { return elementType; }
			set { elementType = value; }
		}

		public string Format {
			get { return format; }
			set { format = value; }
		}

		public bool IsRawValue {
			get { return isRawValue; }
			set { isRawValue = value; }
		}

		public string SplitRegex {
			get { return splitRegex; }
			set { splitRegex = value; }
		}

		public StringSplitOptions SplitOptions {
			get { return splitOptions; }
			set { splitOptions = value; }
		}

		public string JoinSeparator {
			get { return joinSeparator; }
			set { joinSeparator = value; }
		}

		/// <summary>
		/// Subclasses can override this to turn the given label into display text. By default the
		/// label comes back unchanged.
		/// </summary>
		protected virtual string GetLocalizedLabelString(string labelValue) {
			return labelValue;
		}
	}
}
