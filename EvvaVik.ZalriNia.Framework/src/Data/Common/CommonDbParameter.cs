namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;

    using Properties;

    #endregion

    /// <summary>
    /// Represents a parameter to a System.Data.Common.CommonDbCommand and optionally,
    /// its mapping to System.Data.DataSet columns.
    /// </summary>
    /// <typeparam name="T">
    /// The exact type of the object being wrapped.
    /// </typeparam>

    public abstract class CommonDbParameter<T> : MarshalByRefObject, ICommonDbParameter
        where T : class, IDbDataParameter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDbParameter&lt;T&gt;"/>
        /// class with the specified parameter.
        /// </summary>
        /// <param name="parameter">The <typeparamref name="T"/> to wrap.</param>

        protected CommonDbParameter(T parameter)
        {
            // The wrapped parameter is stored as given and never replaced; null is not checked
            // here, so a null argument fails only on first property access.
            this.parameter = parameter;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the parameter is changed.
        /// </summary>

        public event EventHandler<CommandParameterEventArgs> ParameterChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <typeparamref name="T"/> that this is wrapping.
        /// </summary>

        public virtual T NativeDbDataParameter
        {
            get
            {
                return this.parameter;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DbType"/> of the parameter.
        /// </summary>
        /// <returns>One of the <see cref="DbType"/> values. The default is <see cref="DbType.String"/>.</returns>

        public virtual DbType DbType
        {
            get
            {
                return this.parameter.DbType;
            }
            set
            {
                this.parameter.DbType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is input-only,
        /// output-only, bidirectional, or a stored procedure return value parameter.
        /// </summary>
        /// <returns>One of the <see cref="ParameterDirection"/> values. The default is <see cref="ParameterDirection.Input"/>.</returns>

        public virtual ParameterDirection Direction
        {
            get
            {
                return this.parameter.Direction;
            }
            set
            {
                this.parameter.Direction = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter accepts null values.
        /// </summary>
        /// <returns><see langword="true"/> if null is accepted; otherwise, <see langword="false"/>. The default is <see langword="false"/>.</returns>

        public virtual Boolean IsNullable
        {
            get
            {
                return this.parameter.IsNullable;
            }
            set
            {
                // IsNullable is written through DbParameter rather than IDbDataParameter, so a
                // wrapped type that does not derive from DbParameter throws
                // NotImplementedException here while the getter still works.
                DbParameter parameter = this.GetDbParameter();
                parameter.IsNullable = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the CommonDbParameter.
        /// </summary>
        /// <returns>
        /// The name of the CommonDbParameter. The default is an empty string ("").
        /// </returns>
        /// 
        /// <exception cref="ArgumentException">
        /// parameterName parameter starts with an mark.
        /// </exception>

        public virtual String ParameterName
        {
            get
            {
                // The stored native name carries the engine's prefix; the subclass strips it, so
                // callers always see the bare name they set.
                return this.NativeNameToCommonName(this.parameter.ParameterName);
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // Names must be given bare, because the subclass adds the engine prefix
                    // itself; a leading '@' or ':' would otherwise be doubled, as in "@@id".
                    if (value[0] == '@' || value[0] == ':')
                    {
                        throw new ArgumentException(
                            Resources.Argument_CommonDbParameter_CannotStartsWithMark,
                            "value");
                    }
                }

                // Null and empty names skip the prefix check above and go straight to the subclass
                // conversion, which decides how to map them.
                this.parameter.ParameterName = this.CommonNameToNativeName(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the source column mapped to the
        /// <see cref="CommonDataSet"/> and used for loading or returning the
        /// <see cref="Value"/>.
        /// </summary>
        /// <returns>
        /// The name of the source column mapped to the <see cref="CommonDataSet"/>.
        /// The default is an empty string ("").
        /// </returns>

        public virtual String SourceColumn
        {
            get
            {
                return this.parameter.SourceColumn;
            }
            set
            {
                this.parameter.SourceColumn = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataRowVersion"/> to use when loading
        /// <see cref="Value"/>.
        /// </summary>
        /// <returns>
        /// One of the <see cref="DataRowVersion"/> values. The default is <see cref="DataRowVersion.Current"/>.
        /// </returns>

        public virtual DataRowVersion SourceVersion
        {
            get
            {
                return this.parameter.SourceVersion;
            }
            set
            {
                this.parameter.SourceVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        /// <returns>
        /// An <see cref="Object"/> that is the value of the parameter.
        /// The default value is null.
        /// </returns>

        public virtual Object Value
        {
            get
            {
                return this.parameter.Value;
            }
            set
            {
                // Null is normalized before comparing, so setting null on a parameter that already
                // holds DBNull.Value counts as no change and raises no event.
                var normalized = this.NormalizeValue(value);

                // This is a reference comparison on Object, so boxed values that are equal but
                // distinct, such as two separately boxed 5s, still count as a change and raise the
                // event.
                if (this.parameter.Value == normalized)
                    return;

                // The value is normalized a second time here; a NormalizeValue override must
                // return an equivalent result on every call for the compare above to stay
                // meaningful.
                this.parameter.Value = this.NormalizeValue(value);
                // The event fires only after the native value is set, so handlers read the new
                // value; the owning collection forwards it to its own ParameterChanged.
                this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterValueChanged, this));
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of digits used to represent the <see cref="Value"/> property.
        /// </summary>
        /// <returns>
        /// The maximum number of digits used to represent the <see cref="Value"/> property. The default value is 0,
        /// which indicates that the data provider sets the precision for <see cref="Value"/>.
        /// </returns>

        public virtual Byte Precision
        {
            get
            {
                return this.parameter.Precision;
            }
            set
            {
                this.parameter.Precision = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of decimal places to which <see cref="Value"/> is resolved.
        /// </summary>
        /// <returns>
        /// The number of decimal places to which <see cref="Value"/> is resolved. The default is 0.
        /// </returns>

        public virtual Byte Scale
        {
            get
            {
                return this.parameter.Scale;
            }
            set
            {
                this.parameter.Scale = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum size, in bytes, of the data within the column.
        /// </summary>
        /// <returns>
        /// The maximum size, in bytes, of the data within the column. The default value is inferred
        /// from the parameter value.
        /// </returns>

        public virtual Int32 Size
        {
            get
            {
                return this.parameter.Size;
            }
            set
            {
                this.parameter.Size = value;
            }
        }

        /// <summary>
        /// Gets the native object of <see cref="IDbDataParameter"/>.
        /// </summary>

        IDbDataParameter ICommonDbParameter.NativeDbDataParameter
        {
            get
            {
                return this.NativeDbDataParameter;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts <paramref name="value"/> common name to native name.
        /// </summary>
        /// <param name="value">Parameter name.</param>

        protected abstract String CommonNameToNativeName(String value);

        /// <summary>
        /// Converts <paramref name="value"/> native name to common name.
        /// </summary>
        /// <param name="value">Parameter name.</param>

        protected abstract String NativeNameToCommonName(String value);

        /// <summary>
        /// Normalize parameter value.
        /// </summary>
        /// <param name="value">Parameter value.</param>
        /// <returns>Normalized value.</returns>

        protected virtual Object NormalizeValue(Object value)
        {
            // Null becomes DBNull.Value because ADO.NET providers treat a null Value as unset
            // rather than as SQL NULL.
            if (value == null)
            {
                return DBNull.Value;
            }

            return value;
        }

        private DbParameter GetDbParameter()
        {
            // Only the IsNullable setter needs this cast; all other members work through
            // IDbDataParameter.
            var result = this.parameter as DbParameter;

            if (result == null)
            {
                throw new NotImplementedException();
            }

            return result;
        }

        private void OnParameterChanged(CommandParameterEventArgs e)
        {
            // The delegate is copied to a local so a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var handler = this.ParameterChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T parameter;

        #endregion
    }
}
