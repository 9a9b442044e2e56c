<%@ Page Language="C#" Inherits="EvvaVik.ZalriNia.Framework.Tests.Web.UI.ControlsPage" ValidateRequest="false" UICulture="en-US" %>
<%@ Register TagPrefix="zu" Namespace="EvvaVik.ZalriNia.Framework.Web.UI" Assembly="EvvaVik.ZalriNia.Framework.Web" %>
<%-- Form controls, parameters, validators, setters, TinyMCE and the configured-default wrappers. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e) {
        Session["s"] = "session";
        if (Request.QueryString["reload"] != null && !IsPostBack)
            Again.Reload();
        if (!IsPostBack)
            DataBind();
    }

    protected void Refuse(object source, ServerValidateEventArgs args) {
        args.IsValid = false;
    }
</script>
<html><head runat="server"><title>controls</title></head>
<body><zn:Form ID="f" runat="server" SuppressHtmlValidation="true">
<p id="message"><zn:LocalizedMessage ID="M" runat="server" Visible="true" Text="q={0} s={1} c={2} p={3} t={4} v={5}">
  <TextParameters>
    <zn:QueryStringParameter Name="q" QueryStringField="q" />
    <zn:SessionParameter Name="s" SessionField="s" />
    <zn:CookieParameter Name="c" CookieName="c" />
    <zn:PageMemberParameter Name="p" MemberName="PageValue" />
    <zn:TypeMemberParameter Name="t" TypeName="System.Int32" MemberName="MaxValue" />
    <zn:ControlParameter Name="v" ControlID="Held" PropertyName="Value" />
  </TextParameters>
</zn:LocalizedMessage></p>
<zn:ValueHolder ID="Held" runat="server" Value="held" />
<zn:ObjectDataSource ID="Items" runat="server" TypeName="EvvaVik.ZalriNia.Framework.Tests.Web.UI.ItemStore" SelectMethod="GetItems" AutoDetectDataObjectTypeName="true">
  <SelectParameters><zn:StaticParameter Name="prefix" Value="it" /></SelectParameters>
</zn:ObjectDataSource>
<zn:DropDownList ID="Drop" runat="server" DataSourceID="Items" DataTextField="Name" DataValueField="Id" AppendFirstItem="true" FirstText="(choose <one>)" FirstValue="" />
<zn:ListBox ID="List" runat="server" DataSourceID="Items" DataTextField="Name" DataValueField="Id" />
<zn:RadioButtonList ID="Radios" runat="server" DataSourceID="Items" DataTextField="Name" DataValueField="Id" RepeatLayout="Flow" />
<asp:TextBox ID="Name" runat="server" />
<zn:RequiredFieldValidator ID="Required" runat="server" ControlToValidate="Name" ControlNameToValidate="Name" ErrorMessageFormatString="{0} is required" />
<zn:RangeValidator ID="Range" runat="server" ControlToValidate="Name" ControlNameToValidate="Name" ErrorMessageFormatString="{0} is out of range" Type="Integer" MinimumValue="1" MaximumValue="9" />
<zn:CompareValidator ID="Compare" runat="server" ControlToValidate="Name" ControlNameToValidate="Name" ErrorMessageFormatString="{0} differs" ValueToCompare="3" />
<zn:RegularExpressionValidator ID="Pattern" runat="server" ControlToValidate="Name" ControlNameToValidate="Name" ErrorMessageFormatString="{0} is not digits" ValidationExpression="\d+" />
<zn:CustomValidator ID="Custom" runat="server" ControlToValidate="Name" ControlNameToValidate="Name" ErrorMessageFormatString="{0} is refused" OnServerValidate="Refuse" />
<zn:DateBox ID="Day" runat="server" />
<zn:DateBoxValidator ID="DayCheck" runat="server" ControlToValidate="Day" ErrorMessage="not a date" />
<asp:Button ID="One" runat="server" Text="one" /><asp:Button ID="Two" runat="server" Text="two" />
<zn:DefaultButtonSetter ID="DefaultButton" runat="server" DefaultButton="Two" />
<zn:DefaultFocusSetter ID="DefaultFocus" runat="server" DefaultFocus="Name" />
<zn:Reloader ID="Again" runat="server" />
<zn:TinyMCE ID="Editor" runat="server" Text="<p>hi</p>" Languages="fr,en" Rows="5" />
<zn:RadioButton ID="Choice" runat="server" GroupName="g" ForceRenderLabel="true" RelationControl="Name" />
<zu:ScriptManager ID="Scripts" runat="server" />
<zn:DataList ID="Listed" runat="server" DataSourceID="Items"><ItemTemplate><%# Eval("Name") %></ItemTemplate></zn:DataList>
<zn:Login ID="SignIn" runat="server" />
<zn:Panel ID="Box" runat="server"><zn:Literal ID="Lit" runat="server" Text="literal" /></zn:Panel>
<zn:Image ID="Picture" runat="server" ImageUrl="~/x.gif" /><zn:ImageButton ID="PictureButton" runat="server" ImageUrl="~/x.gif" /><zn:LinkButton ID="Link" runat="server" Text="link" />
<zn:LoginName ID="User" runat="server" /><zn:LoginStatus ID="Status" runat="server" />
<zn:LoginView ID="View" runat="server"><AnonymousTemplate>anonymous</AnonymousTemplate></zn:LoginView>
<zn:Menu ID="Nav" runat="server"><Items><asp:MenuItem Text="menu" /></Items></zn:Menu>
<zn:TreeView ID="Tree" runat="server"><Nodes><asp:TreeNode Text="node" /></Nodes></zn:TreeView>
</zn:Form></body></html>
