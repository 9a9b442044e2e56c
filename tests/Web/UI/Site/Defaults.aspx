<%@ Page Language="C#" Inherits="EvvaVik.ZalriNia.Framework.Web.UI.Page" %>
<%-- Defaults per control type from the site's evvavik.zalrinia/web controls. --%>
<html><head runat="server"><title>defaults</title></head>
<body><form id="f" runat="server">
<zn:Panel ID="Configured" runat="server">a</zn:Panel>
<zn:Panel ID="Own" runat="server" CssClass="own">b</zn:Panel>
<zn:NumericBox ID="Number" runat="server" />
<zn:DateBox ID="Date" runat="server" />
<zn:TimeBox ID="Midnight" runat="server" RenderingMode="Browser" MinimumValue="0" MaximumValue="1439" StepValue="15" />
<zn:TimeBox ID="Beyond" runat="server" RenderingMode="Browser" MinimumValue="1440" />
</form></body></html>
