namespace EvvaVik.ZalriNia.Framework.Csv
{
    using System;

    /// <summary>
    /// CSV のカラムのラベルを解決するメソッドを表すデリゲートです。
    /// </summary>
    /// <param name="beanType">Bean の型。</param>
    /// <param name="label">カラムのラベル。</param>
    /// <param name="attribute">カラムの属性。</param>
    /// <returns>解決したラベル。</returns>
    public delegate string CsvColumnLabelResolver(Type beanType, string label, CsvColumnAttribute attribute);
}
