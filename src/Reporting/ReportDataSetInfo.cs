/*
 * Holds a report data set's name, command text, command type and database parameters, and is
 * marked serializable. The parameter array is left out of serialization and is discovered again
 * from the database for stored procedures whenever it is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using CYBEZA.Data;
using System.Web;

namespace CYBEZA.Reporting
{
    /// <summary>
    /// Describes a data set of a report: its command and parameters
    /// </summary>
    /// 
    [Serializable]
    public class ReportDataSetInfo
    {
        #region members
        private String name;
        private String commandText;
        private String commandType;
        [NonSerialized]
        private DbParameter[] dbParameters;
        #endregion
        #region constructors
        public ReportDataSetInfo()
        {
            commandType = "";
            commandText = "";
            dbParameters = new DbParameter[0];
        }
        #region Properties
        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        public String CommandText
        {
            get { return commandText; }
            set { commandText = value; }
        }
        public String CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }
        #endregion

        /// <summary>
        /// Get only Parameter Names
        /// </summary>
        public List<String> ParameterNames
        {
            get
            {
                List<String> list = new List<String>();
                // This reads through DbParameters, so asking for the names can trigger parameter
                // discovery.
                for (int i = 0; i < DbParameters.Length; i++)
                {
                    list.Add(DbParameters[i].ParameterName);
                }
                return list;
            }
        }

        public DbParameter[] DbParameters
        {
            get
            {
                if (dbParameters == null || dbParameters.Length == 0)
                {
                    // The match is ordinal and case-sensitive, so only the exact text
                    // "StoredProcedure" triggers discovery through DbHelper, with CommandText as
                    // the procedure name. The result is kept, so discovery repeats only while it
                    // comes back empty.
                    if (commandType.Equals("StoredProcedure"))
                    {
                        DbHelper helper = new DbHelper();
                        dbParameters = helper.DiscoverSpParameters(commandText);
                    }
                }
                return dbParameters;
            }
            set
            {
                // Setting an empty array lets the next read discover stored-procedure parameters
                // again.
                dbParameters = value;
            }
        }
        #endregion
    }
}
