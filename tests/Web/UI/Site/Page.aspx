<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="EvvaVik.ZalriNia.Framework.Web.UI.Page" Trace="true" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.ComponentModel" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Data" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Validator" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Web" %>
<%@ Import Namespace="EvvaVik.ZalriNia.Framework.Web.UI" %>
<%-- Members set from the request and the configuration, 400 and 403, view state, local resources, trace. --%>
<script runat="server">
    [ParameterMember("n", IsRequired = true)] public int Number;
    [ParameterMember] public string[] tag;
    [ParameterMember, StringLengthValidator(0, 3)] public string code;
    [ConnectionMember("db", IsOpen = true)] public ICommonDbConnection Db;
    [ViewStateMember] public string Kept;
    static ICommonDbConnection previous;

    static string StateOf(ICommonDbConnection connection) {
        try {
            return connection == null ? "none" : connection.State.ToString();
        } catch (ObjectDisposedException) {
            return "disposed";
        }
    }

    protected override void ValidateAuthority() {
        if (Request.QueryString["deny"] != null) throw new InvalidOperationException("denied");
    }

    protected void Page_Load(object sender, EventArgs e) {
        if (!IsPostBack) Kept = "kept" + Number;
        object count;
        using (ICommonDbCommand command = Db.CreateCommand(SqlTemplateManager.GetSqlTemplate(Server.MapPath("~/App_Data/Items.st")), "CountItems", null))
            count = command.ExecuteScalar();
        Out.Text = String.Format("n={0} tags={1} code={2} kept={3} items={4} db={5} previous={6} logger={7} local={8}",
            Number, tag == null ? "-" : String.Join(",", tag), code, Kept, count, Db.State, StateOf(previous),
            Logger != null, GetLocalResource("Greeting", (object)"you"));
        previous = Db;
    }
</script>
<asp:Content ContentPlaceHolderID="C" runat="server">
<p id="out"><asp:Literal ID="Out" runat="server" /></p>
<asp:Button ID="Post" runat="server" Text="post" />
</asp:Content>
