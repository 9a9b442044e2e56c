<%@ Page Language="C#" Inherits="EvvaVik.ZalriNia.Framework.Web.UI.Page" %>
<%@ Import Namespace="System.Web.UI.WebControls" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Web" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Web.UI" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Web.UI.WebControls" %>
<%-- CommonDbDataSource over the Item table of App_Data/Items.st. --%>
<script runat="server">
    [ParameterMember, ViewStateMember] public string mode;

    protected void Page_Load(object sender, EventArgs e) {
        CommonDbDataSourceView view = (CommonDbDataSourceView)((IDataSource)DS).GetView(String.Empty);
        view.ConnectionName = "db";
        view.SqlTemplatePath = Server.MapPath("~/App_Data/Items.st");
        switch (mode) {
            case "paged":
                view.SelectStatementName = "Paged";
                view.PagerStartParameterName = "start";
                view.PagerEndParameterName = "end";
                break;
            case "ordered":
                view.CompositeStatementName = "Composite";
                view.CompositeSelectTargetStatementName = "Target";
                view.CompositeOrderTargetStatementName = "Order";
                view.SelectStatementName = "Base";
                view.OrderStatementName = "ByNameDesc";
                break;
            case "beyond":
                // An empty page past the end, without a page size, goes back to the first row.
                view.SelectStatementName = "Base";
                DataSourceSelectArguments arguments = new DataSourceSelectArguments(30, 0);
                view.Select(arguments, data => Out.Text = String.Format("rows={0} start={1} total={2}", ((System.Data.DataView)data).Count, arguments.StartRowIndex, arguments.TotalRowCount));
                G.Visible = false;
                break;
            default:
                view.SelectStatementName = "Select";
                Pick.Visible = true;
                if (!IsPostBack)
                    view.SelectParameters.Add(new EvvaVik.ZalriNia.Framework.Web.UI.WebControls.ControlParameter("min", "Min", "Text") { TrimStart = true });
                // Frozen, the parameter keeps the value of the last request.
                view.AutoUpdateParameter = Request.Form["freeze"] == null;
                break;
        }
    }
</script>
<html><head runat="server"><title>data</title></head>
<body><form id="f" runat="server">
<asp:TextBox ID="Min" runat="server" Text=" 20" />
<zn:CommonDbDataSource ID="DS" runat="server" />
<asp:GridView ID="G" runat="server" DataSourceID="DS" AllowPaging="true" PageSize="10" />
<zn:DropDownList ID="Pick" runat="server" DataSourceID="DS" DataTextField="Name" DataValueField="Id" AppendUnknownValue="true" Visible="false" />
<p id="out"><asp:Literal ID="Out" runat="server" /></p>
</form></body></html>
