/*
 * Describes one report parameter: its name, prompt, flags, data type, default values, current
 * values, valid values and the user control used to edit it. Values and defaults are kept in lists
 * whose first entry backs the single-value Value and Default properties. ControlUrl looks for an
 * .ascx control named after the parameter, first under the custom folder and then under the
 * default one, and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using CYBEZA.Data;
using System.Web;
using System.IO;
using System.Xml.Serialization;

namespace CYBEZA.Reporting
{
    /// <summary>
    /// Summary description for ReportParameterInfo
    /// </summary>
    /// 
    [Serializable]
    public class ReportParameterInfo
    {
        #region members
        private String controlId;
        private String controlPath;
        private String controlURL;
        private String name;
        private String prompt;
        private bool allowBlank;
        private bool multiValue;
        private bool nullable;
        private Boolean isTemplate;
        private List<String> paramDefaultValues = new List<string>();
        private List<String> paramValues = new List<string>();
        private Dictionary<String, String> paramValidValues = new Dictionary<string, string>();
        /// <summary>
        /// Parameters are visible unless set otherwise; an invisible one gets no control URL.
        /// </summary>
        private Boolean visible = true;
        /// <summary>
        /// The type is string when none is set.
        /// </summary>
        private TypeCode dataType = TypeCode.String;
        #endregion
        #region constructors
        public ReportParameterInfo()
        {

        }
        #endregion
        #region serialization
        private String ToXml()
        {
            StringWriter writer = null;
            try
            {
                // Serializes the object's runtime type to XML text; the writer is closed in
                // finally even when serialization throws.
                XmlSerializer s = new XmlSerializer(this.GetType());
                writer = new StringWriter();
                s.Serialize(writer, this);
                return writer.ToString();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        #endregion
        #region Properties
        public bool HasValue
        {
            get
            {
                // A single null entry still counts as a value.
                return paramValues.Count > 0;
            }

        }
        public bool HasDefault
        {
            get
            {
                return paramDefaultValues.Count > 0;
            }
        }
        public bool MultiValue
        {
            get { return multiValue; }
            set { multiValue = value; }
        }

        public bool AllowBlank
        {
            get { return allowBlank; }
            set { allowBlank = value; }
        }
        public bool Nullable
        {
            get { return nullable; }
            set { nullable = value; }
        }
        public bool IsTemplate
        {
            get { return isTemplate; }
            set { isTemplate = value; }
        }
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public TypeCode DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }
        public String Default
        {
            get
            {
                if (HasDefault)
                {
                    return paramDefaultValues[0];
                }
                return null;
            }
            set
            {
                // Setting replaces the first default, or adds one when the list is empty; any
                // further defaults stay in place.
                if (HasDefault)
                {
                    paramDefaultValues[0] = value;
                }
                else
                {
                    paramDefaultValues.Add(value);
                }
            }
        }
        public List<String> DefaultValues
        {
            get
            {
                // The live list is returned, so callers can add defaults to it directly.
                return paramDefaultValues;
            }
        }

        public Dictionary<String, String> ParamValidValues
        {
            get
            {
                return paramValidValues;
            }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        public String Value
        {
            get
            {
                if (HasValue)
                {
                    // An empty first value comes back as a single space, while a null first value
                    // stays null; with no values the result is null.
                    if (paramValues[0] != null && paramValues[0].Length == 0)
                    {
                        return " ";
                    }
                    else
                    {
                        return paramValues[0];
                    }
                }
                return null;
            }
            set
            {
                // Setting replaces only the first value; further entries set through Values stay.
                if (HasValue)
                {
                    paramValues[0] = value;
                }
                else
                {
                    paramValues.Add(value);
                }
            }
        }

        public String[] Values
        {
            get
            {
                // Returns a copy, so changing the array does not change the stored values.
                return paramValues.ToArray();
            }
            set
            {
                // Replaces all values, drops duplicates by ordinal string equality and keeps the
                // first order, so {"a","b","a"} becomes {"a","b"}.
                this.paramValues.Clear();
                foreach (String v in value)
                {
                    if (!this.paramValues.Contains(v))
                    {
                        paramValues.Add(v);
                    }
                }
            }
        }

        public String Prompt
        {
            get { return prompt; }
            set
            {
                prompt = value;

                // The comparison ignores case, so a prompt of "Template" marks the parameter as a
                // template; a later prompt never clears the flag.
                if (prompt.Equals("template", StringComparison.InvariantCultureIgnoreCase))
                {
                    isTemplate = true;
                }
            }
        }
        public String ControlPath
        {
            get { return controlPath; }
            set { controlPath = value; }
        }
        public String ControlId
        {
            get { return controlId; }
            set { controlId = value; }
        }

        public String ControlUrl
        {
            get
            {
                // The URL is resolved once and any result, the empty string included, is cached,
                // so later changes to Name or Visible do not affect it.
                if (controlURL == null)
                {
                    if (visible)
                    {
                        String customPath = String.Format("~/parameters/custom/{0}.ascx", Name);
                        // An active HttpContext is needed to map the virtual paths; for Name
                        // "Region" the custom path is ~/parameters/custom/Region.ascx and the
                        // fallback is ~/parameters/Region.ascx.
                        String neutralPath = HttpContext.Current.Server.MapPath(customPath);
                        String defaultPath = String.Format("~/parameters/{0}.ascx", Name);
                        String defaultNeutralPath = HttpContext.Current.Server.MapPath(defaultPath);
                        if (File.Exists(neutralPath))
                        {
                            controlURL = customPath;
                        }
                        else if (File.Exists(defaultNeutralPath))
                        {
                            controlURL = defaultPath;
                        }
                        else
                        {
                            // An empty URL means no control file exists for this parameter.
                            controlURL = String.Empty;
                        }
                    }
                    else
                    {
                        controlURL = String.Empty;
                    }
                }
                return controlURL;
            }
        }
        #endregion
    }
}
