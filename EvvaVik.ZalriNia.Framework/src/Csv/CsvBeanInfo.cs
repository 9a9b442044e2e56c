/*
 * For one CSV bean type, works out the column layout from the fields and properties marked with
 * CsvColumnAttribute, then fills bean instances from a row of string values. The constructor sorts
 * special members, such as line number, column count and empty-line flag, apart from positional
 * members. It orders the positional members by index and builds a fixed layout in which unused
 * indices are null. Every Create and Fill overload ends in one core FillImpl. That method walks
 * the layout and pulls each value through a ColumnValueResolver, which reads either from an
 * enumerator or from an indexed list at an offset. GetFilteredColumnInfos builds filtered layouts
 * for reading driven by a header row.
 */
namespace EvvaVik.ZalriNia.Framework.Csv {

   using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using EvvaVik.ZalriNia.Framework.ComponentModel;
	using EvvaVik.ZalriNia.Framework.Properties;
	using EvvaVik.ZalriNia.Framework.Reflection;


	[DebuggerDisplay("\\{Type = {type.FullName}\\}")]
	public class CsvBeanInfo {

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly Type type;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly IList<CsvColumnInfo> columnInfos;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly IList<CsvColumnInfo> specifiedColumnInfos;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly IList<CsvColumnInfo> fixedColumnInfos;
	
		/// <summary>
		/// For each fixed position this holds the index itself, or -1 where no member uses that
		/// position.
		/// </summary>
		readonly int[] fixedColumnIndices;

		// For Optimize
		readonly bool hasOptionalColumns;

		internal CsvBeanInfo(Type type) {
			if (type == null)
				throw new ArgumentNullException("type");

			// この型を CSV Bean として扱うことができるかチェックする
			CsvBeanAttribute csvBeanTypeAttribute = (CsvBeanAttribute)Attribute.GetCustomAttribute(type, typeof(CsvBeanAttribute));

			if (csvBeanTypeAttribute == null) {
				throw new TypeDeclarationException(EvvaVik.ZalriNia.Framework.Properties.Resources.TypeDeclaration_CsvBeanInfo_CsvBeanAttributeNotFound, type);
			}

			// フィールドとプロパティから列インデクスの属性を持ったものを列挙する
			this.type = type;
			var infos = new List<CsvColumnInfo>();
			List<CsvColumnInfo> specifiedInfos = null;
			// Starts at -1 and ends as the highest positional index seen. It sizes the fixed
			// arrays.
			int fixedColumnCount = -1;
			IEnumerable<MemberInfo> memberInfos = MemberFinder.FindAllByAttribute(type, typeof(CsvColumnAttribute), MemberTypes.Field | MemberTypes.Property);

			foreach (var memberInfo in memberInfos) {
				CsvColumnInfo info = new CsvColumnInfo(memberInfo);

				switch (info.MemberType) {
					case CsvMemberType.Value:
					case CsvMemberType.MultiColumnValues:
						break;

					default:
						// Special members take no column position, so they skip the ordering step.
						if (specifiedInfos == null) {
							specifiedInfos = new List<CsvColumnInfo>();
						}
						specifiedInfos.Add(info);
						continue;
				}

				int index = info.Index;

				if (fixedColumnCount < index) {
					fixedColumnCount = index;
				}

				// インデックス順に並べ替える
				int i;
				bool duplicated = false;
				// This is an insertion sort from the end. With indices [0,2,5] and a new index 3,
				// the scan stops at 2, so 3 is inserted between 2 and 5. If the new index is 2
				// instead, a warning is logged and the member is dropped, so the member enumerated
				// first keeps that index.
				for (i = infos.Count - 1; 0 <= i; i--) {
					if (infos[i].Index <= index) {
						if (infos[i].Index != index) {
							break;
						}
						Logging.Csv.Warning(Diagnostics.LoggingTargets.Trace, Logging.CsvCsvBeanInfoDuplicateIndex, Resources.Log_Csv_CsvBeanInfo_DuplicateIndex, index, type.FullName);
						duplicated = true;
						break;
					}
				}
				if (duplicated) {
					continue;
				}
				infos.Insert(i + 1, info);

				if (info.MemberType == CsvMemberType.MultiColumnValues) {
					this.hasOptionalColumns = true;
				}
			}

			// Holds the special members, or the shared empty list if there are none.
			this.specifiedColumnInfos = specifiedInfos != null ? specifiedInfos.AsReadOnly() : EmptyColumnsInfos;

			if (infos.Count == 0) {
				// With no positional members, ColumnInfos holds only the special members.
				columnInfos = specifiedColumnInfos;
				this.fixedColumnInfos = EmptyColumnsInfos;
				this.fixedColumnIndices = EmptyIndices;
			} else {
				// Example: indices 0 and 2 give arrays of length 3. fixedColumnInfos becomes [a,
				// null, b] and fixedColumnIndices becomes [0, -1, 2].
				CsvColumnInfo[] fixedInfos = new CsvColumnInfo[fixedColumnCount + 1];
				this.fixedColumnIndices = new int[fixedColumnCount + 1];
				for (int i = 0; i < fixedColumnIndices.Length; i++) {
					fixedColumnIndices[i] = -1;
				}

				foreach (var info in infos) {
					fixedInfos[info.Index] = info;
					fixedColumnIndices[info.Index] = info.Index;
				}

				// Creates a read-only fixed list.
				this.fixedColumnInfos = Array.AsReadOnly(fixedInfos);

				if (specifiedInfos != null) {
					// ColumnInfos lists the special members first and then the positional ones in
					// index order, without gaps.
					infos.InsertRange(0, specifiedInfos);
				}
				this.columnInfos = infos.AsReadOnly();
			}
		}

