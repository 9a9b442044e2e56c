namespace EvvaVik.ZalriNia.Framework.Test.Properties {
    using System;
    
    
    /// <summary>
    ///   メッセージ等を検索するための、ローカライズされた文字列などを含む
    ///   厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvvaVik.ZalriNia.Framework.Test.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        /// <summary>
        ///   左の引数は null です と typeof({0}).Name と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Argument_Constraint_CannotCompareNull {
            get {
                return ResourceManager.GetString("Argument_Constraint_CannotCompareNull", resourceCulture);
            }
        }
        /// <summary>
        ///   specified value is not defined in the {0} と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Argument_InvalidEnum {
            get {
                return ResourceManager.GetString("Argument_InvalidEnum", resourceCulture);
            }
        }
        /// <summary>
        ///   Type of expectedSource is not {0} と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Argument_SameDataStoresConstraint_MustBeDbObject {
            get {
                return ResourceManager.GetString("Argument_SameDataStoresConstraint_MustBeDbObject", resourceCulture);
            }
        }
        /// <summary>
        ///   Argument cannot be instanced. (name={0}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Argument_SeleniumRemoteCapabilities_NoCapabilityName {
            get {
                return ResourceManager.GetString("Argument_SeleniumRemoteCapabilities_NoCapabilityName", resourceCulture);
            }
        }
        /// <summary>
        ///   アセンブリ {1} はローカルのファイルではないため、{0} を取得できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Argument_WebApplicationEntry_AssemblyIsNotLocalFile {
            get {
                return ResourceManager.GetString("Argument_WebApplicationEntry_AssemblyIsNotLocalFile", resourceCulture);
            }
        }
        /// <summary>
        ///   {1} から {0} を見つけることができません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Argument_WebApplicationEntry_ResourceNotFound {
            get {
                return ResourceManager.GetString("Argument_WebApplicationEntry_ResourceNotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   汎用ウェブサーバのwebConfigurationのdeployKeyで指定した {0} は解釈できません。appSettingsのキー {1} に、展開先ルートパスを指定してください と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_GeneralWebServer_CannotResolveDeployPath {
            get {
                return ResourceManager.GetString("ConfigurationErrors_GeneralWebServer_CannotResolveDeployPath", resourceCulture);
            }
        }
        /// <summary>
        ///   Int32 形式に無効な文字が含まれています (名前={0}, 値={1}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_InvalidInt32Format {
            get {
                return ResourceManager.GetString("ConfigurationErrors_InvalidInt32Format", resourceCulture);
            }
        }
        /// <summary>
        ///   設定 '{0}' の値が不正です。現在の値: '{1}'。 と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_InvalidValue {
            get {
                return ResourceManager.GetString("ConfigurationErrors_InvalidValue", resourceCulture);
            }
        }
        /// <summary>
        ///   appSettingの値 {0} をブール変換できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_AppSettingCannotConvertToBoolean {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_AppSettingCannotConvertToBoolean", resourceCulture);
            }
        }
        /// <summary>
        ///   appSettingの値 {0} をInt32に変換できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_AppSettingCannotConvertToInt32 {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_AppSettingCannotConvertToInt32", resourceCulture);
            }
        }
        /// <summary>
        ///   appSettingの値 {0} をTimeSpanに変換できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_AppSettingCannotConvertToTimeSpan {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_AppSettingCannotConvertToTimeSpan", resourceCulture);
            }
        }
        /// <summary>
        ///   引数 {0} を追加できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotAddArgument {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotAddArgument", resourceCulture);
            }
        }
        /// <summary>
        ///   name: {0}, value: {1} のケーパビリティを追加できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotAddCapability {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotAddCapability", resourceCulture);
            }
        }
        /// <summary>
        ///   type: {0}, name: {1}, assemblyName: {2} のインスタンスを生成できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotCreateInstance {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotCreateInstance", resourceCulture);
            }
        }
        /// <summary>
        ///   タイプ {0} からコンストラクタを見つけることができません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotFindConstructor {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotFindConstructor", resourceCulture);
            }
        }
        /// <summary>
        ///   タイプ {3} からメソッド [{2}] {0}({1}) を見つけることができません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotFindMethod {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotFindMethod", resourceCulture);
            }
        }
        /// <summary>
        ///   RemoteWebDriverのコンストラクタを見つけることができません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotFindWebDriverConstructor {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotFindWebDriverConstructor", resourceCulture);
            }
        }
        /// <summary>
        ///   引数 {1} でコンストラクタ {0} を呼び出すことができません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotInvokeConstructor {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotInvokeConstructor", resourceCulture);
            }
        }
        /// <summary>
        ///   引数 {1} でメソッド [{2}] {0} を呼び出すことができません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotInvokeMethod {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotInvokeMethod", resourceCulture);
            }
        }
        /// <summary>
        ///   name: {0}, value: {1} のプリファレンスを設定できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotSetPreference {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotSetPreference", resourceCulture);
            }
        }
        /// <summary>
        ///   name: {0}, value: {1} のプロパティを設定できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_CannotSetProperty {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_CannotSetProperty", resourceCulture);
            }
        }
        /// <summary>
        ///   ドライバオプションタイプ {0} が読み込めませんでした と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_DriverOptionsNotFound {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_DriverOptionsNotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   ドライバサービスタイプ {0} が読み込めませんでした と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_DriverServiceNotFound {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_DriverServiceNotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   ケーパビリティ {0} は無効です と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_InvalidCapability {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_InvalidCapability", resourceCulture);
            }
        }
        /// <summary>
        ///   {1} は {0} のインスタンスではありません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_InvalidDriverOptions {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_InvalidDriverOptions", resourceCulture);
            }
        }
        /// <summary>
        ///   {1} は {0} のインスタンスではありません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_InvalidDriverService {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_InvalidDriverService", resourceCulture);
            }
        }
        /// <summary>
        ///   リモートアドレス {0} が解釈できませんでした と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_InvalidRemoteAddress {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_InvalidRemoteAddress", resourceCulture);
            }
        }
        /// <summary>
        ///   WebDriverタイプ {0} が、読み込めませんでした と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_InvalidWebDriver {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_InvalidWebDriver", resourceCulture);
            }
        }
        /// <summary>
        ///   WebDriverのドライバタイプ {0} が、見つかりません。 と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_Selenium_WebDriverNotFound {
            get {
                return ResourceManager.GetString("ConfigurationErrors_Selenium_WebDriverNotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   ZalriNia.Testの設定がありません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_TestSettings_NotFound {
            get {
                return ResourceManager.GetString("ConfigurationErrors_TestSettings_NotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   ウェブサーバの wwwroot 属性で指定した {0} は解釈できません、wwwroot 属性に展開先ルートパスを指定してください と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_WebServer_CannotResolveDeployPath {
            get {
                return ResourceManager.GetString("ConfigurationErrors_WebServer_CannotResolveDeployPath", resourceCulture);
            }
        }
        /// <summary>
        ///   ウェブサーバの wwwroot 属性に {0} は指定できません と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ConfigurationErrors_WebServer_InvalidDeployPath {
            get {
                return ResourceManager.GetString("ConfigurationErrors_WebServer_InvalidDeployPath", resourceCulture);
            }
        }
        /// <summary>
        ///   {0} 行目のクエリで {2} 例外が発生しました (SQL: {1}, Message: {3}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Db_DbDataComparer_QueryExecuteError {
            get {
                return ResourceManager.GetString("Db_DbDataComparer_QueryExecuteError", resourceCulture);
            }
        }
        /// <summary>
        ///   {0} 行目のテーブルで {2} 例外が発生しました (TABLE: {1}, Message: {3}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Db_DbDataComparer_TableExecuteError {
            get {
                return ResourceManager.GetString("Db_DbDataComparer_TableExecuteError", resourceCulture);
            }
        }
        /// <summary>
        ///   データベースでエラーが発生しました と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Db_Default {
            get {
                return ResourceManager.GetString("Db_Default", resourceCulture);
            }
        }
        /// <summary>
        ///   実行できませんでした ({0}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string FileNotFound_GeneralWebServer_ExecuteFileNotFound {
            get {
                return ResourceManager.GetString("FileNotFound_GeneralWebServer_ExecuteFileNotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   プロセスの開始に失敗しました ({0}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string InvalidOperation_GeneralWebServer_CannotStartProcess {
            get {
                return ResourceManager.GetString("InvalidOperation_GeneralWebServer_CannotStartProcess", resourceCulture);
            }
        }
        /// <summary>
        ///   リソースファイルが見つからない と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string IO_SameDataStoresConstraint_NoResource {
            get {
                return ResourceManager.GetString("IO_SameDataStoresConstraint_NoResource", resourceCulture);
            }
        }
        /// <summary>
        ///   表示ページのソース取得に失敗しました と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Log_Selenium_CannotSavePageSource {
            get {
                return ResourceManager.GetString("Log_Selenium_CannotSavePageSource", resourceCulture);
            }
        }
        /// <summary>
        ///   スナップショットの作成に失敗しました と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string Log_Selenium_CannotTakeSnapshot {
            get {
                return ResourceManager.GetString("Log_Selenium_CannotTakeSnapshot", resourceCulture);
            }
        }
        /// <summary>
        ///   予期せぬインデックスが指定されました。TagName:{0}, Conditions:{1}, Index:{2} と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string NoSuchElement_Selenium_ElementIndex {
            get {
                return ResourceManager.GetString("NoSuchElement_Selenium_ElementIndex", resourceCulture);
            }
        }
        /// <summary>
        ///   指定のフレームが見つかりません。TagName:{0}, Conditions:{1} と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string NoSuchElement_Selenium_IFrameNotFound {
            get {
                return ResourceManager.GetString("NoSuchElement_Selenium_IFrameNotFound", resourceCulture);
            }
        }
        /// <summary>
        ///   アセンブリリソース {0} の {1} 行目と {2} のレコード {3} のフィールド {4} が相違しています。{5} != {6}  (許容誤差差: {7}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string SameDataStoresConstraint_FailedMessage_AssemblyResource {
            get {
                return ResourceManager.GetString("SameDataStoresConstraint_FailedMessage_AssemblyResource", resourceCulture);
            }
        }
        /// <summary>
        ///   ファイル {0} の {1} 行目と {2} のレコード {3} のフィールド {4} が相違しています。{5} != {6}  (許容誤差差: {7}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string SameDataStoresConstraint_FailedMessage_FilePath {
            get {
                return ResourceManager.GetString("SameDataStoresConstraint_FailedMessage_FilePath", resourceCulture);
            }
        }
        /// <summary>
        ///   {0} 行目の {1} がレコード数と一致しません。{2} != {3} と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string SameDataStoresConstraint_FailedMessage_RowNumber {
            get {
                return ResourceManager.GetString("SameDataStoresConstraint_FailedMessage_RowNumber", resourceCulture);
            }
        }
        /// <summary>
        ///   テーブル {0} の {1} 行目と {2} のレコード {3} のフィールド {4} が相違しています。{5} != {6}  (許容誤差差: {7}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string SameDataStoresConstraint_FailedMessage_Table {
            get {
                return ResourceManager.GetString("SameDataStoresConstraint_FailedMessage_Table", resourceCulture);
            }
        }
        /// <summary>
        ///   テーブル {0} と {1}、{2} の {3} 行目と {4} のレコード {5} のフィールド {6} が相違しています。{7} != {8}  (許容誤差差: {9}) と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string SameDataStoresConstraint_FailedMessage_TableAndField {
            get {
                return ResourceManager.GetString("SameDataStoresConstraint_FailedMessage_TableAndField", resourceCulture);
            }
        }
        /// <summary>
        ///   比較対象からの変換先タイプが不正です: {0} と同様のローカライズされた文字列を検索します。
        /// </summary>
        internal static string TypeDeclaration_DbDataCompare_ConvertFromType {
            get {
                return ResourceManager.GetString("TypeDeclaration_DbDataCompare_ConvertFromType", resourceCulture);
            }
        }
    }
}
