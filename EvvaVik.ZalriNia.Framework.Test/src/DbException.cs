using System;
using System.Runtime.Serialization;
using EvvaVik.ZalriNia.Framework.Test.Properties;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// データベース上に例外が発生した場合に使います。
    /// </summary>
    internal class DbException : System.Data.Common.DbException
    {
        /// <summary>
        /// <see cref="Resources.Db_Default"/> を初期化メッセージに指定してインスタンスを初期化します。
        /// </summary>
        public DbException()
            : base(Resources.Db_Default)
        {
        }

        /// <inheritdoc/>
        public DbException(string message)
            : base(message)
        {
        }

        /// <inheritdoc/>
        internal DbException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected DbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
