/*
 * Writes a named variable into the SQL statement being built. Print passes the variable's name and
 * its one-time-expansion flag to the writer's AppendVariable. When the writer answers NotFound,
 * the part logs a trace warning naming the variable instead of throwing. The inherited Option
 * property is redeclared as private, so code using this type cannot reach an option through it.
 */
#pragma warning disable 1591
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using Resources = EvvaVik.ZalriNia.Framework.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Data
{
    [Serializable]
    public class SqlStatementNormalVariablePart : SqlStatementVariablePart
    {

        #region Constructors

        /// <summary>
        /// Passes false for oneTimeExpansion.
        /// </summary>
        public SqlStatementNormalVariablePart(string name)
            : this(name, false)
        {
        }

        public SqlStatementNormalVariablePart(string name, bool oneTimeExpansion)
            : base(name, oneTimeExpansion)
        {
        }

        #endregion

        #region Private Properties

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "OK, Hide.")]
        [SuppressMessage("Microsoft.Usage", "CA2222:DoNotDecreaseInheritedMemberVisibility", Justification = "OK, Hide.")]
        private new string Option
        {
            get { return base.Option; }
        }

        #endregion

        #region Internal Methods

        protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer)
        {
            // A NotFound result only logs a warning, so Print never throws because a variable is
            // missing.
            if (writer.AppendVariable(Name, OneTimeExpansion, true) == SqlStatementAppendResult.NotFound)
            {
                Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlStatementNormalVariablePartWarning, Resources.Log_Data_SqlStatementNormalVariablePart_Warning, Name);
            }
        }

        #endregion

    }
}
