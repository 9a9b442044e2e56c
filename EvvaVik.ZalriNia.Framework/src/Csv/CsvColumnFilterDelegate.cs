namespace EvvaVik.ZalriNia.Framework.Csv
{
    using System;

    /// <summary>
    /// CSV のカラムを対象とするかどうかを判定するメソッドを表すデリゲートです。
    /// </summary>
    /// <param name="beanType">Bean の型。</param>
    /// <param name="index">カラムのインデックス。</param>
    /// <param name="label">カラムのラベル。</param>
    /// <param name="attribute">カラムの属性。</param>
    /// <returns>対象とする場合は true。</returns>
    public delegate bool CsvColumnFilterDelegate(Type beanType, int index, string label, CsvColumnAttribute attribute);
}
