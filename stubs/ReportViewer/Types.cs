// Stand-in for Microsoft.Reporting.WebForms (assembly Microsoft.ReportViewer.WebForms) written for this project.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Microsoft.Reporting.WebForms
{
    public enum ProcessingMode { Local, Remote }

    /// <summary>A parameter value passed to a report; a multi-value parameter has several Values.</summary>
    public class ReportParameter
    {
        private readonly StringCollection values = new StringCollection();

        public ReportParameter(string name, string value)
        {
            Name = name;
            values.Add(value);
        }

        public ReportParameter(string name, string[] values)
        {
            Name = name;
            this.values.AddRange(values);
        }

        public string Name { get; set; }

        public StringCollection Values { get { return values; } }
    }

    /// <summary>A parameter passed to a subreport, as given to SubreportProcessing.</summary>
    public class ReportParameterInfo
    {
        private readonly string name;
        private readonly IList<string> values;

        public ReportParameterInfo(string name, IList<string> values)
        {
            this.name = name;
            this.values = new ReadOnlyCollection<string>(new List<string>(values ?? new string[0]));
        }

        public string Name { get { return name; } }

        public IList<string> Values { get { return values; } }
    }

    /// <summary>Data for one data set of a report; Value is a System.Data.DataTable (null means no rows).</summary>
    public class ReportDataSource
    {
        public ReportDataSource(string name, object value) { Name = name; Value = value; }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
        /// <summary>The first source with this name (case-insensitive), or null.</summary>
        public ReportDataSource this[string name]
        {
            get
            {
                foreach (ReportDataSource source in this)
                {
                    if (string.Equals(source.Name, name, StringComparison.OrdinalIgnoreCase)) return source;
                }
                return null;
            }
        }
    }

    public class Warning
    {
    }

    public class ReportErrorEventArgs : EventArgs
    {
        private readonly Exception exception;

        public ReportErrorEventArgs(Exception exception) { this.exception = exception; }

        public Exception Exception { get { return exception; } }

        /// <summary>Set by a handler to stop the viewer showing the error.</summary>
        public bool Handled { get; set; }
    }

    public delegate void ReportErrorEventHandler(object sender, ReportErrorEventArgs e);

    public class SubreportProcessingEventArgs : EventArgs
    {
        private readonly string reportPath;
        private readonly IList<ReportParameterInfo> parameters;
        private readonly IList<string> dataSourceNames;
        private readonly ReportDataSourceCollection dataSources = new ReportDataSourceCollection();

        public SubreportProcessingEventArgs(string reportPath, IList<ReportParameterInfo> parameters, IList<string> dataSourceNames)
        {
            this.reportPath = reportPath;
            this.parameters = new ReadOnlyCollection<ReportParameterInfo>(new List<ReportParameterInfo>(parameters ?? new ReportParameterInfo[0]));
            this.dataSourceNames = new ReadOnlyCollection<string>(new List<string>(dataSourceNames ?? new string[0]));
        }

        /// <summary>The ReportName of the Subreport element.</summary>
        public string ReportPath { get { return reportPath; } }

        public IList<ReportParameterInfo> Parameters { get { return parameters; } }

        public IList<string> DataSourceNames { get { return dataSourceNames; } }

        /// <summary>Filled by the handler with one source per name in DataSourceNames.</summary>
        public ReportDataSourceCollection DataSources { get { return dataSources; } }
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class DrillthroughEventArgs : CancelEventArgs
    {
        private readonly string reportPath;
        private readonly Report report;

        public DrillthroughEventArgs(string reportPath, Report report)
        {
            this.reportPath = reportPath;
            this.report = report;
        }

        /// <summary>The ReportName of the Drillthrough element that was followed.</summary>
        public string ReportPath { get { return reportPath; } }

        /// <summary>The new, empty report for the handler to load; the viewer shows it unless Cancel is set.</summary>
        public Report Report { get { return report; } }
    }

    public delegate void DrillthroughEventHandler(object sender, DrillthroughEventArgs e);

    /// <summary>Captions of the viewer toolbar; the class named by appSettings "ReportViewerMessages" implements it.</summary>
    public interface IReportViewerMessages
    {
        string BackButtonToolTip { get; }
        string PageOf { get; }
        string RefreshButtonToolTip { get; }
    }

    internal sealed class DefaultReportViewerMessages : IReportViewerMessages
    {
        public string BackButtonToolTip { get { return "Back to Parent Report"; } }
        public string PageOf { get { return "of"; } }
        public string RefreshButtonToolTip { get { return "Refresh"; } }
    }
}
