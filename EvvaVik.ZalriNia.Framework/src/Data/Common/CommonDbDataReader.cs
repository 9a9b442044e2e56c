using System.Data;

namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    /// <summary>Implements `System.Data.IDataReader' for common database.</summary>
    public abstract class CommonDbDataReader<T, TCommand> : DataReaderWrapper<T, TCommand>
         where T : class, IDataReader
         where TCommand : class, ICommonDbCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDbDataReader{T, TCommand}"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="dataReader">The data reader.</param>
        protected CommonDbDataReader(TCommand command, T dataReader)
            : base(command, dataReader)
        {
        }
    } // End of `EvvaVik.ZalriNia.Framework.Data.Common.CommonDbDataReader' class
} // End of `EvvaVik.ZalriNia.Framework.Data.Common' namespace
