<%@ Page Language="C#" Inherits="CYBEZA.Web.UI.Page" MasterPageFile="~/Site.master" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="CYBEZA.Data" %>
<script runat="server">
    protected DataSet catalogue;
    protected List<string> expanded;

    protected void Page_Load(object sender, EventArgs e)
    {
        expanded = User.Profile.ReportExpandedNodes;
        string toggle = Request.QueryString["expand"];
        if (toggle != null)
        {
            if (!expanded.Remove(toggle))
            {
                expanded.Add(toggle);
            }
            User.Profile.ReportExpandedNodes = expanded;
        }
        catalogue = DataCollection.SelectReportsWithFavorites(User.Name, User.GroupId);
        changePassword.Visible = ConfigSettings.WebAllowPasswordChange;
    }

    protected void ChangePassword_Click(object sender, EventArgs e)
    {
        string errorMessage;
        if (User.ChangePassword(newPassword.Text, out errorMessage))
        {
            errorMessage = (string)GetGlobalResourceObject("WebLabels", "PasswordChanged");
        }
        passwordMessage.Text = Server.HtmlEncode(errorMessage);
    }

    protected string ReportLink(DataRow report)
    {
        return String.Format("<a href=\"report.aspx?report={0}\">{1}</a>", Server.UrlEncode(report["ReportFile"].ToString()), Server.HtmlEncode(report["ReportName"].ToString()));
    }
</script>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <h2><asp:Literal runat="server" Text="<%$ Resources:WebLabels, Favorites %>" /></h2>
    <ul class="favorites">
    <% foreach (DataRow favorite in catalogue.Tables["Favorites"].Rows) { %>
        <li><%= ReportLink(favorite) %></li>
    <% } %>
    </ul>
    <h2><asp:Literal runat="server" Text="<%$ Resources:WebLabels, Reports %>" /></h2>
    <ul class="catalogue">
    <% foreach (DataRow group in catalogue.Tables["ReportGroup"].Rows) { string id = group["ReportGroupID"].ToString(); %>
        <li class="group"><a href="Default.aspx?expand=<%= id %>"><%= Server.HtmlEncode(group["ReportGroupName"].ToString()) %></a>
        <% if (expanded.Contains(id)) { %>
            <ul>
            <% foreach (DataRow report in group.GetChildRows("Reports")) { %>
                <li class="report"><%= ReportLink(report) %></li>
            <% } %>
            </ul>
        <% } %>
        </li>
    <% } %>
    </ul>
    <asp:Panel ID="changePassword" runat="server">
        <h2><asp:Literal runat="server" Text="<%$ Resources:WebLabels, ChangePassword %>" /></h2>
        <asp:Label runat="server" AssociatedControlID="newPassword" Text="<%$ Resources:WebLabels, NewPassword %>" />
        <asp:TextBox ID="newPassword" runat="server" TextMode="Password" />
        <asp:Button ID="changePasswordButton" runat="server" OnClick="ChangePassword_Click" Text="<%$ Resources:WebLabels, ChangePassword %>" />
        <p class="password-message"><asp:Literal ID="passwordMessage" runat="server" /></p>
    </asp:Panel>
</asp:Content>
