/*
 * Base user control that gives derived controls the application's typed page and the current
 * configuration settings.
 */
using System.Web.UI;
using CYBEZA.Common;

namespace CYBEZA.Web.UI
{
    public class UserControl : System.Web.UI.UserControl
    {
        #region page property
        public new CYBEZA.Web.UI.Page Page
        {
            get
            {
                // This is null when the hosting page is not a CYBEZA.Web.UI.Page.
                return base.Page as Web.UI.Page;
            }
        }
        #endregion

        #region ConfigSettings property
        public ConfigurationSettings ConfigSettings
        {
            get
            {
                return Common.ConfigurationSettings.Current;
            }
        }
        #endregion
    }
}
