<%@ Page Language="C#" Inherits="CYBEZA.Web.UI.Page" MasterPageFile="~/Site.master" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="CYBEZA.Reporting" %>
<script runat="server">
    private ReportWrapper reportWrapper;
    private ReportViewerManager viewerManager = new ReportViewerManager();

    public Panel ParameterContainer
    {
        get { return parameterPanel; }
    }

    public ReportWrapper ReportWrapper
    {
        get { return reportWrapper; }
    }

    protected void Page_Init(object sender, EventArgs e)
    {
        reportWrapper = new ReportWrapper(Request.QueryString["report"]);
        foreach (ReportParameterInfo info in reportWrapper.ReportParameterInfo)
        {
            if (!info.HasValue && info.HasDefault)
            {
                info.Values = info.DefaultValues.ToArray();
            }
            if (info.ControlUrl.Length > 0)
            {
                ReportParameterControl control = (ReportParameterControl)LoadControl(info.ControlUrl);
                control.ID = info.Name;
                control.ParameterInfo = info;
                parameterPanel.Controls.Add(control);
            }
        }
        viewerPanel.Controls.Add(viewerManager.Viewer);
        viewerManager.Viewer.Visible = Request.QueryString["rvDrill"] != null;
    }

    private void LoadReport()
    {
        foreach (ReportParameterControl control in parameterPanel.Controls)
        {
            control.SetValues();
        }
        reportWrapper.ProcessReportUpdates();
        viewerManager.LoadReport(reportWrapper);
    }

    protected void View_Click(object sender, EventArgs e)
    {
        LoadReport();
        viewerManager.Viewer.Visible = true;
    }

    protected void Export_Command(object sender, CommandEventArgs e)
    {
        LoadReport();
        string mimeType, encoding, extension;
        byte[] bytes = viewerManager.RenderReport(e.CommandArgument.ToString(), out mimeType, out encoding, out extension);
        Response.Clear();
        Response.ContentType = mimeType;
        Response.AddHeader("Content-Disposition", String.Format("attachment; filename={0}.{1}", reportWrapper.Name, extension));
        Response.BinaryWrite(bytes);
        Response.End();
    }

    protected void Publish_Click(object sender, EventArgs e)
    {
        LoadReport();
        string path = Path.Combine(Path.Combine(ConfigSettings.LocationSavedReports, User.Name), reportWrapper.Name + "." + publishFormat.SelectedValue);
        viewerManager.PublishReport(path);
        published.Text = Server.HtmlEncode(path);
    }
</script>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <asp:Panel ID="parameterPanel" runat="server" CssClass="parameters" />
    <asp:Button ID="view" runat="server" OnClick="View_Click" Text="<%$ Resources:WebLabels, View %>" />
    <asp:Button ID="exportPdf" runat="server" OnCommand="Export_Command" CommandArgument="PDF" Text="PDF" />
    <asp:Button ID="exportExcel" runat="server" OnCommand="Export_Command" CommandArgument="EXCEL" Text="Excel" />
    <asp:DropDownList ID="publishFormat" runat="server">
        <asp:ListItem>pdf</asp:ListItem>
        <asp:ListItem>xls</asp:ListItem>
        <asp:ListItem>rdl</asp:ListItem>
    </asp:DropDownList>
    <asp:Button ID="publish" runat="server" OnClick="Publish_Click" Text="<%$ Resources:WebLabels, Publish %>" />
    <p class="published"><asp:Literal ID="published" runat="server" /></p>
    <asp:Panel ID="viewerPanel" runat="server" />
</asp:Content>
