using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>SQL Server 参数对象</summary>
    public sealed class SqlParameter : CommonDbParameter<System.Data.SqlClient.SqlParameter>
    {
        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        public SqlParameter()
            : base(new System.Data.SqlClient.SqlParameter())
        {
        }

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        public SqlParameter(string parameterName, object value)
            : this()
        {
            // Name is set before value; the name goes through the common-to-native mapping below,
            // which adds the "@" prefix.
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        public SqlParameter(string parameterName, System.Data.SqlDbType dbType)
            : this()
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        public SqlParameter(string parameterName, System.Data.SqlDbType dbType, int size)
            : this()
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
            Size = size;
        }

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        /// <param name="sourceColumn"></param>
        public SqlParameter(string parameterName, System.Data.SqlDbType dbType, int size, string sourceColumn)
            : this()
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
            Size = size;
            SourceColumn = sourceColumn;
        }

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        /// <param name="direction"></param>
        /// <param name="isNullable"></param>
        /// <param name="precision"></param>
        /// <param name="scale"></param>
        /// <param name="sourceColumn"></param>
        /// <param name="sourceVersion"></param>
        /// <param name="value"></param>
        public SqlParameter(
            string parameterName,
            System.Data.SqlDbType dbType,
            int size,
            System.Data.ParameterDirection direction,
            bool isNullable,
            byte precision,
            byte scale,
            string sourceColumn,
            System.Data.DataRowVersion sourceVersion,
            object value)
            : this()
        {
            ParameterName = parameterName;
            // Assigning SqlDbType after construction lets the native parameter infer nothing from
            // the value; the explicit type wins over whatever Value implies.
            SqlDbType = dbType;
            Size = size;
            Direction = direction;
            IsNullable = isNullable;
            Precision = precision;
            Scale = scale;
            SourceColumn = sourceColumn;
            SourceVersion = sourceVersion;
            // Value is set last so that the explicit type, size, precision and scale above are
            // already in place when it is assigned.
            Value = value;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the System.Data.SqlDbType of the parameter.
        /// </summary>
        public System.Data.SqlDbType SqlDbType
        {
            get { return NativeDbDataParameter.SqlDbType; }
            set { NativeDbDataParameter.SqlDbType = value; }
        }

        #endregion

        #region Name Mapping

        /// <summary>
        /// When overridden in a derived class, performs the conversion of a common parameter name form to the form that the underlaying ADO.NET Provider understands.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string CommonNameToNativeName(string value)
        {
            return CommonNameToNativeNameImpl(value);
        }

        /// <summary>
        /// When overridden in a derived class, performs the conversion of a ADO.NET Provider specific parameter name to a common form that DynamicDalAdoNet understands.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string NativeNameToCommonName(string value)
        {
            return NativeNameToCommonNameImpl(value);
        }

        private static string CommonNameToNativeNameImpl(string value)
        {
            if (value == null)
            {
                return null;
            }
            return "@" + value;
        }

        private static string NativeNameToCommonNameImpl(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Substring(1);
        }

        #endregion
    }
}
