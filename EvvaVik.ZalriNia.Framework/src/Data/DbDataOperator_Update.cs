/*
 * Updates and deletes database rows described by beans, and resets sequences. Update and Delete
 * target the one row matching the bean's primary key and by default require exactly one affected
 * row. UpdateAll and DeleteAll build their conditions from every effective field of a condition
 * bean and return the affected count. Both paths collect SQL fragments and parameter values, with
 * SET values under T_ names and conditions under C_ names from the WHERE builders shared with the
 * fill code. They then run the Update or Delete section of Template. ResetSequence runs the
 * dialect's reset statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.Data {
  public static partial class DbDataOperator {
    /// <summary>
    /// 主キーに一致するデータを全カラム値で<paramref name="transaction"/>上のデータベースを更新し、成功したことを示す<see cref="int"/>値を返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">更新に使用するビーン。</param>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="UnexpectedAffectedRowsException">更新結果が<c>1</c>以外になったパターン。</exception>
    public static void Update<T>(ICommonDbTransaction transaction, T bean) {
      // Always checks that exactly one row changed; the count itself is discarded.
      Update(transaction, bean, true, false);
    }

    /// <summary>
    /// 主キーに一致するデータを全カラム値で<paramref name="transaction"/>上のデータベースを更新し、<paramref name="throwOnUnexpectedAffectedRows"/> <see langword="true"/>ならば成功したことを示す<see cref="int"/>
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">更新に使用するビーン。</param>
    /// <returns>成功した場合は<c>1</c>（<see cref="ICommonDbCommand.ExecuteNonQuery"/>戻り値を返す）。</returns>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="UnexpectedAffectedRowsException">更新結果が<c>1</c>以外になったパターン。</exception>
    public static int Update<T>(ICommonDbTransaction transaction, T bean, bool throwOnUnexpectedAffectedRows) {
      return Update(transaction, bean, throwOnUnexpectedAffectedRows, false);
    }

    /// <summary>
    /// 主キーに一致するデータを全カラム値で<paramref name="transaction"/>上のデータベースを更新し、成功したことを示す<see cref="int"/>値を返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">更新に使用するビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <returns>成功した場合は<c>1</c>（<see cref="ICommonDbCommand.ExecuteNonQuery"/>戻り値を返す）。</returns>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="UnexpectedAffectedRowsException">更新結果が<c>1</c>以外になったパターン。</exception>
    public static int Update<T>(ICommonDbTransaction transaction, T bean, bool throwOnUnexpectedAffectedRows, bool useInstanceType) {
      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      // 各フィールド書き込むようのステートメントを構築
      int result = UpdateImpl(transaction, bean, default(T), useInstanceType);
      // Passing default(T) as the condition bean makes UpdateImpl update by primary key; e.g. a
      // key that matches no row gives 0, which throws here only when the flag is set.
      if (throwOnUnexpectedAffectedRows && result != 1) {
        throw new UnexpectedAffectedRowsException(1, result);
      }

      return result;
    }

    /// <summary>
    /// <paramref name="conditionFieldBean"/>に一致するすべてのデータを、<paramref name="dataFieldBean"/>で指定したフィールド値で<paramref name="transaction"/>上のデータベースを更新し、
    /// 影響を受けた行数を<see cref="int"/>値で返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="dataFieldBean">更新に使用するビーン。</param>
    /// <param name="conditionFieldBean">更新対象データを指定するために使用するビーン。</param>
    /// <returns>影響を受けた行数（<see cref="ICommonDbCommand.ExecuteNonQuery"/>戻り値を返す）。</returns>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="dataFieldBean"/>ｏｒ<paramref name="conditionFieldBean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static int UpdateAll<T>(ICommonDbTransaction transaction, T dataFieldBean, T conditionFieldBean) {
      return UpdateAll(transaction, dataFieldBean, conditionFieldBean, false);
    }

    /// <summary>
    /// <paramref name="conditionFieldBean"/>に一致するすべてのデータを、<paramref name="dataFieldBean"/>で指定したフィールド値で<paramref name="transaction"/>上のデータベースを更新し、
    /// 影響を受けた行数を<see cref="int"/>値で返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="dataFieldBean">更新に使用するビーン。</param>
    /// <param name="conditionFieldBean">更新対象データを指定するために使用するビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="dataFieldBean"/>の型情報を使用する。</param>
    /// <returns>影響を受けた行数（<see cref="ICommonDbCommand.ExecuteNonQuery"/>戻り値を返す）。</returns>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="dataFieldBean"/>ｏｒ<paramref name="conditionFieldBean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static int UpdateAll<T>(ICommonDbTransaction transaction, T dataFieldBean, T conditionFieldBean, bool useInstanceType) {
      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      if (ReferenceEquals(dataFieldBean, null)) {
        throw new ArgumentNullException("dataFieldBean");
      }

      // conditionFieldBean must differ from default(T), because UpdateImpl tells the two update
      // modes apart by that comparison alone.
      if (ReferenceEquals(conditionFieldBean, null)) {
        throw new ArgumentNullException("conditionFieldBean");
      }

      // 各フィールド書き込むようのステートメントを構築
      return UpdateImpl(transaction, dataFieldBean, conditionFieldBean, useInstanceType);
    }

    #region UPDATE
    /// <summary>
    /// Builds SET field = value pairs from the effective fields of dataFieldBean and a WHERE
    /// clause, then runs the Update section and returns the affected count. Which WHERE is used
    /// depends only on whether conditionFieldBean equals default(T). If it does, the WHERE comes
    /// from the primary key of dataFieldBean; otherwise it comes from all effective fields of
    /// conditionFieldBean.
    /// </summary>
    private static int UpdateImpl<T>(ICommonDbTransaction transaction, T dataFieldBean, T conditionFieldBean, bool useInstanceType) {
      DbTableInfo tableInfo = DbTableInfoManager.Get(useInstanceType ? dataFieldBean.GetType() : typeof(T));
      if (!tableInfo.CanUpdate) {
        throw new InvalidOperationException(Utility.Format(Properties.Resources.InvalidOperation_DbTableManager_CanNotUpdate, dataFieldBean.GetType().FullName));
      }

      // In key mode the key fields are kept out of SET, so they only identify the row; in
      // condition mode key fields may be changed as well.
      bool updateMainRecord = object.Equals(conditionFieldBean, default(T));

      ICommonDbUtility utility = transaction.Connection.Utility;
      StringBuilder fieldNameAndValues = new StringBuilder();
      IDictionary<string, object> parameterValues = new Collection.OrderedDictionary<string, object>();

      foreach (DbFieldInfo fieldInfo in tableInfo.FieldInfos) {
        // 読み取り専用のフィールドまたは他テーブル参照は除外
        if (!(fieldInfo.CanRead && fieldInfo.TableInfo == null && fieldInfo.IsTargetForChange(typeof(T)))) {
          continue;
        }

        if (updateMainRecord && fieldInfo.IsPrimaryField) {
          continue; // 主キーは入れない
        }

        // 値が設定されていないフィールドは除外
        object value = fieldInfo.GetValue(dataFieldBean);
        // Unset fields are left out of SET, so their stored values stay as they are.
        if (!fieldInfo.IsEffective(value)) {
          continue;
        }

        // フィールド（と値）をリストに積む
        if (fieldNameAndValues.Length > 0) {
          fieldNameAndValues.Append(", ");     // カンマ区切りのカンマ
        }
        fieldNameAndValues.Append(utility.EscapeFieldName(fieldInfo.Name));
        fieldNameAndValues.Append(" = ");

        // A value meaning database default writes the field's default expression instead of a
        // parameter.
        if (fieldInfo.IsDbDefault(value)) {
          fieldNameAndValues.Append(fieldInfo.DefaultExpression); // (DBデフォルト) 
        }
        else {
          string parameterName = "T_" + utility.EscapeParameterName(fieldInfo.Name);
          fieldNameAndValues.Append(utility.CreateParameterMarker(parameterName));
          parameterValues.Add(parameterName, !fieldInfo.IsDbNull(value) ? fieldInfo.CorrectValue(value) : DBNull.Value);
        }
      }

      #region スロー
      // An update with nothing to set is rejected before any SQL runs.
      if (fieldNameAndValues.Length == 0) {
        throw new ArgumentException(Properties.Resources.Argument_DbTableManager_TargetFieldNotFound);
      }
      #endregion

      // 条件設定フィールド
      //  conditionFieldBean が指定されていない場合は、主キーのWhere句を作る。
      //  conditionFieldBean が指定された場合は、conditionFieldBean の値がセットされているフィールドのWhere句を作る。

      string schemaName = tableInfo.GetSchema(dataFieldBean);
      // The WHERE builders add their C_ parameters to the same ordered dictionary after the T_
      // ones, so the command receives both kinds in one pass. In key mode, an unset or default key
      // throws ArgumentException at this point.
      SqlStatementOption option = new SqlStatementOption {
        { "Update_TableName", utility.EscapeTableName(tableInfo.Name, schemaName) },
        { "Update_FieldNamesAndValues", fieldNameAndValues.ToString() },
        { "Update_Where", updateMainRecord ? BuildWhereForPrimaryFields(tableInfo, utility, dataFieldBean, parameterValues, true) : BuildWhereForAllFields(tableInfo, utility, conditionFieldBean, parameterValues, true) },
      };

      // 影響を受けた行数
      using (ICommonDbCommand command = transaction.CreateCommand(Template, "Update", option)) {
        foreach (KeyValuePair<string, object> keyValue in parameterValues) {
          command.Parameters.Add(keyValue.Key, keyValue.Value);
        }
        return command.ExecuteNonQuery();
      }
    }
    #endregion

    #region DELETE
    /// <summary>
    /// 主キーに一致するデータを<paramref name="transaction"/>上のデータベースから削除し、
    /// 成功したことを示す<see cref="int"/>値を返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">条件指定に使用するビーン。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="bean"/>のプロパティ情報にプライマリキーが含まれていないか、
    /// プライマリキーとして指定された値に<see langword="null"/>が入っていた場合にスローされます。</exception>
    /// <exception cref="UnexpectedAffectedRowsException">削除件数が1以外の場合</exception>
    public static void Delete<T>(ICommonDbTransaction transaction, T bean) {
      Delete(transaction, bean, true, false);
    }

    /// <summary>
    /// 主キーに一致するデータを<paramref name="transaction"/>上のデータベースから削除し、
    /// 成功したことを示す<see cref="int"/>値を返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">条件指定に使用するビーン。</param>
    /// <param name="throwOnUnexpectedAffectedRows">期待した件数が削除されなかった場合に<see cref="UnexpectedAffectedRowsException"/>をスローする場合はtrue。スローしない場合はfalse。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="bean"/>のプロパティ情報にプライマリキーが含まれていないか、
    /// プライマリキーとして指定された値に<see langword="null"/>が入っていた場合にスローされます。</exception>
    /// <exception cref="UnexpectedAffectedRowsException">削除件数が1以外の場合</exception>
    public static int Delete<T>(ICommonDbTransaction transaction, T bean, bool throwOnUnexpectedAffectedRows) {
      return Delete(transaction, bean, throwOnUnexpectedAffectedRows, false);
    }

    /// <summary>
    /// 主キーに一致するデータを<paramref name="transaction"/>上のデータベースから削除し、
    /// 成功したことを示す<see cref="int"/>値を返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">条件指定に使用するビーン。</param>
    /// <param name="throwOnUnexpectedAffectedRows">期待した件数が削除されなかった場合に<see cref="UnexpectedAffectedRowsException"/>をスローする場合はtrue。スローしない場合はfalse。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="bean"/>のプロパティ情報にプライマリキーが含まれていないか、
    /// プライマリキーとして指定された値に<see langword="null"/>が入っていた場合にスローされます。</exception>
    /// <exception cref="UnexpectedAffectedRowsException">削除件数が1以外の場合</exception>
    public static int Delete<T>(ICommonDbTransaction transaction, T bean, bool throwOnUnexpectedAffectedRows, bool useInstanceType) {
      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      // True selects the key-based WHERE, so at most one row is expected; the check below turns 0
      // or more than 1 into UnexpectedAffectedRowsException when requested.
      int result = DeleteImpl(transaction, bean, true, useInstanceType);
      if (throwOnUnexpectedAffectedRows && result != 1) {
        throw new UnexpectedAffectedRowsException(1, result);
      }

      return result;
    }

    /// <summary>
    /// <paramref name="bean"/>の指定情報に一致するデータをすべて<paramref name="transaction"/>上のデータベースから削除し、
    /// 影響を受けた行数を<see cref="int"/>で返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">条件指定に使用するビーン。</param>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <returns>影響を受けた行数。</returns>
    public static int DeleteAll<T>(ICommonDbTransaction transaction, T bean) {
      return DeleteAll(transaction, bean, false);
    }

    /// <summary>
    /// <paramref name="bean"/>の指定情報に一致するデータをすべて<paramref name="transaction"/>上のデータベースから削除し、
    /// 影響を受けた行数を<see cref="int"/>で返します。
    /// </summary>
    /// <typeparam name="T">ビーンの型。</typeparam>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="bean">条件指定に使用するビーン。</param>
    /// <param name="useInstanceType"><see langword="true"/>ならば<typeparamref name="T"/>の代わりに<paramref name="bean"/>の型情報を使用する。</param>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>ｏｒ<paramref name="bean"/>が<see langword="null"/>だった場合にスローされます。</exception>
    /// <returns>影響を受けた行数。</returns>
    public static int DeleteAll<T>(ICommonDbTransaction transaction, T bean, bool useInstanceType) {
      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      if (ReferenceEquals(bean, null)) {
        throw new ArgumentNullException("bean");
      }

      // False selects a WHERE built from every effective field of bean, so fields left unset do
      // not narrow the delete.
      return DeleteImpl(transaction, bean, false, useInstanceType);
    }

    /// <summary>
    /// Builds the WHERE for the Delete section from either the primary key or all effective fields,
    /// adds the collected C_ parameters and returns the affected count. Because forChange is passed
    /// as true, fields that are not change targets for T are left out of the condition.
    /// </summary>
    private static int DeleteImpl<T>(ICommonDbTransaction transaction, T bean, bool isSingleLine, bool useInstanceType) {
      DbTableInfo tableInfo = DbTableInfoManager.Get(useInstanceType ? bean.GetType() : typeof(T));
      if (!tableInfo.CanDelete) {
        throw new InvalidOperationException(Utility.Format(Properties.Resources.InvalidOperation_DbTableManager_CanNotDelete, bean.GetType().FullName));
      }

      ICommonDbUtility utility = transaction.Connection.Utility;
      IDictionary<string, object> parameterValues = new Collection.OrderedDictionary<string, object>();

      string schemaName = tableInfo.GetSchema(bean);
      SqlStatementOption option = new SqlStatementOption {
        { "Delete_TableName", utility.EscapeTableName(tableInfo.Name, schemaName) },
        { "Delete_Where", isSingleLine ? BuildWhereForPrimaryFields(tableInfo, utility, bean, parameterValues, true) : BuildWhereForAllFields(tableInfo, utility, bean, parameterValues, true) },
      };

      using (ICommonDbCommand command = transaction.CreateCommand(Template, "Delete", option)) {
        foreach (KeyValuePair<string, object> keyValue in parameterValues) {
          command.Parameters.Add(keyValue.Key, keyValue.Value);
        }
        return command.ExecuteNonQuery();
      }
    }
    #endregion

    #region RESET_SEQUENCE

    /// <summary>指定したシーケンスのカウントを0にリセットします。</summary>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="sequenceName">リセットするシーケンスの名称。</param>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static void ResetSequence(ICommonDbTransaction transaction, string sequenceName) {
      // A null next value selects the dialect's plain reset statement.
      ResetSequence(transaction, sequenceName, null);
    }

    /// <summary>指定したシーケンスのカウントを0にリセットします。</summary>
    /// <param name="transaction">使用するトランザクション。</param>
    /// <param name="sequenceName">リセットするシーケンスの名称。</param>
    /// <param name="nextValue">リセットしたカウントンダウン開始値。</param>
    /// <exception cref="ArgumentNullException"><paramref name="transaction"/>が<see langword="null"/>だった場合にスローされます。</exception>
    public static void ResetSequence(ICommonDbTransaction transaction, string sequenceName, object nextValue) {
      // SQLite keeps its sequences in sqlite_sequence, which exists only once some AUTOINCREMENT
      // table does; until then no table has a sequence to reset.
      if (transaction.Connection.Utility is SQLite.SQLiteUtility) {
        using (ICommonDbCommand command = transaction.CreateCommand(Template, "Query", new SqlStatementOption { { "Query_Statement", "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'sqlite_sequence'" } })) {
          // A count of zero returns before any reset statement is built or run.
          if (Convert.ToInt64(command.ExecuteScalar()) == 0) return;
        }
      }
      // The dialect builds the reset statement for the named sequence with no schema; a non-null
      // nextValue selects the overload that also takes that value.
      SqlStatementOption option = new SqlStatementOption {
        { "ResetSequence_Statement", nextValue == null ? transaction.Connection.Utility.GetResetSequenceValue(sequenceName, null) : transaction.Connection.Utility.GetResetSequenceValue(sequenceName, nextValue, null) },
      };
      using (ICommonDbCommand command = transaction.CreateCommand(Template, "ResetSequence", option)) {
        command.ExecuteNonQuery();
      }
    }
    #endregion
  }
}
