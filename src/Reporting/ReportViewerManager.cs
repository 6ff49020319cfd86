/*
 * Wraps a local-mode ASP.NET ReportViewer control. The constructor builds and configures the
 * viewer and hooks its drillthrough and error events. LoadReport must run before rendering,
 * publishing, saving or error logging, because those all use the wrapper and parameter list it
 * stores. LoadReport feeds the wrapper's definition stream, trusted code modules, subreport
 * definitions, parameter values and data tables into the viewer's LocalReport. Publishing builds a
 * path under the configured saved-reports folder, then either renders PDF or Excel bytes or lets
 * the wrapper write RDL. The subreport and drillthrough handlers build a new wrapper from the
 * requested report path to supply that report's definition and data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Microsoft.Reporting.WebForms;
using CYBEZA.Common;

namespace CYBEZA.Reporting
{
   public class ReportViewerManager
    {
        private ReportViewer rdlViewer;
        /// <summary>
        /// Set by LoadReport and read later by PublishReport, Save and the error handler; it is
        /// null until LoadReport has run.
        /// </summary>
        private ReportWrapper reportWrapper;
        /// <summary>
        /// Built fresh in each LoadReport call and kept so the error handler can log every
        /// parameter name with its values.
        /// </summary>
        private List<ReportParameter> parameters;

        public ReportViewerManager()
        {
            this.rdlViewer = new Microsoft.Reporting.WebForms.ReportViewer();
            this.rdlViewer.ID = "rdlViewer";
            this.rdlViewer.Width = new Unit("100%");
            this.rdlViewer.Height = new Unit("100%");
            this.rdlViewer.Attributes.Add("style", "display: table; margin: 0px; overflow:auto");
            this.rdlViewer.Font.Size = new FontUnit("10pt");
            // In local mode the viewer renders from definitions and data tables supplied in this
            // class rather than from a report server, which is why LoadReport binds every data
            // source itself.
            this.rdlViewer.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
            this.rdlViewer.LocalReport.EnableExternalImages = true;
            this.rdlViewer.LocalReport.EnableHyperlinks = true;
            this.rdlViewer.ShowBackButton = true;
            this.rdlViewer.DocumentMapWidth = new System.Web.UI.WebControls.Unit(200);
            this.rdlViewer.ShowDocumentMapButton = true;
            this.rdlViewer.ShowExportControls = true;
            this.rdlViewer.ShowFindControls = true;
            // With prompts hidden, parameter values can only come from the SetParameters call in
            // LoadReport.
            this.rdlViewer.ShowParameterPrompts = false;
            this.rdlViewer.ShowReportBody = true;
            this.rdlViewer.SizeToReportContent = false;
            this.rdlViewer.ShowToolBar = true;
            this.rdlViewer.ShowZoomControl = true;
            
            this.rdlViewer.DocumentMapCollapsed = false;
            // Synchronous rendering puts the report output inline in the page response instead of
            // loading it through a separate asynchronous request.
            this.rdlViewer.AsyncRendering = false;
            this.rdlViewer.Visible = true;
            // Report hyperlinks open in a new browser window or tab.
            this.rdlViewer.HyperlinkTarget = "_blank";
            this.rdlViewer.InteractiveDeviceInfos.Add("AccessibleTablix", "true");
            this.rdlViewer.Drillthrough += new DrillthroughEventHandler(rdlViewer_Drillthrough);

            // The error handler logs the failing report's parameters and data set sizes, and swaps
            // the viewer out on out-of-memory errors.
            this.rdlViewer.ReportError += new ReportErrorEventHandler(rdlViewer_ReportError);
        }

        public Microsoft.Reporting.WebForms.ReportViewer Viewer
        {
            get
            {
                return rdlViewer;
            }
        }

        /// <summary>
        /// Load the specified report.
        /// </summary>
        /// <param name="reportWrapper"></param>
        public void LoadReport(ReportWrapper reportWrapper)
        {
            // Later calls to PublishReport, Save and the error handler all act on the most
            // recently loaded wrapper.
            this.reportWrapper = reportWrapper;

            // Need to do this to allow the code block assemblies to run in the appdomain
            rdlViewer.LocalReport.ExecuteReportInCurrentAppDomain(System.AppDomain.CurrentDomain.Evidence);
            // Each module is registered as trusted so that expressions in the report definition
            // may call into it.
            foreach (string codeModule in reportWrapper.CodeModules)
            {
                rdlViewer.LocalReport.AddTrustedCodeModuleInCurrentAppDomain(codeModule);
            }

            // The using block disposes the wrapper's stream once loading ends; a failure is logged
            // with the report name and rethrown unchanged.
            using (System.IO.MemoryStream reportStream = reportWrapper.ReportStream)
            {
                try
                {
                    rdlViewer.LocalReport.LoadReportDefinition(reportStream);
                    rdlViewer.LocalReport.DisplayName = reportWrapper.Name;
                }
                catch (Exception ex)
                {
                    string message =  string.Format("Error loading report stream: '{0}'\n\r{1}", reportWrapper.Name, ex.ToString());
                    Logging.TALDAVELLoggerFactory.Logger.Trace(Logging.TraceType.CATCH, Logging.Level.ERROR, this.GetType(), "LoadReport", message);
                    throw; 
                }
            }

            // Subreport definitions are loaded after the main definition. The SubreportProcessing
            // handler attached there supplies subreport data at render time.
            loadSubreportDefinition(reportWrapper, rdlViewer.LocalReport);

            parameters = new List<ReportParameter>();
            foreach (ReportParameterInfo paramInfo in reportWrapper.ReportParameterInfo)
            {
                // An entry with more than one value passes the whole Values array, so
                // {"North","South"} becomes a two-value parameter; otherwise the scalar Value
                // property is used.
                if (paramInfo.Values.Length > 1)
                {
                    parameters.Add(new ReportParameter(paramInfo.Name, paramInfo.Values));
                }
                else
                {
                    parameters.Add(new ReportParameter(paramInfo.Name, paramInfo.Value));
                }
            }

            rdlViewer.LocalReport.SetParameters(parameters);

            // Data sources are bound by the names the loaded definition declares, so each name
            // receives the wrapper's table of the same name.
            string[] dataSetNames = rdlViewer.LocalReport.GetDataSourceNames();
            foreach (string dsName in dataSetNames)
            {
                rdlViewer.LocalReport.DataSources.Add(new ReportDataSource(dsName, reportWrapper.GetDataSet(dsName)));
            }
        }

        /// <summary>
        /// Nests the segments under the saved-reports root. For example, root R, type Sales,
        /// location North, subLocation East, period P1, name Q and format pdf give
        /// R\Sales\North\East\P1\Q.pdf. Path.Combine drops everything before any segment that is
        /// itself rooted.
        /// </summary>
        public string PublishedReportPath(string reportType, string format, string location, string subLocation, string period, string name)
        {
            string path = System.IO.Path.Combine(ConfigurationSettings.Current.LocationSavedReports, reportType);
            path = System.IO.Path.Combine(path, location);
            path = System.IO.Path.Combine(path, subLocation);
            path = System.IO.Path.Combine(path, period);
            return System.IO.Path.Combine(path, string.Format("{0}.{1}", name, format));
        }

        public bool PublishedReportExists(string reportType, string format, string location, string subLocation, string period, string name)
        {
            // Checks for the same path that PublishReport would write.
            string path = PublishedReportPath(reportType, format, location, subLocation, period, name);
            return System.IO.File.Exists(path);
        }

        public void PublishReport(string reportType, string format, string location, string subLocation, string period, string name)
        {
            // The format becomes the file extension here, and the path-based overload maps it back
            // to a render format.
            string filePath = PublishedReportPath(reportType, format, location, subLocation, period, name);
            PublishReport(filePath);
        }

        public void PublishReport(string filePath)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
            // Missing folders are created first so that WriteAllBytes or the wrapper's Publish can
            // write into them.
            if (!System.IO.Directory.Exists(fileInfo.DirectoryName))
            {
                System.IO.Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            string mimeType, encoding, extension;
            string format;
            // An .xls extension maps to the renderer's "excel" name. Any other extension only
            // loses its leading dot, so ".PDF" becomes "PDF", which the case-insensitive checks
            // below still accept.
            if (fileInfo.Extension.Equals(".xls", StringComparison.InvariantCultureIgnoreCase))
            {
                format = "excel";
            }
            else
            {
                format = fileInfo.Extension.Remove(0, 1);
            }

            // Only PDF and Excel go through the viewer's renderer, RDL is written by the wrapper,
            // and any other extension, such as ".csv", raises NotSupportedException.
            if (format.Equals("pdf", StringComparison.InvariantCultureIgnoreCase) ||
                format.Equals("excel", StringComparison.InvariantCultureIgnoreCase))
            {
                byte[] bytes = RenderReport(format, out mimeType, out encoding, out extension);
                System.IO.File.WriteAllBytes(filePath, bytes);
            }
            else if (format.Equals("rdl", StringComparison.InvariantCultureIgnoreCase))
            {
                reportWrapper.Publish(filePath);
            }
            else
            {
                throw new NotSupportedException("Unknown format!");
            }
        }

        /// <summary>
        /// Delegates to the loaded wrapper, so LoadReport must have run first.
        /// </summary>
        public void Save(string path)
        {
            reportWrapper.Save(path);
        }
  
        /// <summary>
        /// Render the report
        /// </summary>
        /// <param name="format"> Format can be PDF, EXCEL or IMAGE</param>
        /// <param name="mimeType"></param>
        /// <param name="encoding"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public byte[] RenderReport(string format, out string mimeType, out string encoding, out string extension)
        {
            // Render fills in the warnings and stream IDs, but this method discards both.
            Warning[] warnings = null;
            string[] streamids;

            // A null device info gives the renderer's default settings for the format; mimeType,
            // encoding and extension come back from Render to the caller.
            return rdlViewer.LocalReport.Render(
                                        format, null, out mimeType, out encoding, out extension,
                                        out streamids, out warnings);
        }

        private void rdlViewer_ReportError(object sender, ReportErrorEventArgs e)
        {
            // Logged first for every report error, whatever the exception type.
            Trace.WriteMessages(Logging.TraceType.NOTE, Logging.Level.ERROR, this.GetType(), "rdlViewer_ReportError", 
                "CYBEZA.Messages.SharedMessages", e.Exception.ToString(), null, "REPORT_DATASET_TOO_LARGE",
                null);

            // GetBaseException unwraps inner exceptions, so an OutOfMemoryException nested inside
            // a rendering exception still matches.
            if (e.Exception.GetBaseException() is System.OutOfMemoryException)
            {
                // Marking the error handled stops the viewer from showing it. The viewer is then
                // hidden and the parent's first control is shown instead, which requires the
                // viewer to have a parent with a control at index 0.
                e.Handled = true;
                rdlViewer.Visible = false;
                rdlViewer.Parent.Controls[0].Visible = true;
                Logging.TALDAVELLoggerFactory.Logger.Trace(Logging.TraceType.CATCH, Logging.Level.ERROR, this.GetType(), "rdlViewer_ReportError", string.Format("DataSet is too large to generate report '{0}' ({1}).", reportWrapper.Name, reportWrapper.ReportFile));
            }

            // Each parameter is logged as its name and comma-joined values, for example Region =
            // North,South.
            foreach (ReportParameter param in parameters)
            {
                string[] values = new string[param.Values.Count];
                param.Values.CopyTo(values, 0);
                Logging.TALDAVELLoggerFactory.Logger.Trace(Logging.TraceType.NOTE, Logging.Level.ERROR, this.GetType(), "rdlViewer_ReportError", string.Format("{0} = {1}", param.Name, string.Join(",", values)));
            }

            // Logs the column and row counts of each of the wrapper's data sets, to show how large
            // the data behind the failure was.
            foreach (string dsn in reportWrapper.DataSetNames)
            {
                System.Data.DataTable dsd = reportWrapper.GetDataSet(dsn);
                Logging.TALDAVELLoggerFactory.Logger.Trace(Logging.TraceType.NOTE, Logging.Level.ERROR, this.GetType(), "rdlViewer_ReportError", string.Format("DataSet '{0}' has {1} columns and {2} rows.", dsn, dsd.Columns.Count, dsd.Rows.Count));
            }
        }

        /// <summary>
        /// Load sub report definition
        /// </summary>
        /// <param name="reportWrapper"></param>
        /// <param name="report"></param>
        private void loadSubreportDefinition(ReportWrapper reportWrapper, LocalReport report)
        {
            // A wrapper without a Parent skips LoadSubReports and uses whatever SubReports it
            // already holds.
            if (reportWrapper.Parent != null)
            {
                reportWrapper.LoadSubReports();
            }

            if (reportWrapper.SubReports.Count > 0)
            {
                // Detached first, so nested or repeated loads keep a single subscription.
                report.SubreportProcessing -= new SubreportProcessingEventHandler(rdlViewer_SubreportProcessing);
                report.SubreportProcessing += new SubreportProcessingEventHandler(rdlViewer_SubreportProcessing);
                foreach (ReportWrapper childReportWrapper in reportWrapper.SubReports)
                {
                    try
                    {
                        // Each child definition is read from its file on disk and registered under
                        // the child's Name, which is the name the report engine uses to find the
                        // subreport.
                        using (System.IO.FileStream fs = new System.IO.FileStream(childReportWrapper.ReportFileFullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            report.LoadSubreportDefinition(childReportWrapper.Name, fs);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Access and I/O failures propagate without logging; any other exception
                        // is logged with the child's name before it is rethrown.
                        throw;
                    }
                    catch (System.IO.IOException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Error loading report: '{0}'\n\r{1}", childReportWrapper.Name, ex.ToString());
                        Logging.TALDAVELLoggerFactory.Logger.Trace(Logging.TraceType.CATCH, Logging.Level.ERROR, this.GetType(), "loadSubreportDefinition", message);
                        throw;
                    }
                }
            }
        }

        void rdlViewer_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
        {
            // A new wrapper is built for every SubreportProcessing event, so each subreport
            // instance gets its own parameter values and data.
            ReportWrapper reportWrapper = new ReportWrapper(e.ReportPath);
            if (reportWrapper != null)
            {
                loadSubreportDefinition(reportWrapper, rdlViewer.LocalReport);   // Needs to be loaded here in case the sub-report contains a sub-report
                // Only the first value of each passed parameter is copied, matched by name without
                // regard to case. Passed parameters that the subreport does not declare are
                // ignored.
                foreach (Microsoft.Reporting.WebForms.ReportParameterInfo passedParam in e.Parameters)
                {
                    foreach (ReportParameterInfo subReportParam in reportWrapper.ReportParameterInfo)
                    {
                        if (passedParam.Name.Equals(subReportParam.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            subReportParam.Value = passedParam.Values[0];
                            break;
                        }
                    }
                }

                // Tables are supplied through the event arguments for this subreport instance and
                // are not added to the main LocalReport.
                foreach (string dsName in e.DataSourceNames)
                {
                    e.DataSources.Add(new ReportDataSource(dsName, reportWrapper.GetDataSet(dsName)));
                }
            }
        }

        void rdlViewer_Drillthrough(object sender, DrillthroughEventArgs e)
        {
            // The cast expects a LocalReport, which matches the viewer's local processing mode.
            LocalReport localReport = (LocalReport)e.Report;
            ReportWrapper reportWrapper = new ReportWrapper(e.ReportPath);

            if (reportWrapper != null)
            {
                // Need to do this to allow the code block assemblies to run in the appdomain
                localReport.ExecuteReportInCurrentAppDomain(System.AppDomain.CurrentDomain.Evidence);
                foreach (string codeModule in reportWrapper.CodeModules)
                {
                    localReport.AddTrustedCodeModuleInCurrentAppDomain(codeModule);
                }

                using (System.IO.MemoryStream reportStream = reportWrapper.ReportStream)
                {
                    try
                    {
                        localReport.LoadReportDefinition(reportStream);
                        // The display name comes from the file name without its extension, so
                        // "Detail.rdl" gives "Detail".
                        localReport.DisplayName = System.IO.Path.GetFileNameWithoutExtension(reportWrapper.ReportFileFullPath);
                    }
                    catch (Exception ex)
                    {
                        string message =  string.Format("Error loading sub-report stream: '{0}'\n\r{1}", reportWrapper.Name, ex.ToString());
                        Logging.TALDAVELLoggerFactory.Logger.Trace(Logging.TraceType.CATCH, Logging.Level.ERROR, this.GetType(), "rdlViewer_Drillthrough", message);
                        throw; 
                    }
                }

                loadSubreportDefinition(reportWrapper, localReport);

                // OriginalParametersToDrillthrough carries the values from the clicked link. The
                // first value of each is copied into the new wrapper's matching parameter before
                // its data sets are fetched below.
                foreach (ReportParameter passedParam in localReport.OriginalParametersToDrillthrough)
                {
                    foreach (ReportParameterInfo subReportParam in reportWrapper.ReportParameterInfo)
                    {
                        if (passedParam.Name.Equals(subReportParam.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            subReportParam.Value = passedParam.Values[0];
                            break;
                        }
                    }
                }

                // Binds the target report's data sources by the names its definition declares, the
                // same way LoadReport does.
                foreach (string dsName in localReport.GetDataSourceNames())
                {
                    localReport.DataSources.Add(new ReportDataSource(dsName, reportWrapper.GetDataSet(dsName)));
                }
            }
        }
    }
}
