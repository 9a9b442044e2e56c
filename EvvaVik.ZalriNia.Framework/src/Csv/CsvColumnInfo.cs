using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using MemberValueAccessor = EvvaVik.ZalriNia.Framework.Reflection.MemberValueAccessor;
using ReflectionUtility = EvvaVik.ZalriNia.Framework.Reflection.ReflectionUtility;
using Resources = EvvaVik.ZalriNia.Framework.Properties.Resources;
using TypeExtendedDescriptor = EvvaVik.ZalriNia.Framework.ComponentModel.TypeExtendedDescriptor;
using TextUtility = EvvaVik.ZalriNia.Framework.Text.TextUtility;
using TrimDelegate = EvvaVik.ZalriNia.Framework.Text.TrimDelegate;

namespace EvvaVik.ZalriNia.Framework.Csv {
	/// <summary>
	/// Class to detect column information of CSV on the bean class field or property.
	/// </summary>
	/// <version> 1.3.0.0 2010/09/30 </version>
	[DebuggerDisplay(@"\{Type = {MemberType} Index = {Index} Label = {Label}\}")]
	public class CsvColumnInfo : EvvaVik.ZalriNia.Framework.ComponentModel.AttributeMemberInfo<CsvColumnAttribute> {
		#region Private Constant Fields

		/// <summary>
		/// Nullable&lt;T&gt; is a struct, so HasValue is looked up on instance members, and
		/// non-public members are included.
		/// </summary>
		private const BindingFlags NullablePropertyBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private const string DefaultJoinSeparator = "\n";

		#endregion

		#region Private Class Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Type memberInstanceType;
		private readonly TypeConverter memberInstanceTypeConverter;
		private readonly Type elementInstanceType;
		private readonly TypeConverter elementInstanceTypeConverter;
		private readonly Regex splitRegex;
		private readonly Regex normalizeForSplitRegex;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Type underlyingType;
		private readonly PropertyInfo hasValuePropertyInfo;

