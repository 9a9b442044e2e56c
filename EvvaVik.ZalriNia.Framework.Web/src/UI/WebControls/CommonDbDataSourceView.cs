/*
 * Serves paged, read-only data from named SQL statements through the data source's transaction or
 * connection. ExecuteSelect checks the settings. It then picks either the plain select statement
 * or a composite statement with the select and order statements placed into it. It adds statement
 * blocks and parameters from the two parameter collections, builds an adapter and hands it to
 * ExecuteQuery. ExecuteQuery fills a DataTable one page at a time and keeps an estimated total row
 * count in totalRowCount. That count is saved in view state with both collections. Any setter or
 * collection change that affects the query clears the count through ClearResult.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using Resources=EvvaVik.ZalriNia.Framework.Web.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
  /// <summary>
  /// 提供关系数据库命令单元数据源视图类。
  /// </summary>
  /// <remarks>
  /// 一个数据源视图是一个特有结构的数据视图，该数据源视图提供了 CRUD （创建、读取、写入、删除）操作的数据。
  /// <para>读取操作包括分页、排序和管理复杂的视图等的数据视图。</para>
  /// <para>写入操作包括修改、插入和删除操作的执行等更新多行记录的数据视图。</para>
  /// <para>数据源视图不要直接创建内存中实例一个数据源视图。可以使用 <see cref="CommonDbDataSource"/> 控件和 <see cref="DataSourceView"/> 类的 <see cref="CommonDbDataSource.GetView()"/> 方法的数据视图。若要创建一个自定义 <see cref="DataSource"/>控件，首先必须定义一个从<see cref="DataSourceView"/> 类派生的类。例如，可创建一个表示 XML 文档的 <see cref="DataSource"/>控件。由于可以分层查看 XML，因此 XML 的查看结果可能有很多个节点。但是，实际上只有一个根节点。数据源视图类可以为控件树中 XML 的整个节点提供查看支持。</para>
  /// <para>更多信息，请参见 <see cref="DataSourceView"/>。</para>
  /// </remarks>
  public class CommonDbDataSourceView : DataSourceView, IStateManager {
    /// <summary>
    /// The owning control. It supplies the transaction or connection, finds the order control, and
    /// is the control passed when the parameter collections are evaluated.
    /// </summary>
    private readonly CommonDbDataSource dataSource;
    /// <summary>
    /// Passed with dataSource to ParameterCollection.GetValues when block and parameter values are
    /// evaluated.
    /// </summary>
    private readonly HttpContext context;
    /// <summary>
    /// Once true, collections created later by the lazy getters start tracking at creation, so
    /// their changes are saved too.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isTrackingViewState;
    private string connectionName;
    private string pagerStartParameterName;
    private string pagerEndParameterName;
    private string sqlTemplatePath;
    /// <summary>
    /// In composite mode this is the statement actually executed; the two target names below say
    /// where the select and order statements go inside it.
    /// </summary>
    private string compositeStatementName;
    private string compositeSelectTargetStatementName;
    private string compositeOrderTargetStatementName;
    private string selectStatementName;
    private string orderStatementName;
    private string controlToGetOrderStatementName;
    private ParameterCollection selectStatementBlocks;
    private ParameterCollection selectParameters;
    /// <summary>
    /// Row limit passed to Fill when no total is known yet, or when the caller gives no page size
    /// and no end parameter is used. Zero is the default.
    /// </summary>
    private int maximumRows;
    /// <summary>
    /// Estimated total row count: null means unknown. It is kept across postbacks through view
    /// state and is reset by ClearResult.
    /// </summary>
    private int? totalRowCount;
    /// <summary>
    /// Set only by UpdateParameter; nothing in this class clears it again.
    /// </summary>
    private bool updateParameter;
    private bool autoUpdateParameter = true;

    /// <summary>
    /// 初始化 <see cref="CommonDbDataSourceView"/> 类的新实例。
    /// </summary>
    /// <param name="viewName">查看名。</param>
    /// <param name="context"><see cref="HttpContext"/>。</param>
    /// <param name="dataSource"><see cref="CommonDbDataSource"/> 的实例。</param>
    public CommonDbDataSourceView(CommonDbDataSource dataSource,string viewName,HttpContext context) : base(dataSource,viewName) {
      this.dataSource=dataSource;
      this.context=context;
    }

    /// <summary>
    /// 确定数据源是否支持分页的值。
    /// </summary>
    /// <remarks>
    /// 从此属性的 get 访问器返回一个指示数据源视图提供数据分页的支持的值。 <b>true</b> 表示数据源视图支持为结果集定义一个开始行和最大行数，否则， <b>false</b>。
    /// </remarks>
    public override bool CanPage {
      get {
        return true;
      }
    }

    /// <summary>
    /// 确定可以从数据存储中是否得到总行数的值。
    /// </summary>
    /// <remarks>
    /// 从此属性的 get 访问器返回一个指示数据源视图是否能返回其基础数据存储检索到大量数据行的值。<b>true</b>表示基础数据存储可以检索行数，否则，<b>false</b>。该属性提供支持那些必须告诉用户一个数据集的大小的客户数据视图控件 （例如，GridView 控件）。
    /// </remarks>
    public override bool CanRetrieveTotalRowCount {
      get {
        return true;
      }
    }

    /// <summary>
    /// 获取或设置连接名称。
    /// </summary>
    public virtual string ConnectionName {
      get {
        return connectionName ?? string.Empty;
      }
      set {
        // Assigning the same value returns early, so the cached total survives repeated
        // assignments. The same pattern repeats in the setters below.
        if(connectionName==value) {
          return;
        }
        connectionName=value;

        // A different connection can return different rows, so the cached total is dropped and the
        // next select counts again.
        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置分页开始参数名。
    /// </summary>
    public virtual string PagerStartParameterName {
      get {
        return pagerStartParameterName ?? string.Empty;
      }
      set {
        if(pagerStartParameterName==value) {
          return;
        }
        pagerStartParameterName=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置分页结束参数名。
    /// </summary>
    public virtual string PagerEndParameterName {
      get {
        return pagerEndParameterName ?? string.Empty;
      }
      set {
        if(pagerEndParameterName==value) {
          return;
        }
        pagerEndParameterName=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置 SQL 模板路径。
    /// </summary>
    public virtual string SqlTemplatePath {
      get {
        return sqlTemplatePath ?? string.Empty;
      }
      set {
        if(sqlTemplatePath==value) {
          return;
        }
        sqlTemplatePath=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置复合语句名称。
    /// </summary>
    public virtual string CompositeStatementName {
      get {
        return compositeStatementName ?? string.Empty;
      }
      set {
        if(compositeStatementName==value) {
          return;
        }
        compositeStatementName=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置选择语句的复合目标语句名。
    /// </summary>
    public virtual string CompositeSelectTargetStatementName {
      get {
        return compositeSelectTargetStatementName ?? string.Empty;
      }
      set {
        if(compositeSelectTargetStatementName==value) {
          return;
        }
        compositeSelectTargetStatementName=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置排序语句的复合目标语句名。
    /// </summary>
    public virtual string CompositeOrderTargetStatementName {
      get {
        return compositeOrderTargetStatementName ?? string.Empty;
      }
      set {
        if(compositeOrderTargetStatementName==value) {
          return;
        }
        compositeOrderTargetStatementName=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置选择语句名称。
    /// </summary>
    public virtual string SelectStatementName {
      get {
        return selectStatementName ?? string.Empty;
      }
      set {
        if(selectStatementName==value) {
          return;
        }
        selectStatementName=value;

        ClearResult();
      }
    }

    /// <summary>
    /// 获取或设置排序语句名称。
    /// </summary>
    public virtual string OrderStatementName {
      get {
        return orderStatementName ?? string.Empty;
      }
      set {
        // Unlike the statement setters above, this one and the next do not clear the cached total.
        orderStatementName=value;
      }
    }

    /// <summary>
    /// 获取或设置得到排序语句名称的控件。
    /// </summary>
    public virtual string ControlToGetOrderStatementName {
      get {
        return controlToGetOrderStatementName ?? string.Empty;
      }
      set {
        controlToGetOrderStatementName=value;
      }
    }

    /// <summary>
    /// 选择语句块集合。
    /// </summary>
    public ParameterCollection SelectStatementBlocks {
      get {
        // Created on first use. The change handler is attached here so that later edits clear the
        // total and notify bound controls.
        if(selectStatementBlocks==null) {
          selectStatementBlocks=new ParameterCollection();
          selectStatementBlocks.ParametersChanged+=SelectStatementBlocksChangedEventHandler;
          if(isTrackingViewState) {
            ((IStateManager)selectStatementBlocks).TrackViewState();
          }
        }
        return selectStatementBlocks;
      }
    }

    /// <summary>
    /// 选择是否自动更新参数。
    /// </summary>
    public virtual bool AutoUpdateParameter {
      get {
        return autoUpdateParameter;
      }
      set {
        autoUpdateParameter=value;
      }
    }

    /// <summary>
    /// 选择参数集合。
    /// </summary>
    public ParameterCollection SelectParameters {
      get {
        if(selectParameters==null) {
          selectParameters=new ParameterCollection();
          selectParameters.ParametersChanged+=SelectParametersChangedEventHandler;
          if(isTrackingViewState) {
            ((IStateManager)selectParameters).TrackViewState();
          }
        }
        return selectParameters;
      }
    }

    /// <summary>
    /// 读取分页的最大记录数。
    /// </summary>
    public int MaximumRows {
      get {
        return maximumRows;
      }
      set {
        // Negative limits are rejected; zero is accepted and stored like any other value.
        if(value<0) throw new ArgumentOutOfRangeException("value");

        if(maximumRows==value) {
          return;
        }
        maximumRows=value;

        ClearResult();
      }
    }

    bool IStateManager.IsTrackingViewState {
      get {
        return IsTrackingViewState;
      }
    }

    internal bool UpdateParameterValue {
      get {
        // True once UpdateParameter has been called, or at any time while AutoUpdateParameter is
        // on (its default).
        return updateParameter || AutoUpdateParameter;
      }
    }

    /// <summary>
    /// 获取一个值支出视图状态是否保存是。
    /// </summary>
    protected bool IsTrackingViewState {
      get {
        return isTrackingViewState;
      }
    }

    bool UseCompositeStatement {
      get {
        // Composite mode is chosen only by a non-empty CompositeStatementName; the validation and
        // select logic both branch on this.
        return !string.IsNullOrEmpty(CompositeStatementName);
      }
    }

    void IStateManager.LoadViewState(object state) {
      LoadViewState(state);
    }

    object IStateManager.SaveViewState() {
      return SaveViewState();
    }

    void IStateManager.TrackViewState() {
      TrackViewState();
    }

    /// <seealso cref="CommonDbDataSourceView.UpdateParameterValue"/>
    internal void ClearResult() {
      // Only forgets the cached total. The next ExecuteQuery then takes the first-time branch: it
      // fills with MaximumRows and adds no end parameter.
      totalRowCount=null;
    }

    internal void UpdateParameter() {
      updateParameter=true;
    }

    /// <summary>
    /// 导致数据源跟踪视图状态的更改，以便他们可以存储在页面的视图状态。
    /// </summary>
    protected virtual void TrackViewState() {
      // Collections that already exist start tracking now; ones created later start in their
      // getters.
      isTrackingViewState=true;

      if(selectStatementBlocks!=null) {
        ((IStateManager)selectStatementBlocks).TrackViewState();
      }
      if(selectParameters!=null) {
        ((IStateManager)selectParameters).TrackViewState();
      }
    }

    /// <summary>
    /// 从页面视图状态加载先前保存数据源 <see cref="Control.ViewState"/>用于页面的状态。
    /// </summary>
    /// <param name="savedState">对象，它表示之前保存的数据源的状态。</param>
    protected virtual void LoadViewState(object savedState) {
      if(savedState==null) {
        return;
      }
      // The state is the Triplet written by SaveViewState: blocks, parameters, total row count.
      Triplet state=savedState as Triplet;

      // The property getters are used so that a collection missing at this point is created, with
      // its handler, before state is loaded into it.
      if(state.First!=null) {
        ((IStateManager)SelectStatementBlocks).LoadViewState(state.First);
      }
      if(state.Second!=null) {
        ((IStateManager)SelectParameters).LoadViewState(state.Second);
      }
      if(state.Third!=null) {
        totalRowCount=(int)state.Third;
      }
    }

    /// <summary>
    /// 保存使用页面的状态管理数据源 <see cref="Control.ViewState"/> 的属性的任何未保存的更改的视图状态的当前视图状态。
    /// </summary>
    /// <returns>表示视图状态的 any 对象。</returns>
    protected virtual object SaveViewState() {
      // Each slot stays null when there is nothing to store, which the check below relies on.
      Triplet state=new Triplet();

      if(selectStatementBlocks!=null) {
        state.First=((IStateManager)selectStatementBlocks).SaveViewState();
      }
      if(selectParameters!=null) {
        state.Second=((IStateManager)selectParameters).SaveViewState();
      }
      if(totalRowCount!=null) {
        state.Third=totalRowCount.Value;
      }

      // Returning null when all three slots are empty keeps nothing in the page's view state for
      // this view.
      if(state.First==null&&state.Second==null&&state.Third==null) {
        return null;
      }
      return state;
    }

    /// <summary>
    /// 检索一个从数据源中选择的数据列表。
    /// </summary>
    /// <param name="arguments">一个<see cref="DataSourceSelectArguments"/>类的实例。该实例包括排序信息。</param>
    /// <returns>一个表示选定数据从数据源中检索的枚举。</returns>
    protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments) {
      // With no select statement name there is nothing to run; null is returned before validation
      // or any database access.
      if(SelectStatementName.Length==0) {
        return null;
      }

      // Capability and setting checks run before a connection or adapter is made, so a bad setup
      // fails early.
      ValidateToExecuteSelect(arguments);

      ICommonDbTransaction transaction=dataSource.Transaction;
      // An open transaction on the data source takes precedence; a connection is looked up only
      // when there is none.
      ICommonDbConnection connection=transaction!=null? null: dataSource.FindConnection();

      string actualSelectStatementName;
      SqlStatementOption statementOption;
      if(UseCompositeStatement) {
        actualSelectStatementName=CompositeStatementName;

        statementOption=new SqlStatementOption();
        // The select statement name is put, as a variable part, into the composite statement at
        // the select target.
        statementOption.Add(CompositeSelectTargetStatementName,new SqlStatementNormalVariablePart(SelectStatementName));
        string order=null;
        // The order value comes from the named control's value property, such as a list's selected
        // value, when ControlToGetOrderStatementName is set. Otherwise it comes from
        // OrderStatementName.
        if(!string.IsNullOrEmpty(ControlToGetOrderStatementName)) {
          Control control=dataSource.FindControl(ControlToGetOrderStatementName);
          ControlValuePropertyAttribute cvpa=TypeDescriptor.GetAttributes(control)[typeof(ControlValuePropertyAttribute)] as ControlValuePropertyAttribute;
          if(cvpa!=null&&cvpa.Name!=null) {
            var pd=TypeDescriptor.GetProperties(control)[cvpa.Name];
            if(pd!=null) {
              object v=pd.GetValue(control);
              if(v!=null) {
                order=v.ToString();
              }
            }
          }
        } else {
          order=OrderStatementName;
        }
        // An empty order adds nothing, so the composite statement's order target is left as the
        // template has it.
        if(!string.IsNullOrEmpty(order)) {
          statementOption.Add(CompositeOrderTargetStatementName,new SqlStatementNormalVariablePart(order));
        }
      } else {
        actualSelectStatementName=SelectStatementName;
        statementOption=null;
      }

      // Blocks also apply to the plain statement, which then gets its own option object just for
      // them.
      if(selectStatementBlocks!=null&&selectStatementBlocks.Count>0) {
        ParameterCollection statementBlocks=selectStatementBlocks;
        if(statementOption==null) {
          statementOption=new SqlStatementOption();
        }
        SetupStatementBlock(statementBlocks,statementOption);
      }

      ICommonDbDataAdapter adapter=CreateAdapter(connection,transaction,actualSelectStatementName,statementOption);
      // Parameters go onto the adapter's select command, which ExecuteQuery may run more than
      // once.
      SetupParameter(adapter.SelectCommand,selectParameters);

      return ExecuteQuery(arguments,adapter);
    }

    static ICommonDbParameter CreateParameter(ICommonDbCommand command,string name,object value) {
      // Shared by the select parameters and the two pager parameters.
      ICommonDbParameter parameter=command.CreateParameter();
      parameter.ParameterName=name;
      parameter.Value=value;
      return parameter;
    }

    static DbType ConvertTypeCodeToDbType(TypeCode typeCode) {
      // Maps a parameter's TypeCode to the closest DbType.
      switch(typeCode) {
        case TypeCode.Boolean:
          return DbType.Boolean;
        case TypeCode.Byte:
          return DbType.Byte;
        case TypeCode.Char:
          // A single character is sent as a fixed-length string.
          return DbType.StringFixedLength;
        case TypeCode.DateTime:
          return DbType.DateTime;
        case TypeCode.Decimal:
          return DbType.Decimal;
        case TypeCode.Double:
          return DbType.Double;
        case TypeCode.Int16:
          return DbType.Int16;
        case TypeCode.Int32:
          return DbType.Int32;
        case TypeCode.Int64:
          return DbType.Int64;
        case TypeCode.SByte:
          return DbType.SByte;
        case TypeCode.Single:
          return DbType.Single;
        case TypeCode.String:
          return DbType.String;
        case TypeCode.UInt16:
          return DbType.UInt16;
        case TypeCode.UInt32:
          return DbType.UInt32;
        case TypeCode.UInt64:
          return DbType.UInt64;
        default:
          // Any TypeCode not listed, such as Object, is sent as DbType.Object.
          return DbType.Object;
      }
    }

    /// <seealso cref="CommonDbDataSourceView.ExecuteSelect(DataSourceSelectArguments)"/>
    void ValidateToExecuteSelect(DataSourceSelectArguments arguments) {
      // Supported capabilities are registered first, so RaiseUnsupportedCapabilitiesError rejects
      // only requests this view cannot serve.
      if(CanPage) {
        arguments.AddSupportedCapabilities(DataSourceCapabilities.Page);
      }
      if(CanSort) {
        arguments.AddSupportedCapabilities(DataSourceCapabilities.Sort);
      }
      if(CanRetrieveTotalRowCount) {
        arguments.AddSupportedCapabilities(DataSourceCapabilities.RetrieveTotalRowCount);
      }
      arguments.RaiseUnsupportedCapabilitiesError(this);

      // Composite mode needs a select target, and an order target when OrderStatementName is set.
      // Outside composite mode an order statement is not allowed.
      if(UseCompositeStatement) {
        if(string.IsNullOrEmpty(CompositeSelectTargetStatementName)) throw new InvalidOperationException(Utility.Format(Resources.InvalidOperation_CommonDbDataSourceView_SelectTargetNotSet,dataSource.ID));
        if(!string.IsNullOrEmpty(OrderStatementName)&&string.IsNullOrEmpty(CompositeOrderTargetStatementName)) throw new InvalidOperationException(Utility.Format(Resources.InvalidOperation_CommonDbDataSourceView_OrderTargetNotSet,dataSource.ID));
      } else {
        if(!string.IsNullOrEmpty(OrderStatementName)) throw new InvalidOperationException(Utility.Format(Resources.InvalidOperation_CommonDbDataSourceView_CompositeStatementNameNotSet,dataSource.ID));
      }
    }

    /// <seealso cref="CommonDbDataSourceView.ExecuteSelect(DataSourceSelectArguments)"/>
    DataView ExecuteQuery(DataSourceSelectArguments arguments,ICommonDbDataAdapter adapter) {
      ICommonDbCommand command=adapter.SelectCommand;

      int startRowIndex;
      ICommonDbParameter startParameter=null;
      // With a start parameter the statement pages itself, so Fill starts at row 0. The parameter
      // is 1-based: StartRowIndex 20 is sent as 21.
      if(arguments.StartRowIndex>0&&!string.IsNullOrEmpty(PagerStartParameterName)) {
        startRowIndex=0;
        command.Parameters.Add(startParameter=CreateParameter(command,PagerStartParameterName,arguments.StartRowIndex+1));
      } else {
        startRowIndex=arguments.StartRowIndex;
      }

      int maximumRows;
      ICommonDbParameter endParameter=null;
      // The end parameter is sent only once a total is known. Example: StartRowIndex 20 and
      // MaximumRows 10 send 30, and Fill is given limit 0.
      if(totalRowCount!=null) {
        if(arguments.MaximumRows>0&&!string.IsNullOrEmpty(PagerEndParameterName)) {
          maximumRows=0;
          command.Parameters.Add(endParameter=CreateParameter(command,PagerEndParameterName,arguments.StartRowIndex+arguments.MaximumRows));
        } else {
          // Without an end parameter the caller's page size is used, or MaximumRows when the
          // caller gives none.
          maximumRows=arguments.MaximumRows>0? arguments.MaximumRows: MaximumRows;
        }
      } else {
        // First query: no end parameter, and the row limit is MaximumRows.
        maximumRows=MaximumRows;
      }

      // Invariant culture keeps the table's comparisons and formatting the same for every request
      // culture.
      DataTable table=new DataTable { Locale=CultureInfo.InvariantCulture };
      adapter.Fill(startRowIndex,maximumRows,table);
      DataView view=table.DefaultView;

      // Total estimate. With no cached total, or no page size, or a short page (fewer rows than
      // asked), the total is StartRowIndex plus rows read. Example: start 90, asking 10, got 4
      // gives 94. Otherwise it only grows, for example cached 50, start 60, got 10 gives 70.
      if(totalRowCount==null) {
        totalRowCount=arguments.StartRowIndex+view.Count;
      } else {
        if(arguments.MaximumRows==0) {
          totalRowCount=arguments.StartRowIndex+view.Count;
        } else if(arguments.MaximumRows>view.Count) {
          totalRowCount=arguments.StartRowIndex+view.Count;
        } else if(arguments.StartRowIndex+view.Count>totalRowCount.Value) {
          totalRowCount=arguments.StartRowIndex+view.Count;
        }
      }
      // The caller, such as a paging grid, reads the estimate from the arguments.
      arguments.TotalRowCount=totalRowCount.Value;

      // Rows were found, or the data is truly empty, so this page is the answer.
      if(view.Count>0||totalRowCount.Value==0) {
        return view;
      }

      // An empty page past the data steps back one page. Start 40 with size 20 becomes 20; with no
      // page size it restarts at 0.
      arguments.StartRowIndex=arguments.MaximumRows>0? Math.Max(arguments.StartRowIndex-arguments.MaximumRows,0): 0;

      // The command is reused by the recursive call, which adds fresh pager parameters, so this
      // round's ones are removed first.
      if(startParameter!=null) {
        command.Parameters.Remove(startParameter);
      }

      if(endParameter!=null) {
        command.Parameters.Remove(endParameter);
      }

      // Repeats until a page has rows or start 0 is reached. At start 0 an empty result sets the
      // total to 0, which ends the recursion.
      return ExecuteQuery(arguments,adapter);
    }

    /// <seealso cref="CommonDbDataSourceView.ExecuteSelect(DataSourceSelectArguments)"/>
    ICommonDbDataAdapter CreateAdapter(ICommonDbConnection connection,ICommonDbTransaction transaction,string statementBlockName,SqlStatementOption statementOption) {
      // With a template path, the statement is built from that template file. Otherwise the
      // connection or transaction resolves the statement by name.
      if(!string.IsNullOrEmpty(SqlTemplatePath)) {
        SqlStatement statement=new SqlStatement(SqlTemplateManager.GetSqlTemplate(SqlTemplatePath,false),statementBlockName,statementOption);
        if(transaction==null) {
          return connection.CreateAdapter(statement);
        }
        return transaction.CreateAdapter(statement);
      }

      if(transaction==null) {
        return connection.CreateAdapter(statementBlockName,statementOption);
      }
      return transaction.CreateAdapter(statementBlockName,statementOption);
    }

    /// <seealso cref="CommonDbDataSourceView.ExecuteSelect(DataSourceSelectArguments)"/>
    void SetupStatementBlock(ParameterCollection statementBlocks,SqlStatementOption statementOption) {
      // Each block parameter is evaluated against the request. Its value becomes the text of a
      // statement block with the parameter's name.
      IOrderedDictionary values=statementBlocks.GetValues(context,dataSource);
      for(int index=0;index<statementBlocks.Count;index++) {
        object statementBlock=values[index];
        // Blocks that evaluate to null are skipped. Other values that are not strings are added
        // with ToString.
        if(statementBlock!=null) {
          statementOption.Add(new SqlStatementBlock(statementBlocks[index].Name,statementBlock as string ?? statementBlock.ToString()));
        }
      }
    }

    /// <seealso cref="CommonDbDataSourceView.ExecuteSelect(DataSourceSelectArguments)"/>
    void SetupParameter(ICommonDbCommand command,ParameterCollection parameters) {
      // The select collection is created lazily, so it may not exist when nothing was ever set.
      if(parameters==null) {
        return;
      }

      IOrderedDictionary values=parameters.GetValues(context,dataSource);
      for(int index=0;index<parameters.Count;index++) {
        Parameter parameter=parameters[index];

        ICommonDbParameter cdp=CreateParameter(command,parameter.Name,values[index]);

        cdp.Direction=parameter.Direction;
        cdp.Size=parameter.Size;
        // Empty and DBNull type codes leave DbType unset, so the provider's default for the value
        // applies.
        if(parameter.Type!=TypeCode.Empty&&parameter.Type!=TypeCode.DBNull) {
          cdp.DbType=ConvertTypeCodeToDbType(parameter.Type);
        }

        command.Parameters.Add(cdp);
      }
    }

    /// <summary>
    /// Changing any block or parameter definition changes the query. The cached total is dropped
    /// and bound controls are told to fetch data again.
    /// </summary>
    void SelectStatementBlocksChangedEventHandler(object source,EventArgs e) {
      ClearResult();
      OnDataSourceViewChanged(EventArgs.Empty);
    }

    void SelectParametersChangedEventHandler(object source,EventArgs e) {
      ClearResult();
      OnDataSourceViewChanged(EventArgs.Empty);
    }
  }
}
