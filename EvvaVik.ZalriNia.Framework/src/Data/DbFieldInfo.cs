namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using EvvaVik.ZalriNia.Framework.Reflection;

    /// <summary>
    /// Represents the mapping of a field or property of a data bean marked with
    /// <see cref="DbFieldAttribute" /> to a column of the table.
    /// </summary>
    /// <remarks>
    /// A value of <see cref="IDbValue" /> or <see cref="DbValue" /> tells by itself whether it is set,
    /// the database default or the database NULL. A null is the database NULL when the table maps
    /// strictly and means "not set" otherwise; any other value is set.
    /// </remarks>
    [DebuggerDisplay("\\{Name = {name} Member = {memberInfo.Name}\\}")]
    public class DbFieldInfo : IDbFieldBinder {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly MemberInfo memberInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DbFieldAttribute fieldAttribute;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly MemberValueAccessor accessor;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool strict;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DbTableInfo tableInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbFieldInfo" /> class.
        /// </summary>
        /// <param name="memberInfo">
        /// The field or property marked with <see cref="DbFieldAttribute" />.
        /// </param>
        /// <param name="strict">
        /// <c>true</c> if the bean maps strictly to the table, so a null is the database NULL.
        /// </param>
        public DbFieldInfo(MemberInfo memberInfo, bool strict) {
            if (memberInfo == null) {
                throw new ArgumentNullException("memberInfo");
            }

            this.memberInfo = memberInfo;
            this.strict = strict;
            this.fieldAttribute = (DbFieldAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DbFieldAttribute));
            this.accessor = MemberValueAccessor.GetInstance(memberInfo);
            // An empty field name derives the column name from the member name, as the table name
            // derives from the type name.
            this.name = String.IsNullOrEmpty(this.fieldAttribute.FieldName) ? Naming.Decamelize(memberInfo.Name, "_", true) : this.fieldAttribute.FieldName;
            // A member whose type is itself a table bean is a nested bean; its columns are mapped
            // through its own table info. It is built here, not taken from the manager's cache,
            // because this runs while the outer table info is being made.
            if (Attribute.IsDefined(this.accessor.Type, typeof(DbTableAttribute))) {
                this.tableInfo = new DbTableInfo(this.accessor.Type);
            }
        }

        /// <summary>
        /// Gets the field or property.
        /// </summary>
        public MemberInfo MemberInfo {
            get { return memberInfo; }
        }

        /// <summary>
        /// Gets the physical name of the field.
        /// </summary>
        public string Name {
            get { return name; }
        }

        /// <summary>
        /// Gets the type of the field or property.
        /// </summary>
        public Type Type {
            get { return accessor.Type; }
        }

        public bool CanRead {
            get { return accessor.CanRead; }
        }

        public bool CanWrite {
            get { return accessor.CanWrite; }
        }

        public bool IsIdentity {
            get { return fieldAttribute.IsIdentity; }
        }

        public bool IsPrimaryField {
            get { return fieldAttribute.IsPrimaryField; }
        }

        /// <summary>
        /// Gets the SQL expression written for a value that asks for the database default.
        /// </summary>
        public string DefaultExpression {
            get { return fieldAttribute.DefaultExpression; }
        }

        /// <summary>
        /// Gets a value indicating whether the field is associated to a resource.
        /// </summary>
        public bool IsAssociatedToResource {
            get { return !String.IsNullOrEmpty(fieldAttribute.ResourcePath); }
        }

        /// <summary>
        /// Gets the table info of a nested bean, or null for a plain field.
        /// </summary>
        public DbTableInfo TableInfo {
            get { return tableInfo; }
        }

        public object GetValue(object bean) {
            return accessor.GetValue(bean);
        }

        /// <summary>
        /// Sets a value read from the database, converted to the type of the member.
        /// </summary>
        public void SetValue(object bean, object value) {
            SetValue(bean, value, true);
        }

        /// <summary>
        /// Sets a value read from the database, converted to the type of the member.
        /// </summary>
        /// <param name="bean">The data bean.</param>
        /// <param name="value">The value.</param>
        /// <param name="markChanged">
        /// <c>false</c> to leave a bean that tracks its changes as unchanged as it was before.
        /// </param>
        public void SetValue(object bean, object value, bool markChanged) {
            IChangeTracking changeTracking = bean as IChangeTracking;
            bool keepUnchanged = !markChanged && changeTracking != null && !changeTracking.IsChanged;

            accessor.SetValue(bean, ConvertValue(value));

            if (keepUnchanged) {
                changeTracking.AcceptChanges();
            }
        }

        /// <summary>
        /// Tells whether a change of the bean type <paramref name="type" /> writes this field: a
        /// field excluded for change never is, and a field inherited from a base type is when it
        /// is inheritable for change.
        /// </summary>
        public bool IsTargetForChange(Type type) {
            if (fieldAttribute.ExcludeForChange) {
                return false;
            }
            Type declaringType = memberInfo.DeclaringType;
            if (declaringType == type || !declaringType.IsAssignableFrom(type)) {
                return true;
            }
            return fieldAttribute.InheritableForChange;
        }

        /// <summary>
        /// Tells whether the value is set, so that the field takes part in the statement.
        /// </summary>
        public bool IsEffective(object value) {
            IDbValue dbValue = value as IDbValue;
            if (dbValue != null) {
                return dbValue.IsEffective;
            }
            if (value is DbValue) {
                return (DbValue)value != DbValue.Ineffective;
            }
            if (value == null || value == DBNull.Value) {
                return strict;
            }
            return true;
        }

        /// <summary>
        /// Tells whether the value holds a real value, neither the database default nor NULL.
        /// </summary>
        public bool HasValue(object value) {
            IDbValue dbValue = value as IDbValue;
            if (dbValue != null) {
                return dbValue.HasValue;
            }
            return !(value is DbValue) && value != null && value != DBNull.Value;
        }

        /// <summary>
        /// Tells whether the value asks for the database default.
        /// </summary>
        public bool IsDbDefault(object value) {
            IDbValue dbValue = value as IDbValue;
            if (dbValue != null) {
                return dbValue.IsDbDefault;
            }
            return value is DbValue && (DbValue)value == DbValue.DbDefault;
        }

        /// <summary>
        /// Tells whether the value is the database NULL.
        /// </summary>
        public bool IsDbNull(object value) {
            IDbValue dbValue = value as IDbValue;
            if (dbValue != null) {
                return dbValue.IsDbNull;
            }
            if (value is DbValue) {
                return (DbValue)value == DbValue.DbNull;
            }
            return value == null || value == DBNull.Value;
        }

        /// <summary>
        /// Returns the value to send to the database for a value that holds a real value.
        /// </summary>
        public object CorrectValue(object value) {
            IDbValue dbValue = value as IDbValue;
            return dbValue != null ? dbValue.Value : value;
        }

        private object ConvertValue(object value) {
            Type type = accessor.Type;
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;

            if (value == null || value == DBNull.Value) {
                // A value type that cannot hold null gets its default value.
                return type.IsValueType && valueType == type ? Activator.CreateInstance(type) : null;
            }
            if (valueType.IsInstanceOfType(value)) {
                return value;
            }
            if (valueType.IsEnum) {
                string text = value as string;
                return text != null ? Enum.Parse(valueType, text, true) : Enum.ToObject(valueType, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(valueType)) {
                return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            }
            TypeConverter converter = TypeDescriptor.GetConverter(valueType);
            if (converter.CanConvertFrom(value.GetType())) {
                return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            // Anything else goes to the member as it is, which reports the mismatch.
            return value;
        }
    }
}
