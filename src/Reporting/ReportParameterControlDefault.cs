using System;
using System.Collections.Generic;
using System.Reflection;
using CYBEZA.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Xml.Serialization;

namespace CYBEZA.Reporting
{
    /// <summary>
    /// Default implementation for a parameter control.  The subclass needs simply to implement one of the following properties
    /// 1. Value
    /// 2. Text
    /// </summary>
    public class ReportParameterControlDefault : ReportParameterControl
    {
        public ReportParameterControlDefault()
            : base()
        {

        }

        #region override methods
        /// <summary>
        /// Subclasses supply a Value property, plus Values for multi-value parameters. Both are
        /// read by name through reflection.
        /// </summary>
        public override void SetValues()
        {
            if (ParameterInfo.MultiValue)
            {
                // A control without a Values property gives its Value as the only value.
                ParameterInfo.Values = GetProperty("Values") as String[] ?? new String[] { GetProperty("Value").ToString() };
            }
            else
            {
                // Without a Value property, GetProperty returns "" and the parameter is set to "".
                ParameterInfo.Value = GetProperty("Value").ToString();
            }
        }
        public override List<string> ReportParameterNames
        {
            get
            {
                List<string> loReportProperties = new List<string>();
                // Only the bound parameter is reported; ReportAttribute markings are ignored.
                loReportProperties.Add(ParameterInfo.Name);
                return loReportProperties;
            }
        }
        protected override string GetReportProperty(String propertyName)
        {
            if (propertyName.Equals(ParameterInfo.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return GetProperty("Value").ToString();
            }
            // Returns null for any other name, where the base class returns "".
            return null;
        }
        #endregion
    }

}
