// Stand-in for Microsoft.Reporting.WebForms (assembly Microsoft.ReportViewer.WebForms) written for this project.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public abstract class Report
    {
        internal Report() { DisplayName = string.Empty; }

        public string DisplayName { get; set; }

        public abstract byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings);
    }

    /// <summary>
    /// A report processed from an RDL definition (root &lt;Report&gt;, 2005 or 2008 namespace, matched by local
    /// name) and DataTable data sources. Only data set tables, subreports and drill-through links are produced.
    /// </summary>
    public class LocalReport : Report
    {
        /// <summary>
        /// In this stub only these two expression forms are evaluated, and any other text starting
        /// with = comes back as its own text. ReportViewer evaluates full Visual Basic expressions.
        /// </summary>
        private static readonly Regex FieldExpression = new Regex(@"^=\s*Fields!(\w+)\.Value\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex ParameterExpression = new Regex(@"^=\s*Parameters!(\w+)\.Value\s*$", RegexOptions.IgnoreCase);

        private readonly ReportDataSourceCollection dataSources = new ReportDataSourceCollection();
        private readonly Dictionary<string, XDocument> subreportDefinitions = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ReportParameter> parameters = new List<ReportParameter>();
        private readonly List<ReportParameter> originalParametersToDrillthrough = new List<ReportParameter>();
        private XDocument definition;

        public event SubreportProcessingEventHandler SubreportProcessing;

        public bool EnableExternalImages { get; set; }

        public bool EnableHyperlinks { get; set; }

        public ReportDataSourceCollection DataSources { get { return dataSources; } }

        /// <summary>The parameters a drill-through passed to this report; the viewer fills it before raising Drillthrough.</summary>
        public IList<ReportParameter> OriginalParametersToDrillthrough { get { return originalParametersToDrillthrough; } }

        /// <summary>Reports always run in the current AppDomain here.</summary>
        public void ExecuteReportInCurrentAppDomain(Evidence reportEvidence) { }

        /// <summary>
        /// Empty in this stub. In ReportViewer this call lets expressions in the report definition
        /// use code from the named assembly.
        /// </summary>
        public void AddTrustedCodeModuleInCurrentAppDomain(string assemblyName) { }

        public void LoadReportDefinition(Stream report) { definition = XDocument.Load(report); }

        /// <summary>Registers the definition used for every Subreport whose ReportName is reportName (case-insensitive).</summary>
        public void LoadSubreportDefinition(string reportName, Stream report)
        {
            subreportDefinitions[reportName] = XDocument.Load(report);
        }

        /// <summary>Replaces the value of each given parameter (matched by name, case-insensitive).</summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter parameter in parameters)
            {
                this.parameters.RemoveAll(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));
                this.parameters.Add(parameter);
            }
        }

        /// <summary>The Name attributes of DataSets/DataSet, in document order.</summary>
        public string[] GetDataSourceNames()
        {
            return definition == null ? new string[0] : DataSetNames(definition.Root).ToArray();
        }

        /// <summary>PDF or EXCEL (any case); the bytes are a UTF-8 text listing of the report's data.</summary>
        public override byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // This stub ignores deviceInfo, always returns empty streams and warnings, and
            // produces a text listing. ReportViewer uses deviceInfo for output settings such as
            // page size and returns an actual PDF document or Excel workbook.
            string name = (format ?? string.Empty).Trim();
            if (name.Equals("PDF", StringComparison.OrdinalIgnoreCase))
            {
                mimeType = "application/pdf";
                fileNameExtension = "pdf";
            }
            else if (name.Equals("EXCEL", StringComparison.OrdinalIgnoreCase))
            {
                mimeType = "application/vnd.ms-excel";
                fileNameExtension = "xls";
            }
            else
            {
                throw new NotSupportedException(string.Format("The rendering format '{0}' is not supported; use PDF or EXCEL.", format));
            }
            encoding = null;
            streams = new string[0];
            warnings = new Warning[0];
            StringBuilder text = new StringBuilder();
            WriteText(Process(), text);
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        // ---- processing shared by Render and the viewer's HTML ----

        internal ProcessedReport Process()
        {
            if (definition == null)
            {
                throw new InvalidOperationException(string.Format("The definition of the report '{0}' has not been specified.", DisplayName));
            }
            Dictionary<string, ReportParameter> values = new Dictionary<string, ReportParameter>(StringComparer.OrdinalIgnoreCase);
            foreach (ReportParameter p in originalParametersToDrillthrough) values[p.Name] = p;
            foreach (ReportParameter p in parameters) values[p.Name] = p;
            return ProcessDefinition(definition.Root, DisplayName, values, dataSources);
        }

        private ProcessedReport ProcessDefinition(XElement root, string title, IDictionary<string, ReportParameter> values,
            ReportDataSourceCollection sources)
        {
            ProcessedReport result = new ProcessedReport(title);
            List<string> dataSetNames = DataSetNames(root).ToList();
            List<DrillSpec> drills = FindDrillthroughs(root);
            foreach (string name in dataSetNames)
            {
                ProcessedDataSet dataSet = new ProcessedDataSet(name, TableOf(sources, name));
                List<DrillSpec> own = drills.Where(d => string.Equals(d.DataSetName, name, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (DrillSpec drill in own)
                {
                    dataSet.DrillColumns.Add(drill.ReportNameExpression.StartsWith("=", StringComparison.Ordinal) ? string.Empty : drill.ReportNameExpression);
                }
                foreach (DataRow row in dataSet.Table.Rows)
                {
                    dataSet.RowLinks.Add(own.Select(d => d.MakeLink(row, values)).ToArray());
                }
                result.DataSets.Add(dataSet);
            }

            foreach (XElement subreport in Descendants(root, "Subreport"))
            {
                string reportName = ChildValue(subreport, "ReportName");
                XDocument subDefinition;
                if (reportName == null || !subreportDefinitions.TryGetValue(reportName, out subDefinition))
                {
                    throw new InvalidOperationException(string.Format("The definition of the subreport '{0}' has not been loaded.", reportName));
                }
                List<ReportParameterInfo> infos = new List<ReportParameterInfo>();
                Dictionary<string, ReportParameter> subValues = new Dictionary<string, ReportParameter>(StringComparer.OrdinalIgnoreCase);
                foreach (XElement parameter in Children(Child(subreport, "Parameters"), "Parameter"))
                {
                    string name = (string)parameter.Attribute("Name");
                    string value = ToText(Evaluate(ChildValue(parameter, "Value"), null, values), CultureInfo.InvariantCulture);
                    infos.Add(new ReportParameterInfo(name, new[] { value }));
                    subValues[name] = new ReportParameter(name, value);
                }
                SubreportProcessingEventArgs args = new SubreportProcessingEventArgs(reportName, infos, DataSetNames(subDefinition.Root).ToList());
                // This stub raises the event once per Subreport element. ReportViewer raises it
                // for each subreport instance, for example once per row when the subreport sits
                // inside a table.
                OnSubreportProcessing(args);
                result.Subreports.Add(ProcessDefinition(subDefinition.Root, reportName, subValues, args.DataSources));
            }
            return result;
        }

        protected virtual void OnSubreportProcessing(SubreportProcessingEventArgs e)
        {
            SubreportProcessingEventHandler handler = SubreportProcessing;
            if (handler != null) handler(this, e);
        }

        private static List<DrillSpec> FindDrillthroughs(XElement root)
        {
            List<DrillSpec> drills = new List<DrillSpec>();
            foreach (XElement drill in Descendants(root, "Drillthrough"))
            {
                // The nearest data region bound to a data set.
                XElement region = drill.Ancestors().FirstOrDefault(a => IsDataRegion(a) && ChildValue(a, "DataSetName") != null);
                if (region != null) drills.Add(new DrillSpec(drill, ChildValue(region, "DataSetName")));
            }
            return drills;
        }

        private static bool IsDataRegion(XElement element)
        {
            string name = element.Name.LocalName;
            return name == "Table" || name == "Tablix" || name == "List" || name == "Matrix";
        }

        private static DataTable TableOf(ReportDataSourceCollection sources, string name)
        {
            ReportDataSource source = sources[name];
            if (source == null)
            {
                throw new InvalidOperationException(string.Format("A data source instance has not been supplied for the data source '{0}'.", name));
            }
            if (source.Value == null) return new DataTable(name);
            DataTable table = source.Value as DataTable;
            if (table == null)
            {
                // This stub accepts only a DataTable. ReportViewer also accepts other data, such
                // as any IEnumerable of objects.
                throw new InvalidOperationException(string.Format("The data source '{0}' must be a System.Data.DataTable, not {1}.", name, source.Value.GetType()));
            }
            return table;
        }

        // ---- expressions: =Fields!X.Value, =Parameters!X.Value, literals ----

        internal static object Evaluate(string expression, DataRow row, IDictionary<string, ReportParameter> values)
        {
            if (expression == null) return null;
            string text = expression.Trim();
            if (!text.StartsWith("=", StringComparison.Ordinal)) return expression;
            Match match = FieldExpression.Match(text);
            if (match.Success)
            {
                if (row == null) return null;
                string field = match.Groups[1].Value;
                if (!row.Table.Columns.Contains(field))
                {
                    throw new InvalidOperationException(string.Format("The expression '{0}' refers to the field '{1}', which the data set '{2}' does not have.",
                        text, field, row.Table.TableName));
                }
                return FieldValue(row, row.Table.Columns[field]);
            }
            match = ParameterExpression.Match(text);
            if (match.Success)
            {
                ReportParameter parameter;
                return values != null && values.TryGetValue(match.Groups[1].Value, out parameter) && parameter.Values.Count > 0
                    ? parameter.Values[0] : null;
            }
            return expression;
        }

        internal static object FieldValue(DataRow row, DataColumn column)
        {
            object value = row[column];
            return value == DBNull.Value ? null : value;
        }

        internal static string ToText(object value, IFormatProvider culture)
        {
            if (value == null) return string.Empty;
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, culture) : value.ToString();
        }

        internal static string CellText(DataRow row, DataColumn column)
        {
            return ToText(FieldValue(row, column), CultureInfo.CurrentCulture);
        }

        // ---- plain text output used by Render(PDF/EXCEL) ----

        private static void WriteText(ProcessedReport report, StringBuilder text)
        {
            if (!string.IsNullOrEmpty(report.Title)) text.Append(Clean(report.Title)).Append('\n');
            foreach (ProcessedDataSet dataSet in report.DataSets)
            {
                text.Append('\n').Append('[').Append(dataSet.Name).Append(']').Append('\n');
                DataColumn[] columns = dataSet.Table.Columns.Cast<DataColumn>().ToArray();
                text.Append(string.Join("\t", columns.Select(c => Clean(c.ColumnName)))).Append('\n');
                foreach (DataRow row in dataSet.Table.Rows)
                {
                    text.Append(string.Join("\t", columns.Select(c => Clean(CellText(row, c))))).Append('\n');
                }
            }
            foreach (ProcessedReport subreport in report.Subreports)
            {
                text.Append('\n').Append("Subreport: ");
                WriteText(subreport, text);
            }
        }

        private static string Clean(string value)
        {
            return value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        // ---- XML helpers (namespace-agnostic) ----

        internal static IEnumerable<string> DataSetNames(XElement root)
        {
            return Children(Child(root, "DataSets"), "DataSet").Select(d => (string)d.Attribute("Name")).Where(n => n != null);
        }

        private static IEnumerable<XElement> Descendants(XElement element, string localName)
        {
            return element.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static IEnumerable<XElement> Children(XElement element, string localName)
        {
            return element == null ? Enumerable.Empty<XElement>() : element.Elements().Where(e => e.Name.LocalName == localName);
        }

        private static XElement Child(XElement element, string localName)
        {
            return Children(element, localName).FirstOrDefault();
        }

        private static string ChildValue(XElement element, string localName)
        {
            XElement child = Child(element, localName);
            return child == null ? null : child.Value.Trim();
        }

        /// <summary>One Drillthrough element: target, parameter expressions and the link text expression.</summary>
        private sealed class DrillSpec
        {
            public readonly string DataSetName;
            public readonly string ReportNameExpression;
            private readonly string textExpression;
            private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

            public DrillSpec(XElement drill, string dataSetName)
            {
                DataSetName = dataSetName;
                ReportNameExpression = ChildValue(drill, "ReportName") ?? string.Empty;
                foreach (XElement parameter in Children(Child(drill, "Parameters"), "Parameter"))
                {
                    parameters.Add(new KeyValuePair<string, string>((string)parameter.Attribute("Name"), ChildValue(parameter, "Value")));
                }
                // The link shows the value of the textbox holding the action (not values inside the action itself).
                XElement textbox = drill.Ancestors().FirstOrDefault(a => a.Name.LocalName == "Textbox");
                if (textbox != null)
                {
                    XElement value = Descendants(textbox, "Value").FirstOrDefault(v => !v.Ancestors().TakeWhile(a => a != textbox)
                        .Any(a => a.Name.LocalName == "Action" || a.Name.LocalName == "ActionInfo" || a.Name.LocalName == "Style"));
                    textExpression = value == null ? null : value.Value;
                }
            }

            public DrillLink MakeLink(DataRow row, IDictionary<string, ReportParameter> values)
            {
                string reportName = ToText(Evaluate(ReportNameExpression, row, values), CultureInfo.InvariantCulture);
                string text = ToText(Evaluate(textExpression, row, values), CultureInfo.CurrentCulture);
                DrillLink link = new DrillLink(reportName, string.IsNullOrEmpty(text) ? reportName : text);
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    link.Parameters.Add(new KeyValuePair<string, string>(parameter.Key,
                        ToText(Evaluate(parameter.Value, row, values), CultureInfo.InvariantCulture)));
                }
                return link;
            }
        }
    }

    /// <summary>The processed data of one report: its data set tables, drill-through links and subreports.</summary>
    internal sealed class ProcessedReport
    {
        public ProcessedReport(string title) { Title = title; }

        public readonly string Title;
        public readonly List<ProcessedDataSet> DataSets = new List<ProcessedDataSet>();
        public readonly List<ProcessedReport> Subreports = new List<ProcessedReport>();
    }

    internal sealed class ProcessedDataSet
    {
        public ProcessedDataSet(string name, DataTable table) { Name = name; Table = table; }

        public readonly string Name;
        public readonly DataTable Table;
        /// <summary>The target ReportName of each extra drill-through column.</summary>
        public readonly List<string> DrillColumns = new List<string>();
        /// <summary>Per row of Table, one link per drill-through column.</summary>
        public readonly List<DrillLink[]> RowLinks = new List<DrillLink[]>();
    }

    internal sealed class DrillLink
    {
        public DrillLink(string reportName, string text) { ReportName = reportName; Text = text; }

        public readonly string ReportName;
        public readonly string Text;
        public readonly List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
    }
}
