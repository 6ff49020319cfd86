// Stand-in for Microsoft.Reporting.WebForms (assembly Microsoft.ReportViewer.WebForms) written for this project.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// Renders a LocalReport as plain HTML: a toolbar, the display name, one table per data set (drill-through
    /// links in extra cells) and subreports. Paging, zoom, find, export controls and the document map are not implemented.
    /// </summary>
    public class ReportViewer : WebControl
    {
        /// <summary>Query key naming the drill-through target report.</summary>
        public const string DrillthroughQueryKey = "rvDrill";
        /// <summary>Prefix of the query keys carrying drill-through parameters (rvParam_Name=value).</summary>
        public const string DrillthroughParameterPrefix = "rvParam_";
        /// <summary>appSettings key holding the type name of the IReportViewerMessages implementation.</summary>
        public const string MessagesAppSettingKey = "ReportViewerMessages";

        private readonly LocalReport localReport = new LocalReport();
        private readonly Dictionary<string, string> interactiveDeviceInfos = new Dictionary<string, string>();
        private bool processed;
        private bool drilled;
        private ProcessedReport result;
        private Exception error;
        private IReportViewerMessages messages;

        public event DrillthroughEventHandler Drillthrough;
        public event ReportErrorEventHandler ReportError;

        public ReportViewer() : base(HtmlTextWriterTag.Div)
        {
            ProcessingMode = ProcessingMode.Local;
            AsyncRendering = true;
            DocumentMapWidth = Unit.Percentage(25);
            HyperlinkTarget = "_top";
            ShowBackButton = ShowDocumentMapButton = ShowExportControls = ShowFindControls = true;
            ShowParameterPrompts = ShowReportBody = ShowToolBar = ShowZoomControl = true;
        }

        /// <summary>
        /// ProcessingMode is stored but never read in this stub, which always processes
        /// LocalReport; the real control renders its ServerReport when the mode is Remote.
        /// </summary>
        public ProcessingMode ProcessingMode { get; set; }
        public LocalReport LocalReport { get { return localReport; } }
        /// <summary>
        /// Apart from ShowBackButton, ShowReportBody and ShowToolBar, these settings and
        /// HyperlinkTarget only hold their values in this stub. The real control uses them to show
        /// or hide its toolbar controls and to lay out the document map.
        /// </summary>
        public bool ShowBackButton { get; set; }
        public Unit DocumentMapWidth { get; set; }
        public bool ShowDocumentMapButton { get; set; }
        public bool ShowExportControls { get; set; }
        public bool ShowFindControls { get; set; }
        public bool ShowParameterPrompts { get; set; }
        public bool ShowReportBody { get; set; }
        public bool SizeToReportContent { get; set; }
        public bool ShowToolBar { get; set; }
        public bool ShowZoomControl { get; set; }
        public bool DocumentMapCollapsed { get; set; }
        /// <summary>
        /// AsyncRendering is not consulted in this stub, which writes the whole report during
        /// Render. The real control, when it is true, loads the report body in a later asynchronous
        /// request.
        /// </summary>
        public bool AsyncRendering { get; set; }
        public string HyperlinkTarget { get; set; }
        public IDictionary<string, string> InteractiveDeviceInfos { get { return interactiveDeviceInfos; } }

        protected virtual void OnDrillthrough(DrillthroughEventArgs e)
        {
            DrillthroughEventHandler handler = Drillthrough;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnReportError(ReportErrorEventArgs e)
        {
            ReportErrorEventHandler handler = ReportError;
            if (handler != null) handler(this, e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureProcessed();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Visible) return;
            EnsureProcessed();   // also when rendered without a page lifecycle
            if (!Visible) return; // a ReportError handler may hide the viewer
            base.Render(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            StringWriter body = new StringWriter();
            try
            {
                if (ShowToolBar) WriteToolbar(body);
                if (error == null && result != null && ShowReportBody)
                {
                    body.Write("<div class=\"report-body\">");
                    WriteReport(body, result, ClientID, true);
                    body.Write("</div>");
                }
            }
            catch (Exception ex)
            {
                body = new StringWriter();
                HandleError(ex);
            }
            writer.Write(body.ToString());
            if (error != null)
            {
                writer.Write("<div class=\"report-error\">");
                for (Exception ex = error; ex != null; ex = ex.InnerException)
                {
                    writer.Write("<div>" + Html(ex.Message) + "</div>");
                }
                writer.Write("</div>");
            }
        }

        /// <summary>Follows a drill-through from the query string, then processes the report once.</summary>
        private void EnsureProcessed()
        {
            if (processed) return;
            processed = true;
            try
            {
                LocalReport report = localReport;
                HttpRequest request = CurrentRequest();
                // This stub follows drill-through from a plain GET link carrying the rvDrill and
                // rvParam_ keys, on the next request. The real control follows drill-through on a
                // postback and keeps the parent report for its back button.
                string target = request == null ? null : request.QueryString[DrillthroughQueryKey];
                if (!string.IsNullOrEmpty(target))
                {
                    LocalReport drillReport = new LocalReport();
                    NameValueCollection query = request.QueryString;
                    foreach (string key in query.AllKeys)
                    {
                        if (key != null && key.StartsWith(DrillthroughParameterPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            drillReport.OriginalParametersToDrillthrough.Add(
                                new ReportParameter(key.Substring(DrillthroughParameterPrefix.Length), query.GetValues(key)));
                        }
                    }
                    DrillthroughEventArgs args = new DrillthroughEventArgs(target, drillReport);
                    OnDrillthrough(args);
                    if (!args.Cancel)
                    {
                        report = drillReport;
                        drilled = true;
                    }
                }
                result = report.Process();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void HandleError(Exception ex)
        {
            result = null;
            ReportErrorEventArgs args = new ReportErrorEventArgs(ex);
            OnReportError(args);
            error = args.Handled ? null : ex;
        }

        private void WriteToolbar(TextWriter w)
        {
            IReportViewerMessages text = Messages;
            w.Write("<div class=\"report-toolbar\">");
            if (drilled && ShowBackButton)
            {
                w.Write("<a class=\"report-back\" href=\"{0}\" title=\"{1}\">{2}</a> ",
                    Attr(PageUrl(false, null)), Attr(text.BackButtonToolTip), Html(text.BackButtonToolTip));
            }
            // The page indicator is fixed at "1 of 1" because the whole report is written as one
            // page. The real control shows the current page and the total page count.
            w.Write("<span class=\"report-page\">1 {0} 1</span> ", Html(text.PageOf));
            w.Write("<a class=\"report-refresh\" href=\"{0}\" title=\"{1}\">{2}</a>",
                Attr(PageUrl(true, null)), Attr(text.RefreshButtonToolTip), Html(text.RefreshButtonToolTip));
            w.Write("</div>");
        }

        private void WriteReport(TextWriter w, ProcessedReport report, string idPrefix, bool main)
        {
            if (!string.IsNullOrEmpty(report.Title))
            {
                w.Write(main ? "<h1 class=\"report-title\">{0}</h1>" : "<h2 class=\"subreport-title\">{0}</h2>", Html(report.Title));
            }
            foreach (ProcessedDataSet dataSet in report.DataSets)
            {
                w.Write("<table class=\"report-dataset dataset-{0}\" id=\"{1}\" data-dataset=\"{0}\"><thead><tr>",
                    Attr(dataSet.Name), Attr(idPrefix + "_" + dataSet.Name));
                foreach (DataColumn column in dataSet.Table.Columns) w.Write("<th>{0}</th>", Html(column.ColumnName));
                foreach (string drill in dataSet.DrillColumns) w.Write("<th class=\"drillthrough\">{0}</th>", Html(drill));
                w.Write("</tr></thead><tbody>");
                for (int i = 0; i < dataSet.Table.Rows.Count; i++)
                {
                    DataRow row = dataSet.Table.Rows[i];
                    w.Write("<tr>");
                    foreach (DataColumn column in dataSet.Table.Columns) w.Write("<td>{0}</td>", Html(LocalReport.CellText(row, column)));
                    foreach (DrillLink link in dataSet.RowLinks[i])
                    {
                        List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
                        keys.Add(new KeyValuePair<string, string>(DrillthroughQueryKey, link.ReportName));
                        foreach (KeyValuePair<string, string> p in link.Parameters)
                        {
                            keys.Add(new KeyValuePair<string, string>(DrillthroughParameterPrefix + p.Key, p.Value));
                        }
                        w.Write("<td class=\"drillthrough\"><a class=\"drillthrough-link\" href=\"{0}\">{1}</a></td>",
                            Attr(PageUrl(false, keys)), Html(link.Text));
                    }
                    w.Write("</tr>");
                }
                w.Write("</tbody></table>");
            }
            for (int i = 0; i < report.Subreports.Count; i++)
            {
                w.Write("<div class=\"subreport\" data-report=\"{0}\">", Attr(report.Subreports[i].Title));
                WriteReport(w, report.Subreports[i], idPrefix + "_sub" + i, false);
                w.Write("</div>");
            }
        }

        /// <summary>The current page's path and query; drill-through keys are kept only when keepDrillthrough.</summary>
        private string PageUrl(bool keepDrillthrough, IEnumerable<KeyValuePair<string, string>> extra)
        {
            HttpRequest request = CurrentRequest();
            StringBuilder url = new StringBuilder(request == null ? string.Empty : request.Url.AbsolutePath);
            char separator = '?';
            if (request != null)
            {
                NameValueCollection query = request.QueryString;
                foreach (string key in query.AllKeys)
                {
                    if (!keepDrillthrough && key != null && (key.Equals(DrillthroughQueryKey, StringComparison.OrdinalIgnoreCase)
                        || key.StartsWith(DrillthroughParameterPrefix, StringComparison.OrdinalIgnoreCase))) continue;
                    foreach (string value in query.GetValues(key) ?? new string[0])
                    {
                        url.Append(separator);
                        separator = '&';
                        if (key != null) url.Append(HttpUtility.UrlEncode(key)).Append('=');
                        url.Append(HttpUtility.UrlEncode(value));
                    }
                }
            }
            if (extra != null)
            {
                foreach (KeyValuePair<string, string> pair in extra)
                {
                    url.Append(separator).Append(HttpUtility.UrlEncode(pair.Key)).Append('=').Append(HttpUtility.UrlEncode(pair.Value));
                    separator = '&';
                }
            }
            return url.ToString();
        }

        private static HttpRequest CurrentRequest()
        {
            return HttpContext.Current == null ? null : HttpContext.Current.Request;
        }

        /// <summary>Toolbar captions from the type named in appSettings "ReportViewerMessages", else English.</summary>
        private IReportViewerMessages Messages
        {
            get
            {
                if (messages == null) messages = LoadMessages() ?? new DefaultReportViewerMessages();
                return messages;
            }
        }

        private static IReportViewerMessages LoadMessages()
        {
            string typeName = ConfigurationManager.AppSettings[MessagesAppSettingKey];
            Type type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, false);
            return type == null ? null : Activator.CreateInstance(type) as IReportViewerMessages;
        }

        private static string Html(string text) { return HttpUtility.HtmlEncode(text ?? string.Empty); }

        private static string Attr(string text) { return HttpUtility.HtmlAttributeEncode(text ?? string.Empty); }
    }
}
