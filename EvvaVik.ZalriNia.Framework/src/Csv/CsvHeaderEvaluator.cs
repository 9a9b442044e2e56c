namespace EvvaVik.ZalriNia.Framework.Csv
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// CSV のヘッダを評価するメソッドを表すデリゲートです。
    /// </summary>
    /// <param name="beanType">Bean の型。</param>
    /// <param name="columnInfos">カラム情報のリスト。</param>
    /// <returns>ヘッダとして妥当な場合は true。</returns>
    public delegate bool CsvHeaderEvaluator(Type beanType, IList<CsvColumnInfo> columnInfos);
}