		// Public Members

		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods",
			Justification = "OK, 'Type' is simple.")]
		public virtual Type Type {
			get { return type; }
		}

		public virtual IList<CsvColumnInfo> ColumnInfos {
			get { return this.columnInfos; }
		}

		internal virtual IList<CsvColumnInfo> SpecifiedColumnInfos {
			get { return this.specifiedColumnInfos; }
		}

		internal virtual IList<CsvColumnInfo> FixedColumnInfos {
			get { return this.fixedColumnInfos; }
		}

		public virtual object Create(IEnumerable<string> columnValues) {
			return Create(null, columnValues);
		}

		public virtual object Create(int? lineNumber, IEnumerable<string> columnValues) {
			// The bean type needs a constructor with no parameters, which may be non-public. The
			// new instance is then filled.
			object bean = InstanceCreator.Invoke<object>(type, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes, null);
			this.FillImpl(bean, lineNumber, columnValues);
			return bean;
		}

		public virtual void Fill(object bean, IEnumerable<string> columnValues) {
			this.FillImpl(bean, null, columnValues);
		}

		public virtual void Fill(object bean, int? lineNumber, IEnumerable<string> columnValues) {
			this.FillImpl(bean, lineNumber, columnValues);
		}

		// Internal Members

		internal object Create(int lineNumber, IList<string> columnValues, bool isEmptyLine, int index, IEnumerable<CsvColumnInfo> baseColumnInfos, 
			bool trimStart, bool trimEnd, CsvColumnErrorCallback errorCallback, out int columnCount) {
			object bean = InstanceCreator.Invoke<object>(type, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes, null);
			this.FillImpl(bean, lineNumber, columnValues, isEmptyLine, index, baseColumnInfos, trimStart, trimEnd, errorCallback, out columnCount);
			return bean;
		}

		internal bool TryGetTargetColumnInfo(string labelValue, IDictionary<string, IList<string>> multiColumnLabelsDictionary,
			CsvColumnLabelEvaluator columnLabelEvaluator, out CsvColumnInfo targetCsvColumnInfo) {

			// Members are tried in ColumnInfos order, and the first one that accepts the label
			// wins.
			foreach (var columnInfo in ColumnInfos) {
				if (columnInfo.IsTargetColumn(type, labelValue, multiColumnLabelsDictionary, columnLabelEvaluator, out targetCsvColumnInfo)) {
					return true;
				}
			}
			targetCsvColumnInfo = null;
			return false;
		}

		internal IList<CsvColumnInfo> GetFilteredColumnInfos(CsvBeanInfo beanInfo,
			IDictionary<string, IList<string>> multiColumnLabelsDictionary, CsvColumnFilterDelegate columnFilter) {

			// With no filter and no multi-column members, the cached fixed layout is returned as
			// is, and it holds no special members.
			if (columnFilter == null && !hasOptionalColumns) {
				return fixedColumnInfos;
			}

			var list = new List<CsvColumnInfo>(fixedColumnInfos.Count);
			list.AddRange(specifiedColumnInfos);

			for (int i = 0; i < fixedColumnInfos.Count; i++) {
				CsvColumnInfo columnInfo = fixedColumnInfos[i];

				if (columnInfo == null) {
					// A gap stays as null so later columns keep their positions, unless the filter
					// rejects that position. The filter then gets a null label and attribute.
					if (columnFilter == null || columnFilter(beanInfo.Type, i, null, null)) {
						list.Add(null);
					}
					continue;
				}

				if (columnInfo.MemberType == CsvMemberType.MultiColumnValues) {
					// A multi-column member adds its own entries to the list, one for each
					// matching label.
					columnInfo.CollectMultiColumnInfos(beanInfo.Type, multiColumnLabelsDictionary, columnFilter, list);
				} else {
					if (columnFilter == null || columnFilter(beanInfo.Type, i, columnInfo.Label, columnInfo.MemberAttribute)) {
						list.Add(columnInfo);
					}
				}
			}
			return list;
		}

		internal int[] GetFixedColumnIndices() {
			// Callers get a copy, so they cannot change the cached array.
			return (int[])(fixedColumnIndices.Clone());
		}

		// Private Members

		#region Fill

		private void FillImpl(object bean, int? lineNumber, IList<string> columnValues, bool isEmptyLine, int index,
			IEnumerable<CsvColumnInfo> baseColumnInfos, bool trimStart, bool trimEnd, CsvColumnErrorCallback errorCallback, out int columnCount) {

			// Only values from the given index onward belong to this bean. Example: with 10 values
			// and index 4, columnLength is 6. If the layout uses 8 columns, columnCount is
			// reported as 6.
			int endIndex = columnValues.Count;
			int columnLength = endIndex - index;
			int rawColumnCount = this.FillImpl(bean, lineNumber, columnLength, isEmptyLine, baseColumnInfos, trimStart, trimEnd,
				delegate(int columnIndex, out object value) {
					int resolvedIndex = index + columnIndex;
					if (resolvedIndex < endIndex) {
						value = columnValues[resolvedIndex];
						return true;
					}
					value = null;
					return false;
				}, errorCallback);
			columnCount = Math.Min(rawColumnCount, columnLength);
		}


		private void FillImpl(object bean, int? lineNumber, IEnumerable<string> columnValues) {

			ICollection<string> col = columnValues as ICollection<string>;
			// The count is known only when the sequence is a collection. Otherwise ColumnCount
			// members are left unset.
			int? columnCount = col == null ? (int?)null : (int?)col.Count;

			ColumnValueResolver resolver = null;

			using (var columnValuesEnumerator = columnValues.GetEnumerator()) {
				this.FillImpl(bean, lineNumber, columnCount, null, null, false, false,
					resolver ?? (resolver = delegate(int columnIndex, out object value) {
						// This ignores columnIndex and just advances the enumerator. That works
						// because the core loop asks for each position once and in order.
						if (columnValuesEnumerator.MoveNext()) {
							value = columnValuesEnumerator.Current;
							return true;
						}
						value = null;
						return false;
					}), null
				);
			}
		}


		private int FillImpl(object bean, int? lineNumber, int? columnCount, bool? isEmptyLine,
			IEnumerable<CsvColumnInfo> baseColumnInfos, bool trimStart, bool trimEnd, ColumnValueResolver columnValueResolver, CsvColumnErrorCallback errorCallback) {

			// Positional values are set through this context, which carries the trim flags.
			// Special members are set on the bean directly.
			var context = new CsvBeanReaderLineContext(bean, trimStart, trimEnd);
			int index = -1;
			
			// index counts column positions only; null gaps and unknown member kinds advance it
			// while special members do not, so the return value is the number of columns used.
			// Without given infos the special members come first, then the fixed layout.
			foreach (var columnInfo in baseColumnInfos ?? specifiedColumnInfos.Concat(fixedColumnInfos)) {
				if (columnInfo == null) {
					index++;
					object skipped;
					columnValueResolver(index, out skipped);
					continue;
				}

				object value = null;
				try {

					switch (columnInfo.MemberType) {
						case CsvMemberType.LineNumber:
							if (lineNumber != null) {
								columnInfo.SetValue(bean, (value = lineNumber.Value));
							}
							// The continue statements in this switch go on to the next column
							// info, not just out of the switch.
							continue;

						case CsvMemberType.ColumnCount:
							if (columnCount != null) {
								columnInfo.SetValue(bean, (value = columnCount.Value));
							}
							continue;

						case CsvMemberType.IsEmptyLine:
							if (isEmptyLine != null) {
								columnInfo.SetValue(bean, (value = isEmptyLine.Value));
							}
							continue;

						case CsvMemberType.Value:
						case CsvMemberType.MultiColumnValues:
							index++;
							// When the resolver runs out of values, the member keeps its current
							// value.
							if (columnValueResolver(index, out value)) {
								columnInfo.SetValue(context, value);
							}
							continue;

						default:
							index++;
							continue;
					}
				} catch (ArgumentException ex) {
					string message = string.Format(CultureInfo.CurrentCulture, Resources.CsvFormat_InvalidCsvDataFormat, value, columnInfo.MemberInfo.Name);
					var formatException = new CsvFormatException(message, lineNumber.GetValueOrDefault(), 0, value != null ? value.ToString() : null, ex);
					if (errorCallback == null) {
						throw formatException;
					}
					errorCallback(bean, columnInfo, index, value, formatException);
				}
			}
			return index + 1;
		}

		/// <summary>
		/// Supplies the value for a column position, or returns false when there is none.
		/// </summary>
		private delegate bool ColumnValueResolver(int columnIndex, out object value);

		/// <summary>
		/// These are shared empty results for types that have no members of a kind.
		/// </summary>
		static readonly IList<CsvColumnInfo> EmptyColumnsInfos = Array.AsReadOnly(new CsvColumnInfo[0]);

		static readonly int[] EmptyIndices = new int[0];

		#endregion

	}

}
