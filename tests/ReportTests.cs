/*
 * Covers report definitions, from loading their parameters and datasets in-process to viewing,
 * drilling through, exporting and publishing them on the running site. In-process tests rely on
 * the constructor's Home.NewRequest for a request context. OpenSample fills the account and date
 * parameters before any dataset is read. Several tests copy or rewrite the shipped ClientUsage.rdl
 * into the custom reports folder or the working directory, and delete the copy in a finally block.
 * One test also empties a table and then restores it from a saved copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CYBEZA.Common;
using CYBEZA.Data;
using CYBEZA.Reporting;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own
        /// HttpContext.
        /// </summary>
        public ReportTests()
        {
            Home.NewRequest();
        }

        /// <summary>
        /// Returns the named report with AccountCode set to AB01, and StartDate and EndDate set in
        /// display form to the range the CURMON keyword yields. Callers read datasets from it or
        /// hand it to a ReportViewerManager.
        /// </summary>
        private static ReportWrapper OpenSample(string report = "ClientUsage")
        {
            ReportWrapper wrapper = new ReportWrapper(report);
            DateTime start, end;
            DateUtil.GetDateRangeFromKeyword("CURMON", out start, out end);
            wrapper.GetReportParameterInfo("AccountCode").Value = "AB01";
            wrapper.GetReportParameterInfo("StartDate").Value = DateUtil.ConvertDateToShortDisplay(start);
            wrapper.GetReportParameterInfo("EndDate").Value = DateUtil.ConvertDateToShortDisplay(end);
            return wrapper;
        }

        /// <summary>
        /// Flattens one column of a dataset into strings in row order, so a whole column can be
        /// compared with a single array.
        /// </summary>
        private static string[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        [Fact]
        public void OpenTheSample()
        {
            ReportWrapper wrapper = OpenSample();

            // Parameters come back in definition order. The account's valid values map a display
            // label to its code.
            Assert.Equal(new[] { "AccountCode", "StartDate", "EndDate", "RateCode", "Graph" }, wrapper.ReportParameterInfo.Select(p => p.Name));
            Assert.Equal("AB01", wrapper.GetReportParameterInfo("AccountCode").ParamValidValues["Abbot Ltd"]);
            Assert.Equal("CPU", wrapper.GetReportParameterInfo("RateCode").Default);
            Assert.Equal(TypeCode.DateTime, wrapper.GetReportParameterInfo("StartDate").DataType);
            // With AccountCode at AB01, the Usage dataset holds two rows, both for that account.
            Assert.Equal(new[] { "AB01", "AB01" }, Column(wrapper.GetDataSet("Usage"), "AccountCode"));
            Assert.Equal(new[] { "CPU", "DISK", "NET" }, Column(wrapper.GetDataSet("RateTotals"), "RateCode"));
            Assert.Equal("ClientDetail", wrapper.SubReports.Single().Name);
        }

        [Fact]
        public void ViewAndDrillThroughOnThePage()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "secret");
            browser.Get("report.aspx?report=ClientUsage");
            browser.Post(new Dictionary<string, string> {
                { "ctl00$main$AccountCode$list", "CD01" }, { "ctl00$main$StartDate$keyword", "CURMON" }, { "ctl00$main$view", "View report" } });

            // Only the Usage table is checked for AB01, so the account filter is judged on that
            // dataset alone.
            string usage = Regex.Match(browser.Html, "<table class=\"report-dataset dataset-Usage\".*?</table>").Value;
            Assert.Contains("<td>CD01</td>", usage);
            Assert.DoesNotContain("AB01", usage);
            Assert.Contains("<div class=\"subreport\" data-report=\"ClientDetail\">", browser.Html);
            Assert.Contains("<td>Cedar plc</td>", browser.Html);

            // The link is HTML-encoded inside the attribute and starts with '/'. Decoding it and
            // trimming the slash makes it relative to the site's base address, like the other
            // requests.
            string link = Regex.Match(usage, "<a class=\"drillthrough-link\" href=\"([^\"]*)\"").Groups[1].Value;
            browser.Get(System.Net.WebUtility.HtmlDecode(link).TrimStart('/'));
            Assert.Contains("<h1 class=\"report-title\">ClientDetail</h1>", browser.Html);
            Assert.Contains(">" + CYBEZA.Messages.WebLabels.BackButtonToolTip + "</a>", browser.Html);
            Assert.Contains("<td>CD01</td><td>Cedar plc</td>", browser.Html);

            // Returning to the report page shows CURMON still selected, so the chosen keyword
            // outlives the drill-through.
            browser.Get("report.aspx?report=ClientUsage");
            Assert.Contains("<option selected=\"selected\" value=\"CURMON\">", browser.Html);
        }

        [Fact]
        public void ExportAndPublishOnThePage()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "secret");
            browser.Get("report.aspx?report=ClientUsage");
            // The form page is kept because the export response replaces Browser.Html with the PDF
            // body, and each publish below must post from the form again.
            string form = browser.Html;
            browser.Post(new Dictionary<string, string> { { "ctl00$main$AccountCode$list", "AB01" }, { "ctl00$main$exportPdf", "PDF" } });
            Assert.Equal("application/pdf", browser.Response.Content.Headers.ContentType.MediaType);
            Assert.Contains("Abbot Ltd", browser.Html);

            // Each format is published to the user's folder under LocationSavedReports, named
            // after the report with the format as its extension, e.g. admin/ClientUsage.xls.
            foreach (string format in new[] { "pdf", "xls" })
            {
                // Restoring Html gives Post the form's hidden fields again.
                browser.Html = form;
                browser.Post(new Dictionary<string, string> { { "ctl00$main$publishFormat", format }, { "ctl00$main$publish", "Publish" } });
                string path = System.Net.WebUtility.HtmlDecode(Regex.Match(browser.Html, "<p class=\"published\">([^<]*)</p>").Groups[1].Value);
                Assert.Equal(Path.Combine(new ConfigurationSettings().LocationSavedReports, "admin", "ClientUsage." + format), path);
                Assert.True(File.Exists(path));
            }
        }

        [Fact]
        public void ReportErrorIsLoggedAndShown()
        {
            string folder = new ConfigurationSettings().LocationCustomReports;
            Directory.CreateDirectory(folder);
            // Swapping one field expression for an unknown field makes the copy fail when viewed.
            // The replaced text includes the newline, so only an expression that ends a line
            // matches.
            string definition = File.ReadAllText(Home.Path("Reports", "ClientUsage.rdl")).Replace("=Fields!AccountCode.Value</Value>\n", "=Fields!NoSuchField.Value</Value>\n");
            File.WriteAllText(Path.Combine(folder, "Broken.rdl"), definition);
            try
            {
                Browser browser = new Browser();
                browser.LogOn("admin", "secret");
                browser.Get("report.aspx?report=Broken");
                browser.Post(new Dictionary<string, string> { { "ctl00$main$AccountCode$list", "AB01" }, { "ctl00$main$view", "View report" } });

                // The page shows the error inside a report-error block with the expression
                // HTML-encoded, and the message log receives an entry.
                Assert.Contains("<div class=\"report-error\"><div>The expression &#39;=Fields!NoSuchField.Value&#39;", browser.Html);
                Assert.Contains(CYBEZA.Messages.SharedMessages.REPORT_DATASET_TOO_LARGE, File.ReadAllText(Home.Path("logs", "server", "message_net0.log")));
            }
            finally
            {
                File.Delete(Path.Combine(folder, "Broken.rdl"));
            }
        }

        [Fact]
        public void PublishedDefinitionReopensWithoutTheDatabase()
        {
            // Publishing writes the loaded definition, with the values chosen in OpenSample, to a
            // fresh temporary folder.
            ReportViewerManager manager = new ReportViewerManager();
            manager.LoadReport(OpenSample());
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "ClientUsage.rdl");
            manager.PublishReport(path);

            DbHelper helper = new DbHelper();
            List<System.Data.Common.DbParameter> none = new List<System.Data.Common.DbParameter>();
            // CIMSUsage is copied aside and emptied, so the published report can only get its
            // Usage rows from data held in the definition itself. The finally block puts the rows
            // back and drops the copy.
            helper.ExecuteNonQuery("CREATE TABLE CIMSUsageSaved AS SELECT * FROM CIMSUsage", none);
            helper.ExecuteNonQuery("DELETE FROM CIMSUsage", none);
            try
            {
                ReportWrapper published = new ReportWrapper(path);
                Assert.Equal(new[] { "AB01", "AB01" }, Column(published.GetDataSet("Usage"), "AccountCode"));
                // The account chosen before publishing becomes the parameter's default and is
                // hidden.
                Assert.Equal("AB01", published.GetReportParameterInfo("AccountCode").Default);
                Assert.False(published.GetReportParameterInfo("AccountCode").Visible);
            }
            finally
            {
                helper.ExecuteNonQuery("INSERT INTO CIMSUsage SELECT * FROM CIMSUsageSaved", none);
                helper.ExecuteNonQuery("DROP TABLE CIMSUsageSaved", none);
            }
        }

        [Fact]
        public void GraphParameterTogglesThePageBreakOnThePage()
        {
            string folder = new ConfigurationSettings().LocationCustomReports;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "GraphCopy.rdl");
            // The copy overwrites any file left from an earlier run, and GraphCopy is then opened
            // by name from the custom reports folder.
            File.Copy(Home.Path("Reports", "ClientUsage.rdl"), path, true);
            try
            {
                Browser browser = new Browser();
                browser.LogOn("admin", "secret");
                browser.Get("report.aspx?report=GraphCopy");
                // Graph starts at N. Viewing with Y writes a PageBreakAtStart element into the
                // definition file on disk, and viewing with N removes it again.
                Assert.Contains("<option selected=\"selected\" value=\"N\">", browser.Html);
                browser.Post(new Dictionary<string, string> { { "ctl00$main$Graph$list", "Y" }, { "ctl00$main$view", "View report" } });
                Assert.Contains("<PageBreakAtStart>True</PageBreakAtStart>", File.ReadAllText(path));

                browser.Post(new Dictionary<string, string> { { "ctl00$main$Graph$list", "N" }, { "ctl00$main$view", "View report" } });
                Assert.DoesNotContain("PageBreakAtStart", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NestedSubReportGetsItsDataSourcesOnce()
        {
            string folder = new ConfigurationSettings().LocationCustomReports;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Nested.rdl");
            // Pointing the subreport at ClientUsage nests the report inside itself. The events
            // must still run ClientUsage then ClientDetail, with each event's data sources filled
            // once.
            File.WriteAllText(path, File.ReadAllText(Home.Path("Reports", "ClientUsage.rdl")).Replace(
                "<Subreport Name=\"ClientDetailSubreport\">\n        <ReportName>ClientDetail</ReportName>",
                "<Subreport Name=\"ClientDetailSubreport\">\n        <ReportName>ClientUsage</ReportName>"));
            try
            {
                ReportViewerManager manager = new ReportViewerManager();
                List<Microsoft.Reporting.WebForms.SubreportProcessingEventArgs> events = new List<Microsoft.Reporting.WebForms.SubreportProcessingEventArgs>();
                // The handler is attached before LoadReport, so every subreport processing event
                // during the render is recorded. Equal counts of source names and sources show
                // that no source was added twice.
                manager.Viewer.LocalReport.SubreportProcessing += (sender, e) => events.Add(e);
                manager.LoadReport(OpenSample("Nested"));
                string mimeType, encoding, extension;
                manager.RenderReport("PDF", out mimeType, out encoding, out extension);

                Assert.Equal(new[] { "ClientUsage", "ClientDetail" }, events.Select(e => e.ReportPath));
                Assert.All(events, e => Assert.Equal(e.DataSourceNames.Count, e.DataSources.Count));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReportOpenedByRelativePathIsUpdatedInPlace()
        {
            string name = "LanguageCopy.rdl";
            // The copy has its language expression replaced by a fixed value and is opened by a
            // name relative to the working directory.
            File.WriteAllText(name, File.ReadAllText(Home.Path("Reports", "ClientUsage.rdl")).Replace("=User!Language", "en-US"));
            try
            {
                new ReportWrapper(name);

                // Opening the copy puts the =User!Language expression back into that same file,
                // and no copy appears in the home's Reports folder.
                Assert.Contains("<Language>=User!Language</Language>", File.ReadAllText(name));
                Assert.False(File.Exists(Home.Path("Reports", name)));
            }
            finally
            {
                File.Delete(name);
                File.Delete(Home.Path("Reports", name));
            }
        }

        /// <summary>
        /// Offers only a single fixed Value of AB01.
        /// </summary>
        class ValueOnlyControl : ReportParameterControlDefault
        {
            public string Value { get { return "AB01"; } }
        }

        [Fact]
        public void MultiValueParameterTakesTheValueOfAControlWithoutValues()
        {
            ValueOnlyControl control = new ValueOnlyControl();
            control.ParameterInfo = new ReportParameterInfo { Name = "AccountCode", MultiValue = true };
            // For a multi-value parameter, SetValues takes the control's single Value, giving a
            // one-element Values list.
            control.SetValues();

            Assert.Equal(new[] { "AB01" }, control.ParameterInfo.Values);
        }
    }
}
