/*
 * Writes beans and text data files into the database. Insert builds an INSERT from the bean's
 * effective fields and lets an identity field take a sequence expression or the database's own
 * value. It then writes the generated key back into the bean, in the same command when the dialect
 * runs several statements at once, or with a second GetSeqVal command otherwise. Import reads a
 * stream line by line. Tab-separated table blocks, each opened by a definition line and a column
 * line, are inserted through one InsertCommand per block, and lines between {{{ and }}} run as raw
 * SQL. Variable references in data and commands are replaced from the caller's dictionary by
 * ResolveVariable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.Data {
  public static partial class DbDataOperator {
    /// <summary>
    /// Matches ${name} references, as used in plain data cells; the name may not contain $, {, : or
    /// }.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex VariableRegex = new System.Text.RegularExpressions.Regex("\\${(?<name>[^${:}]+)}", System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
    /// <summary>
    /// Accepts $(name) as well as ${name}; it is used for raw command blocks and backtick query
    /// cells.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Variable2Regex = new System.Text.RegularExpressions.Regex("\\$({(?<name>[^${:}]+)}|\\((?<name>[^$(:)]+)\\))", System.Text.RegularExpressions.RegexOptions.ExplicitCapture);

    /// <summary>すべての情報を<paramref name="transaction"/>上のデータベースに挿入します。</summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static void Insert<T>(ICommonDbTransaction transaction, T bean) {
      Insert(transaction, bean, false);
    }

    /// <summary>すべての情報を<paramref name="transaction"/>上のデータベースに挿入します。</summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "OK, Complex.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "OK. Very complication.")]
    public static void Insert<T>(ICommonDbTransaction transaction, T bean, bool useInstanceType) {
      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      DbTableInfo tableInfo = DbTableInfoManager.Get(useInstanceType ? bean.GetType() : typeof(T));
      // Checked before any SQL is built, so a type mapped as not insertable fails without touching
      // the database.
      if (!tableInfo.CanInsert) {
        throw new InvalidOperationException(Utility.Format(Properties.Resources.InvalidOperation_DbTableManager_CanNotInsert, bean.GetType().FullName));
      }

      ICommonDbUtility utility = transaction.Connection.Utility;
      StringBuilder fieldNames = new StringBuilder();
      StringBuilder fieldValues = new StringBuilder();
      IDictionary<string, object> parameterValues = new Collection.OrderedDictionary<string, object>();

      // シーケンスが使用できる場合は識別フィールドをセットしない
      string schemaName = tableInfo.GetSchema(bean);

      // Set when an identity field is left to a sequence or to the database and can be written
      // back into the bean; it decides whether the generated key is read after the INSERT.
      bool seqValueIsNotAssigned = false;
      foreach (DbFieldInfo fieldInfo in tableInfo.FieldInfos) {
        // 参照のみのフィールドや他テーブルメンバーは除外
        if (!(fieldInfo.CanRead && fieldInfo.TableInfo == null && fieldInfo.IsTargetForChange(typeof(T)))) {
          continue;
        }

        object value = fieldInfo.GetValue(bean);
        bool hasValue = fieldInfo.IsEffective(value);          // 設定されていない場合はfalse
        bool isEnabled = hasValue && fieldInfo.HasValue(value);       // 設定されているかつ値ありであればtrue（Nullableの時にnullはfalse）
        string sequenceValueExpression = null;

        // An identity field holding a real value is inserted like any other field. Without one, it
        // is written as the dialect's sequence expression when the table can select its identity
        // value and an expression is supplied; otherwise it is left out so the database assigns
        // it. In both cases the key is read back afterwards if the field is writable.
        if (fieldInfo.IsIdentity) {
          if (isEnabled) {
            // (Identityフィールドに一般の値が設定されている)
          }
          else {
            seqValueIsNotAssigned = fieldInfo.CanWrite;

            sequenceValueExpression =
              tableInfo.CanSelectIdentityValue // (Identityフィールド直読み可能) 
              ? utility.GetNextSequenceValueForInsert(tableInfo.SequenceName, schemaName) : null;

            if (sequenceValueExpression != null) {
              // (取得可能) →書き込むフィールドに含める
            }
            else {
              continue; // (取得不可) →書き込むフィールドに含めない
            }
          }
        }
        else {
          if (!hasValue) {
            continue; // 値が設定されていない場合はInsert対象外
          }
        }

        // フィールド（と値）をリストに積む
        if (fieldNames.Length > 0) {     // カンマ区切りのカンマ
          // Both lists grow together, so every field name has exactly one value entry at the same
          // position.
          fieldNames.Append(", ");
          fieldValues.Append(", ");
        }
        fieldNames.Append(utility.EscapeFieldName(fieldInfo.Name));

        if (sequenceValueExpression != null) {
          // シーケンシャルな値
          fieldValues.Append(sequenceValueExpression);
        }
        else if (isEnabled || fieldInfo.IsDbNull(value)) {
          // 一般の値
          // パラメータ使用
          string parameterName = "T_" + utility.EscapeParameterName(fieldInfo.Name);
          // Real values and explicit database nulls both become T_ parameters, and a DB-null value
          // is sent as DBNull.Value.
          fieldValues.Append(utility.CreateParameterMarker(parameterName));
          parameterValues.Add(parameterName, isEnabled ? fieldInfo.CorrectValue(value) : DBNull.Value);
        }
        else if (fieldInfo.IsDbDefault(value)) {
          // (DBデフォルト) 
          fieldValues.Append(fieldInfo.DefaultExpression);
        }
        else {
          throw new ZalriNiaException(Properties.Resources.ZalriNia_DbTableManager_FieldState);   // 通常ここに来ない。
        }
      }

      #region スロー
      // With no insertable field the statement needs the dialect's default-values form; when the
      // dialect does not support it, the bean is rejected before any SQL runs.
      if (fieldNames.Length == 0 && !utility.SupportsInsertDefaultValues) {
        throw new ArgumentException(Properties.Resources.Argument_DbTableManager_TargetFieldNotFound, "bean");
      }
      #endregion

      // 主キーが書き込まれる場合は、書き込んだ値を返す。
      SqlStatementOption option = new SqlStatementOption {
        { "Insert_TableName", utility.EscapeTableName(tableInfo.Name, schemaName) },
        { "Insert_FieldNames", fieldNames.ToString() },
        { "Insert_FieldValues", fieldValues.ToString() },
        { "Insert_SeqVal", seqValueIsNotAssigned && utility.SupportsMultiStatement ? "; " + utility.GetCurrentSequenceValueAfterInsert(tableInfo.SequenceName, schemaName) : string.Empty },
      };

      // InsertDefault is chosen when no field was collected and the dialect supports it. When the
      // key must be read back and the dialect runs several statements at once, Insert_SeqVal has
      // appended the current-value statement after a semicolon, so one ExecuteScalar both inserts
      // the row and returns the key.
      using (ICommonDbCommand command = transaction.CreateCommand(Template, (fieldNames.Length == 0 && utility.SupportsInsertDefaultValues) ? "InsertDefault" : "Insert", option)) {
        foreach (KeyValuePair<string, object> keyValue in parameterValues) {
          command.Parameters.Add(keyValue.Key, keyValue.Value);
        }

        object lastId;
        if (seqValueIsNotAssigned && utility.SupportsMultiStatement) {
          #region 書き込んだ値を取得する
          // (書き込んだ値を取得する処理をSQLを結合して実行する)
          lastId = command.ExecuteScalar();
          // A null scalar means the combined statement returned no key, which is reported as
          // missing data for the identity field.
          if (lastId == null) {
            // 通常は発生しないが、STANDBYの場合とINSERT文から最終値を取得できない場合発生する
            throw new MissingDataException(tableInfo.IdentityFieldInfo.Name);
          }

          Logging.Data.Debug(Logging.DataDbDataOperatorIdentityByInsert, Properties.Resources.Log_Data_DbTableManager_IdentityByInsert, lastId);
          // The key is written into the bean's identity field, so the caller sees the value the
          // database assigned.
          tableInfo.IdentityFieldInfo.SetValue(bean, lastId, false);
          return;
          #endregion
        }
        else {
          // 値を後から取得しない場合
          command.ExecuteNonQuery();
          // With no key to read back the insert is complete; otherwise control leaves the using
          // block and the code below reads the key with a separate statement.
          if (!seqValueIsNotAssigned) {
            // 書き込んだ値を取得しない場合は終わり
            return;
          }
        }
      }

      #region 書き込んだ値を取得する（つづき）
      // MULTI_STATEMENT非対応
      // 後から、シーケンシャルな値を取得するステートメントで値を取得する
      SqlStatementOption sequenceValueOption = new SqlStatementOption {
        { "GetSeqVal_Statement", utility.GetCurrentSequenceValueAfterInsert(tableInfo.SequenceName, schemaName) },
      };
      // Runs on the same transaction right after the INSERT command is disposed, using the
      // dialect's current-value statement.
      using (ICommonDbCommand command = transaction.CreateCommand(Template, "GetSeqVal", sequenceValueOption)) {
        object lastId = command.ExecuteScalar();
        if (lastId == null) {
          // 通常は発生しないが、STANDBYの場合とINSERT文から最終値を取得できない場合発生する
          throw new MissingDataException(tableInfo.IdentityFieldInfo.Name);
        }

        Logging.Data.Debug(Logging.DataDbDataOperatorIdentityByInsert, Properties.Resources.Log_Data_DbTableManager_IdentityByInsert, lastId);
        tableInfo.IdentityFieldInfo.SetValue(bean, lastId, false);
      }
      #endregion
    }

    #region IMPORT

    /// <summary><paramref name="stream"/>から読み取ったデータを<paramref name="transaction"/>上のデータベースに取り込みます。</summary>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="stream">読み取り元のストリーム。</param>
    /// <returns>影響を受けた行数。</returns>
    public static int Import(ICommonDbTransaction transaction, Stream stream) {
      return Import(transaction, stream, null);
    }

    /// <summary><paramref name="stream"/>から読み取ったデータを<paramref name="transaction"/>上のデータベースに取り込みます。</summary>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="stream">読み取り元のストリーム。</param>
    /// <param name="variables">データ中で参照する変数。</param>
    /// <returns>影響を受けた行数。</returns>
    public static int Import(ICommonDbTransaction transaction, Stream stream, IDictionary<string, object> variables) {
      return ImportImpl(transaction, stream, variables);
    }

    /// <summary>
    /// Parses the stream as a small state machine. commandLines is non-null inside a {{{ … }}}
    /// block, insertCommand is non-null inside a table block, and Prepared tells whether that
    /// block's column line has been read. Returns the sum of affected-row counts from all inserts
    /// and commands. insertCommand is disposed in finally, so its command is released both at the
    /// normal end and on error.
    /// </summary>
    private static int ImportImpl(ICommonDbTransaction transaction, Stream stream, IDictionary<string, object> variables) {
      using (Framework.IO.AutoDetectEncodingStreamReader sr = new Framework.IO.AutoDetectEncodingStreamReader(stream)) {
        InsertCommand insertCommand = null;
        StringBuilder commandLines = null;
        try {
          int result = 0;
          int lineCounter = 0;
          while (true) {
            string row = sr.ReadLine();
            // Counted right after each read, so the number given to DataFileException is the
            // 1-based line that failed.
            lineCounter++;
            if (commandLines != null) {
              // End of file also closes an open command block, so an unterminated {{{ block is
              // still executed.
              if (row == null || row == "}}}") {
                result += ExecuteNonQuery(transaction, ResolveVariable(Variable2Regex, commandLines.ToString(), variables));
                commandLines = null;
                if (row != null) {
                  continue; // ( "}}}" だった場合の処理 )
                }
                break; // ( EOF だった場合は終了 )
              }
              // Inside a block every line, empty and # lines included, becomes part of the command
              // text.
              commandLines.AppendLine(row);
            }
            else {
              // An empty line closes the current table block, so the next non-comment line is read
              // as a new table definition; end of file closes the block the same way.
              if (string.IsNullOrEmpty(row)) {
                // 空列の処理
                if (insertCommand != null) {
                  insertCommand.Dispose();
                  insertCommand = null;
                }
                if (row != null) {
                  continue; // ( "" だった場合の処理 )
                }
                break; // ( EOF だった場合は終了 )
              }
              else if (row[0] == '#') {
                // 注釈列の処理
                // (何もしない)
              }
              else if (row == "{{{") {
                // 複数行コマンド開始行の処理
                commandLines = new StringBuilder();
              }
              else {
                // The first line of a block defines the table and clears or prepares it, the
                // second names the columns, and every later line is a row; e.g. the lines t, then
                // id<TAB>name, then 1<TAB>x insert one row into t.
                try {
                  if (insertCommand == null) {
                    // 最初のテーブル定義の行
                    insertCommand = new InsertCommand(transaction, row);
                  }
                  else if (!insertCommand.Prepared) {
                    // カラム設定の行
                    insertCommand.Prepare(row);
                  }
                  else {
                    // データ設定の行
                    result += insertCommand.Insert(row, variables);
                  }
                }
                catch (Exception e) {
                  // Failures in definition, column and row lines are wrapped together with the
                  // line number; failures in command blocks are not wrapped.
                  throw new DataFileException(Properties.Resources.DataFile_DbDataOperator_ExceptionOccurred, lineCounter, e);
                }
              }
            }
          }
          return result;
        }
        finally {
          if (insertCommand != null) {
            insertCommand.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Returns the text unchanged when no dictionary is given, or when the text is shorter than
    /// ${k}, the shortest possible reference at four characters. Each match is replaced by the
    /// variable's string form, and a null value gives an empty string. An unknown name throws
    /// VariableNotFoundException. E.g. ${id} with id = 5 becomes 5.
    /// </summary>
    private static string ResolveVariable(System.Text.RegularExpressions.Regex regex, string value, IDictionary<string, object> variables) {
      if (variables == null || value.Length < 4/* ${k} */) {
        return value;
      }
      return regex.Replace(value,
        delegate(System.Text.RegularExpressions.Match match) {
          string name = match.Groups["name"].Value;
          object val;
          if (!variables.TryGetValue(name, out val)) {
            throw new VariableNotFoundException(name, (string)null);
          }
          if (val == null) {
            return string.Empty;
          }
          return val.ToString();
        }
      );
    }

    /// <summary>
    /// Runs an arbitrary statement through the template's Command section and returns its
    /// affected-row count.
    /// </summary>
    private static int ExecuteNonQuery(ICommonDbTransaction transaction, string commandText) {
      using (ICommonDbCommand command = transaction.CreateCommand(Template, "Command", new SqlStatementOption { { "Command_Statement", commandText } })) {
        return command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Holds one prepared INSERT for a table block of an import file. The constructor clears the
    /// table and resets its sequence as the definition line asks. Prepare builds the command from
    /// the column line, and Insert binds each data row to that same command and executes it. The
    /// instance owns the command and disposes it.
    /// </summary>
    [DebuggerDisplay("\\{Table = {tableName}\\}")]
    private sealed class InsertCommand : IDisposable {
      private const char ColumnSeparatorChar = '\t';
      private static readonly char[] ColumnSeparatorChars = new char[] { ColumnSeparatorChar };

      private readonly ICommonDbTransaction transaction;
      private readonly string tableName;
      private string[] fieldNames;
      private ICommonDbCommand command;
      private ICommonDbParameter[] parameters;

      /// <summary>
      /// The definition line is tab-separated into table name, mode or delete condition, sequence
      /// name and next sequence value, and only the table name is required. Without a mode column,
      /// ResetIdentity applies. Text that is not a mode keyword is taken as a delete condition
      /// under that same mode, so only matching rows are cleared before the sequence reset.
      /// </summary>
      internal InsertCommand(ICommonDbTransaction transaction, string line) {
        this.transaction = transaction;
        TableDefineColumns columns = new TableDefineColumns(line);
        if (columns.TableName == null) {
          throw new FormatException(Properties.Resources.Format_DbDataOperator_TableNameIsEmpty);
        }
        tableName = columns.TableName;

        Mode mode = Mode.ResetIdentity;
        string condition = null;
        if (columns.ModeOrCondition != null) {
          switch (columns.ModeOrCondition.ToUpperInvariant()) {
            case "R":
            case "RESETIDENTITY":
            case "RESET":
            case "":
              mode = Mode.ResetIdentity;
              break;
            case "T":
            case "TRUNCATE":
            case "C":
            case "CLEAR":
              mode = Mode.Truncate;
              break;
            case "A":
            case "APPEND":
            case "I":
            case "INSERT":
              mode = Mode.Append;
              break;
            default:
              // モード以外は削除条件
              condition = columns.ModeOrCondition;
              break;
          }
        }

        // Truncate clears rows without touching the sequence, and ResetIdentity clears and then
        // resets. Append keeps existing rows and resets the sequence only when a next value is
        // given. The sequence name falls back to the table name; e.g. t<TAB>A<TAB>s<TAB>100 keeps
        // the rows of t and resets sequence s with 100.
        switch (mode) {
          case Mode.Truncate:
          case Mode.ResetIdentity:
            ClearTable(transaction, tableName, condition);
            if (mode == Mode.ResetIdentity) {
              ResetSequence(transaction, columns.SequenceName ?? columns.TableName, columns.NextValue);
            }
            break;
          default:
            if (columns.NextValue != null) {
              ResetSequence(transaction, columns.SequenceName ?? columns.TableName, columns.NextValue);
            }
            break;
        }
      }

      /// <summary>
      /// Becomes true once the column line has been read.
      /// </summary>
      internal bool Prepared {
        get { return fieldNames != null; }
      }

      public void Dispose() {
        if (command != null) {
          command.Dispose();
        }
      }

      /// <summary>
      /// Parameter slots are indexed by column position, with null for skipped columns, so Insert
      /// can bind data cells by the same index. Parameters are created once, and only their values
      /// change from row to row.
      /// </summary>
      internal void Prepare(string line) {
        fieldNames = line.Split(ColumnSeparatorChars, StringSplitOptions.None);
        string[] parameterNames;
        BuildCommand(out parameterNames);
        parameters = new ICommonDbParameter[parameterNames.Length];
        for (int i = 0; i < parameterNames.Length; i++) {
          if (parameterNames[i] != null) {
            ICommonDbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterNames[i];
            parameters[i] = parameter;
            command.Parameters.Add(parameter);
          }
        }
      }

      /// <summary>
      /// Binds each data cell to the parameter at the same column position and executes the command
      /// once, returning its affected-row count. Cells in skipped columns, and cells beyond the
      /// last column of the column line, are ignored.
      /// </summary>
      internal int Insert(string line, IDictionary<string, object> variables) {
        string[] values = line.Split(ColumnSeparatorChars, StringSplitOptions.None);
        for (int i = 0; i < parameters.Length; i++) {
          if (parameters[i] == null) {
            continue;
          }

          // A short row sets this and every later parameter to null; e.g. with three columns, a
          // one-cell row sets columns two and three to null.
          if (values.Length <= i) {
            // 足りない列はnull
            for (; i < parameters.Length; i++) {
              if (parameters[i] != null) {
                parameters[i].Value = null;
              }
            }
            break;
          }

          string text = values[i];
          object value;
          // An empty cell means null. A cell wrapped in backticks is run as a scalar query after
          // variable resolution, and its result is used. A cell of two or more characters has
          // surrounding double quotes removed and ${…} references resolved. A single character is
          // used as is, without resolution.
          if (string.IsNullOrEmpty(text)) {
            value = null;
          }
          else if (text.Length >= 2 && text[0] == '`' && text[text.Length - 1] == '`') {
            // クエリの結果値
            value = GetValue(transaction, ResolveVariable(Variable2Regex, text.Substring(1, text.Length - 2), variables));
          }
          else if (text.Length >= 2) {
            if (text[0] == '"' && text[text.Length - 1] == '"') {
              text = Framework.Text.TextUtility.UnquoteCommonString(text);
            }
            value = ResolveVariable(VariableRegex, text, variables);
          }
          else {
            value = text;
          }
          parameters[i].Value = value;
        }
        return command.ExecuteNonQuery();
      }

      /// <summary>
      /// Deletes all rows, or only the rows matching condition through the ClearWithCondition
      /// section; the table name is escaped without a schema.
      /// </summary>
      private static void ClearTable(ICommonDbTransaction transaction, string tableName, string condition) {
        SqlStatementOption option = new SqlStatementOption {
          { "Clear_TableName", transaction.Connection.Utility.EscapeTableName(tableName, null) },
          { "Clear_Condition", condition ?? string.Empty },
        };
        using (ICommonDbCommand command = transaction.CreateCommand(Template, condition == null ? "Clear" : "ClearWithCondition", option)) {
          command.ExecuteNonQuery();
        }
      }

      /// <summary>
      /// DBNull and a missing result both become null, so the parameter gets the same value as for
      /// an empty cell.
      /// </summary>
      private static object GetValue(ICommonDbTransaction transaction, string query) {
        using (ICommonDbCommand command = transaction.CreateCommand(Template, "Query", new SqlStatementOption { { "Query_Statement", query } })) {
          object value = command.ExecuteScalar();
          return value != null && value != DBNull.Value ? value : null;
        }
      }

      /// <summary>
      /// Builds the INSERT column list and marker list from fieldNames, skipping empty names and
      /// names wrapped in parentheses such as (memo), so those columns are not imported.
      /// parameterNames keeps one slot per column, null where a column is skipped. With no
      /// importable column, the ImportDefault section is used when the dialect supports inserting
      /// defaults.
      /// </summary>
      private void BuildCommand(out string[] parameterNames) {
        parameterNames = new string[fieldNames.Length];
        ICommonDbUtility utility = transaction.Connection.Utility;
        StringBuilder names = new StringBuilder();
        for (int i = 0; i < fieldNames.Length; i++) {
          string fieldName = fieldNames[i];
          if (fieldName.Length == 0) {
            continue;
          }

          // "(～)" の列は取り込まない
          if (fieldName[0] == '(' && fieldName[fieldName.Length - 1] == ')') {
            continue;
          }

          if (names.Length > 0) {
            names.Append(", ");
          }
          names.Append(utility.EscapeFieldName(fieldName));
          parameterNames[i] = utility.EscapeParameterName(fieldName);
        }

        StringBuilder values = new StringBuilder();
        for (int i = 0; i < parameterNames.Length; i++) {
          if (parameterNames[i] != null) {
            if (values.Length > 0) {
              values.Append(", ");
            }
            values.Append(utility.CreateParameterMarker(parameterNames[i]));
          }
        }

        SqlStatementOption option = new SqlStatementOption {
          { "Import_TableName", utility.EscapeTableName(tableName, null) },
          { "Import_FieldNames", names.ToString() },
          { "Import_FieldValues", values.ToString() },
        };
        command = transaction.CreateCommand(Template, names.Length == 0 && utility.SupportsInsertDefaultValues ? "ImportDefault" : "Import", option);
      }

      /// <summary>
      /// Splits the definition line on tabs; a trailing column that is missing leaves its field
      /// null, and each cell that is present goes through GetNotEmpty.
      /// </summary>
      [DebuggerDisplay("\\{TableName = {tableName}\\}")]
      private sealed class TableDefineColumns {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string tableName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string modeOrCondition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string sequenceName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string nextValue;

        internal TableDefineColumns(string line) {
          string[] columns = line.Split(ColumnSeparatorChars, StringSplitOptions.None);
          tableName = Framework.Text.TextUtility.GetNotEmpty(columns[0]);
          if (columns.Length <= 1) {
            return;
          }
          modeOrCondition = Framework.Text.TextUtility.GetNotEmpty(columns[1]);
          if (columns.Length <= 2) {
            return;
          }
          sequenceName = Framework.Text.TextUtility.GetNotEmpty(columns[2]);
          if (columns.Length <= 3) {
            return;
          }
          nextValue = Framework.Text.TextUtility.GetNotEmpty(columns[3]);
        }

        internal string TableName {
          get { return tableName; }
        }

        internal string ModeOrCondition {
          get { return modeOrCondition; }
        }

        internal string SequenceName {
          get { return sequenceName; }
        }

        internal string NextValue {
          get { return nextValue; }
        }
      }

      private enum Mode {
        Truncate,
        ResetIdentity,
        Append,
      }
    }
    #endregion
  }
}
