<%@ Page Language="C#" Inherits="EvvaVik.ZalriNia.Framework.Web.UI.Page" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Web.UI" %>
<%-- Scripts and styles registered through ClientScriptUtility and StyleUtility. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e) {
        StyleUtility.RegisterClientStyleBlock(this, null, ".late { }", false);
        ClientScriptUtility.RegisterJQueryConfirm();
        ClientScriptUtility.RegisterJQuerySpinedit();
        ClientScriptUtility.RegisterTinyMCE();
        ClientScriptUtility.RegisterFireEvent();
        ClientScriptUtility.RegisterFireEvent();
        ClientScriptUtility.RegisterCompoundStaticFile(null, "~/all.js?v=1");
        StyleUtility.RegisterJQueryConfirm();
        StyleUtility.RegisterJQuerySpinedit();
        StyleUtility.RegisterJQueryUI();
    }
</script>
<html><head runat="server"><title>scripts</title><link rel="stylesheet" type="text/css" href="site.css" /></head>
<body><form id="f" runat="server"></form></body></html>
