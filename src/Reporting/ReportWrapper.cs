/*
 * Wraps a report definition (RDL XML) held in an XmlDocument. It parses the report's data set
 * queries and parameters into info lists, runs those queries through a database helper on demand
 * and caches each result table in a DataSet. It can also write the document back out with the
 * current parameter values baked in as hidden defaults. Assigning ReportFile drives the whole
 * load: it resolves the file, reads any saved ".data" companion, parses data sets before
 * parameters and forces the Language element, and for a root report it builds child wrappers for
 * subreport and drillthrough targets. Publish saves both the XML and the cached tables, so a later
 * load replays the saved data instead of querying, and several steps rewrite the source file on
 * disk as a side effect of loading or updating.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Reporting.WebForms;
using CYBEZA.Data;
using CYBEZA.Common;
using CYBEZA.Logging;



namespace CYBEZA.Reporting
{
    /// <summary>
    /// Holds one loaded report definition plus the data and parameter state derived from it; a root
    /// wrapper also owns the wrappers of the reports it references.
    /// </summary>
    [Serializable]
    public class ReportWrapper
    {
        /// <summary>
        /// Set only for sub-report wrappers; a non-null parent stops the ReportFile setter from
        /// loading further sub-reports, so nesting stays one level deep.
        /// </summary>
        private ReportWrapper parent;
        /// <summary>
        /// Null until LoadSubReports runs, which the setter does only for a root wrapper, so a
        /// sub-report's list stays null.
        /// </summary>
        private List<ReportWrapper> subReports;
        /// <summary>
        /// Rebuilt from the XML on each non-null ReportFile assignment; null while no file has been
        /// set, as after the parameterless constructor.
        /// </summary>
        private List<ReportParameterInfo> rptParamsInfo;
        /// <summary>
        /// Built before rptParamsInfo on load because parameter loading may query data sets through
        /// this list.
        /// </summary>
        private List<ReportDataSetInfo> dataSetsInfo;

        private XmlDocument xmlDoc;

        private string reportFile;
        private string name;
        /// <summary>
        /// Cache of result tables named after their data sets, filled from a ".data" file or by
        /// GetDataSet and written out by Publish.
        /// </summary>
        private DataSet dataSet;
        private Guid uniqueId;

        public ReportWrapper() : this(null, null) { }

        public ReportWrapper(string reportFile) : this(null, reportFile) { }

        public ReportWrapper(ReportWrapper parentReport, string reportFile)
        {
            // dataSet and xmlDoc must exist before ReportFile is assigned below, because the
            // setter reads into both.
            this.uniqueId = Guid.NewGuid();
            this.dataSet = new DataSet();
            this.xmlDoc = new XmlDocument();

            // Parent is set before ReportFile because the setter checks it to decide whether to
            // load sub-reports.
            Parent = parentReport;
            ReportFile = reportFile;
        }

        #region Properties

        public ReportWrapper Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }


        public Guid UniqueId
        {
            get { return this.uniqueId; }
        }

        public string Name 
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public List<ReportParameterInfo> ReportParameterInfo
        {
            get { return this.rptParamsInfo; }
        }

        public List<ReportDataSetInfo> ReportDataSetsInfo
        {
            get { return this.dataSetsInfo; }

        }

        public List<ReportWrapper> SubReports
        {
            get { return this.subReports; }
        }

        /// <summary>
        /// Resolved through GetFileSystemReport on every call: the path as given when that file
        /// exists, otherwise the custom or standard folder location, which may not exist.
        /// </summary>
        public string ReportFileFullPath
        {
            get
            {
                return GetFileSystemReport(this.reportFile).ToString();
            }
        }

        public System.IO.MemoryStream ReportStream
        {
            get
            {
                // Returns a new stream positioned at 0 that the caller owns. The stream length is
                // fixed to the file length up front and the file is copied in 1024-byte chunks; a
                // chunk that would pass that length is cut to the remaining bytes. Example: a
                // 2500-byte file gives writes of 1024, 1024 and 452 bytes.
                FileInfo fileInfo = GetFileSystemReport(this.reportFile);

                MemoryStream outStream = new MemoryStream();
                outStream.SetLength(fileInfo.Length);

                using (System.IO.FileStream reportStream = fileInfo.OpenRead())
                {
                    byte[] bytes = new byte[1024];
                    while (reportStream.Read(bytes, 0, bytes.Length) > 0)
                    {
                        if ((outStream.Position + bytes.Length) > outStream.Length)
                        {
                            outStream.Write(bytes, 0, Convert.ToInt32(outStream.Length - outStream.Position));
                        }
                        else
                        {
                            outStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                outStream.Position = 0;

                return outStream;
            }
        }

        public string ReportFile
        {
            get { return this.reportFile; }
            set 
            {
                // A null value is stored and the setter returns without loading, leaving the XML
                // and info lists as they were.
                this.reportFile = value;
                
                if (this.reportFile == null)
                    return;

                // set report name to be report file
                if (this.Name == null)
                    this.name = value;

                FileInfo reportFileInfo = null;
                if (File.Exists(reportFile))
                {
                    reportFileInfo = new FileInfo(reportFile);
                    if (File.Exists(reportFile + ".data"))
                    {
                        this.dataSet.ReadXml(reportFile + ".data", XmlReadMode.ReadSchema);
                    }

                }
                else
                {
                    reportFileInfo = GetFileSystemReport(reportFile);
                }

                // The order below matters: LoadReportParameterInfo calls GetDataSet for
                // data-set-driven defaults and valid values, which needs dataSetsInfo already
                // built. UpdateReportLanguage may save the file back to disk.
                this.xmlDoc.Load(reportFileInfo.ToString());
                LoadReportDataSetsInfo();
                LoadReportParameterInfo();
                UpdateReportLanguage();

                // Only a root wrapper loads sub-reports; the children are created with this
                // wrapper as parent, so they do not recurse.
                if (parent == null)
                    LoadSubReports();
            }
        }

        /// <summary>
        /// Returns the InnerText of each child of the first CodeModules element, or an empty array
        /// when that element is absent.
        /// </summary>
        public string[] CodeModules
        {
            get
            {
                List<string> codeModules = new List<string>();
                XmlNode codeModulesNode = this.xmlDoc.SelectSingleNode("//default:CodeModules", this.ReportNamespace);
                if (codeModulesNode != null)
                {
                    foreach (XmlNode childNode in codeModulesNode.ChildNodes)
                    {
                        codeModules.Add(childNode.InnerText);
                    }
                }
                return codeModules.ToArray();
            }
        }

        /// <summary>
        /// Read straight from the XML rather than from dataSetsInfo; children of DataSets without a
        /// Name attribute are skipped, and the array is empty when there is no DataSets element.
        /// </summary>
        public string[] DataSetNames
        {
            get
            {
                List<string> dataSets = new List<string>();

                XmlNode dsNode = this.xmlDoc.SelectSingleNode("//default:DataSets", this.ReportNamespace);
                if (dsNode != null)
                {
                    foreach (XmlNode node in dsNode.ChildNodes)
                    {
                        if (node.Attributes["Name"] != null)
                        {
                            dataSets.Add(node.Attributes["Name"].Value);
                        }
                    }
                }
                return dataSets.ToArray();
            }
        }

        #endregion

        #region Public Methods

        public ReportParameterInfo GetReportParameterInfo(string parameterName)
        {
            ReportParameterInfo param = null;
            foreach (ReportParameterInfo rpi in this.ReportParameterInfo)
            {
                if (rpi.Name.Equals(parameterName.Replace("@", ""), StringComparison.InvariantCultureIgnoreCase) ||
                    rpi.Name.Equals(parameterName.Replace(":", ""), StringComparison.InvariantCultureIgnoreCase ))
                {
                    param = rpi;
                    break;
                }
            }
            return param;
        }

        /// <summary>
        /// Runs the query of the first data set whose name equals dataSetName exactly
        /// (case-sensitive) and returns the open reader, or null when no data set matches; the
        /// caller must close it, as GetDataSet does.
        /// </summary>
        public DbDataReader GetDataReader(string dataSetName)
        {
            DbDataReader dataReader = null;
            foreach (ReportDataSetInfo dataSetInfo in this.dataSetsInfo)
            {
                if (dataSetInfo.Name.Equals(dataSetName))
                {
                    // set the values of the db command parameters
                    DbParameter[] dbParams = dataSetInfo.DbParameters;
                    foreach (DbParameter param in dbParams)
                    {
                        // Each command parameter takes the string value of the report parameter of
                        // the same name, or "" when there is none. While parameters are still
                        // loading, only those already added to the list can supply values.
                        param.Value = GetReportParameterValue(param.ParameterName);
                    }

                    DbHelper dbHelper = new DbHelper();
                    // The command timeout comes from configuration on every call.
                    dbHelper.CommandTimeout = this.ConfigSettings.WebReportScriptTimeout;

                    try
                    {
                        // Any command type other than StoredProcedure, compared
                        // case-insensitively, runs as a text query.
                        if (dataSetInfo.CommandType.Equals("StoredProcedure", StringComparison.CurrentCultureIgnoreCase))
                        {
                            dataReader = dbHelper.ExecuteProcdure(dataSetInfo.CommandText, dbParams);
                        }
                        else
                        {
                            dataReader = dbHelper.ExecuteReader(dataSetInfo.CommandText, dbParams);
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        // The log entry holds the data set name, the command text and each
                        // parameter value; the exception is then rethrown unchanged.
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(string.Format("Error getting dataset {0}", dataSetName));
                        sb.AppendLine(string.Format("Command: {0}", dataSetInfo.CommandText));
                        foreach (var param in dbParams)
                        {
                            sb.AppendLine(string.Format("{0}={1}", param.ParameterName , param.Value.ToString()));
                        }
                        sb.AppendLine(ex.ToString());
                        TALDAVELLoggerFactory.Logger.Trace(TraceType.CATCH, Level.ERROR, this.GetType(), "GetDataSet", sb.ToString());

                        throw;
                    }
                }
            }

            return dataReader;
        }
  
     
        /// <summary>
        /// Returns the cached table when present; otherwise queries, loads and caches it, so each
        /// data set is fetched at most once per wrapper. When no data set matches, an empty table
        /// with that name is cached, and later calls return it without querying again.
        /// </summary>
        public DataTable GetDataSet(string dataSetName)
        {
            DataTable dataTable = null;

            if (this.dataSet.Tables.Contains(dataSetName))
            {
                dataTable = this.dataSet.Tables[dataSetName];
            }
            else
            {
                DbDataReader dataReader = GetDataReader(dataSetName);
                dataTable = new DataTable();
                 if (dataReader != null)
                 {
                   dataTable.Load(dataReader);
                    dataReader.Close();
                 }
                dataTable.TableName = dataSetName;
                this.dataSet.Tables.Add(dataTable);
            }
            return dataTable;
        }

        public void PublishTemplateReport(string path)
        {
            // Only parameters whose Prompt is exactly "Template" get their values baked in, and
            // only the XML is written, with no ".data" file.
            XmlNodeList parameters = this.xmlDoc.SelectNodes("//default:ReportParameters/default:ReportParameter[default:Prompt='Template']", this.ReportNamespace);
            UpdateReportParameters(parameters);
 
            Save(path);
        }

        public void Publish(string path)
        {
            // Every parameter gets its current value baked in as a hidden default before saving.
            XmlNodeList parameters = this.xmlDoc.SelectNodes("//default:ReportParameters/default:ReportParameter", this.ReportNamespace);
            UpdateReportParameters(parameters);

            Save(path);

            // The cached tables are written with their schema to "<path>.data", which the
            // ReportFile setter reads back when this published file is loaded; data sets never
            // requested are absent from it.
            this.dataSet.WriteXml(path + ".data", XmlWriteMode.WriteSchema);
        }

        public void Save(string path)
        {
            // Creates the target directory when it is missing.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            if (File.Exists(path))
            {
                // For an existing file, the attributes are replaced by Archive alone for the save,
                // which clears flags such as ReadOnly, and the original attributes are restored
                // afterwards.
                FileAttributes attributes = File.GetAttributes(path);
                File.SetAttributes(path, FileAttributes.Archive);

                this.xmlDoc.Save(path);
                File.SetAttributes(path, attributes);
            }
            else
            {
                this.xmlDoc.Save(path);
            }
        }

        /// <summary>
        /// Takes the first parameter named Graph in any case: a value of "Y" in any case turns the
        /// page break on, and anything else turns it off. Without a Graph parameter nothing
        /// changes.
        /// </summary>
        public void ProcessReportUpdates()
        {
            foreach (ReportParameterInfo info in this.ReportParameterInfo)
            {
                if (info.Name.Equals("Graph", StringComparison.InvariantCultureIgnoreCase))
                {
                    DisplayGraph = info.Value.Equals("Y", StringComparison.InvariantCultureIgnoreCase);
                    break;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// For each parameter node, ensures a DefaultValue/Values/Value chain exists, writes the
        /// parameter's current value into the first child of Values and marks the parameter Hidden,
        /// so the saved report opens with those values and no prompt. Any further Value children
        /// keep their old text.
        /// </summary>
        private void UpdateReportParameters(XmlNodeList parameters)
        {
            // New elements are created in the root's default namespace so later XPath queries with
            // the "default" prefix find them.
            string xmlns = this.xmlDoc.DocumentElement.Attributes["xmlns"].Value;
            XmlNamespaceManager nsmgr = this.ReportNamespace;

            foreach (XmlNode param in parameters)
            {
                XmlNode defaultValuesNode = param.SelectSingleNode("default:DefaultValue", nsmgr);
                XmlNode valuesNode = param.SelectSingleNode("default:DefaultValue/default:Values", nsmgr);
                if (defaultValuesNode == null)
                {
                    defaultValuesNode = param.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "DefaultValue", xmlns));
                    valuesNode = defaultValuesNode.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "Values", xmlns));
                    valuesNode.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "Value", xmlns));
                }
                else if (valuesNode == null)
                {
                    valuesNode = defaultValuesNode.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "Values", xmlns));
                    valuesNode.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "Value", xmlns));
                }
                else if  (!valuesNode.HasChildNodes)
                {
                    valuesNode.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "Value", xmlns));
                }

                string paramName = param.Attributes["Name"].Value;
                if (valuesNode != null &&  valuesNode.HasChildNodes)
                {
                    valuesNode.FirstChild.InnerText = GetReportParameterValue(paramName);
                }

                // An existing Hidden element is reused; otherwise one is appended, and either way
                // it ends up "true".
                XmlNode hiddenNode = param.SelectSingleNode("default:Hidden", nsmgr);
                if( hiddenNode == null)
                {
                    hiddenNode = param.AppendChild(this.xmlDoc.CreateNode(XmlNodeType.Element, "Hidden", xmlns));
                }
                hiddenNode.InnerText = "true";

            }

        }

        /// <summary>
        /// Forces the root's Language to the expression "=User!Language", adding the element when
        /// missing; the report file is saved back to disk only when something changed.
        /// </summary>
        private void UpdateReportLanguage()
        {
            XmlNode langNode = this.xmlDoc.SelectSingleNode("//default:Language", this.ReportNamespace);
            if (langNode == null)
            {
                XmlNode newLangNode = this.xmlDoc.CreateNode(XmlNodeType.Element, "Language", this.xmlDoc.DocumentElement.NamespaceURI);
                newLangNode.InnerText ="=User!Language";
                this.xmlDoc.DocumentElement.AppendChild(newLangNode);
                this.xmlDoc.Save(this.ReportFileFullPath);
            }
            else
            {
                if (!langNode.InnerText.Equals("=User!Language",StringComparison.InvariantCultureIgnoreCase))
                {
                    langNode.InnerText = "=User!Language";
                    this.xmlDoc.Save(this.ReportFileFullPath);
                }
            }
        }

        /// <summary>
        /// Write-only switch for the table named report_table in the body. True adds
        /// PageBreakAtStart with text "True" when absent; false removes an existing one whose text
        /// parses as true. Each change is saved to the report file at once, and without that table
        /// nothing happens.
        /// </summary>
        private bool DisplayGraph
        {
            set
            {
                XmlNode tableReport = this.xmlDoc.SelectSingleNode("//default:Body/default:ReportItems/default:Table[@Name='report_table']", this.ReportNamespace);
                if (tableReport != null)
                {
                    XmlNode pageBreakNode = tableReport.SelectSingleNode("default:PageBreakAtStart", this.ReportNamespace);
                    if (pageBreakNode == null)
                    {
                        if (value)
                        {
                            pageBreakNode = this.xmlDoc.CreateNode(XmlNodeType.Element, "PageBreakAtStart", this.xmlDoc.DocumentElement.NamespaceURI);
                            pageBreakNode.InnerText = value.ToString();
                            tableReport.AppendChild(pageBreakNode);
                            this.xmlDoc.Save(this.ReportFileFullPath);
                        }
                    }
                    else
                    {
                        if ( !value  && bool.Parse(pageBreakNode.InnerText))
                        {
                            tableReport.RemoveChild(pageBreakNode);
                            this.xmlDoc.Save(this.ReportFileFullPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" rather than null when no parameter matches, so callers always get a string.
        /// </summary>
        private string GetReportParameterValue(string parameterName)
        {
            string parameterValue = "";
            ReportParameterInfo paramInfo = GetReportParameterInfo(parameterName);
            if (paramInfo != null)
            {
                parameterValue = paramInfo.Value;
            }
            return parameterValue;
        }

        /// <summary>
        /// Parses each child of DataSets into a ReportDataSetInfo; CommandType defaults to "Text"
        /// and CommandText to "" when their elements are absent.
        /// </summary>
        private void LoadReportDataSetsInfo()
        {
            this.dataSetsInfo = new List<ReportDataSetInfo>();
            XmlNamespaceManager nsmgr = this.ReportNamespace;
            XmlNode dataSetsNode = this.xmlDoc.SelectSingleNode("//default:DataSets", nsmgr);
            if (dataSetsNode != null)
            {
                foreach (XmlNode dataSetNode in dataSetsNode.ChildNodes)
                {
                    ReportDataSetInfo dataSetInfo = new ReportDataSetInfo();

                    dataSetInfo.Name = dataSetNode.Attributes["Name"].Value;

                    XmlNode commandTypeNode = dataSetNode.SelectSingleNode("default:Query/default:CommandType", nsmgr);
                    dataSetInfo.CommandType = commandTypeNode != null ? commandTypeNode.InnerText : "Text";

                    XmlNode commandTextNode = dataSetNode.SelectSingleNode("default:Query/default:CommandText", nsmgr);
                    dataSetInfo.CommandText = commandTextNode != null ? commandTextNode.InnerText : "";

                    // Only a command type of exactly "Text" (case-sensitive) gets DbParameters
                    // built here; for other types the property keeps whatever ReportDataSetInfo
                    // starts with.
                    if (dataSetInfo.CommandType.Equals("Text"))
                    {
                        XmlNode paramsNode = dataSetNode.SelectSingleNode("default:Query/default:QueryParameters", nsmgr);
                        if (paramsNode != null && paramsNode.HasChildNodes)
                        {
                            DbHelper dBHelper = new DbHelper();
                            // One DbParameter per QueryParameter, named as in the query. Its
                            // DbType comes from the ReportParameter whose Name equals the query
                            // name without "@": integer to Int32, boolean to Boolean, float to
                            // Double, datetime to DateTime, anything else to String. With no
                            // matching report parameter, the DbType stays as CreateParameter left
                            // it.
                            DbParameter[] dataSetParams = new DbParameter[paramsNode.ChildNodes.Count];
                            for (int paramCount = 0; paramCount < paramsNode.ChildNodes.Count; ++paramCount)
                            {
                                string name = paramsNode.ChildNodes[paramCount].Attributes["Name"].Value;
                                dataSetParams[paramCount] = dBHelper.CreateParameter(name);

                                string xpathExpression = string.Format("//default:ReportParameters/default:ReportParameter[@Name=\"{0}\"]/default:DataType", name.Replace("@", ""));
                                XmlNode dataTypeNode = xmlDoc.SelectSingleNode(xpathExpression, nsmgr);
                                if (dataTypeNode != null)
                                {
                                    string dataType = dataTypeNode.InnerText;
                                    if (dataType.Equals("integer", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        dataSetParams[paramCount].DbType = DbType.Int32;
                                    }
                                    else if (dataType.Equals("boolean", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        dataSetParams[paramCount].DbType = DbType.Boolean;
                                    }
                                    else if (dataType.Equals("float", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        dataSetParams[paramCount].DbType = DbType.Double;
                                    }
                                    else if (dataType.Equals("datetime", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        dataSetParams[paramCount].DbType = DbType.DateTime;
                                    }
                                    else
                                    {
                                        dataSetParams[paramCount].DbType = DbType.String;
                                    }
                                }
                            }
                            dataSetInfo.DbParameters = dataSetParams;
                        }
                    }

                    this.dataSetsInfo.Add(dataSetInfo);
                }
            }
        }

        /// <summary>
        /// Parses each child of ReportParameters into a ReportParameterInfo. Without a DataType
        /// element the DataType keeps its default. Visible is true unless Hidden reads "true";
        /// Nullable, AllowBlank and MultiValue are true only when their text is "true"; Prompt is
        /// "" when absent.
        /// </summary>
        private void LoadReportParameterInfo()
        {
            this.rptParamsInfo = new List<ReportParameterInfo>();
            XmlNamespaceManager nsmgr = this.ReportNamespace;
            XmlNode paramsNode = this.xmlDoc.SelectSingleNode("//default:ReportParameters", nsmgr);
            if (paramsNode != null)
            {
                foreach (XmlNode node in paramsNode.ChildNodes)
                {
                    ReportParameterInfo rpi = new ReportParameterInfo();
                    rpi.Name = node.Attributes["Name"].Value;

                    XmlNode dataTypeNode = node.SelectSingleNode("default:DataType", nsmgr);
                    if (dataTypeNode != null)
                    {
                        string dataType = dataTypeNode.InnerText;
                        if (dataType.Equals("integer", StringComparison.InvariantCultureIgnoreCase))
                        {
                            rpi.DataType = TypeCode.Int32;
                        }
                        else if (dataType.Equals("boolean", StringComparison.InvariantCultureIgnoreCase))
                        {
                            rpi.DataType = TypeCode.Boolean;
                        }
                        else if (dataType.Equals("float", StringComparison.InvariantCultureIgnoreCase))
                        {
                            rpi.DataType = TypeCode.Double;
                        }
                        else if (dataType.Equals("datetime", StringComparison.InvariantCultureIgnoreCase))
                        {
                            rpi.DataType = TypeCode.DateTime;
                        }
                        else
                        {
                            rpi.DataType = TypeCode.String;
                        }
                    }

                    XmlNode hiddenNode = node.SelectSingleNode("default:Hidden", nsmgr);
                    rpi.Visible = hiddenNode != null ? !hiddenNode.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase) : true;
                    XmlNode isNullableNode = node.SelectSingleNode("default:Nullable", nsmgr);
                    rpi.Nullable = isNullableNode != null ? isNullableNode.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase) : false;

                    XmlNode allowBlankNode = node.SelectSingleNode("default:AllowBlank", nsmgr);
                    rpi.AllowBlank = allowBlankNode != null ? allowBlankNode.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase) : false;

                    XmlNode multiValueNode = node.SelectSingleNode("default:MultiValue", nsmgr);
                    rpi.MultiValue = multiValueNode != null ? multiValueNode.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase) : false;

                    XmlNode promptNode = node.SelectSingleNode("default:Prompt", nsmgr);
                    rpi.Prompt = promptNode != null ? promptNode.InnerText : "";

                    // A DataSetReference stands directly under DefaultValue; the Values that Publish
                    // writes beside it take precedence.
                    XmlNode defaultValueNode = node.SelectSingleNode("default:DefaultValue/default:Values", nsmgr) ?? node.SelectSingleNode("default:DefaultValue[default:DataSetReference]", nsmgr);
                    // A leading DataSetReference runs the data set (or reads it from the cache)
                    // and adds the ValueField of every row as a default; otherwise the text of
                    // each child of Values is a default.
                    if (defaultValueNode != null && defaultValueNode.HasChildNodes)
                    {
                        if (defaultValueNode.FirstChild.LocalName.Equals("DataSetReference"))
                        {
                            XmlNode dsName = defaultValueNode.FirstChild.SelectSingleNode("default:DataSetName", nsmgr);
                            XmlNode valueField = defaultValueNode.FirstChild.SelectSingleNode("default:ValueField", nsmgr);
                            DataTable dt = GetDataSet(dsName.InnerText);
                            foreach (DataRow row in dt.Rows)
                            {
                                rpi.DefaultValues.Add( row[valueField.InnerText].ToString());
                            }
                        }
                        else
                        {
                            foreach (XmlNode childNode in defaultValueNode.ChildNodes)
                            {
                                rpi.DefaultValues.Add(childNode.InnerText);
                            }
                        }
                    }

                    // Valid values come either from a data set, where a missing LabelField makes
                    // the label equal the value, or from ParameterValues entries, where a missing
                    // Label falls back to Value and entries without a Value are skipped.
                    XmlNode validValues = node.SelectSingleNode("default:ValidValues", nsmgr);
                    if (validValues != null)
                    {
                        if (validValues.FirstChild.LocalName.Equals("DataSetReference"))
                        {
                            XmlNode dsName = validValues.FirstChild.SelectSingleNode("default:DataSetName", nsmgr);
                            XmlNode valueField = validValues.FirstChild.SelectSingleNode("default:ValueField", nsmgr);
                            XmlNode labelField = validValues.FirstChild.SelectSingleNode("default:LabelField", nsmgr);
                            DataTable dt = GetDataSet(dsName.InnerText);
                            foreach (DataRow row in dt.Rows)
                            {
                                string value = row[valueField.InnerText].ToString();
                                string label = (labelField == null) ? value : row[labelField.InnerText].ToString();
                                rpi.ParamValidValues.Add(label, value);
                            }
                        }
                        else
                        {
                            XmlNodeList parameterValues = validValues.SelectNodes("default:ParameterValues/default:ParameterValue", nsmgr);
                            foreach (XmlNode parameterValue in parameterValues)
                            {
                                XmlNode labelNode = parameterValue.SelectSingleNode("default:Label", nsmgr);
                                XmlNode valueNode = parameterValue.SelectSingleNode("default:Value", nsmgr);
                                if (valueNode != null)
                                {
                                    string label = (labelNode == null) ? valueNode.InnerText : labelNode.InnerText;
                                    rpi.ParamValidValues.Add(label, valueNode.InnerText);
                                }
                            }
                        }
                    }

                    this.rptParamsInfo.Add(rpi);
                }
            }

        }

        /// <summary>
        /// Collects distinct ReportName texts (exact string match) from Subreport elements, then
        /// from Drillthrough elements, and creates a child wrapper for each in that order. Each
        /// child resolves its name through the folder lookup and loads its own file. A second call
        /// discards the previous list.
        /// </summary>
        public void LoadSubReports()
        {
            StringCollection reportNames = new StringCollection();
            this.subReports = new List<ReportWrapper>();

            XmlNamespaceManager nsmgr = this.ReportNamespace;

            XmlNodeList subReportNodes = this.xmlDoc.SelectNodes("//default:Subreport", nsmgr);
            foreach (XmlNode node in subReportNodes)
            {
                XmlNode reportNameNode = node.SelectSingleNode("default:ReportName", nsmgr);
                if (reportNameNode != null && !reportNames.Contains(reportNameNode.InnerText))
                {
                    reportNames.Add(reportNameNode.InnerText);
                }
            }

            XmlNodeList drillThroughNodes = this.xmlDoc.SelectNodes("//default:Drillthrough", nsmgr);
            foreach (XmlNode node in drillThroughNodes)
            {
                XmlNode reportNameNode = node.SelectSingleNode("default:ReportName", nsmgr);
                if (reportNameNode != null && !reportNames.Contains(reportNameNode.InnerText))
                {
                    reportNames.Add(reportNameNode.InnerText);
                }
            }

            foreach (string reportName in reportNames)
            {
                ReportWrapper subReport = new ReportWrapper(this, reportName);
                this.subReports.Add(subReport);
            }
        }

        /// <summary>
        /// Builds a manager for typed-dataset schema XML; it needs both xmlns and xmlns:mstns
        /// attributes on the root.
        /// </summary>
        private XmlNamespaceManager DatasetNamespace
        {
            get
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(this.xmlDoc.NameTable);
                nsmgr.AddNamespace("default", this.xmlDoc.DocumentElement.Attributes["xmlns"].Value);
                nsmgr.AddNamespace("mstns", this.xmlDoc.DocumentElement.Attributes["xmlns:mstns"].Value);
                nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
                nsmgr.AddNamespace("msdata", "urn:schemas-microsoft-com:xml-msdata");
                nsmgr.AddNamespace("msdsrc", "urn:schemas-microsoft-com:xml-msdatasource");
                nsmgr.AddNamespace("msprop", "urn:schemas-microsoft-com:xml-msprop");
                return nsmgr;
            }
        }

        /// <summary>
        /// Builds a new manager on each call. "default" maps to the 2005 report definition
        /// namespace only when the root xmlns is exactly that; any other root namespace is queried
        /// as the 2008 one. The root must carry an xmlns attribute.
        /// </summary>
        private XmlNamespaceManager ReportNamespace
        {
            get
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(this.xmlDoc.NameTable);
                if (this.xmlDoc.DocumentElement.Attributes["xmlns"].Value.Equals("http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition"))
                {
                    nsmgr.AddNamespace("default", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
                }
                else
                {
                    nsmgr.AddNamespace("default", "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition");
                }
                nsmgr.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");
                return nsmgr;
            }
        }

        private FileInfo GetFileSystemReport(string reportName)
        {
            // A path that exists as given is the file itself, as the ReportFile setter loads it.
            // Otherwise ".rdl" is appended when missing. The custom folder takes precedence over
            // the standard folder. The returned FileInfo may point to a file that does not exist,
            // and callers must allow for that.
            if (File.Exists(reportName)) return new FileInfo(reportName);
            if (!reportName.EndsWith(".rdl", StringComparison.InvariantCultureIgnoreCase)) reportName += ".rdl";
            // Example: "Sales", not an existing path, becomes "Sales.rdl", tried first under the
            // custom folder and then under the standard folder.
            FileInfo reportFile = new FileInfo(System.IO.Path.Combine(this.ConfigSettings.LocationCustomReports, reportName));
            if (!reportFile.Exists)
            {
                reportFile = new FileInfo(System.IO.Path.Combine(this.ConfigSettings.LocationStandardReports, reportName));
            }
            return reportFile;
        }

        /// <summary>
        /// Reads ConfigurationSettings.Current on each access; it supplies the query timeout and
        /// both report folders.
        /// </summary>
        private ConfigurationSettings ConfigSettings
        {
            get
            {
                return ConfigurationSettings.Current;
            }
        }

        #endregion

    }
}
