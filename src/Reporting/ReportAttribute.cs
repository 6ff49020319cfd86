/*
 * Marker attribute for the properties of parameter controls; ReportParameterControl collects the
 * properties that carry it as report parameter names and reads their values by reflection.
 */
using System;

namespace CYBEZA.Reporting
{
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.GenericParameter, Inherited = true)]
    public class ReportAttribute : Attribute
    {
        #region data members
        private bool batchReportingValue;
        #endregion
        #region Constructors
        public ReportAttribute()
        {
            // Without an argument, batch reporting is off.
            batchReportingValue = false;
        }
        public ReportAttribute(bool batchReportingValue)
        {
            this.batchReportingValue = batchReportingValue;
        }
        #endregion
        #region member methods
        #region IsBatchReportingValue
        public bool IsBatchReportingValue
        {
            get
            {
                return batchReportingValue;
            }
        }
        #endregion
        #endregion
    }
}
