<%@ Control Language="C#" Inherits="CYBEZA.Reporting.ReportParameterControl" %>
<%@ Import Namespace="CYBEZA.Common" %>
<%@ Import Namespace="CYBEZA.Reporting" %>
<script runat="server">
    [Report]
    public DateTime StartDate
    {
        get
        {
            DateTime start, end;
            DateUtil.GetDateRangeFromKeyword(keyword.SelectedValue, out start, out end);
            return start;
        }
    }

    [Report]
    public DateTime EndDate
    {
        get
        {
            DateTime start, end;
            DateUtil.GetDateRangeFromKeyword(keyword.SelectedValue, out start, out end);
            return end;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            keyword.SelectedValue = Page.User.Profile.DateKeyword;
        }
    }

    public override void SetValues()
    {
        Page.User.Profile.DateKeyword = keyword.SelectedValue;
        base.SetValues();
    }
</script>
<label><asp:Literal runat="server" Text="<%$ Resources:WebLabels, DateRange %>" />
    <asp:DropDownList ID="keyword" runat="server">
        <asp:ListItem>CURMON</asp:ListItem>
        <asp:ListItem>PREMON</asp:ListItem>
        <asp:ListItem>CURYEAR</asp:ListItem>
        <asp:ListItem>PREYEAR</asp:ListItem>
        <asp:ListItem>YEAR2DATE</asp:ListItem>
    </asp:DropDownList>
</label>
