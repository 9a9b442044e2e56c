namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Indicates the associated table information for the marked type of the data bean.
    /// </summary>
    [DebuggerDisplay("\\{Name = {tableName} Strict = {strict} Select = {canSelect} Insert = {canInsert} Update = {canUpdate} Delete = {canDelete}\\}")]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class DbTableAttribute : Attribute {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string tableName;
        
        /// <summary>
        /// This is never null. The setter maps null to empty, so checks only need to test for an
        /// empty string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string sequenceName = String.Empty;
        
        /// <summary>
        /// Strict defaults to true, and each field mapping is built with this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool strict = true;
        
        /// <summary>
        /// All four permission flags default to true; a table must opt out of an operation
        /// explicitly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canSelect = true;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canInsert = true;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canUpdate = true;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canDelete = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbTableAttribute" /> class.
        /// </summary>
        public DbTableAttribute() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbTableAttribute" /> class
        /// with the specified physical name of the table.
        /// </summary>
        /// <param name="tableName">
        /// The physical name of the table.
        /// </param>
        public DbTableAttribute(string tableName) {
            // A null name becomes empty, which makes the table name derive from the type name.
            if (tableName == null) {
                tableName = String.Empty;
            }
            this.tableName = tableName;
        }

        /// <summary>
        /// Gets the physical name of the table.
        /// </summary>
        /// <value>
        /// The physical name of the table.
        /// </value>
        public string TableName {
            get { return tableName; }
        }

        /// <summary>
        /// Gets or sets the name of the sequence for the identity field.
        /// </summary>
        /// <value>
        /// The name of the sequence for the identity field.
        /// </value>
        /// <remarks>
        /// This value is appropriately when the <c>DBNull</c> value is set to the field and the value is required.
        /// </remarks>
        public string SequenceName {
            get { return sequenceName; }
            set { sequenceName = (value ?? String.Empty); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the type of the data bean maps strictly to the underlying table.
        /// </summary>
        /// <value>
        /// <c>true</c> if the type of the data bean maps strictly to the underlying table; otherwise, <c>false</c>.
        /// </value>
        public bool Strict {
            get { return strict; }
            set { strict = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether can SELECT the table.
        /// </summary>
        /// <value>
        /// <c>true</c> if can SELECT the table; otherwise, <c>false</c>.
        /// </value>
        public bool CanSelect {
            get { return canSelect; }
            set { canSelect = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether can INSERT the table.
        /// </summary>
        /// <value>
        /// <c>true</c> if can INSERT the table; otherwise, <c>false</c>.
        /// </value>
        public bool CanInsert {
            get { return canInsert; }
            set { canInsert = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether can UPDATE the table.
        /// </summary>
        /// <value>
        /// <c>true</c> if can UPDATE the table; otherwise, <c>false</c>.
        /// </value>
        public bool CanUpdate {
            get { return canUpdate; }
            set { canUpdate = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether can DELETE the table.
        /// </summary>
        /// <value>
        /// <c>true</c> if can DELETE the table; otherwise, <c>false</c>.
        /// </value>
        public bool CanDelete {
            get { return canDelete; }
            set { canDelete = value; }
        }
    }
}
