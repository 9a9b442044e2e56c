using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

using EvvaVik.ZalriNia.Framework.IO;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// Represents a block of SQL statements.
    /// </summary>
    [Serializable]
    public class SqlStatementBlock
    {
        /// <summary>
        /// Recognises four forms after a '$': "$$" (an escaped dollar, captured as the variable
        /// "$"), "$name" made of word characters, "${...}" and "$(...)". Inside brackets, leading
        /// whitespace is skipped and a doubled closing bracket stands for one literal bracket, e.g.
        /// "${a}}b}" yields the name "a}b". A '$' that fits none of these forms is not matched and
        /// stays in the literal text.
        /// </summary>
        static readonly Regex VariablePartRegex =
            new Regex(@"\$(?:(?<variable>\$)|(?<variable>[\w_]+)|(?<bracket>{)[\s]*(?<variable>(?:[^}]|}})*)}|(?<bracket>\()[\s]*(?<variable>(?:[^)]|\)\))*)\))",
                      RegexOptions.Compiled);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string path;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SqlStatementBlockIdentity identity;

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SqlStatementBlock"/> class.
        /// </summary>
        /// <param name="key">The key of the SQL statement.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> or <paramref name="statement"/> 
        /// is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="key"/> is an empty string.</exception>
        public SqlStatementBlock(string key, string statement) : this((TextFileString)key, (TextFileString)statement, path : null)
        {
        }

        /// <summary>
        /// Initialises a new instance of <see cref="SqlStatementBlock"/> class.
        /// </summary>
        /// <param name="key">The key of the SQL statement.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <param name="path">The path of the file the SQL statement was read from.</param>
        public SqlStatementBlock(TextFileString key, TextFileString statement, string path)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            // Checked before the identity is built from the key text below.
            if (key.Value.Length == 0)
                throw new ArgumentException(Properties.Resources.Argument_EmptyKey, "key");
            if (statement == null)
                throw new ArgumentNullException("statement");

            this.path = path;

            identity = new SqlStatementBlockIdentity(key.Value);
            this.key = key;
            this.statement = statement;
            IList<SqlStatementPart> sqlStatementParts = new List<SqlStatementPart>();

            // An empty statement skips parsing and gets a single empty literal part, so the
            // collection is never empty.
            if (statement.Value.Length > 0)
            {
                StringBuilder sqlStatementBuilder = new StringBuilder();

                // startIndex marks the first character not yet copied into a part.
                int startIndex = 0;
                while (true)
                {
                    Match match = VariablePartRegex.Match(statement.Value, startIndex);

                    string variableName;
                    int variableStatementIndex;

                    if (match.Success)
                    {
                        variableName = match.Groups["variable"].Value;

                        // Strip one '$' from the beginning of all '$$' and
                        // continue searching for the '$' variable.

                        if (variableName == "$")
                        {
                            // Copies the pending text plus the first '$' of the pair; e.g. for
                            // "SELECT $$x" the match is at 7, so 7 - 0 + 1 = 8 characters "SELECT
                            // $" are kept and scanning resumes at 9.
                            sqlStatementBuilder.Append(
                                statement.Value,
                                startIndex,
                                match.Index - startIndex + 1);

                            startIndex = match.Index + match.Length;
                            // No part is added yet, so the escaped dollar joins the literal that
                            // follows; "SELECT $$x" ends up as the single literal "SELECT $x".
                            continue;
                        }

                        variableStatementIndex = match.Index;
                    }
                    else
                    {
                        // With no further match the end of the text acts as the stop, so the
                        // remaining text is flushed and the loop ends below.
                        variableName = null;
                        variableStatementIndex = statement.Value.Length;
                    }

                    // The builder holds text only after a "$$" escape; that text and the pending
                    // text up to the variable form one literal part.
                    if (sqlStatementBuilder.Length > 0)
                    {
                        if (startIndex < variableStatementIndex)
                            sqlStatementBuilder.Append(
                                statement.Value,
                                startIndex,
                                variableStatementIndex - startIndex);

                        sqlStatementParts.Add(
                            new SqlStatementLiteralPart(sqlStatementBuilder.ToString()));

                        // Cleared so the next segment starts empty and the length check above
                        // keeps meaning an escape was seen.
                        sqlStatementBuilder.Length = 0;
                    }
                    else if (startIndex < variableStatementIndex)
                    {
                        sqlStatementParts.Add(
                            new SqlStatementLiteralPart(
                                statement.Value.Substring(
                                    startIndex,
                                    variableStatementIndex - startIndex)));
                    }

                    if (variableName == null)
                        break;

                    try
                    {
                        // Only the bracket form that was matched is unescaped; "$name" and "$$"
                        // have no bracket group.
                        var bracketMatch = match.Groups["bracket"];
                        if (bracketMatch.Success)
                        {
                            switch (bracketMatch.Value)
                            {
                                case "{":
                                    variableName = variableName.Replace("}}", "}");
                                    break;
                                case "(":
                                    variableName = variableName.Replace("))", ")");
                                    break;
                            }
                        }

                        // A name starting with '@' becomes a macro and anything else a variable;
                        // "${}" gives an empty name, which goes to the variable factory.
                        if (variableName.Length > 0 && variableName.ToCharArray(0, 1)[0] == '@')
                            sqlStatementParts.Add(SqlStatementMacroPart.GetInstance(variableName));
                        else
                            sqlStatementParts.Add(SqlStatementVariablePart.GetInstance(variableName));
                    }
                    catch (FormatException e)
                    {
                        long lineNumber;
                        int columnNumber;

                        // Reports the position of the '$' that began the match, not of the name
                        // inside it, and keeps the original exception as the inner one.
                        statement.GetPosition(variableStatementIndex, out lineNumber, out columnNumber);

                        throw new FileFormatException(e.Message, path, lineNumber, columnNumber, e);
                    }

                    // variableStatementIndex equals match.Index here, so this moves past the whole
                    // match.
                    startIndex = variableStatementIndex + match.Length;
                }
            }
            else
            {
                sqlStatementParts.Add(
                    new SqlStatementLiteralPart(string.Empty));
            }

            this.sqlStatementParts = new SqlStatementPartCollection(sqlStatementParts, true);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SqlStatementBlock"/> class.
        /// </summary>
        /// <param name="identity">The identity of the SQL statement.</param>
        /// <param name="parts">The parts that make up the SQL statement.</param>
        /// <exception cref="ArgumentNullException"><paramref name="identity"/> or <paramref name="parts"/> 
        /// is <see langword="null"/>.</exception>
        public SqlStatementBlock(SqlStatementBlockIdentity identity, IList<SqlStatementPart> parts)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (parts == null)
                throw new ArgumentNullException("parts");

            this.identity = identity;
            // A block built from parts has no source path, and its key and statement are rebuilt
            // as text from the identity and the parts.
            this.key = (TextFileString)identity.ToString();

            StringBuilder sqlStatementBuilder = new StringBuilder();

            foreach (SqlStatementPart part in parts)
                sqlStatementBuilder.Append(part.ToString());

            this.statement = (TextFileString)sqlStatementBuilder.ToString();

            // An existing collection is reused as given; any other list is wrapped.
            this.sqlStatementParts = parts as SqlStatementPartCollection;

            if (this.sqlStatementParts == null)
                this.sqlStatementParts = new SqlStatementPartCollection(parts);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SqlStatementBlock"/> class.
        /// </summary>
        /// <param name="identity">The identity of the SQL statement.</param>
        /// <param name="part">The part that make up the SQL statement.</param>
        /// <exception cref="ArgumentNullException"><paramref name="identity"/> or <paramref name="part"/> 
        /// is <see langword="null"/>.</exception>
        public SqlStatementBlock(SqlStatementBlockIdentity identity, SqlStatementPart part)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");
            if (part == null)
                throw new ArgumentNullException("part");

            this.identity = identity;
            this.key = (TextFileString)identity.ToString();
            this.statement = (TextFileString)part.ToString();
            sqlStatementParts = new SqlStatementPartCollection(new SqlStatementPart[] { part }, true);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the identity of the SQL statement.
        /// </summary>
        public SqlStatementBlockIdentity Identity
        {
            get { return identity; }
        }
        /// <summary>
        /// Gets the SQL statement.
        /// </summary>
        public TextFileString Statement
        {
            get { return statement; }
        }

        /// <summary>
        /// Gets the underlying path of the SQL statement block.
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the line number (1-based) of the beginning of the SQL statement block, or 
        /// 0 if the line number is not available.
        /// </summary>
        public long LineNumber
        {
            // Taken from where the key text starts, not the statement.
            get { return key.GetPosition(0).LineNumber; }
        }

        /// <summary>
        /// Gets the parts of the SQL statement.
        /// </summary>
        public SqlStatementPartCollection SqlStatementParts
        {
            get { return sqlStatementParts;}
        }

        #endregion

        #region Equality Members

        /// <summary>
        /// Determines if two <see cref="SqlStatementBlock"/> objects are equal.
        /// </summary>
        /// <param name="o1">The first object to compare.</param>
        /// <param name="o2">The second object to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the objects are equal, <see langword="false"/> otherwise.
        /// </returns>
        public static bool operator ==(SqlStatementBlock o1, SqlStatementBlock o2)
        {
            // A null left side is equal only to a null right side; a null right side reaches
            // Equals and returns false there.
            if (!ReferenceEquals(o1, null))
                return o1.Equals(o2);

            return ReferenceEquals(o2, null);
        }

        /// <summary>
        /// Determines if two <see cref="SqlStatementBlock"/> objects are not equal.
        /// </summary>
        /// <param name="o1">The first object to compare.</param>
        /// <param name="o2">The second object to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the objects are not equal, <see langword="false"/> otherwise.
        /// </returns>
        public static bool operator !=(SqlStatementBlock o1, SqlStatementBlock o2)
        {
            return !(o1 == o2);
        }

        /// <summary>
        /// Returns a hash code for the value.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals; identity, path and parts play no part in either.
            return key.GetHashCode() ^ statement.GetHashCode();
        }

        /// <summary>
        /// Determines whether an instance of <see cref="SqlStatementBlock"/> class is 
        /// equal to the specified object.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns>
        /// <see langword="true"/> if the object is equal to the value; otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            SqlStatementBlock other = obj as SqlStatementBlock;

            // The != here goes through the overloaded operator, which ends at Equals(null)
            // returning false without looping.
            return other != null &&
                   key.Equals(other.key) &&
                   statement.Equals(other.statement);
        }

        /// <summary>
        /// Returns a String that represents the current <see cref="SqlStatementBlock"/> object.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="SqlStatementBlock"/>.
        /// </returns>
        public override string ToString()
        {
            return identity + " = " + statement;
        }
        #endregion

        #region Fields
        private readonly TextFileString key;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TextFileString statement;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SqlStatementPartCollection sqlStatementParts;
        #endregion
    }
}
