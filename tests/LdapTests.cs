/*
 * Checks sign-in with the LDAP setting on, both through the running site and by calling User.Logon
 * in-process. The first test changes the stored site setting, which restarts the site. The second
 * changes only ConfigurationSettings.Current, after Home.NewRequest has given it a request
 * context. Each test puts its setting back in a finally block, so later tests run with LDAP off.
 */
using System.Net;
using CYBEZA.Common;
using CYBEZA.Web;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sign-in through the TALDAVEL server's stand-in (stubs/taldavel-server) when UseLDAPinWWR is Y.
    /// </summary>
    public class LdapTests
    {
        [Fact]
        public void MappedUserLogsOnFromTheLoginPage()
        {
            // SetSiteSetting stores the change and touches the site's Web.config, so the running
            // site restarts and reads it before the browser logs on.
            Home.SetSiteSetting(settings => settings.UseLDAPinWWR = true);
            try
            {
                Browser browser = new Browser();
                browser.LogOn("ldapadmin", "ldapsecret");
                Assert.Contains("<span class=\"fullname\">Ada Admin</span>", browser.Html);

                // A new Browser starts with an empty cookie jar, so this log-on cannot reuse the
                // first session. The account that logs on with LDAP off is refused here.
                browser = new Browser();
                browser.LogOn("admin", "secret");
                Assert.Contains("(Unauthorized)", browser.Html);
            }
            finally
            {
                Home.SetSiteSetting(settings => settings.UseLDAPinWWR = false);
            }
        }

        [Fact]
        public void RefusedAndUnmappedUsers()
        {
            Home.NewRequest();
            ConfigurationSettings settings = ConfigurationSettings.Current;
            settings.UseLDAPinWWR = true;
            settings.TALDAVELServerURL = "https://localhost";
            try
            {
                User refused = User.Logon("ldapadmin", "wrong");
                Assert.False(refused.IsAuthenticated);
                Assert.Equal(HttpStatusCode.Unauthorized, refused.HttpStatusCode);

                User unmapped = User.Logon("stranger", "strangerpw");
                Assert.False(unmapped.IsAuthenticated);
                Assert.Equal(HttpStatusCode.Forbidden, unmapped.HttpStatusCode);
            }
            finally
            {
                settings.UseLDAPinWWR = false;
                settings.TALDAVELServerURL = "localhost:16311";
            }
        }
    }
}
