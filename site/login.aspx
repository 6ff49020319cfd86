<%@ Page Language="C#" %>
<%@ Import Namespace="CYBEZA.Data" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        headlines.DataSource = DataCollection.GetHeadlines();
        headlines.DataBind();
    }

    protected void LogOn_Click(object sender, EventArgs e)
    {
        CYBEZA.Web.User user = CYBEZA.Web.User.Logon(userId.Text, password.Text);
        if (user.IsAuthenticated)
        {
            Response.Redirect(user.RedirectUrl);
        }
        refused.Text = String.Format("{0} ({1})", GetGlobalResourceObject("WebLabels", "LogOnFailed"), user.HttpStatusCode);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Web Reporting</title></head>
<body>
    <form id="form" runat="server">
        <h2><asp:Literal runat="server" Text="<%$ Resources:WebLabels, Headlines %>" /></h2>
        <asp:Repeater ID="headlines" runat="server">
            <ItemTemplate><p class="headline"><%# Server.HtmlEncode(Eval("Headline").ToString()) %></p></ItemTemplate>
        </asp:Repeater>
        <p><asp:Label runat="server" AssociatedControlID="userId" Text="<%$ Resources:WebLabels, UserId %>" />
            <asp:TextBox ID="userId" runat="server" /></p>
        <p><asp:Label runat="server" AssociatedControlID="password" Text="<%$ Resources:WebLabels, Password %>" />
            <asp:TextBox ID="password" runat="server" TextMode="Password" /></p>
        <asp:Button ID="logOn" runat="server" OnClick="LogOn_Click" Text="<%$ Resources:WebLabels, LogOn %>" />
        <p class="refused"><asp:Literal ID="refused" runat="server" /></p>
    </form>
</body>
</html>
