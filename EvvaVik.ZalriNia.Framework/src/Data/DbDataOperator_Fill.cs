/*
 * Maps database rows onto bean objects and reads a single bean back by its primary key. The public
 * entry points end in FillFields. GetColumnInfos first matches each reader column to the field
 * binders that DbTableInfoManager holds for the bean type, optionally after stripping a prefix
 * from the column name. FillField then writes each column value through those binders. The
 * connection and transaction overloads go through FillImpl, which builds a SELECT from the shared
 * Template using the non-key field list and a key WHERE clause. The WHERE builders and Template
 * defined here are also used by the insert, update and delete operations of this class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.Data {
  public static partial class DbDataOperator {
    /// <summary>
    /// Lets bean instances be created through non-public as well as public instance constructors,
    /// so a bean type need not expose a public parameterless constructor.
    /// </summary>
    private const BindingFlags BeanCreateBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// SQL template shared by every partial file of this class, loaded once at type initialization
    /// from a resource of this assembly. Each command picks one named section from it, such as
    /// Fill, Insert, Update, Delete or Import, and fills that section's placeholders from a
    /// SqlStatementOption.
    /// </summary>
    private static readonly SqlTemplate Template = SqlTemplateManager.GetSqlTemplate(Utility.Format("resource:{0}/EvvaVik.ZalriNia.Framework.Resources.Data.DbDataOperator.st", typeof(DbDataOperator).Assembly.FullName));

    /// <summary>全てのプロパティに値をセットしたビーンのインスタンスを取得します。</summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="command">使用するコマンド。</param>
    /// <returns>全てのフィールドに値を設定したビーンのコレクション。</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="command"/>が<see langword="null"/>の場合にスローされます。</exception>
    [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
    public static IList<T> ReadAll<T>(ICommonDbCommand command) {
      // A new list is always returned, and it is empty when the query yields no rows.
      List<T> result = new List<T>();
      Fill(command, result);
      return result;
    }

    /// <summary>コレクションに全てのプロパティに値をセットしたビーンのインスタンスを追加します。</summary>
    /// <typeparam name="T"><paramref name="list"/>型。</typeparam>
    /// <param name="command">使用するコマンド。</param>
    /// <param name="list">ビーンを格納するコレクション。</param>
    /// <returns><paramref name="list"/>に格納されたビーンの数。常に変化している為、取得されたビーンの数を取得するには、<paramref name="list"/>格納前の件数を取得しておいて、格納後との差分を取る必要があります。</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="command"/>または<paramref name="list"/>が<see langword="null"/>の場合にスローされます。</exception>
    public static int Fill<T>(ICommonDbCommand command, ICollection<T> list) {
      if (command == null) {
        throw new ArgumentNullException("command");
      }

      if (list == null) {
        throw new ArgumentNullException("list");
      }

      // Table info comes from the static type T, not from a runtime type, so every created bean is
      // filled through the same binders.
      DbTableInfo tableInfo = DbTableInfoManager.Get(typeof(T));
      // The count is taken before anything is added, so the result is the number of beans this
      // call added even when list already held items; e.g. 3 existing items plus 5 rows returns 5.
      int before = list.Count;
      using (ICommonDbDataReader reader = command.ExecuteReader()) {
        // Column-to-binder matching is worked out once for the result set and reused for every
        // row.
        ColumnInfo[] columns = GetColumnInfos(reader, null, tableInfo);
        while (reader.Read()) {
          T bean = (T)Reflection.InstanceCreator.Invoke<object>(typeof(T), BeanCreateBindingFlags, (Type[])null, (object[])null);
          FillFields(reader, bean, columns);
          list.Add(bean);
        }
        // Only one result set is accepted; a second one raises MultipleResultException after all
        // beans of the first have already been added to list.
        if (reader.NextResult()) {
          throw new MultipleResultException();
        }
      }
      return list.Count - before;
    }

    /// <summary>
    /// <paramref name="reader"/>から、全てのプロパティに値をセットしたビーンを読み取ります。
    /// </summary>
    /// <typeparam name="T">読み取るビーンの型。</typeparam>
    /// <param name="reader">読み取り元のデータリーダ。</param>
    /// <returns>全てのプロパティに値をセットしたビーンのインスタンス。読み取るレコードがなかった場合は<typeparamref name="T"/>の既定値。</returns>
    public static T Read<T>(ICommonDbDataReader reader) {
      // Advances the reader by one row; when no row is left, no bean is created and default(T) is
      // returned, which is null for reference types.
      if (reader.Read()) {
        return Fill<T>(reader);
      }
      return default(T);
    }

    /// <summary>
    /// <paramref name="reader"/>を直前まで読んだ結果にしたがって、全てのプロパティに値をセットしたビーンを作成します。
    /// </summary>
    /// <typeparam name="T">読み取るビーンの型。</typeparam>
    /// <param name="reader">読み取り元のデータリーダ。</param>
    /// <returns>全てのプロパティに値をセットしたビーンのインスタンス。</returns>
    public static T Fill<T>(ICommonDbDataReader reader) {
      // Fills from the reader's current row without advancing it, so the caller must already have
      // called Read and got true.
      T bean = Reflection.InstanceCreator.Invoke<T>(typeof(T), BeanCreateBindingFlags, Type.EmptyTypes, (object[])null);
      Fill(reader, null, bean, false);
      return bean;
    }

    /// <summary>
    /// <paramref name="reader"/>からすべてのプロパティに値をセットします。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="reader">読み取り元のデータリーダ。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static T Fill<T>(ICommonDbDataReader reader, T bean) {
      return Fill(reader, null, bean, false);
    }

    /// <summary>
    /// <paramref name="reader"/>からすべてのプロパティに値をセットします。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="reader">読み取り元のデータリーダ。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static T Fill<T>(ICommonDbDataReader reader, T bean, bool useInstanceType) {
      return Fill(reader, null, bean, useInstanceType);
    }

    /// <summary>
    /// <paramref name="reader"/>から、<paramref name="bean"/>のすべてのプロパティに値をセットします。
    /// カラム名がプロパティ名の末尾にくっついている形式であることを前提とし、プロパティ名の前に<paramref name="prefix"/>指定の文字列をつけたカラム名をフィールドにセットします。
    /// </summary>
    /// <example>
    /// 以下のようなビーンがマッピングされているテーブルと、SELECTの結果テーブルを例に説明します。
    /// <code>
    /// t_product
    /// ＋prductId か int (primary key)
    /// ＋name か varchar(20)<br/>
    /// category als t_category
    /// ＋categoryId か int (primary key)
    /// ＋name か varchar(20)
    /// </code>
    /// 疑似SQLは以下のとおりです。
    /// <code>
    /// SELECT 
    ///   C.categoryId AS category_categoryId,
    ///   C.name AS category_name,
    ///   P.productId,
    ///   P.productName
    /// FROM
    ///   t_product AS P
    ///   INNER JOIN t_category AS C
    ///     ON P.categoryId = C.categoryId
    /// </code>
    /// この場合、プロパティ名である categoryId に<paramref name="prefix"/>指定文字列をくっつけたものがカラム名と同名なので、
    /// <paramref name="prefix"/>を指定して呼び出さないと、categoryIdには値がセットされません。
    /// </example>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="reader">読み取り元のデータリーダ。</param>
    /// <param name="prefix">ビーンのプロパティ名にくっついているカラム名。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static T Fill<T>(ICommonDbDataReader reader, string prefix, T bean) {
      return Fill(reader, prefix, bean, false);
    }

    /// <summary>
    /// <paramref name="reader"/>から、<paramref name="bean"/>のすべてのプロパティに値をセットします。
    /// カラム名がプロパティ名の末尾にくっついている形式であることを前提とし、プロパティ名の前に<paramref name="prefix"/>指定の文字列をつけたカラム名をフィールドにセットします。
    /// </summary>
    /// <example>
    /// 以下のようなビーンがマッピングされているテーブルと、SELECTの結果テーブルを例に説明します。
    /// <code>
    /// t_product
    /// ＋prductId か int (primary key)
    /// ＋name か varchar(20)<br/>
    /// category als t_category
    /// ＋categoryId か int (primary key)
    /// ＋name か varchar(20)
    /// </code>
    /// 疑似SQLは以下のとおりです。
    /// <code>
    /// SELECT 
    ///   C.categoryId AS category_categoryId,
    ///   C.name AS category_name,
    ///   P.productId,
    ///   P.productName
    /// FROM
    ///   t_product AS P
    ///   INNER JOIN t_category AS C
    ///     ON P.categoryId = C.categoryId
    /// </code>
    /// この場合、プロパティ名である categoryId に<paramref name="prefix"/>指定文字列をくっつけたものがカラム名と同名なので、
    /// <paramref name="prefix"/>を指定して呼び出さないと、categoryIdには値がセットされません。
    /// </example>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="reader">読み取り元のデータリーダ。</param>
    /// <param name="prefix">ビーンのプロパティ名にくっついているカラム名。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static T Fill<T>(ICommonDbDataReader reader, string prefix, T bean, bool useInstanceType) {
      if (reader == null) {
        throw new ArgumentNullException("reader");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      // Columns are matched against binders on every call, and the reader is not advanced, so the
      // caller controls which row is copied.
      FillFields(reader, bean, GetColumnInfos(reader, prefix, bean, useInstanceType));
      return bean;
    }

    /// <summary>
    /// 主キー指定値で<paramref name="connection"/>からすべてのプロパティに値をセットします。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="connection">読み取り元の接続オブジェクト。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <returns>データが取得できた場合は<see langword="true"/>。取得できなかった場合は<see langword="false"/>。</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="bean"/>のプロパティ情報にプライマリキーが含まれていないか、
    /// プライマリキーとして指定された値に<see langword="null"/>が入っていた場合にスローされます。</exception>
    public static bool Fill<T>(ICommonDbConnection connection, T bean) {
      return Fill(connection, bean, false);
    }

    /// <summary>
    /// 主キー指定値で<paramref name="connection"/>からすべてのプロパティに値をセットします。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="connection">読み取り元の接続オブジェクト。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <returns>データが取得できた場合は<see langword="true"/>。取得できなかった場合は<see langword="false"/>。</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="bean"/>のプロパティ情報にプライマリキーが含まれていないか、
    /// プライマリキーとして指定された値に<see langword="null"/>が入っていた場合にスローされます。</exception>
    public static bool Fill<T>(ICommonDbConnection connection, T bean, bool useInstanceType) {
      if (connection == null) {
        throw new ArgumentNullException("connection");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      // Without a transaction, FillImpl creates the command on the connection itself.
      return FillImpl(connection, null, bean, useInstanceType);
    }

    /// <summary>
    /// 主キー指定値で<paramref name="transaction"/>からすべてのプロパティに値をセットします。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">読み取り元の接続オブジェクト。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <returns>データが取得できた場合は<see langword="true"/>。取得できなかった場合は<see langword="false"/>。</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="bean"/>のプロパティ情報にプライマリキーが含まれていないか、
    /// プライマリキーとして指定された値に<see langword="null"/>が入っていた場合にスローされます。</exception>
    public static bool Fill<T>(ICommonDbTransaction transaction, T bean) {
      return Fill(transaction, bean, false);
    }

    /// <summary>
    /// 主キー指定値で<paramref name="transaction"/>からすべてのプロパティに値をセットします。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">読み取り元の接続オブジェクト。</param>
    /// <param name="bean">設定先のビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <returns>データが取得できた場合は<see langword="true"/>。取得できなかった場合は<see langword="false"/>。</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static bool Fill<T>(ICommonDbTransaction transaction, T bean, bool useInstanceType) {
      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      // The transaction's own connection supplies the dialect utility, and FillImpl creates the
      // command from the transaction.
      return FillImpl(transaction.Connection, transaction, bean, useInstanceType);
    }

    #region private

    /// <summary>
    /// Selects the row whose primary key matches the bean's key values and copies it into bean,
    /// returning false when no row matches. Key fields are left out of the select list because the
    /// bean already holds them. The WHERE clause uses C_ parameters that are collected in order
    /// into parameterValues. Exactly one row is expected: a second row raises MultipleRowsException
    /// after the first has already been written into bean.
    /// </summary>
    private static bool FillImpl<T>(ICommonDbConnection connection, ICommonDbTransaction transaction, T bean, bool useInstanceType) {
      DbTableInfo tableInfo = DbTableInfoManager.Get(useInstanceType ? bean.GetType() : typeof(T));

      // Checked before any SQL is built, so a type mapped as not selectable fails without touching
      // the database.
      if (!tableInfo.CanSelect) {
        throw new InvalidOperationException(Utility.Format(Properties.Resources.InvalidOperation_DbTableManager_CanNotSelect, bean.GetType().FullName));
      }

      ICommonDbUtility utility = connection.Utility;
      StringBuilder fieldNames = new StringBuilder();
      IDictionary<string, object> parameterValues = new Collection.OrderedDictionary<string, object>();

      // 主キー以外のselect対象フィールド名リストを構築する
      AppendFieldNamesExcludePrimaryField(fieldNames, tableInfo, utility);
      // When every mapped field is a key field the list stays empty; the constant 0 keeps the
      // SELECT list valid, so the query still tells whether the row exists.
      if (fieldNames.Length == 0) {
        fieldNames.Append("0");
      }

      // where句を組み立てる
      SqlStatementOption option = new SqlStatementOption {
        { "Fill_TableName", utility.EscapeTableName(tableInfo.Name, tableInfo.GetSchema(bean)) },
        { "Fill_FieldNames", fieldNames.ToString() },
        { "Fill_Where", BuildWhereForPrimaryFields(tableInfo, utility, bean, parameterValues, false) },
      };

      SqlStatement statement = new SqlStatement(Template, "Fill", option);

      // SELECTコマンド実行。1レコードのみ取得。

      using (ICommonDbCommand command = transaction != null ? transaction.CreateCommand(statement) : connection.CreateCommand(statement)) {
        // Parameters are added in the order in which BuildWhereForPrimaryFields recorded them.
        foreach (KeyValuePair<string, object> keyValue in parameterValues) {
          command.Parameters.Add(keyValue.Key, keyValue.Value);
        }

        using (ICommonDbDataReader reader = command.ExecuteReader()) {
          // No matching row: bean is left unchanged and false is returned.
          if (!reader.Read()) {
            return false;
          }

          // カラムからフィールドの値をセットする
          FillFields(reader, bean, GetColumnInfos(reader, null, tableInfo));

          // もう一度読み、2回めがEndOfRecordだったらOK。
          if (reader.Read()) {
            throw new MultipleRowsException();
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Starts the recursive walk with an empty set of names already written, so a column name
    /// reached through several nested tables is listed only once.
    /// </summary>
    private static void AppendFieldNamesExcludePrimaryField(StringBuilder fieldNames, DbTableInfo tableInfo, ICommonDbUtility utility) {
      AppendFieldNamesExcludePrimaryField(fieldNames, new Dictionary<string, DbFieldInfo>(30), null, tableInfo, utility);
    }

    // プライマリフィールドは除く
    private static void AppendFieldNamesExcludePrimaryField(StringBuilder fieldNames, IDictionary<string, DbFieldInfo> includedFieldInfos, string prefix, DbTableInfo tableInfo, ICommonDbUtility utility) {
      // Key fields are skipped at every level, including the key fields of nested tables.
      foreach (DbFieldInfo fieldInfo in tableInfo.FieldInfos) {
        if (fieldInfo.IsPrimaryField) {
          continue;
        }

        if (fieldInfo.TableInfo != null) {
          // A field mapped to another table is expanded into that table's fields, with this
          // field's name, after any outer prefix, prepended to their names.
          AppendFieldNamesExcludePrimaryField(fieldNames, includedFieldInfos, GetFieldName(fieldInfo, prefix), fieldInfo.TableInfo, utility);
        }
        else {
          string fieldName = utility.EscapeFieldName(GetFieldName(fieldInfo, prefix));
          // Names are compared after escaping; a name seen before is not appended again, which
          // keeps the SELECT list free of duplicate columns.
          if (!includedFieldInfos.ContainsKey(fieldName)) {
            includedFieldInfos.Add(fieldName, fieldInfo);
            if (fieldNames.Length > 0) {
              fieldNames.Append(", ");
            }
            fieldNames.Append(fieldName);
          }
        }
      }
    }

    /// <summary>
    /// Returns an array indexed by reader ordinal. Each entry holds the ordinal together with the
    /// binders for the column's name when tableInfo has a field of that name; unmatched columns
    /// stay null and FillFields skips them. The lookup goes through the FieldBinders dictionary, so
    /// that dictionary's key comparison decides matches.
    /// </summary>
    private static ColumnInfo[] GetColumnInfos(ICommonDbDataReader reader, string prefix, DbTableInfo tableInfo) {
      ColumnInfo[] columns = new ColumnInfo[reader.FieldCount];

      for (int i = 0; i < columns.Length; i++) {
        IList<IDbFieldBinder> fieldBinders;
        // The prefix is stripped from the reader column name before lookup, e.g. prefix "category_"
        // with column "category_categoryId" looks up "categoryId"; other columns are skipped.
        string columnName = reader.GetName(i);
        if (!string.IsNullOrEmpty(prefix)) {
          if (!columnName.StartsWith(prefix, StringComparison.Ordinal)) {
            continue;
          }
          columnName = columnName.Substring(prefix.Length);
        }
        if (tableInfo.FieldBinders.TryGetValue(columnName, out fieldBinders)) {
          columns[i] = new ColumnInfo(fieldBinders, i);
        }
      }
      return columns;
    }

    /// <summary>
    /// Chooses between the static type T and the bean's runtime type for the binder lookup, so a
    /// bean whose runtime type derives from T can be mapped with its own type's table info.
    /// </summary>
    private static IEnumerable<ColumnInfo> GetColumnInfos<T>(ICommonDbDataReader reader, string prefix, T bean, bool useInstanceType) {
      return GetColumnInfos(reader, prefix, DbTableInfoManager.Get(useInstanceType ? bean.GetType() : typeof(T)));
    }

    /// <summary>
    /// Columns are handled in reader order, so when two columns map to the same field, the value of
    /// the later column is the one left in the bean.
    /// </summary>
    private static void FillFields<T>(ICommonDbDataReader reader, T bean, IEnumerable<ColumnInfo> columns) {
      foreach (ColumnInfo column in columns) {
        if (column != null) {
          FillField(reader, column.Index, bean, column.FieldBinders);
        }
      }
    }

    /// <summary>
    /// Writes one column's value through every binder mapped to it, reading the value at most once
    /// and passing null for DBNull. The loop returns at the first binder that cannot write, so
    /// binders after it get no value. If the first binder cannot write, the column is not read at
    /// all.
    /// </summary>
    private static void FillField<T>(ICommonDbDataReader reader, int index, T bean, IList<IDbFieldBinder> fieldBinders) {
      bool valueRead = false;
      object value = null;
      for (int i = 0, count = fieldBinders.Count; i < count; i++) {
        IDbFieldBinder fieldBinder = fieldBinders[i];
        if (!fieldBinder.CanWrite) {
          return;
        }

        if (!valueRead) {
          if (!reader.IsDBNull(index)) {
            value = ((IDataRecord)reader).GetValue(index);
          }
          valueRead = true;
        }
        fieldBinder.SetValue(bean, value);
      }
    }

    /// <summary>
    /// Plain concatenation with no separator added: prefix category_ and field name give
    /// category_name, while a null or empty prefix returns the name unchanged.
    /// </summary>
    private static string GetFieldName(DbFieldInfo field, string prefix) {
      if (string.IsNullOrEmpty(prefix)) {
        return field.Name;
      }
      return prefix + field.Name;
    }

    /// <summary>
    /// Builds field = marker pairs joined with AND for the readable primary key fields and records
    /// each value under a C_ parameter name. The C_ prefix keeps these names apart from the T_
    /// names used for SET and INSERT values. Unlike BuildWhereForAllFields, a key with no effective
    /// value or with a database-default value throws ArgumentException instead of being skipped.
    /// With forChange, keys that are not change targets for T are left out. If no key qualifies,
    /// the result is an empty string.
    /// </summary>
    private static string BuildWhereForPrimaryFields<T>(DbTableInfo tableInfo, ICommonDbUtility utility, T bean, IDictionary<string, object> parameterValues, bool forChange) {
      StringBuilder whereClause = new StringBuilder();
      foreach (DbFieldInfo primaryFieldInfo in tableInfo.PrimaryFieldInfos) {
        if (!primaryFieldInfo.CanRead) {
          continue;
        }

        if (forChange && !primaryFieldInfo.IsTargetForChange(typeof(T))) {
          continue;
        }

        object newValue = primaryFieldInfo.GetValue(bean);

        if (!primaryFieldInfo.IsEffective(newValue)) {
          throw new ArgumentException(Utility.Format(Properties.Resources.Argument_DbTableManager_DbPrimaryFieldIsNotEffective, bean.GetType().FullName, primaryFieldInfo.MemberInfo.Name), "bean");
        }

        if (primaryFieldInfo.IsDbDefault(newValue)) {
          throw new ArgumentException(Utility.Format(Properties.Resources.Argument_DbTableManager_DbPrimaryFieldIsDefault, bean.GetType().FullName, primaryFieldInfo.MemberInfo.Name), "bean");
        }

        string parameterName = "C_" + utility.EscapeParameterName(primaryFieldInfo.Name);

        if (whereClause.Length > 0) {
          whereClause.Append(" AND ");
        }

        whereClause
          .Append(utility.EscapeFieldName(primaryFieldInfo.Name))
          .Append(" = ")
          .Append(utility.CreateParameterMarker(parameterName));

        // A value the field reports as DB null is sent as DBNull.Value; any other value first
        // passes through CorrectValue.
        parameterValues.Add(parameterName, !primaryFieldInfo.IsDbNull(newValue) ? primaryFieldInfo.CorrectValue(newValue) : DBNull.Value);
      }
      return whereClause.ToString();
    }

    /// <summary>
    /// Same shape as BuildWhereForPrimaryFields, but it covers all readable fields and skips those
    /// without an effective value, so only fields that are set become conditions; e.g. a bean with
    /// only status set yields the single condition status = marker. With forChange, fields mapped
    /// to another table are also left out.
    /// </summary>
    private static string BuildWhereForAllFields<T>(DbTableInfo tableInfo, ICommonDbUtility utility, T bean, IDictionary<string, object> parameterValues, bool forChange) {
      StringBuilder whereClause = new StringBuilder();
      foreach (DbFieldInfo fieldInfo in tableInfo.FieldInfos) {
        if (!fieldInfo.CanRead) {
          continue;
        }

        if (forChange && !(fieldInfo.TableInfo == null && fieldInfo.IsTargetForChange(typeof(T)))) {
          continue;
        }

        object newValue = fieldInfo.GetValue(bean);

        if (!fieldInfo.IsEffective(newValue)) {
          continue;
        }

        if (fieldInfo.IsDbDefault(newValue)) {
          throw new ArgumentException(Utility.Format(Properties.Resources.Argument_DbTableManager_DbPrimaryFieldIsDefault, bean.GetType().FullName, fieldInfo.MemberInfo.Name), "bean");
        }

        string parameterName = "C_" + utility.EscapeParameterName(fieldInfo.Name);

        if (whereClause.Length > 0) {
          whereClause.Append(" AND ");
        }

        whereClause
          .Append(utility.EscapeFieldName(fieldInfo.Name))
          .Append(" = ")
          .Append(utility.CreateParameterMarker(parameterName));

        parameterValues.Add(parameterName, !fieldInfo.IsDbNull(newValue) ? fieldInfo.CorrectValue(newValue) : DBNull.Value);
      }
      return whereClause.ToString();
    }

    #endregion

    /// <summary>
    /// Pairs a reader column ordinal with the binders for the field name that column matched; the
    /// debugger display shows the first binder's name.
    /// </summary>
    [DebuggerDisplay("\\{Index = {index} Name = {fieldBinders[0].Name}\\}")]
    private sealed class ColumnInfo {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly IList<IDbFieldBinder> fieldBinders;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly int index;

      internal ColumnInfo(IList<IDbFieldBinder> fieldBinders, int index) {
        this.fieldBinders = fieldBinders;
        this.index = index;
      }

      internal IList<IDbFieldBinder> FieldBinders {
        get { return fieldBinders; }
      }

      internal int Index {
        get { return index; }
      }
    }
  }
}
