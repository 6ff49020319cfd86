<%@ Control Language="C#" Inherits="CYBEZA.Reporting.ReportParameterControlDefault" %>
<%@ Import Namespace="System.Collections.Generic" %>
<script runat="server">
    public string Value
    {
        get { return list.SelectedValue; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            foreach (KeyValuePair<string, string> validValue in ParameterInfo.ParamValidValues)
            {
                list.Items.Add(new ListItem(validValue.Key, validValue.Value));
            }
        }
    }
</script>
<label><%= Server.HtmlEncode(ParameterInfo.Prompt) %> <asp:DropDownList ID="list" runat="server" /></label>
