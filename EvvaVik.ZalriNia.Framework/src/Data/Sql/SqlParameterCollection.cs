/*
 * Holds SQL Server parameters on top of the native SqlParameterCollection. All parameter building
 * is left to the common base. The Add override only changes the DbType afterwards, based on the
 * connection setting it was given. SqlProvider creates one per command and passes that command's
 * connection setting in.
 */
using System;
using System.Data;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>
    /// SQL Server 的参数集合
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public sealed class SqlParameterCollection : CommonDbParameterCollection<System.Data.SqlClient.SqlParameterCollection, SqlProvider, SqlParameter>
    {
        #region Read Only Fields

        /// <summary>
        /// This is the owning command's connection setting. Add reads only its UseDateTime2 flag.
        /// </summary>
        private readonly SqlConnectionSetting setting;

        #endregion

        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="collection"></param>
        /// <param name="setting"></param>
        internal SqlParameterCollection(SqlProvider provider, System.Data.SqlClient.SqlParameterCollection collection, SqlConnectionSetting setting)
            : base(provider, collection)
        {
            // It is stored without a null check, but Add reads it on every call.
            this.setting = setting;
        }

        #endregion

        #region CommonDbParameterCollection<...> Members

        /// <summary>
        /// 添加一个与此命令一起使用并映射到DataSet列SqlParameter
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        /// <param name="direction"></param>
        /// <param name="isNullable"></param>
        /// <param name="precision"></param>
        /// <param name="scale"></param>
        /// <param name="setSourceColumn"></param>
        /// <param name="sourceColumn"></param>
        /// <param name="sourceVersion"></param>
        /// <param name="setValue"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override SqlParameter Add(
            string parameterName,
            DbType? dbType,
            int? size,
            ParameterDirection? direction,
            bool? isNullable,
            byte? precision,
            byte? scale,
            bool setSourceColumn,
            string sourceColumn,
            DataRowVersion? sourceVersion,
            bool setValue,
            object value)
        {
            // The base builds the parameter and adds it to the native collection; the code below
            // only adjusts it.
            var parameter = base.Add(parameterName, dbType, size, direction, isNullable, precision, scale, setSourceColumn, sourceColumn, sourceVersion, setValue, value);

            // 賦值为 DateTime2 类型
            if (setting.UseDateTime2 && !dbType.HasValue)
            {
                // The type is changed only when the caller set a value and gave no DbType. For
                // example, UseDateTime2 true, dbType null and a DateTime value leads to DateTime2.
                // An explicit DbType, an unset value or a DateTimeOffset is left alone.
                if (setValue && value is DateTime)
                {
                    // This runs after base.Add, so it replaces whatever DbType the parameter held
                    // at that point.
                    parameter.DbType = DbType.DateTime2;
                }
            }

            // Returns the same instance that the base added to the collection.
            return parameter;
        }

        #endregion
    }
}
