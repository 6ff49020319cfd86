/*
 * Base page and master page classes that expose the request principal as the web User type and the
 * shared configuration settings; the page saves the user's profile cookie as it unloads.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace CYBEZA.Web.UI
{
    public class Page : System.Web.UI.Page
    {
        #region Constructor
        public Page()
            : base()
        {

        }
        #endregion

        #region Methods
        public User User
        {
            get
            {
                // The as cast yields null when the request principal is some IPrincipal other than
                // User.
                return base.User as User;
            }
        }

        public Common.ConfigurationSettings ConfigSettings
        {
            get
            {
                return Common.ConfigurationSettings.Current ;
            }
        }
        #endregion

        #region Event Handlers
        protected override void OnUnload(EventArgs e)
        {
            // Writes profile changes into the response before the base unload runs; this
            // dereferences User, so it needs the request principal to be a User.
            User.Profile.Save();

            base.OnUnload(e);
        }
        #endregion
    }

    public class MasterPage : System.Web.UI.MasterPage
    {
        #region Constructor
        public MasterPage()
            : base()
        {
        }
        #endregion

        #region Methods
        public Page Page
        {
            get
            {
                // Null when the hosting page does not derive from this namespace's Page.
                return base.Page as Page;
            }
        }

        public Common.ConfigurationSettings ConfigSettings
        {
            get
            {
                return Common.ConfigurationSettings.Current;
            }
        }
        #endregion

    }
}
