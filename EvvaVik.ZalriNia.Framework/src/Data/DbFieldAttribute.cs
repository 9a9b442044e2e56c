namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using System.Data;
    using System.Diagnostics;

    /// <summary>
    /// Indicates the associated field information for the marked field or property of the data bean.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DbFieldAttribute : Attribute {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string fieldName;
        
        /// <summary>
        /// DEFAULT is the SQL keyword; an empty string means the field has no default value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string defaultExpression = "DEFAULT";
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isIdentity;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isPrimaryField;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DbType? dbType;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string resourcePath;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string resourceNameFormat;
        
        /// <summary>
        /// This defaults to true, so fields can be changed by implicit inheritance unless they opt
        /// out.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool inheritableForChange = true;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool excludeForChange;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbFieldAttribute" /> class.
        /// </summary>
        public DbFieldAttribute() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbFieldAttribute" /> class
        /// with the specified physical name of the field.
        /// </summary>
        /// <param name="fieldName">
        /// The physical name of the field.
        /// </param>
        public DbFieldAttribute(string fieldName) {
            // A null name becomes empty. The table mapping then treats an empty name like a
            // missing one and derives the column name from the member name.
            if (fieldName == null) {
                fieldName = String.Empty;
            }
            this.fieldName = fieldName;
        }

        /// <summary>
        /// Gets the physical name of the field.
        /// </summary>
        /// <value>
        /// The physical name of the field.
        /// </value>
        public string FieldName {
            get { return fieldName; }
        }

        /// <summary>
        /// <c>true</c> if the field is the identity field where underlying SQL table (such as AUTO_INCREMENT and IDENTITY);
        /// otherwise, <c>false</c>.
        /// </summary>
        public bool IsIdentity {
            get { return isIdentity; }
            set { isIdentity = value; }
        }

        /// <summary>
        /// <c>true</c> if the field is the primary field of the table; otherwise, <c>false</c>.
        /// </summary>
        public bool IsPrimaryField {
            get { return isPrimaryField; }
            set { isPrimaryField = value; }
        }

        /// <summary>
        /// Gets or sets the expression for the default value of the field.
        /// </summary>
        /// <value>
        /// The expression for the default value of the field.
        /// <para>If <c>DEFAULT</c>, then is the keyword of SQL expression.</para>
        /// <para>If String.Empty, then is the field is not default value.</para>
        /// </value>
        public string DefaultExpression {
            get { return defaultExpression; }
            set { defaultExpression = value; }
        }

        /// <summary>
        /// Gets or sets the database type of the field.
        /// </summary>
        /// <value>
        /// One of the <see cref="System.Data.DbType" /> values.
        /// </value>
        /// <remarks>
        /// This value is appropriately when the <c>DBNull</c> value is set to the field.
        /// </remarks>
        public DbType? DbType {
            get { return dbType; }
            set { dbType = value; }
        }

        /// <summary>
        /// Gets or sets the directory path of the resource.
        /// </summary>
        /// <value>
        /// The directory path of the resource.
        /// </value>
        public string ResourcePath {
            get { return resourcePath; }
            set { resourcePath = value; }
        }

        /// <summary>
        /// Gets or sets the format string for the name of the resource.
        /// </summary>
        /// <value>
        /// The format string for the name of the resource.
        /// </value>
        public string ResourceNameFormat {
            get { return resourceNameFormat; }
            set { resourceNameFormat = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field value of the data bean is changeable
        /// by the implicit inheritance.
        /// </summary>
        /// <value>
        /// <c>true</c> if the field value of the data bean is changeable by the implicit inheritance;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool InheritableForChange {
            get { return inheritableForChange; }
            set { inheritableForChange = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field value of the data bean is changeable
        /// by the explicit property accesss only.
        /// </summary>
        /// <value>
        /// <c>true</c> if the field value of the data bean is changeable by the explicit inheritance;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool ExcludeForChange {
            get { return excludeForChange; }
            set { excludeForChange = value; }
        }
    }
}
