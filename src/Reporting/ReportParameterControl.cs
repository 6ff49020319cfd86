/*
 * Base class for user controls that collect one or more report parameter values on a page. It
 * reaches the page's ParameterContainer panel and ReportWrapper through reflection, so the hosting
 * page must expose public properties with those names. SetValues copies each property marked with
 * ReportAttribute into the wrapper's ReportParameterInfo of the same name, turning it into text
 * with GetReportProperty; subclasses may override the name list, the formatting or SetValues
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CYBEZA.Web.UI;
using System.Web.UI.WebControls;
using CYBEZA.Reporting;


namespace CYBEZA.Reporting
{
    public class ReportParameterControl : UserControl
    {
        #region data members
        private ReportParameterInfo info;
        #endregion
        #region member methods
        #region ParameterInfo
        /// <summary>
        /// This is null until ParameterInfo is assigned.
        /// </summary>
        public string Name
        {
            get 
            {
                if (info != null)
                {
                    return info.Name;
                }

                return null;

            }
        }
        
        public ReportParameterInfo ParameterInfo
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }
        #endregion
        #region ParameterContainer
        public Panel ParametersContainer
        {
            get 
            {
                // GetProperty returns null when the page has no public ParameterContainer
                // property, and the next call then throws; a property of another type gives null
                // through the as cast.
                PropertyInfo control = Page.GetType().GetProperty("ParameterContainer");
                return control.GetValue(Page, null) as Panel; 
            }
        }
        #endregion
        
        public ReportParameterControl GetReportParameterControl(String controlId)
        {
            // Looks up the control by its ID within the container's naming scope.
            return ParametersContainer.FindControl(controlId) as ReportParameterControl;
        }

        public bool ContainsReportParameter(String name)
        {
            bool pFound = false;
            ReportWrapper wrapper = this.ReportWrapper;
            if (wrapper != null)
            {
                // Names are compared ignoring case; the result is false when the wrapper property
                // returns null.
                foreach (ReportParameterInfo info in wrapper.ReportParameterInfo)
                {
                    if (info.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        pFound = true;
                        break;
                    }
                }
            }
            return pFound;
        }

        #region ReportWrapper
        public ReportWrapper ReportWrapper
        {
            get
            {
                PropertyInfo control = Page.GetType().GetProperty("ReportWrapper");
                return control.GetValue(Page, null) as ReportWrapper;
            }
        }
        #endregion
        
        public virtual void SetValues()
        {
            ReportParameterInfo loReportInfo;
            // A marked property with no matching parameter in the wrapper is skipped.
            foreach (string lsProperty in ReportParameterNames)
            {
                loReportInfo = this.ReportWrapper.GetReportParameterInfo(lsProperty);
                if (loReportInfo != null)
                {
                    loReportInfo.Value = GetReportProperty(lsProperty);
                }
            }
        }
        public virtual List<string> ReportParameterNames
        {
            get
            {
                List<string> loReportProperties = new List<string>();

                object[] laObjectAttributes = new object[0];
                // All public properties of the runtime type are scanned, inherited ones included;
                // the attribute lookup uses inherit true, so overriding properties keep the mark.
                foreach (PropertyInfo loinfo in this.GetType().GetProperties())
                {
                    laObjectAttributes = loinfo.GetCustomAttributes(typeof(ReportAttribute), true);

                    if (laObjectAttributes.Length > 0)
                    {
                        loReportProperties.Add( loinfo.Name );
                    }
                }
                return loReportProperties;
            }
        }
        protected virtual string GetReportProperty(string propertyName)
        {
            PropertyInfo info = this.GetType().GetProperty(propertyName);
            if (info != null)
            {
                object [] attributes = info.GetCustomAttributes(typeof(ReportAttribute), true);
                if (attributes.Length > 0)
                {
                    // Values become culture-invariant text: a DateTime as yyyy-MM-dd and an Int32
                    // without grouping, so 12500 gives "12500"; any other type uses its own
                    // ToString.
                    if (info.PropertyType == typeof(DateTime))
                    {
                        return ((DateTime)info.GetValue(this, null)).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (info.PropertyType == typeof(Int32))
                    {
                        return ((Int32)info.GetValue(this, null)).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else {
                        return info.GetValue(this, null).ToString();
                    }
                }
            }
            // An unknown or unmarked property yields an empty string, not null.
            return string.Empty;
        }
        protected Object GetProperty(string propertyName)
        {
            PropertyInfo info = this.GetType().GetProperty(propertyName);
            if (info != null)
            {
                return info.GetValue(this, null);
            }
            // A missing property gives an empty string rather than null.
            return string.Empty;
        }
        protected void SetProperty(string propertyName, Object value)
        {
            PropertyInfo info = this.GetType().GetProperty(propertyName);
            if (info != null)
            {
                // A missing property is ignored; a value of the wrong type makes SetValue throw.
                info.SetValue(this, value, null);
            }
        }
        #endregion
    }
}
