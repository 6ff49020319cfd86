/*
 * Holds the application's settings in memory as a DataSet read from the database and exposes each
 * setting as a typed property. The constructor loads two tables. In the Config table, the first
 * row stores one setting per column. In the ConfigOptions table, each PropertyName/PropertyValue
 * row stores one setting. Every getter goes through GetDatasetValue, which tries Config columns
 * first, then falls back to ConfigOptions, and returns an empty string when neither has the key.
 * Every setter goes through SetDatasetValue, which changes the in-memory table and also writes the
 * change through DataCollection, so the shared instance stays in step with the database. Current
 * hands out the instance kept in the ASP.NET application cache, building and caching one when none
 * is there.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Caching;
using CYBEZA.Data;

namespace CYBEZA.Common
{
    /// <summary>
    /// To add a setting, add a property whose getter calls GetDatasetValue and whose setter calls
    /// SetDatasetValue with the same key string. The key must match a Config column name or a
    /// ConfigOptions PropertyName.
    /// </summary>
    public class ConfigurationSettings
    {
        /// <summary>
        /// Set by the constructor and replaced on every LoadValuesFromDB call. The Config and
        /// ConfigOptions tables inside it are null-checked at each use, but the field itself is
        /// not.
        /// </summary>
        private DataSet ds;

        public ConfigurationSettings()
        {
            // Loading is eager, so each new instance costs a database read. Going through Current
            // reuses the cached instance when there is an HTTP context.
            LoadValuesFromDB();
        }

        /// <summary>
        /// Populates the ds by Select * from CONFIG, and CONFIGOPTIONS.
        /// </summary>
        public void LoadValuesFromDB()
        {
            // The whole DataSet is replaced, so calling this method again refreshes every setting
            // from the database.
            ds = CYBEZA.Data.DataCollection.GetConfigurationDataset();

            StringBuilder temp = new StringBuilder();
            // Only row 0 of Config is read, here and in the getters and setters, so any further
            // rows are ignored. The rest of this method only builds a text dump of the loaded
            // values for tracing and does not change ds.
            if (ds.Tables["Config"] != null && ds.Tables["Config"].Rows.Count > 0)
            {
                temp.AppendLine("****** Config Table values ******");
                DataRow row = ds.Tables["Config"].Rows[0];
                foreach (DataColumn column in ds.Tables["Config"].Columns)
                {
                    temp.AppendLine(string.Format("{0} = {1}", column.ColumnName, row[column]));
                }
            }  
            
            if (ds.Tables["ConfigOptions"] != null)
            {
                temp.AppendLine("****** ConfigOptions Table values ******");
                foreach (DataRow row in ds.Tables["ConfigOptions"].Rows) 
                {
                    temp.AppendLine(string.Format("{0} = {1}", row["PropertyName"], row["PropertyValue"]));
                }
            }

            // The five-argument Write passes a null argument array, so the dump is not run through
            // string.Format, and braces inside setting values are written as they are. The text is
            // built even when neither HTTP tracing nor FINEST logging is enabled.
            Trace.Write(Logging.TraceType.NOTE, Logging.Level.FINEST, GetType(), "LoadValuesFromDB", temp.ToString());
        }

        /// <summary>
        /// Checks the CONFIG table for the passed-in key. If not found, checks the CONFIGOPTIONS table.
        /// </summary>
        /// <param name="name">The key that we are checking for.</param>
        /// <returns></returns>
        public bool InDataset(string name)
        {
            bool retVal = false;
            // As in GetDatasetValue, ConfigOptions is consulted when the name is not a Config
            // column.
            if (ds.Tables["Config"] != null && ds.Tables["Config"].Rows.Count > 0)
            {
                // The name is tried as given and with every "Config" substring removed, so
                // "ConfigFoo" is also tried as "Foo". Unlike in GetDatasetValue, neither form is
                // uppercased here.
                if (ds.Tables["Config"].Columns.Contains(name) ||  
                    ds.Tables["Config"].Columns.Contains(name.Replace("Config", "")))
                {
                    retVal = true;
                }
            }
            // The !retVal test skips ConfigOptions once a Config column has matched, so a key
            // present in both tables is answered from Config.
            if (!retVal && ds.Tables["ConfigOptions"] != null)
            {
                // Single quotes are doubled so that a name containing one stays a valid DataTable
                // filter literal instead of ending the string early.
                DataRow[] validRows = ds.Tables["ConfigOptions"].Select(string.Format("PropertyName='{0}'", name.Replace("'", "''")));
                // Exactly one matching row is required. Two or more rows with the same
                // PropertyName count as not found, just like no match.
                if (validRows != null && validRows.Length == 1)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Checks the CONFIG table for the passed-in key. If not found, checks the CONFIGOPTIONS table.
        /// </summary>
        /// <param name="name">The key</param>
        /// <returns></returns>
        public string GetDatasetValue(string name)
        {
            // The lookup order is: the Config column named by the uppercased key, then the
            // uppercased key with "Config" removed, then a single ConfigOptions row whose
            // PropertyName equals the key. For example, "AuthSrc" is read from Config column
            // AUTHSRC if it exists, and otherwise from the ConfigOptions row named AuthSrc.
            if (ds.Tables["Config"] != null && ds.Tables["Config"].Rows.Count > 0)
            {
                if (ds.Tables["Config"].Columns.Contains(name.ToUpperInvariant()))
                {
                    // A DBNull in the column comes back through ToString as an empty string, which
                    // is the same result as a missing key.
                    return ds.Tables["Config"].Rows[0][name.ToUpperInvariant()].ToString();
                }
                else if (ds.Tables["Config"].Columns.Contains(name.Replace("Config", "").ToUpperInvariant()))
                {
                    return ds.Tables["Config"].Rows[0][name.Replace("Config", "").ToUpperInvariant()].ToString();
                }
            }
            if (ds.Tables["ConfigOptions"] != null)
            {
                DataRow[] validRows = ds.Tables["ConfigOptions"].Select(string.Format("PropertyName='{0}'", name.Replace("'", "''")));
                // As in InDataset, duplicate PropertyName rows make the key look absent.
                if (validRows != null && validRows.Length == 1)
                {
                    // The value column is addressed by its uppercased name, PROPERTYVALUE.
                    return validRows[0]["PropertyValue".ToUpperInvariant()].ToString();
                }
            }
            // An empty string signals a missing key. The Y/N getters then read false, the int and
            // DateTime getters throw from Parse, and EnableOpenInExcel reads true.
            return "";
        }

        /// <summary>
        /// Sets a certain value in the data set. Either Config or ConfigOptions table will be used,
        /// based upon which column 'key' exists in. If the 'key' is not found, a new row in the
        /// ConfigOptions will be created with the 'key' and 'value'.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void SetDatasetValue(string name, string value)
        {
            // Unlike in GetDatasetValue, the Config column is matched by the name exactly as
            // passed, with no uppercasing and no "Config" removal. A key that misses here is
            // handled through ConfigOptions.
            if (ds.Tables["Config"] != null && ds.Tables["Config"].Rows.Count > 0 && ds.Tables["Config"].Columns.Contains(name))
            {
                // The in-memory row is updated before the value is converted and written through
                // DataCollection. If the parse or the database call below fails, the cached value
                // has already changed.
                ds.Tables["Config"].Rows[0][name] = value;
                // The column's DataType chooses the SetConfigValue overload. DateTime and int
                // strings are parsed with the current culture, and a string that does not parse
                // throws FormatException.
                if (typeof(DateTime)==ds.Tables["Config"].Columns[name].DataType)
                {
                    DataCollection.SetConfigValue(name, DateTime.Parse(value));
                }
                else if (typeof(int) == ds.Tables["Config"].Columns[name].DataType)
                {
                    DataCollection.SetConfigValue(name, int.Parse(value));
                }
                else
                {
                    DataCollection.SetConfigValue(name, value);
                }
            }
            else if (ds.Tables["ConfigOptions"] != null)
            {
                // If no single row matches, including when two rows share the name, a new row is
                // appended instead of updated.
                DataRow[] validRows = ds.Tables["ConfigOptions"].Select(string.Format("PropertyName='{0}'", name.Replace("'", "''")));
                if (validRows != null && validRows.Length == 1)
                {
                    validRows[0]["PropertyValue"] = value;
                }
                else 
                {
                    // The array fills the ConfigOptions columns by position, so its order must
                    // follow the table's column order: name first, then value, then the three
                    // fixed values.
                    ds.Tables["ConfigOptions"].Rows.Add(
                        new object[]{
                            name,
                            value,
                            1,
                            0,
                            ""
                        }
                       );
                }
                // This call runs after both the update and the insert branch. When ConfigOptions
                // is null and the key is not a Config column, nothing is stored in memory or in
                // the database.
                DataCollection.SetConfigOption(name, value);
            }
        }

        /// <summary>
        /// Gets the current singleton instance of this class.
        /// </summary>
        public static ConfigurationSettings Current
        {
            get
            {
                // With an HTTP context, the instance is shared through the application cache under
                // "ConfigurationSettings". Without one, every read of Current builds a fresh
                // instance and loads from the database again.
                if (HttpContext.Current != null && HttpContext.Current.Cache["ConfigurationSettings"] != null)
                {
                    return HttpContext.Current.Cache["ConfigurationSettings"] as ConfigurationSettings;
                }
                else
                {
                    return CacheConfigurationSettings();
                }
            }
        }

        /// <summary>
        /// Creates a new instance of ConfigurationSettings and inserts it into the cache.
        /// </summary>
        private static ConfigurationSettings CacheConfigurationSettings()
        {
            ConfigurationSettings config = new ConfigurationSettings();
            // The cache entry depends on the cache key "RegistryFile". When that entry changes or
            // is removed, ASP.NET evicts this one, and the next Current call reloads from the
            // database. Outside a request, nothing is cached.
            if (HttpContext.Current != null)
                HttpContext.Current.Cache.Insert("ConfigurationSettings", config, new CacheDependency(null, new string[] { "RegistryFile" }));
            return config;
        }

        /// <summary>
        /// Source of our authentication.
        /// </summary>
        public String AuthenticationSource
        {
            get
            {
                // The stored key is "AuthSrc", not the property name. AuthenticationName and
                // OrganizationName likewise use the short keys "AuthName" and "OrgName".
                return GetDatasetValue("AuthSrc");
            }

            set
            {
                SetDatasetValue("AuthSrc", value);
            }
        }

        public String AuthenticationName
        {
            get
            {
                return GetDatasetValue("AuthName");
            }
            set
            {
                SetDatasetValue("AuthName", value);
            }
        }

        public String OrganizationName
        {
            get
            {
                return GetDatasetValue("OrgName");
            }
            set
            {
                SetDatasetValue("OrgName", value);
            }
        }

        public String AddressLine1
        {
            get
            {
                return GetDatasetValue("AddressLine1");
            }
            set
            {
                SetDatasetValue("AddressLine1", value);
            }
        }

        public String AddressLine2
        {
            get
            {
                return GetDatasetValue("AddressLine2");
            }
            set
            {
                SetDatasetValue("AddressLine2", value);
            }
        }

        public String AddressLine3
        {
            get
            {
                return GetDatasetValue("AddressLine3");
            }
            set
            {
                SetDatasetValue("AddressLine3", value);
            }
        }

        public String AddressLine4
        {
            get
            {
                return GetDatasetValue("AddressLine4");
            }
            set
            {
                SetDatasetValue("AddressLine4", value);
            }
        }

        public bool Use13Periods
        {
            get
            {
                // Y/N settings compare against "Y" exactly and case-sensitively, so "y", "N", an
                // empty string or a missing key all read as false. The setter writes "Y" or "N",
                // so a set value reads back unchanged. The other Y/N properties below follow the
                // same rule.
                return GetDatasetValue("Use13Periods").Equals("Y");
            }
            set
            {
                SetDatasetValue("Use13Periods", value ? "Y" : "N");
            }
        }

        public bool UseCalendar
        {
            get
            {
                return GetDatasetValue("UseCalendar").Equals("Y");
            }
            set
            {
                SetDatasetValue("UseCalendar", value ? "Y" : "N");
            }
        }

        public bool UseLDAPinWWR
        {
            get
            {
                return GetDatasetValue("UseLDAPinWWR").Equals("Y");
            }
            set
            {
                SetDatasetValue("UseLDAPinWWR", value ? "Y" : "N");
            }
        }

        public char LastSortedSequenceCharacter
        {
            get
            {
                // A missing or empty setting reads as 'z'. Otherwise only the first character of
                // the stored string is used, so "abc" reads as 'a'.
                if (GetDatasetValue("LastSortedSequenceCharacter").Length > 0)
                    return GetDatasetValue("LastSortedSequenceCharacter")[0];
                else
                    return 'z';
            }
            set
            {
                SetDatasetValue("LastSortedSequenceCharacter", value.ToString());
            }
        }

        public String LocationStandardReports
        {
            get
            {
                String val = GetDatasetValue("LocationStandardReports");
                // Substring(14) drops "TALDAVEL_HOME" and the one separator character after it. For
                // example, "TALDAVEL_HOME\Reports" becomes InstallPath + "Reports".
                if (val.StartsWith("TALDAVEL_HOME"))
                    val = Configuration.InstallPath + val.Substring(14);
                return val;
            }
            set
            {
                SetDatasetValue("LocationStandardReports", value); 
            }
        }

        public String LocationCustomReports
        {
            get
            {
                String val = GetDatasetValue("LocationCustomReports");
                // Uses the same TALDAVEL_HOME expansion as LocationStandardReports.
                if (val.StartsWith("TALDAVEL_HOME"))
                    val = Configuration.InstallPath + val.Substring(14);
                return val;
            }
            set
            {
                SetDatasetValue("LocationCustomReports", value); 
            }
        }

        public String LocationSavedReports 
        {
            get
            {
                String val = GetDatasetValue("LocationSavedReports");
                if (val.StartsWith("TALDAVEL_HOME"))
                    val = Configuration.InstallPath + val.Substring(14);
                return val;
            }
            set
            {
                SetDatasetValue("LocationSavedReports", value); 
            }
        }

        public int CustomReportGroupID
        {
            get
            {
                // int.Parse throws FormatException when the key is missing, because
                // GetDatasetValue then returns an empty string. Every int property in this class
                // behaves the same way.
                return int.Parse(GetDatasetValue("CustomReportGroupID"));
            }
            set
            {
                SetDatasetValue("CustomReportGroupID", value.ToString());
            }
        }

        public int CustomSpreadsheetGroupID
        {
            get
            {
                return int.Parse(GetDatasetValue("CustomSpreadsheetGroupID"));
            }
            set
            {
                SetDatasetValue("CustomSpreadsheetGroupID", value.ToString());
            }
        }

        public int SessionTimeoutMinutes
        {
            get
            {
                return int.Parse(GetDatasetValue("SessionTimeoutMinutes"));
            }
            set
            {
                SetDatasetValue("SessionTimeoutMinutes", value.ToString());
            }
        }

        public string TALDAVELServerURL
        {
            get
            {
                return GetDatasetValue("TALDAVELServerURL");
            }
            set
            {
                SetDatasetValue("TALDAVELServerURL", value);
            }
        }

        public bool ReportAccessSecurity
        {
            get
            {
                return GetDatasetValue("ReportAccessSecurity").Equals("Y");
            }
            set
            {
                SetDatasetValue("ReportAccessSecurity", value ? "Y" : "N");
            }
        }

        public int AccountParameterSelectionLevel
        {
            get
            {
                return int.Parse(GetDatasetValue("AccountParameterSelectionLevel"));
            }
            set
            {
                SetDatasetValue("AccountParameterSelectionLevel", value.ToString());
            }
        }

        public DateTime LastReportingDate
        {
            get
            {
                // Both the getter and the setter use the current culture's date format, so a value
                // written under one culture may not parse under another. A missing key throws
                // FormatException.
                return DateTime.Parse(GetDatasetValue("LastReportingDate"));
            }
            set
            {
                SetDatasetValue("LastReportingDate", value.ToString());
            }
        }

        public String WebDrilldownReport
        {
            get
            {
                return GetDatasetValue("WebDrilldownReport");
            }

            set
            {
                SetDatasetValue("WebDrilldownReport", value);
            }
        }

        public String WebLogFileLocation
        {
            get
            {
                return GetDatasetValue("WebLogFileLocation");
            }
            set
            {
                SetDatasetValue("WebLogFileLocation", value);
            }
        }

        public String WebLogIPAddressToSkip
        {
            get
            {
                return GetDatasetValue("WebLogIPAddressToSkip");
            }
            set
            {
                SetDatasetValue("WebLogIPAddressToSkip", value);
            }
        }

        public bool WebSecureLogin
        {
            get
            {
                return GetDatasetValue("WebSecureLogin").Equals("Y");
            }
            set
            {
                SetDatasetValue("WebSecureLogin", value ? "Y" : "N");
            }
        }

        public bool WebAllowPasswordChange
        {
            get
            {
                return GetDatasetValue("WebAllowPasswordChange").Equals("Y");
            }
            set
            {
                SetDatasetValue("WebAllowPasswordChange", value ? "Y" : "N");
            }
        }

        public bool WebMinimumLicenseUsage
        {
            get
            {
                return GetDatasetValue("WebMinimumLicenseUsage").Equals("Y");
            }
            set
            {
                SetDatasetValue("WebMinimumLicenseUsage", value ? "Y" : "N");
            }
        }

        public bool WebAccountCodeListNoName
        {
            get
            {
                return GetDatasetValue("WebAccountCodeListNoName").Equals("Y");
            }
            set
            {
                SetDatasetValue("WebAccountCodeListNoName", value ? "Y" : "N");
            }
        }

        public int InvoiceNumber
        {
            get
            {
                return int.Parse(GetDatasetValue("InvoiceNumber"));
            }

            set
            {
                SetDatasetValue("InvoiceNumber", value.ToString());
            }
        }

        public int MoneyDecimalPlaces
        {
            get
            {
                return int.Parse(GetDatasetValue("MoneyDecimalPlaces"));
            }

            set
            {
                SetDatasetValue("MoneyDecimalPlaces", value.ToString());
            }
        }

        public String ProcessDefinitionPath
        {
            get
            {
                return GetDatasetValue("ProcessDefinitionPath");
            }

            set
            {
                SetDatasetValue("ProcessDefinitionPath", value);
            }
        }

        public bool InvoiceNumberAutomation
        {
            get
            {
                return GetDatasetValue("InvoiceNumberAutomation").Equals("Y");
            }
            set
            {
                SetDatasetValue("InvoiceNumberAutomation", value ? "Y" : "N");
            }
        }

        public bool IntranetAutoLogin
        {
            get
            {
                return GetDatasetValue("IntranetAutoLogin").Equals("Y");
            }
            set
            {
                SetDatasetValue("IntranetAutoLogin", value ? "Y" : "N");
            }
        }

        public String WebSecurePort
        {
            get
            {
                return GetDatasetValue("WebSecurePort");
            }

            set
            {
                SetDatasetValue("WebSecurePort", value);
            }
        }

        public bool ClientDropdownExactLen
        {
            get
            {
                return GetDatasetValue("ClientDropdownExactLen").Equals("Y");
            }
            set
            {
                SetDatasetValue("ClientDropdownExactLen", value ? "Y" : "N");
            }
        }

        public bool DrilldownUpgraded
        {
            get
            {
                return GetDatasetValue("DrilldownUpgraded").Equals("Y");
            }
            set
            {
                SetDatasetValue("DrilldownUpgraded", value ? "Y" : "N");
            }
        }

        public String WebDrilldownRateGroupReport
        {
            get
            {
                return GetDatasetValue("WebDrilldownRateGroupReport");
            }

            set
            {
                SetDatasetValue("WebDrilldownRateGroupReport", value);
            }
        }

        /// <summary>
        /// True when the value is "Y", "true" in any case, or empty or missing. The setter writes "Y"
        /// or "N".
        /// </summary>
        public bool EnableOpenInExcel
        {
            // Each comparison calls GetDatasetValue again, so one read can cost up to three
            // lookups. "N" or any other non-empty text reads as false.
            get
            {
                // default to true,
                return GetDatasetValue("EnableOpenInExcel").Equals("Y")
                    || GetDatasetValue("EnableOpenInExcel").Equals("TRUE", System.StringComparison.InvariantCultureIgnoreCase)
                    || GetDatasetValue("EnableOpenInExcel").Equals("", System.StringComparison.InvariantCultureIgnoreCase);
            }
            set
            {
                SetDatasetValue("EnableOpenInExcel", value ? "Y" : "N");
            }
        }

        public int WebReportScriptTimeout
        {
            get
            {
                return int.Parse(GetDatasetValue("WebReportScriptTimeout"));
            }
            set
            {
                SetDatasetValue("WebReportScriptTimeout", value.ToString());
            }
        }

        public int WebLCID
        {
            get
            {
                return int.Parse(GetDatasetValue("WebLCID"));
            }
            set
            {
                SetDatasetValue("WebLCID", value.ToString());
            }
        }

        public string PortNumber
        {
            get
            {
                return GetDatasetValue("PortNumber");
            }
            set
            {
                SetDatasetValue("PortNumber", value);
            }
        }

        public string CrystalRelease
        {
            get
            {
                return GetDatasetValue("CrystalRelease");
            }
            set
            {
                // An empty string is never stored: it is replaced by "85", so the getter returns
                // "85" after such a set.
                if (value.Length == 0) SetDatasetValue("CrystalRelease", "85");
                else SetDatasetValue("CrystalRelease", value);
            }
        }

        public string CrystalRASServer
        {
            get
            {
                return GetDatasetValue("CrystalRASServer");
            }
            set
            {
                // An empty string is replaced by "localhost" before storing, so the getter never
                // returns empty after a set through this property.
                if (value.Length == 0) SetDatasetValue("CrystalRASServer", "localhost");
                else SetDatasetValue("CrystalRASServer", value);
            }
        }
    }
}
