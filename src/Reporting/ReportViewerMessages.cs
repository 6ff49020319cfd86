/*
 * Supplies the toolbar, search, paging and prompt text for the ASP.NET ReportViewer through the
 * library's IReportViewerMessages interface. Each member is a read-only property with no state.
 * Those down to ZoomToWholePage look up a label in Messages.WebLabels, while SelectAValue and
 * every member after it return fixed English literals.
 */
using Microsoft.Reporting.WebForms;

namespace CYBEZA.Reporting
{
    public class ReportViewerMessages: IReportViewerMessages
    {
        #region IReportViewerMessages Members

        public string BackButtonToolTip
        {
            get { return Messages.WebLabels.BackButtonToolTip; }
        }

        public string CurrentPageTextBoxToolTip
        {
            get { return Messages.WebLabels.CurrentPage; }
        }


        public string DocumentMap
        {
            get { return Messages.WebLabels.DocumentMap; }
        }

        public string DocumentMapButtonToolTip
        {
            get { return Messages.WebLabels.DocumentMapToolTip; }
        }

        /// <summary>
        /// The export button text and its tooltip both return the Export label, so changing that
        /// label changes both.
        /// </summary>
        public string ExportButtonText
        {
            get { return Messages.WebLabels.Export; }
        }

        public string ExportButtonToolTip
        {
            get { return Messages.WebLabels.Export; }
        }

        /// <summary>
        /// The find button text and its tooltip share the Find label in the same way.
        /// </summary>
        public string FindButtonText
        {
            get { return Messages.WebLabels.Find; }
        }

        public string FindButtonToolTip
        {
            get { return Messages.WebLabels.Find; }
        }

        /// <summary>
        /// The button text uses the short Next label, while its tooltip uses the separate FindNext
        /// label.
        /// </summary>
        public string FindNextButtonText
        {
            get { return Messages.WebLabels.Next; }
        }

        public string FindNextButtonToolTip
        {
            get { return Messages.WebLabels.FindNext; }
        }

        /// <summary>
        /// Each paging tooltip here and below has a label of its own, so each one can be changed on
        /// its own.
        /// </summary>
        public string FirstPageButtonToolTip
        {
            get { return Messages.WebLabels.FirstPage; }
        }

        public string InvalidPageNumber
        {
            get { return Messages.WebLabels.InvalidPageNumber; }
        }

        public string LastPageButtonToolTip
        {
            get { return Messages.WebLabels.LastPage; }
        }

        public string NextPageButtonToolTip
        {
            get { return Messages.WebLabels.NextPage; }
        }

        public string NoMoreMatches
        {
            get { return Messages.WebLabels.NoMoreMatches; }
        }

        public string PageOf
        {
            get { return Messages.WebLabels.PageOf; }
        }

        public string PreviousPageButtonToolTip
        {
            get { return Messages.WebLabels.PreviousPage; }
        }

        public string PrintButtonToolTip
        {
            get { return Messages.WebLabels.Print; }
        }

        /// <summary>
        /// The viewer shows this text while a report is being processed.
        /// </summary>
        public string ProgressText
        {
            get { return Messages.WebLabels.ReportProgressText; }
        }

        public string RefreshButtonToolTip
        {
            get { return Messages.WebLabels.Refresh; }
        }

        public string SearchTextBoxToolTip
        {
            get { return Messages.WebLabels.SearchText; }
        }

        public string SelectFormat
        {
            get { return Messages.WebLabels.SelectFormat; }
        }

        public string TextNotFound
        {
            get { return Messages.WebLabels.TextNotFound; }
        }

        public string ZoomControlToolTip
        {
            get { return Messages.WebLabels.Zoom; }
        }

        public string ZoomToPageWidth
        {
            get { return Messages.WebLabels.ZoomToPageWidth; }
        }

        public string ZoomToWholePage
        {
            get { return Messages.WebLabels.ZoomToWholePage; }
        }

        /// <summary>
        /// From here on, the values are hard-coded literals rather than WebLabels lookups, so
        /// changing their wording means editing this class.
        /// </summary>
        public string SelectAValue
        {
            get { return "Select a value"; }
        }

        public string SelectAll
        {
            get { return "Select All"; }
        }

        public string TodayIs
        {
            get { return "Today Is"; }
        }

        public string TrueValueText
        {
            get { return "True"; }
        }
        public string UserNamePrompt
        {
            get { return "User Name"; }
        }

        public string ViewReportButtonText
        {
            get { return "View Report"; }
        }
        /// <summary>
        /// The credentials button text and its tooltip return the same literal.
        /// </summary>
        public string ChangeCredentialsText
        {
            get { return "Change Credentials"; }
        }

        public string ChangeCredentialsToolTip
        {
            get { return "Change Credentials"; }
        }

        public string ExportFormatsToolTip
        {
            get { return "Export Formats"; }
        }

        public string FalseValueText
        {
            get { return "False"; }
        }


        /// <summary>
        /// The text beside the null check box and the text for a null value are separate members
        /// with different wording.
        /// </summary>
        public string NullCheckBoxText
        {
            get { return "Null"; }
        }

        public string NullValueText
        {
            get { return "Null value"; }
        }

        public string ParameterAreaButtonToolTip
        {
            get { return "Parameters"; }
        }

        public string PasswordPrompt
        {
            get { return "Password"; }
        }
        #endregion
    }
}
