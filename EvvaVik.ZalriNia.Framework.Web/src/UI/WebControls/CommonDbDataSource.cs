using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Data;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
  /// <summary>
  /// 提供关系数据库命令单元数据源控件。
  /// </summary>
  /// <remarks>
  /// 控件只有一个视图 <see cref="CommonDbDataSourceView"/>，通过 <see cref="IDataSource.GetView(string)"/> 取得并设置其语句和参数。
  /// </remarks>
  [ControlInitializerTarget]
  [WebDescription("Description_CommonDbDataSource")]
  [ParseChildren(true), PersistChildren(false)]
  public class CommonDbDataSource : DataSourceControl {
    private const string DefaultViewName="DefaultView";
    private CommonDbDataSourceView view;
    private ICommonDbTransaction transaction;
    /// <summary>
    /// Created by FindConnection when the page holds no connection of the name; owned by this
    /// control and disposed when it unloads.
    /// </summary>
    private ICommonDbConnection connection;

    /// <summary>
    /// 初始化 <see cref="CommonDbDataSource"/> 类的新实例。
    /// </summary>
    public CommonDbDataSource() {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 获取或设置执行语句所用的事务；设置时不使用连接。
    /// </summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ICommonDbTransaction Transaction {
      get {
        return transaction;
      }
      set {
        transaction=value;
      }
    }

    internal bool UpdateParameterValue {
      get {
        return GetView().UpdateParameterValue;
      }
    }

    /// <summary>
    /// 取得视图的 <see cref="CommonDbDataSourceView.ConnectionName"/> 所指的连接。
    /// </summary>
    /// <returns>页面的同名连接；页面没有时，由配置创建的连接。</returns>
    public ICommonDbConnection FindConnection() {
      string connectionName=GetView().ConnectionName;
      Page page=this.Page as Page;
      ICommonDbConnection pageConnection;
      if(page!=null&&page.Connections.TryGetValue(connectionName,out pageConnection)) {
        return pageConnection;
      }
      if(connection==null) {
        connection=WebManager.GetConnection(connectionName,this);
      }
      return connection;
    }

    /// <summary>
    /// 获取数据源视图。
    /// </summary>
    /// <param name="viewName">视图名；控件只有一个视图，名称不被区分。</param>
    /// <returns><see cref="CommonDbDataSourceView"/>。</returns>
    protected override DataSourceView GetView(string viewName) {
      return GetView();
    }

    /// <summary>
    /// 获取视图名的集合。
    /// </summary>
    /// <returns>仅含默认视图名的集合。</returns>
    protected override ICollection GetViewNames() {
      return new string[] { DefaultViewName };
    }

    /// <summary>
    /// 在页面加载完成时更新参数值。
    /// </summary>
    /// <param name="e">事件数据。</param>
    protected override void OnInit(EventArgs e) {
      base.OnInit(e);
      if(Page!=null) {
        Page.LoadComplete+=LoadCompleteEventHandler;
      }
    }

    /// <summary>
    /// 释放由本控件创建的连接。
    /// </summary>
    /// <param name="e">事件数据。</param>
    protected override void OnUnload(EventArgs e) {
      if(connection!=null) {
        connection.Dispose();
        connection=null;
      }
      base.OnUnload(e);
    }

    /// <summary>
    /// 从视图状态加载控件和视图的状态。
    /// </summary>
    /// <param name="savedState">保存的状态。</param>
    protected override void LoadViewState(object savedState) {
      if(savedState==null) {
        return;
      }
      Pair state=(Pair)savedState;
      base.LoadViewState(state.First);
      if(state.Second!=null) {
        ((IStateManager)GetView()).LoadViewState(state.Second);
      }
    }

    /// <summary>
    /// 保存控件和视图的状态。
    /// </summary>
    /// <returns>保存的状态；都没有状态时为 <c>null</c>。</returns>
    protected override object SaveViewState() {
      Pair state=new Pair(base.SaveViewState(),view!=null? ((IStateManager)view).SaveViewState(): null);
      if(state.First==null&&state.Second==null) {
        return null;
      }
      return state;
    }

    /// <summary>
    /// 开始跟踪控件和视图的视图状态更改。
    /// </summary>
    protected override void TrackViewState() {
      base.TrackViewState();
      if(view!=null) {
        ((IStateManager)view).TrackViewState();
      }
    }

    CommonDbDataSourceView GetView() {
      if(view==null) {
        view=new CommonDbDataSourceView(this,DefaultViewName,Context);
        if(IsTrackingViewState) {
          ((IStateManager)view).TrackViewState();
        }
      }
      return view;
    }

    /// <summary>
    /// Stores the current parameter values, which ControlParameter returns while the view does
    /// not update them; a changed value makes the bound controls select again.
    /// </summary>
    void LoadCompleteEventHandler(object sender,EventArgs e) {
      CommonDbDataSourceView dataSourceView=GetView();
      dataSourceView.SelectStatementBlocks.UpdateValues(Context,this);
      dataSourceView.SelectParameters.UpdateValues(Context,this);
    }
  }
}
