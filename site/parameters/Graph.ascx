<%@ Control Language="C#" Inherits="CYBEZA.Reporting.ReportParameterControlDefault" %>
<script runat="server">
    public string Value
    {
        get { return list.SelectedValue; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            list.SelectedValue = ParameterInfo.Value;
        }
    }
</script>
<label><%= Server.HtmlEncode(ParameterInfo.Prompt) %>
    <asp:DropDownList ID="list" runat="server">
        <asp:ListItem>Y</asp:ListItem>
        <asp:ListItem>N</asp:ListItem>
    </asp:DropDownList>
</label>