		private string targetOptionColumnLabel;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="memberInfo">Information obtained by reflecting member.</param>
		protected internal CsvColumnInfo(MemberInfo memberInfo) : base(memberInfo) {
			// Detect instanceType
			memberInstanceType = MemberAttribute.Type ?? MemberValueAccessor.Type;
			// The converter is resolved with the member as well as the type, so both are passed
			// in.
			memberInstanceTypeConverter = TypeExtendedDescriptor.GetConverter(memberInfo, memberInstanceType);

			// Instance type of element data
			if (MemberAttribute.MemberType == CsvMemberType.MultiColumnValues) {
				// An explicit ElementType wins. Otherwise the member must be a dictionary whose
				// key type accepts a String, or ArgumentException is thrown.
				elementInstanceType = MemberAttribute.ElementType;
				if (elementInstanceType == null) {
					Type keyType;
					Type valueType;
					if (!ReflectionUtility.DetectDictionaryMemberType(memberInstanceType, out keyType, out valueType) || !keyType.IsAssignableFrom(typeof(String)))
						throw new ArgumentException(Resources.Argument_CsvColumnInfo_MultiColumnValuesIsNotDictionary, "memberInfo");
					elementInstanceType = valueType;
				}
				elementInstanceTypeConverter = TypeExtendedDescriptor.GetConverter(elementInstanceType);
			}
			else if (memberInstanceType.IsArray) {
				elementInstanceType = MemberAttribute.ElementType ?? memberInstanceType.GetElementType();
				// An element converter is only needed when the member cannot hold a String[]
				// itself and its own converter cannot take a whole String[]. ConvertToArray then
				// converts the elements one by one.
				if (!memberInstanceType.IsAssignableFrom(typeof(String[]))) {
					if (memberInstanceTypeConverter == null || !memberInstanceTypeConverter.CanConvertFrom(typeof(String[])))
						elementInstanceTypeConverter = TypeExtendedDescriptor.GetConverter(elementInstanceType);
				}
				var sRegex = MemberAttribute.SplitRegex;
				if (String.IsNullOrEmpty(sRegex))
					sRegex = @"(?:\r[\n]?|\n)";
				splitRegex = new Regex(sRegex, RegexOptions.ExplicitCapture);
				// The same pattern anchored at the end strips a trailing separator, so "a\nb\n"
				// splits into two elements with no empty third one.
				normalizeForSplitRegex = new Regex(sRegex + '$', RegexOptions.ExplicitCapture);
			}
			// This is null for non-nullable members, and then hasValuePropertyInfo stays null as
			// well.
			underlyingType = Nullable.GetUnderlyingType(memberInstanceType);
			if (underlyingType != null) {
				hasValuePropertyInfo = memberInstanceType.GetProperty("HasValue", NullablePropertyBindingFlags);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Get type of member.
		/// </summary>
		/// <value>CSV member type.</value>
		public virtual CsvMemberType MemberType {
			get { return MemberAttribute.MemberType; }
		}

		/// <summary>
		/// Get index of data in the column of CSV.
		/// </summary>
		/// <value>Index of data in the column of CSV.</value>
		public virtual Int32 Index {
			get { return MemberAttribute.Index; }
		}

		/// <summary>
		/// Instance type of this member.
		/// </summary>
		/// <value>Instance type.</value>
		public virtual Type InstanceType {
			get { return memberInstanceType; }
		}

		/// <summary>
		/// Get the underlying type of Nullable.
		/// </summary>
		/// <value>Underlying type of Nullable.</value>
		public virtual Type UnderlyingType {
			get { return underlyingType; }
		}

		/// <summary>
		/// Column heading.
		/// </summary>
		/// <value>Label</value>
		public virtual string Label {
			get { return MemberAttribute.Label ?? MemberInfo.Name; }
		}

		/// <summary>
		/// Whether belong to optional columns.
		/// </summary>
		/// <value>If the true optional columns.</value>
		[Obsolete("Use MemberType", false)]
		public virtual Boolean IsOptionalColumns {
			get { return MemberType == CsvMemberType.MultiColumnValues; }
		}

		/// <summary>
		/// Read target optional column label.
		/// </summary>
		internal string TargetColumnLabel {
			// Clones bound to one optional column report that column; all other columns fall back
			// to Label.
			get { return targetOptionColumnLabel ?? Label; }
		}

		/// <summary>
		/// Read target optional column label.
		/// </summary>
		internal string ReadTargetOptionColumnLabel {
			get {
				if (MemberType != CsvMemberType.MultiColumnValues)
					return null;
				return targetOptionColumnLabel;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Set the value in the member.
		/// </summary>
		/// <param name="bean">Bean to set the value.</param>
		/// <param name="value">Value.</param>
		/// <exception cref="ArgumentNullException"><paramref name="bean"/> is <c>null</c>.</exception>
		public virtual void SetValue(object bean, object value) {
			SetValue(bean, value, false, false);
		}

		/// <summary>
		/// Set the value in the member.
		/// </summary>
		/// <param name="bean">Bean to set the value.</param>
		/// <param name="value">Value.</param>
		/// <param name="trimStart">Whether to trim front space.</param>
		/// <param name="trimEnd">Whether to trim back space.</param>
		/// <exception cref="ArgumentNullException"><paramref name="bean"/> is <c>null</c>.</exception>
		public virtual void SetValue(object bean, object value, bool trimStart, bool trimEnd) {
			SetValue(new CsvBeanReaderLineContext(bean, trimStart, trimEnd), value);
		}

		/// <summary>
		/// Whether or not value.
		/// </summary>
		/// <param name="value">Value to test.</param>
		/// <returns>If the true having values.</returns>
		/// <remarks>
		/// Even if returns is <c>null</c> <see cref="Nullable|Nullable&lt;TEntity&gt;"/>,
		/// if it is <seealso cref="DbValue"/>, then return <c>false</c>.
		/// </remarks>
		public virtual bool HasValue(object value) {
			// Only Nullable<T> members ask the value itself. Otherwise only a DbValue counts as
			// having no value.
			if (hasValuePropertyInfo != null)
				return value != null;
			if (value is DbValue)
				return false;
			return true;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Obtain whether the label that is designated and the label of bean are matching.
		/// </summary>
		/// <param name="beanType">Bean type.</param>
		/// <param name="labelValue">Item to be evaluated.</param>
		/// <param name="multiColumnLabelsDictionary">multi-column label dictionary.</param>
		/// <param name="columnLabelEvaluator">Evaluator.</param>
		/// <param name="targetCsvColumnInfo">CSV+ column information target.</param>
		/// <returns>If the true target column label.</returns>
		internal bool IsTargetColumn(Type beanType, string labelValue, IDictionary<string, IList<string>> multiColumnLabelsDictionary,
			CsvColumnLabelEvaluator columnLabelEvaluator, out CsvColumnInfo targetCsvColumnInfo) {
			var attr = MemberAttribute;
			switch (MemberType) {
			case CsvMemberType.Value:
				// Check field information on CsvColumnAttribute.
				if (columnLabelEvaluator(labelValue, beanType, Label, attr)) {
					targetCsvColumnInfo = this;
					return true;
				}
				break;
			case CsvMemberType.MultiColumnValues:
				IList<string> o;
				// Multi-column members match only when the dictionary lists labels under this
				// member's Label.
				if (multiColumnLabelsDictionary == null || !multiColumnLabelsDictionary.TryGetValue(Label, out o))
					break;
				foreach (var label in o) {
					if (columnLabelEvaluator(labelValue, beanType, label, attr)) {
						// A shallow clone shares the converters and regexes and differs only in
						// the bound label. The first matching label wins, and the original
						// instance stays unbound.
						var newInfo = (CsvColumnInfo)MemberwiseClone();
						newInfo.targetOptionColumnLabel = label;
						targetCsvColumnInfo = newInfo;
						return true;
					}
				}
				break;
			}
			targetCsvColumnInfo = null;
			return false;
		}

		/// <summary>
		/// To the passed list, add the accumulated column information.
		/// </summary>
		/// <param name="beanType">Bean type.</param>
		/// <param name="multiColumnLabelsDictionary">multi-column label dictionary.</param>
		/// <param name="optionalColumnFilter">Delegate for extracting the target column multi-column, can be <c>null</c>.</param>
		/// <param name="list">List to be added accumulated column information.</param>
		internal void CollectMultiColumnInfos(Type beanType, IDictionary<string, IList<string>> multiColumnLabelsDictionary, CsvColumnFilterDelegate optionalColumnFilter, IList<CsvColumnInfo> list) {
			if (multiColumnLabelsDictionary == null)
				return;
			IList<string> o;
			if (!multiColumnLabelsDictionary.TryGetValue(Label, out o)) {
				return;
			}
			var attr = MemberAttribute;
			// The index advances for every label, including filtered-out ones, so positions stay
			// fixed. Index 3 with labels A, B, C gives 3, 4, 5 even when B is dropped.
			var index = Index;
			foreach (var label in o) {
				if (optionalColumnFilter == null || optionalColumnFilter(beanType, index, label, attr)) {
					var newInfo = (CsvColumnInfo)MemberwiseClone();
					newInfo.targetOptionColumnLabel = label;
					list.Add(newInfo);
				}
				index++;
			}
		}

		/// <summary>
		/// Get the value of member as <see cref="string"/>.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <returns><see cref="string"/> of Value, <c>null</c> if the member is empty.</returns>
		internal string GetValueAsString(CsvBeanWriterLineContext context) {
			// A null member yields null before any optional-column lookup. A bound clone then
			// reads its own entry from the member value.
			var value = GetMemberValue(context.Bean);
			if (value == null)
				return null;
			if (targetOptionColumnLabel != null) {
				value = context.GetOptionalMemberValue(this);
				if (value == null)
					return null;
			}
			if (value.GetType().IsArray)
				return ConvertFromArray(context, (Array)value);
			return ConvertToString(context, value);
		}

		/// <summary>
		/// Set the value to member of the bean.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="value">Value.</param>
		internal void SetValue(CsvBeanReaderLineContext context, object value) {
			// Raw-value columns are never trimmed.
			var trimmer = !MemberAttribute.IsRawValue && context.Trim ? TextUtility.CreateTrimDelegate(context.TrimStart, context.TrimEnd, true) : null;
			if (value != null) {
				if (memberInstanceType.IsArray)
					value = ConvertToArray(context, value);
				else {
					if (trimmer != null) {
						var str = value as string;
						if (str != null) {
							// Only strings are trimmed. The result is checked again before
							// conversion.
							value = trimmer(str);
						}
					}
					if (value != null) {
						// A multi-column member converts to its element type. Conversion happens
						// only when the value is not already of that type and the converter
						// accepts the source type. Otherwise the value passes through unchanged,
						// and a type mismatch surfaces from SetMemberValue.
						var sourceInstanceType = elementInstanceType ?? memberInstanceType;
						var sourceInstanceTypeConverter = elementInstanceTypeConverter ?? memberInstanceTypeConverter;
						if (!sourceInstanceType.IsInstanceOfType(value) && sourceInstanceTypeConverter != null && sourceInstanceTypeConverter.CanConvertFrom(value.GetType()))
							value = ConvertFrom(sourceInstanceTypeConverter, value);
					}
				}
			}
			// Unbound columns write the member directly. Bound clones write their label's entry
			// through the context.
			if (targetOptionColumnLabel == null)
				SetMemberValue(context.Bean, value);
			else
				SetOptionalMemberValue(context, value);
		}

		#endregion

		#region Internal Implement Methods

		internal object GetMemberValue(object bean) {
			return MemberValueAccessor.GetValue(bean);
		}

		internal void SetMemberValue(object bean, object value) {
			try {
				MemberValueAccessor.SetValue(bean, value);
			}
			catch (ArgumentException ex) {
				// Both failure kinds are rethrown as ArgumentException, naming the value and the
				// member.
				throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, value, MemberInfo.Name), "value", ex);
			}
			catch (InvalidCastException ex) {
				throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, value, MemberInfo.Name), "value", ex);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Convert from character string to field.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="value">Value.</param>
		/// <returns>Converted data.</returns>
		private object ConvertToArray(CsvBeanReaderLineContext context, object value) {
			// "x\ny\n" becomes "x\ny", then ["x", "y"]. Text that is empty after normalization
			// makes the member null, not an empty array.
			var data = normalizeForSplitRegex.Replace(value.ToString(), String.Empty);
			if (data.Length == 0)
				return null;
			var sp = splitRegex.Split(data);
			if (sp.Length == 0)
				return null;
			// Trimming happens after the split, so each element is trimmed on its own.
			if (!MemberAttribute.IsRawValue && context.Trim) {
				var trimmer = TextUtility.CreateTrimDelegate(context.TrimStart, context.TrimEnd, false);
				for (var i = 0; i < sp.Length; i++)
					sp[i] = trimmer(sp[i]);
			}
			if (MemberAttribute.SplitOptions == StringSplitOptions.RemoveEmptyEntries) {
				var list = new List<string>(sp.Length);
				for (var i = 0; i < sp.Length; i++) {
					var s = sp[i];
					if (!String.IsNullOrEmpty(s))
						list.Add(s);
				}
				// A new array is built only when something was removed.
				if (list.Count < sp.Length)
					sp = list.ToArray();
			}
			// Array covariance lets a String[] also satisfy an Object[] member.
			if (memberInstanceType.IsInstanceOfType(sp))
				return sp;
			// The original unsplit text is passed so that an error message shows what was read.
			if (memberInstanceTypeConverter != null && memberInstanceTypeConverter.CanConvertFrom(typeof(String[])))
				return ConvertFrom(memberInstanceTypeConverter, sp, value);
			var result = Array.CreateInstance(elementInstanceType, sp.Length);
			for (var i = 0; i < sp.Length; i++) {
				var o = sp[i];
				// Elements the converter cannot take are stored as strings. Null elements leave
				// the default value in the array.
				if (o != null)
					result.SetValue(elementInstanceTypeConverter != null && elementInstanceTypeConverter.CanConvertFrom(o.GetType()) ? ConvertFrom(elementInstanceTypeConverter, o) : o, i);
			}
			return result;
		}

		/// <summary>
		/// Convert from array to character string.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="array">Array.</param>
		/// <returns>Converted strings.</returns>
		private string ConvertFromArray(CsvBeanWriterLineContext context, Array array) {
			var builder = new StringBuilder();
			// Null elements still get their separator. [1, null, 3] with "\n" gives "1\n\n3".
			var separator = MemberAttribute.JoinSeparator ?? DefaultJoinSeparator;
			for (int i = 0, l = array.Length; i < l; i++) {
				if (i > 0)
					builder.Append(separator);
				var value = array.GetValue(i);
				if (value != null) {
					var convertedValue = ConvertToString(context, value);
					builder.Append(convertedValue);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Convert from value to character string.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="value">Value.</param>
		/// <returns>Converted strings.</returns>
		private string ConvertToString(CsvBeanWriterLineContext context, object value) {
			string s;
			// The order is: column formatter with the attribute's Format, then the member's
			// converter, then ToString.
			if (context.ColumnFormatter.TryFormat(MemberAttribute.Format, value, context.FormatProvider, out s))
				return s;
			if (memberInstanceTypeConverter != null && memberInstanceTypeConverter.CanConvertTo(typeof(String)))
				return (String)memberInstanceTypeConverter.ConvertTo(value, typeof(String));
			return value.ToString();
		}

		/// <summary>
		/// Convert from a character string to an object.
		/// </summary>
		/// <param name="typeConverter">TypeConverter.</param>
		/// <param name="value">Value to be changed to an object.</param>
		/// <param name="originalValue">Original value.</param>
		/// <exception cref="ArgumentException">Error occurred at the time of a conversion.</exception>
		/// <returns>Instance.</returns>
		private object ConvertFrom(TypeConverter typeConverter, object value, object originalValue = null) {
			try {
				return typeConverter.ConvertFrom(value);
			}
			catch (Exception ex) {
				// The message shows originalValue when it is given, so array failures report the
				// whole cell.
				throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, originalValue ?? value, MemberInfo.Name), "value", ex);
			}
		}

		private void SetOptionalMemberValue(CsvBeanReaderLineContext context, object value) {
			context.SetOptionalMemberValue(this, value);
		}

		#endregion
	}
}
