/*
 * Checks database contents against tab-separated expected data read from a text stream. With a
 * transaction, the stream holds blocks separated by blank lines. Each block is a table line
 * (table, optional WHERE and ORDER BY) or a {{{ ... }}} SQL block, then a header of field names,
 * then one line per expected row; with a data reader, the stream holds a single header and its
 * rows. Each block is handled by a TableQuery, which runs or reads the query in Begin, checks rows
 * one at a time in Compare, and reports leftover result rows in Complete. Mismatches go to the
 * notify callback, and a false return from it stops the whole comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Test.Properties;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Text;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// データベース上のレコードと外部データを比較します。
    /// </summary>
    public static class DbDataComparer
    {
        /// <summary>
        /// Matches ${name} placeholders in expected values; the name may not contain $, {, : or }.
        /// </summary>
        private static readonly Regex VariableRegex = new Regex(@"\${(?<name>[^${:}]+)}", RegexOptions.ExplicitCapture);
        /// <summary>
        /// Used for {{{ }}} query text, where $(name) is accepted as well as ${name}.
        /// </summary>
        private static readonly Regex Variable2Regex = new Regex(@"\$({(?<name>[^${:}]+)}|\((?<name>[^$(:)]+)\))", RegexOptions.ExplicitCapture);

        /// <summary>
        /// データベーストランザクションから実行したクエリと外部データとの比較を行います。
        /// </summary>
        /// <param name="transaction">データベーストランザクション</param>
        /// <param name="stream">外部データのストリーム</param>
        /// <param name="variables">比較後変数として使われる匿名オブジェクトやディレクトリ</param>
        /// <param name="notify">不一致が見つかった場合の処理</param>
        /// <returns>外部データがすべて一致した場合はtrueを、それ以外はfalseを返します。</returns>
        /// <exception cref="InvalidDataException">不正な外部データがあります。</exception>
        /// <exception cref="DbException">クエリの実行に失敗しました。</exception>
        public static bool Compare(ICommonDbTransaction transaction, Stream stream, IDictionary<string, object> variables, DbDataComparerNotify notify)
        {
            using (var reader = new AutoDetectEncodingStreamReader(stream))
            {
                // Holds the block being read and is null between blocks. failure stays true once
                // any mismatch has been notified, even if notify asked to continue.
                TableQuery tableQuery = null;
                var failure = false;
                try
                {
                    // lineNumber is 1-based and counts every line read, comments and query lines
                    // included, so notify can point at the file line.
                    for (var lineNumber = 0; ;)
                    {
                        var line = reader.ReadLine();
                        lineNumber++;
                        // A blank line or the end of the stream closes the current block. Complete
                        // reports any result rows beyond the expected ones before the block is
                        // released.
                        if (string.IsNullOrEmpty(line))
                        {
                            if (tableQuery != null)
                            {
                                // A false return from Complete means notify asked to stop.
                                if (!tableQuery.Complete(lineNumber, ref failure))
                                {
                                    return false;
                                }

                                tableQuery.Dispose();
                                tableQuery = null;
                            }

                            if (line == null)
                            {
                                // At end of stream the result is true only if no block reported a
                                // mismatch.
                                return !failure;
                            }

                            continue;
                        }

                        // Lines starting with # are comments outside a {{{ }}} query block.
                        if (line[0] == '#')
                        {
                            continue;
                        }

                        if (tableQuery == null)
                        {
                            // クエリの始まり
                            if (line != "{{{")
                            {
                                // 通常
                                tableQuery = new TableQuery(lineNumber, transaction, notify, line);
                            }
                            else
                            {
                                // クエリ指定(複数行)
                                var queryLineNumber = lineNumber;
                                var query = new StringBuilder();
                                // Lines up to }}} form the SQL text, with blank ones dropped. If
                                // the stream ends first, the text read so far becomes the query.
                                while ((line = reader.ReadLine()) != null)
                                {
                                    lineNumber++;

                                    if (line == "}}}")
                                    {
                                        // クエリ指定(複数行) の終了
                                        break;
                                    }

                                    if (line.Length == 0)
                                    {
                                        continue;
                                    }

                                    query.AppendLine(line);
                                }

                                // The block's line number is the one holding {{{. Variables in the
                                // SQL are resolved here, so a missing one throws before any query
                                // runs.
                                tableQuery = new TableQuery(queryLineNumber, transaction, notify, query, variables);
                            }
                        }
                        else if (!tableQuery.IsComparing)
                        {
                            // 条件部の読み込み
                            tableQuery.Begin(line);
                        }
                        else if (!tableQuery.Compare(lineNumber, line, variables, ref failure))
                        {
                            // notify returned false on a mismatch, so the loop ends and false is
                            // returned; the finally block releases the open query.
                            break;
                        }
                    }

                    return false;
                }
                finally
                {
                    // This also runs when Begin or Compare throws, so an open command and reader
                    // are not left behind.
                    if (tableQuery != null)
                    {
                        tableQuery.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// データリーダーと外部データを比較します。
        /// </summary>
        /// <param name="reader">データリーダー</param>
        /// <param name="stream">外部データのストリーム</param>
        /// <param name="variables">変数</param>
        /// <param name="notify">不一致が見つかった場合の処理</param>
        /// <returns>外部データがすべて一致した場合はtrueを、それ以外はfalseを返します。</returns>
        /// <exception cref="InvalidDataException">不正な外部データがあります。</exception>
        /// <exception cref="DbException">クエリの実行に失敗しました。</exception>
        public static bool Compare(ICommonDbDataReader reader, Stream stream, IDictionary<string, object> variables, DbDataComparerNotify notify)
        {
            using (var streamReader = new AutoDetectEncodingStreamReader(stream))
            {
                TableQuery tableQuery = null;
                var failure = false;
                try
                {
                    for (var lineNumber = 0; ;)
                    {
                        var line = streamReader.ReadLine();
                        lineNumber++;
                        // Blank lines before the header are skipped. After the header, the first
                        // blank line or end of stream ends the comparison, so only one block is
                        // read and anything after it is ignored.
                        if (string.IsNullOrEmpty(line))
                        {
                            if (line != null && tableQuery == null)
                            {
                                continue;
                            }

                            if (tableQuery != null)
                            {
                                if (!tableQuery.Complete(lineNumber, ref failure))
                                {
                                    return false;
                                }

                                tableQuery.Dispose();
                            }

                            // True only if no mismatch or extra row was reported.
                            return !failure;
                        }

                        if (line[0] == '#')
                        {
                            continue;
                        }

                        if (tableQuery == null)
                        {
                            // クエリの始まり
                            tableQuery = new TableQuery(lineNumber, reader, notify);
                            // The first non-comment line is the header; Begin maps each named
                            // field to the reader's column by name instead of running SQL.
                            tableQuery.Begin(line);
                        }
                        else if (!tableQuery.Compare(lineNumber, line, variables, ref failure))
                        {
                            // Stop when notify returns false.
                            break;
                        }
                    }

                    return false;
                }
                finally
                {
                    if (tableQuery != null)
                    {
                        tableQuery.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each placeholder matched by regex with the named entry from variables, using an
        /// empty string for a null value and ToString otherwise; e.g. "${id}" with id = 5 gives
        /// "5". An unknown name throws VariableNotFoundException. Values under four characters are
        /// returned unchanged, since the shortest placeholder, such as ${a}, has four.
        /// </summary>
        private static string ResolveVariable(Regex regex, string value, IDictionary<string, object> variables)
        {
            if (variables == null || value.Length < 4)
            {
                return value;
            }

            return regex.Replace(value, match =>
            {
                var key = match.Groups["name"].Value;
                object variable;
                if (!variables.TryGetValue(key, out variable))
                {
                    // 変数無し
                    throw new VariableNotFoundException(key, (string)null);
                }

                return variable == null ? string.Empty : variable.ToString();
            });
        }

        /// <summary>
        /// クエリの実行、結果の取得や比較を実施します。
        /// </summary>
        private sealed class TableQuery : IDisposable
        {
            /// <summary>
            /// Headers and expected rows are split on tab before any unquoting, so a tab inside
            /// quotes still splits a value.
            /// </summary>
            private const char ColumnSeparatorChar = '\t';
            private static readonly char[] ColumnSeparatorChars = new[] { ColumnSeparatorChar };
            private readonly int tableLineNumber;
            private readonly ICommonDbTransaction transaction;
            private readonly DbDataComparerNotify notify;
            private readonly string tableName;
            private readonly string whereClause;
            private readonly string orderByClause;
            private readonly string query;
            /// <summary>
            /// Holds the header field names; an empty name marks a column that is skipped. This is
            /// non-null once Begin has run, which is what IsComparing reports.
            /// </summary>
            private string[] fieldNames;
            /// <summary>
            /// The 1-based number of the result row last compared or reported.
            /// </summary>
            private int rowNumber;
            private ICommonDbCommand command;
            private ICommonDbDataReader reader;
            /// <summary>
            /// fieldMap[j] is the reader column of the j-th non-empty header name, and
            /// fieldTypeConverters uses the same j.
            /// </summary>
            private int[] fieldMap;
            private TypeConverter[] fieldTypeConverters;

            /// <summary>
            /// Parses a table line of up to three tab-separated items; e.g. "USERS\tAGE &gt;
            /// 20\tNAME" gives table USERS, WHERE AGE &gt; 20 and ORDER BY NAME. Items beyond the
            /// third are ignored.
            /// </summary>
            internal TableQuery(int tableLineNumber, ICommonDbTransaction transaction, DbDataComparerNotify notify, string line)
            {
                this.tableLineNumber = tableLineNumber;
                this.transaction = transaction;
                this.notify = notify;
                var items = line.Split(ColumnSeparatorChars);
                tableName = items[0];

                if (items.Length < 2)
                {
                    return;
                }

                whereClause = items[1];

                if (items.Length < 3)
                {
                    return;
                }

                orderByClause = items[2];
            }

            internal TableQuery(int tableLineNumber, ICommonDbTransaction transaction, DbDataComparerNotify notify, StringBuilder query, IDictionary<string, object> variables)
            {
                this.tableLineNumber = tableLineNumber;
                this.transaction = transaction;
                this.notify = notify;
                this.query = ResolveVariable(Variable2Regex, query.ToString(), variables);
            }

            /// <summary>
            /// Reader mode keeps no transaction or command, and Dispose relies on this to leave the
            /// caller's reader open.
            /// </summary>
            internal TableQuery(int tableLineNumber, ICommonDbDataReader reader, DbDataComparerNotify notify)
            {
                this.tableLineNumber = tableLineNumber;
                this.reader = reader;
                this.notify = notify;
            }

            internal bool IsComparing
            {
                get { return this.fieldNames != null; }
            }

            /// <summary>
            /// 指定した行の内容をもとに、クエリ処理を開始します。
            /// </summary>
            /// <param name="line">テーブル操作の制御文字列</param>
            /// <exception cref="DbException">クエリの実行に失敗しました。</exception>
            /// <exception cref="TypeDeclarationException">フィールドの型が変換できる型でありません。</exception>
            internal void Begin(string line)
            {
                // Only the header is known at this point, and the query and its reader are created
                // from it, so Compare cannot run before Begin.
                this.fieldNames = line.Split(ColumnSeparatorChars);

                int fieldCount;
                if (transaction != null)
                {
                    // The SQL text is either the {{{ }}} query or a SELECT built from the table
                    // line and header, passed to CreateCommand as the option named KEY.
                    this.command = transaction.CreateCommand(SqlTemplate.Empty, "KEY", new SqlStatementOption {
                        {"KEY", query != null ? GetQuery(out fieldCount) : BuildQuery(out fieldCount)}
                    });

                    try
                    {
                        this.reader = this.command.ExecuteReader();
                    }
                    catch (System.Data.Common.DbException ex)
                    {
                        // Provider errors are rethrown as this assembly's DbException, carrying
                        // the block's line number and the SQL or table name, with the original as
                        // the inner exception.
                        throw new DbException(query != null
                            ? string.Format(CultureInfo.CurrentCulture, Resources.Db_DbDataComparer_QueryExecuteError, this.tableLineNumber, this.query, ex.Message)
                            : string.Format(CultureInfo.CurrentCulture, Resources.Db_DbDataComparer_TableExecuteError, this.tableLineNumber, this.tableName, ex.Message), ex);
                    }

                    // The query's columns are taken in header order, so the j-th compared field is
                    // reader column j. A {{{ }}} query must therefore select its columns in the
                    // order of the non-empty header names.
                    this.fieldMap = new int[fieldCount];
                    for (var i = 0; i < fieldCount; i++)
                    {
                        this.fieldMap[i] = i;
                    }
                }
                else
                {
                    // In reader mode GetQuery only counts the non-empty names, and the columns are
                    // found by name.
                    GetQuery(out fieldCount);
                    PrepareFieldMap(fieldCount);
                }

                // Expected values are text, so each compared column needs a converter from string
                // for the reader's field type; otherwise TypeDeclarationException is thrown.
                this.fieldTypeConverters = new TypeConverter[fieldCount];
                for (var i = 0; i < fieldCount; i++)
                {
                    var fieldType = this.reader.GetFieldType(fieldMap[i]);
                    var converter = TypeExtendedDescriptor.GetConverter(fieldType);
                    if (!converter.CanConvertFrom(typeof(string)))
                    {
                        throw new TypeDeclarationException(Resources.TypeDeclaration_DbDataCompare_ConvertFromType, fieldType);
                    }

                    this.fieldTypeConverters[i] = converter;
                }
            }

            /// <summary>
            /// 読み込んだ外部データと、クエリ結果を比較します。
            /// </summary>
            /// <param name="lineNumber">読み込みをした行番号</param>
            /// <param name="line">行データ</param>
            /// <param name="variables">変数</param>
            /// <param name="failure">エンドポイントで失敗していればtrue</param>
            /// <returns>このインスタンスに限りエスケープすべき状態であればfalse</returns>
            internal bool Compare(int lineNumber, string line, IDictionary<string, object> variables, ref bool failure)
            {
                // rowNumber is raised before reading, so the first expected line is row 1 even
                // when the result is already exhausted.
                this.rowNumber++;
                if (!this.reader.Read())
                {
                    // クエリ結果無し
                    failure = true;
                    // The file has more rows than the result. notify gets no column or actual
                    // value, and the whole expected line as the expected value.
                    return this.notify(lineNumber, this.tableName, this.rowNumber, null, null, line);
                }

                // j counts only compared columns while i walks the header, so skipped columns do
                // not shift fieldMap or the converters.
                var j = 0;
                var items = line.Split(ColumnSeparatorChars);
                // The array is at least the reader's field count, since GetValues fills one slot
                // per result column.
                var values = new object[Math.Max(this.fieldTypeConverters.Length, this.reader.FieldCount)];
                this.reader.GetValues(values);
                for (var i = 0; i < fieldNames.Length; i++)
                {
                    var columnName = fieldNames[i];
                    if (columnName.Length == 0)
                    {
                        // 比較対象外
                        continue;
                    }

                    var actual = values[this.fieldMap[j]];

                    object expected;
                    // A line shorter than the header yields null for the missing items, which is
                    // then expected as DBNull.
                    if (!Compare(actual, out expected, i < items.Length ? items[i] : null, this.fieldTypeConverters[j], variables))
                    {
                        failure = true;
                        // Only the first differing column of a row is reported, and notify's
                        // return value decides whether comparing goes on.
                        return notify(lineNumber, tableName, rowNumber, columnName, actual, expected);
                    }

                    j++;
                }

                return true;
            }

            /// <summary>
            /// クエリ結果の完了チェックを行います。
            /// </summary>
            /// <param name="lineNumber">読み込みを行っている現在の行番号</param>
            /// <param name="failure">エンドポイントで失敗していればtrue</param>
            /// <returns>このインスタンスに限りエスケープすべき状態であればfalse</returns>
            internal bool Complete(int lineNumber, ref bool failure)
            {
                try
                {
                    // No reader means Begin never ran, such as a table line with no header; that
                    // counts as success.
                    if (this.reader == null || !this.reader.Read())
                    {
                        // クエリ結果が無いまま終了
                        return true;
                    }

                    // Each remaining result row is an extra row. It is reported with the text from
                    // BuildLine as the actual value and no expected value.
                    failure = true;
                    do
                    {
                        rowNumber++;

                        // 通知
                        if (!notify(lineNumber, tableName, rowNumber, null, BuildLine(), null))
                        {
                            return false;
                        }
                    }
                    while (this.reader.Read());
                    return true;
                }
                finally
                {
                    // The query is released in every case, including when notify stops or throws.
                    Dispose();
                }
            }

            /// <inheritdoc/>
            public void Dispose()
            {
                // In reader mode the reader belongs to the caller and is left open.
                if (transaction == null)
                {
                    // リーダ利用でトランザクションを作っていない時
                    return;
                }

                // The reader is closed before its command, and the command is still disposed if
                // closing the reader throws.
                try
                {
                    if (this.reader != null)
                    {
                        this.reader.Dispose();
                    }
                }
                finally
                {
                    if (this.command != null)
                    {
                        this.command.Dispose();
                    }
                }
            }

            /// <summary>
            /// 実際の値と文字列として表現された期待値を比較します。
            /// </summary>
            /// <param name="actual">実際の値</param>
            /// <param name="expected">期待値</param>
            /// <param name="column">期待値を表す文字列</param>
            /// <param name="typeConverter">期待値の文字列から型に変換するロジック</param>
            /// <param name="variables">変数</param>
            /// <returns>比較して一致した場合はtrueを、それ以外の場合はfalse</returns>
            private static bool Compare(object actual, out object expected, string column, TypeConverter typeConverter, IDictionary<string, object> variables)
            {
                // An empty or missing item means NULL: expected is DBNull.Value, which equals only
                // a DBNull actual value.
                if (string.IsNullOrEmpty(column))
                {
                    // 空のカラム
                    expected = DBNull.Value;
                }
                else
                {
                    if (column.Length >= 2)
                    {
                        // Quoted text is unquoted with TextUtility, then still goes through
                        // variable resolution and type conversion below.
                        if (column[0] == '"' && column[column.Length - 1] == '"')
                        {
                            // 文字列
                            column = TextUtility.UnquoteCommonString(column);
                        }
                        else if (column[0] == '/' && (column[column.Length - 1] == '/' || (column.Length >= 3 && column.EndsWith("/i", StringComparison.Ordinal))))
                        {
                            // 正規表現
                            expected = column;
                            // This handles the regex form /pattern/ or /pattern/i. E.g. "/ab+/i"
                            // gives lastSplitIndex 3 and pattern Substring(1, 6 - 3) = "ab+" with
                            // IgnoreCase; "/ab+/" gives Substring(1, 5 - 2) = "ab+".
                            var lastSplitIndex = column[column.Length - 1] == '/' ? 2 : 3;
                            // The actual value is matched as text: empty for null or DBNull,
                            // round-trip "O" format for DateTime, and the converter's string
                            // otherwise. IsMatch is unanchored, so the pattern may match any part
                            // of the text. expected holds the raw /.../ text for notify.
                            return Regex.IsMatch(actual == null || actual == DBNull.Value ? string.Empty : actual is DateTime ? ((DateTime)actual).ToString("O", CultureInfo.InvariantCulture) : (typeConverter.ConvertToString(actual) ?? string.Empty), column.Substring(1, column.Length - lastSplitIndex), column[column.Length - 1] == 'i' ? RegexOptions.IgnoreCase : RegexOptions.None);
                        }

                        // Placeholders are resolved after unquoting, and only in ${name} syntax.
                        column = ResolveVariable(VariableRegex, column, variables);
                    }

                    // Converting to the column's type makes the comparison on typed values; e.g.
                    // "10" equals an Int32 column holding 10.
                    expected = typeConverter.ConvertFrom(column);
                }

                return actual.Equals(expected);
            }

            /// <summary>
            /// 読み込んだデータからファイルの形式に整形します。
            /// </summary>
            /// <returns>比較再指定しプロセスで出力できるように整形した文字列</returns>
            private string BuildLine()
            {
                // Renders the current reader row in the file's format, with values joined by tabs
                // and empty header slots left empty so the columns line up. E.g. header
                // "ID\t\tNAME" with values 1 and "A" gives "1\t\tA".
                var item = 0;
                var values = new object[Math.Max(this.fieldTypeConverters.Length, this.reader.FieldCount)];
                var line = new StringBuilder();
                this.reader.GetValues(values);
                for (var i = 0; i < fieldNames.Length; i++)
                {
                    if (i > 0)
                    {
                        line.Append(ColumnSeparatorChar);
                    }

                    var columnName = fieldNames[i];
                    if (columnName.Length == 0)
                    {
                        continue;
                    }

                    // Each value is turned into text by the same converter used to parse expected
                    // values.
                    line.Append(this.fieldTypeConverters[item].ConvertTo(values[this.fieldMap[item]], typeof(string)));
                    item++;
                }

                return line.ToString();
            }

            /// <summary>
            /// クエリに出力されるフィールド数を算出します。
            /// </summary>
            /// <param name="fieldCount">クエリに出力されるフィールド数</param>
            /// <returns>クエリ</returns>
            private string GetQuery(out int fieldCount)
            {
                // Counts the non-empty header names. In reader mode the returned query is null and
                // is not used.
                fieldCount = 0;
                foreach (var fieldName in fieldNames)
                {
                    if (fieldName.Length == 0)
                    {
                        continue;
                    }

                    fieldCount++;
                }

                return query;
            }

            /// <summary>
            /// クエリのビルドを行います。
            /// </summary>
            /// <param name="fieldCount">クエリに出力されるフィールド数</param>
            /// <returns>クエリ</returns>
            private string BuildQuery(out int fieldCount)
            {
                // Builds SELECT <fields> FROM <table> [WHERE ...] ORDER BY ..., with names escaped
                // by the connection's utility. E.g. header "ID\t\tNAME" on table T with no other
                // items gives SELECT ID, NAME FROM T ORDER BY ID, NAME.
                var dbUtility = transaction.Connection.Utility;
                var sql = new StringBuilder();
                sql.Append("SELECT ");
                fieldCount = 0;
                var sb = new StringBuilder();
                foreach (var fieldName in fieldNames)
                {
                    if (fieldName.Length == 0)
                    {
                        continue;
                    }

                    if (fieldCount > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(dbUtility.EscapeFieldName(fieldName));
                    fieldCount++;
                }

                sql.Append(sb);
                sql.Append(" FROM ");
                sql.Append(dbUtility.EscapeTableName(tableName, null));

                // WHERE and ORDER BY text from the table line is inserted as written, without
                // escaping.
                if (!string.IsNullOrEmpty(whereClause))
                {
                    sql.Append(" WHERE ");
                    sql.Append(this.whereClause);
                }

                sql.Append(" ORDER BY ");
                // Without an ORDER BY item the selected fields are used, which gives a fixed row
                // order to compare against.
                sql.Append(orderByClause ?? sb.ToString());

                return sql.ToString();
            }

            /// <summary>
            /// 出力順と読み込み時のフィールドインデックスのマップを作成<see cref="ICommonDbDataReader.GetOrdinal(string)"/>
            /// </summary>
            /// <param name="fieldCount">クエリに出力されるフィールド数</param>
            private void PrepareFieldMap(int fieldCount)
            {
                // Looks up each non-empty header name in the reader, so the file's column order
                // need not match the reader's.
                this.fieldMap = new int[fieldCount];
                var j = 0;
                foreach (var fieldName in fieldNames)
                {
                    if (fieldName.Length == 0)
                    {
                        continue;
                    }

                    this.fieldMap[j] = this.reader.GetOrdinal(fieldName);
                    j++;
                }
            }
        }
    }
}
