/*
 * Wraps a SqlClient data reader in the common reader base and adds HasRows on top. Only
 * SqlProvider.CreateDataReaderImpl builds it, from the native command's ExecuteReader result.
 */
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>
    /// SQL Server 数据包装提供器
    /// </summary>
    public sealed class SqlDataReader : CommonDbDataReader<System.Data.SqlClient.SqlDataReader>
    {
        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="dataReader"></param>
        internal SqlDataReader(System.Data.SqlClient.SqlDataReader dataReader)
            : base(dataReader)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// 获取一个值，该值指示当前对象是否包含一行或多行
        /// </summary>
        public bool HasRows
        {
            // Reads the native reader's flag directly, so checking it does not move the reader
            // forward.
            get { return NativeDataReader.HasRows; }
        }

        #endregion
    }
}
