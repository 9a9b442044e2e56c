using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Test.Properties;
using NUnit.Framework.Constraints;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Tests whether the specified DB objects,
    /// such as <seealso cref="ICommonDbConnection"/>,
    /// <seealso cref="ICommonDbCommand"/>,
    /// <seealso cref="ICommonDbDataReader"/> and/or
    /// <seealso cref="ICommonDbTransaction"/>,
    /// contains same table and same data with the specified source.
    /// </summary>
    public class SameDataStoresConstraint : NUnit.Framework.Constraints.Constraint
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Assembly assembly;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string resourceName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<string, object> variables;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string filePath;

        #region SameDataStoresConstraint

        /// <summary>
        /// Initializes a new instance of the <seealso cref="SameDataStoresConstraint"/> class.
        /// </summary>
        /// <param name="assembly">
        /// The assembly object that contains the source of the compare.
        /// </param>
        /// <param name="resourceName">
        /// The source name.
        /// </param>
        public SameDataStoresConstraint(Assembly assembly, string resourceName)
            : this(assembly, resourceName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="SameDataStoresConstraint"/> class.
        /// </summary>
        /// <param name="assembly">
        /// The assembly object that contains the source of the compare.
        /// </param>
        /// <param name="resourceName">
        /// The source name.
        /// </param>
        /// <param name="variables">
        /// The variable dictionary.
        /// </param>
        public SameDataStoresConstraint(Assembly assembly, string resourceName, IDictionary<string, object> variables)
        {
            this.assembly = assembly;
            this.resourceName = resourceName;
            this.variables = variables;
        }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="SameDataStoresConstraint"/> class.
        /// </summary>
        /// <param name="filePath">
        /// The source file path.
        /// </param>
        public SameDataStoresConstraint(string filePath)
        {
            this.filePath = filePath;
        }

        #endregion  // #region SameDataStoresConstraint

        /// <summary>
        /// Gets the assembly object that contains the source of the compare.
        /// </summary>
        /// <value>
        /// The assembly object that contains the source of the compare or null.
        /// </value>
        public Assembly Assembly
        {
            get { return assembly; }
        }

        /// <summary>
        /// Gets the source name.
        /// </summary>
        /// <value>
        /// The source name.
        /// </value>
        public string ResourceName
        {
            get { return resourceName; }
        }

        /// <summary>
        /// Gets the source file path.
        /// </summary>
        /// <value>
        /// The source file path.
        /// </value>
        public string FilePath
        {
            get { return filePath; }
        }

        /// <summary>
        /// Gets the variable dictionary.
        /// </summary>
        /// <value>
        /// The variable dictionary.
        /// </value>
        public IDictionary<string, object> Variables
        {
            get { return variables; }
        }

        /// <summary>
        /// Applies the constraint to an actual value, returning an object
        /// that describes how the actual value relates to its expected value.
        /// </summary>
        /// <typeparam name="TActual">The type of the <paramref name="actual"/></typeparam>
        /// <param name="actual">
        /// The DB object, such a <seealso cref="ICommonDbConnection"/>,
        /// <seealso cref="ICommonDbCommand"/>,
        /// <seealso cref="ICommonDbDataReader"/> and/or
        /// <seealso cref="ICommonDbTransaction"/>.
        /// </param>
        /// <returns>
        /// A <see cref="ConstraintResult"/> indicating a success if same or
        /// a failure.
        /// </returns>
        public override ConstraintResult ApplyTo<TActual>(TActual actual)
        {
            // The cast to object keeps the null check valid for a value-type TActual.
            if ((object)actual == null) {
                throw new ArgumentNullException("actual", Resources.Argument_Constraint_CannotCompareNull);
            }

            // The order matters when an object implements several of these interfaces: transaction
            // first, then connection, reader and command.
            var transaction = actual as ICommonDbTransaction;
            ICommonDbConnection connection = null;
            ICommonDbDataReader reader = null;
            ICommonDbCommand command = null;
            if (transaction == null) {
                connection = actual as ICommonDbConnection;
                if (connection == null) {
                    reader = actual as ICommonDbDataReader;
                    if (reader == null) {
                        command = actual as ICommonDbCommand;
                        if (command == null) {
                            throw new ArgumentException(Resources.Argument_SameDataStoresConstraint_MustBeDbObject, "actual");
                        }
                    }
                }
            }
            using (Stream stream = CreateStream()) {
                CompareResult compareResult = null;
                // The callback returns false, which presumably stops at the first difference. It
                // records only the latest difference reported.
                var notifyProcedure = new DbDataComparerNotify((lineNumber, tableName, rowNumber, fieldName, actualValue, expectedValue) => {
                    compareResult = new CompareResult(this, lineNumber, tableName, rowNumber, fieldName, actualValue, expectedValue);
                    return false;
                });
                if (transaction != null) {
                    DbDataComparer.Compare(transaction, stream, variables, notifyProcedure);
                } else if (connection != null) {
                    // A connection is read inside its own ReadCommitted transaction, which is
                    // disposed without commit after the compare.
                    using (ICommonDbTransaction connectionTransaction = connection.BeginTransaction(IsolationLevel.ReadCommitted)) {
                        DbDataComparer.Compare(connectionTransaction, stream, variables, notifyProcedure);
                    }
                } else if (reader != null) {
                    DbDataComparer.Compare(reader, stream, variables, notifyProcedure);
                } else {
                    // The reader comes from executing the command and is disposed here. Readers
                    // passed in directly are left open for the caller.
                    using (ICommonDbDataReader commandReader = command.ExecuteReader()) {
                        DbDataComparer.Compare(commandReader, stream, variables, notifyProcedure);
                    }
                }

                return compareResult ?? new ConstraintResult(this, actual, true);
            }
        }

        private Stream CreateStream()
        {
            // The assembly constructor takes precedence. The file-path constructor leaves assembly
            // null.
            if (assembly != null) {
                Stream stream = assembly.GetManifestResourceStream(resourceName);
                if (stream == null) {
                    throw new IOException(string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.IO_SameDataStoresConstraint_NoResource,
                            assembly.GetName().Name, resourceName)
                    );
                }

                return stream;
            } else if (filePath != null) {
                return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read,
                        4096, FileOptions.SequentialScan);
            } else {
                // Reached only if the assembly constructor was given a null assembly.
                throw new ArgumentNullException("expected", Resources.Argument_Constraint_CannotCompareNull);
            }
        }

        /// <summary>
        /// The copy carries the expected value as its Description, so the base failure message
        /// shows that value instead of this constraint's own text.
        /// </summary>
        private SameDataStoresConstraint Clone(object description)
        {
            var result = (SameDataStoresConstraint)MemberwiseClone();
            // string.Concat turns a null expected value into an empty string instead of failing.
            result.Description = string.Concat(description);
            return result;
        }

        /// <summary>
        /// This class extends <seealso cref="ConstraintResult"/>
        /// for providing diagnostic information when failed same
        /// data by <seealso cref="SameDataStoresConstraint"/> constraint.
        /// </summary>
        [DebuggerDisplay(@"\{LineNumber = {lineNumber} Table = {tableName} RowNumber = {rowNumber} Field = {fieldName}\}")]
        private sealed class CompareResult : ConstraintResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly SameDataStoresConstraint constraint;
            private readonly int lineNumber;
            private readonly string tableName;
            private readonly int rowNumber;
            private readonly string fieldName;

            /// <summary>
            /// Initializes a new instance of the <seealso cref="CompareResult"/> class.
            /// </summary>
            /// <param name="constraint">
            /// The <seealso cref="SameDataStoresConstraint"/> for source of the comparing
            /// that this result uses.
            /// </param>
            /// <param name="lineNumber">
            /// The integer indicates the number of the line that be read
            /// from the source.
            /// </param>
            /// <param name="tableName">
            /// The source table name that compared with the source.
            /// </param>
            /// <param name="rowNumber">
            /// The <seealso cref="DataRow"/> number in the source table.
            /// </param>
            /// <param name="fieldName">
            /// The <seealso cref="DataColumn"/> name in the <paramref name="tableName"/>
            /// or null if you want the <paramref name="constraint"/> to represent
            /// a structure of the source, such as table and row count.
            /// </param>
            /// <param name="actual">
            /// A <seealso cref="object"/> for the error.
            /// </param>
            /// <param name="expected">
            /// A <seealso cref="object"/> for the source.
            /// </param>
            internal CompareResult(
                    SameDataStoresConstraint constraint,
                    int lineNumber,
                    string tableName,
                    int rowNumber,
                    string fieldName,
                    object actual,
                    object expected
            )
                : base(constraint.Clone(expected), actual, false)
            {
                this.constraint = constraint;
                this.lineNumber = lineNumber;
                this.tableName = tableName;
                this.rowNumber = rowNumber;
                this.fieldName = fieldName;
            }

            /// <summary>
            /// Writes the additional information about table name, field name and
            /// another errors.
            /// </summary>
            /// <param name="writer">
            /// A <seealso cref="MessageWriter"/> to writer to.
            /// </param>
            public override void WriteMessageTo(MessageWriter writer)
            {
                base.WriteMessageTo(writer);
                if (constraint.assembly != null) {
                    writer.WriteLine(
                            Resources.SameDataStoresConstraint_FailedMessage_AssemblyResource,
                            constraint.assembly,
                            constraint.resourceName,
                            lineNumber
                    );
                } else {
                    writer.WriteLine(
                            Resources.SameDataStoresConstraint_FailedMessage_FilePath,
                            constraint.filePath,
                            lineNumber
                    );
                }
                // A null field name means the difference is in structure, such as tables or rows,
                // not in a single value.
                if (fieldName != null) {
                    writer.WriteLine(Resources.SameDataStoresConstraint_FailedMessage_TableAndField, tableName, fieldName);
                } else {
                    writer.WriteLine(Resources.SameDataStoresConstraint_FailedMessage_Table, tableName);
                }
                writer.WriteLine(Resources.SameDataStoresConstraint_FailedMessage_RowNumber, rowNumber);
            }
        }   // class CompareResult
    }   // class SameDataStoresConstraint
}
