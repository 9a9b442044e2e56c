namespace EvvaVik.ZalriNia.Framework.Data
{
    using System.Data;

    /// <summary>
    /// 共通のデータアダプタを表すインターフェースです。
    /// </summary>
    public interface ICommonDbDataAdapter : IDbDataAdapter, IDataAdapter
    {
        /// <summary>
        /// ネイティブのデータアダプタを取得します。
        /// </summary>
        IDbDataAdapter NativeDbDataAdapter { get; }

        /// <summary>
        /// SELECT コマンドを取得または設定します。
        /// </summary>
        new ICommonDbCommand SelectCommand { get; set; }

        /// <summary>
        /// INSERT コマンドを取得または設定します。
        /// </summary>
        new ICommonDbCommand InsertCommand { get; set; }

        /// <summary>
        /// UPDATE コマンドを取得または設定します。
        /// </summary>
        new ICommonDbCommand UpdateCommand { get; set; }

        /// <summary>
        /// DELETE コマンドを取得または設定します。
        /// </summary>
        new ICommonDbCommand DeleteCommand { get; set; }

        /// <summary>
        /// データテーブルにデータを読み込みます。
        /// </summary>
        /// <param name="dataTable">データテーブル。</param>
        /// <returns>読み込んだ行数。</returns>
        int Fill(DataTable dataTable);

        /// <summary>
        /// データセットにデータを読み込みます。
        /// </summary>
        /// <param name="dataSet">データセット。</param>
        /// <param name="srcTable">テーブル名。</param>
        /// <returns>読み込んだ行数。</returns>
        int Fill(DataSet dataSet, string srcTable);

        /// <summary>
        /// データテーブルにデータを読み込みます。
        /// </summary>
        /// <param name="startRecord">開始レコード。</param>
        /// <param name="maxRecords">最大レコード数。</param>
        /// <param name="dataTables">データテーブル。</param>
        /// <returns>読み込んだ行数。</returns>
        int Fill(int startRecord, int maxRecords, params DataTable[] dataTables);

        /// <summary>
        /// データセットにデータを読み込みます。
        /// </summary>
        /// <param name="dataSet">データセット。</param>
        /// <param name="startRecord">開始レコード。</param>
        /// <param name="maxRecords">最大レコード数。</param>
        /// <param name="srcTable">テーブル名。</param>
        /// <returns>読み込んだ行数。</returns>
        int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable);

        /// <summary>
        /// 行の変更をデータベースに反映します。
        /// </summary>
        /// <param name="dataRows">行。</param>
        /// <returns>反映した行数。</returns>
        int Update(DataRow[] dataRows);

        /// <summary>
        /// データテーブルの変更をデータベースに反映します。
        /// </summary>
        /// <param name="dataTable">データテーブル。</param>
        /// <returns>反映した行数。</returns>
        int Update(DataTable dataTable);

        /// <summary>
        /// データセットの変更をデータベースに反映します。
        /// </summary>
        /// <param name="dataSet">データセット。</param>
        /// <param name="srcTable">テーブル名。</param>
        /// <returns>反映した行数。</returns>
        int Update(DataSet dataSet, string srcTable);
    }
}
