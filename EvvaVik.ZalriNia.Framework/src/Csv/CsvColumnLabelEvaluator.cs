namespace EvvaVik.ZalriNia.Framework.Csv
{
    using System;

    /// <summary>
    /// CSV の値がカラムのラベルに相当するかどうかを評価するメソッドを表すデリゲートです。
    /// </summary>
    /// <param name="value">評価する値。</param>
    /// <param name="beanType">Bean の型。</param>
    /// <param name="label">カラムのラベル。</param>
    /// <param name="attribute">カラムの属性。</param>
    /// <returns>相当する場合は true。</returns>
    public delegate bool CsvColumnLabelEvaluator(string value, Type beanType, string label, CsvColumnAttribute attribute);
}
