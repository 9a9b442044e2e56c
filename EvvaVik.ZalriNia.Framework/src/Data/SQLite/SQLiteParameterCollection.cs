namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    #region Using Directives

    using System.Diagnostics;

    using global::System.Data.SQLite;

    using Common;

    #endregion

    /// <summary>
    /// Represents a collection of parameters relevant to a <see cref="SQLiteCommand"/>
    /// as well as their respective mappings to columns in a <see cref="DataSet"/>.
    /// This class cannot be inherited.
    /// </summary>

    [DebuggerDisplay("Count = {Count}")]
    public sealed class SQLiteParameterCollection : CommonDbParameterCollection<global::System.Data.SQLite.SQLiteParameterCollection, SQLiteProvider, SQLiteParameter>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteParameterCollection"/>
        /// class with the specified <see cref="SQLiteProvider"/> and
        /// <see cref="SQLiteParameterCollection"/>.
        /// </summary>

        internal SQLiteParameterCollection(SQLiteProvider provider, global::System.Data.SQLite.SQLiteParameterCollection collection)
            : base(provider, collection)
        {
        }

        #endregion
    }
}
