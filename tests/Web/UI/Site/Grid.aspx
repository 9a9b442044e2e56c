<%@ Page Language="C#" Inherits="EvvaVik.ZalriNia.Framework.Web.UI.Page" %>
<%@ Import Namespace="System.Data" %>
<%-- Grid fields, the dialog opener, the repeater and the spin boxes. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e) {
        if (IsPostBack)
            return;
        DataTable table = new DataTable();
        table.Columns.Add("Id", typeof(int));
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Flag", typeof(bool));
        table.Columns.Add("Pick", typeof(string));
        table.Rows.Add(1, "one  <b>", true, "a");
        table.Rows.Add(2, "two\nlines", false, "b");
        Grid.DataSource = table;
        Grid.DataBind();
        Empty.DataSource = new object[0];
        Empty.DataBind();
        // A data reader can be read only once.
        Rows.DataSource = table.CreateDataReader();
        Rows.DataBind();
    }
</script>
<html><head runat="server"><title>grid</title></head>
<body><form id="f" runat="server">
<zn:NumericBox ID="Number" runat="server" MinimumValue="0" MaximumValue="12" Text="1" />
<zn:TimeBox ID="Time" runat="server" StepValue="15" Text="10:50" />
<zn:Dialog ID="Details" runat="server" ToolTip="Details" Width="400px" Height="250px" />
<asp:GridView ID="Grid" runat="server" AutoGenerateColumns="false">
  <Columns>
    <zn:BoundField DataField="Name" KeepSpace="true" KeepBreak="true" />
    <zn:HyperLinkField DataTextField="Id" NavigateUrl="~/Page.aspx" DialogControl="Details">
      <NavigateParameters><asp:Parameter Name="n" DefaultValue="4" /></NavigateParameters>
    </zn:HyperLinkField>
    <zn:HyperLinkField DataTextField="Id" NavigateUrl="~/Page.aspx" DialogControl="Details" NavigateMethod="POST">
      <NavigateParameters><zn:StaticParameter Name="n" Value="9" /></NavigateParameters>
    </zn:HyperLinkField>
    <zn:SelectField DataField="Flag" HeaderText="all" />
    <zn:RowStyleField DataField="Flag"><ItemStyle CssClass="flagged" /></zn:RowStyleField>
    <zn:RadioButtonField DataField="Pick" ValueToCompare="a" Text="pick" />
    <zn:TemplateField><ItemTemplate>t<%# Eval("Id") %></ItemTemplate></zn:TemplateField>
    <zn:ImageField DataImageUrlField="Id" DataImageUrlFormatString="~/i{0}.gif" />
  </Columns>
</asp:GridView>
<p id="empty"><zn:Repeater ID="Empty" runat="server" HideIfEmpty="true"><HeaderTemplate>[</HeaderTemplate><ItemTemplate>x</ItemTemplate><FooterTemplate>]</FooterTemplate></zn:Repeater></p>
<p id="rows"><zn:Repeater ID="Rows" runat="server" HideIfEmpty="true"><HeaderTemplate>[</HeaderTemplate><ItemTemplate><%# Eval("Id") %>,</ItemTemplate><FooterTemplate>]</FooterTemplate></zn:Repeater></p>
</form></body></html>
