/*
 * Adapts data readers to the framework's common reader type. The generic abstract layer adds only
 * a protected constructor over the wrapper base, and the SQLite reader fixes the native type and
 * adds a row check.
 */
using System.Data;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    public abstract class CommonDbDataReader<T> : DataReaderWrapper<T> where T : class, IDataReader
    {
        #region Constructors and Destructors

        protected CommonDbDataReader(T dataReader)
            : base(dataReader)
        {
        }

        #endregion
    }
}

namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    public sealed class SQLiteDataReader : CommonDbDataReader<global::System.Data.SQLite.SQLiteDataReader>
    {
        #region Constructors and Destructors

        internal SQLiteDataReader(global::System.Data.SQLite.SQLiteDataReader dataReader)
            : base(dataReader)
        {
        }

        #endregion

        #region Public Properties

        public bool HasRows
        {
            get
            {
                // The generic wrapper works through IDataReader, which has no HasRows, so this
                // reads it from the strongly typed native SQLite reader.
                return this.NativeDataReader.HasRows;
            }
        }

        #endregion
    }
}
