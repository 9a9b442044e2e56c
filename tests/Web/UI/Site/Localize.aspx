<%@ Page Language="C#" Inherits="EvvaVik.ZalriNia.Framework.Web.UI.Page" %>
<%-- Localize and LocalizedMessage with local and global resources. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e) {
        DataBind();
    }
</script>
<html><head runat="server"><title>localize</title></head>
<body><form id="f" runat="server">
<p id="local"><zn:Localize ID="Title" runat="server" Text="none" /></p>
<p id="global"><zn:Localize ID="G" runat="server" ResourceKey="Strings, Title" /></p>
<p id="label"><zn:Localize ID="L" runat="server" Text="keep" AssociatedControlID="Box" /></p>
<asp:TextBox ID="Box" runat="server" />
<p id="message"><zn:LocalizedMessage ID="M" runat="server" Visible="true" ResourceKey="Count">
  <TextParameters>
    <zn:StaticParameter Name="a" Value="3" />
    <zn:BoundParameter runat="server" Name="b" Value="<%# 5 * 2 %>" />
  </TextParameters>
</zn:LocalizedMessage></p>
<p id="hidden"><zn:LocalizedMessage ID="H" runat="server" Text="hidden" /></p>
</form></body></html>
