/*
 * Drives the running site over HTTP with the Browser helper: logging on and off, changing a
 * password, error pages, the secure-login redirect, a site started without its registry, and the
 * profile cookie. Each test uses a new Browser, so cookies never carry between tests. Shared state
 * such as the admin password or a site setting is put back at the end of the test that changes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CYBEZA.Messages;
using Xunit;

namespace Tests
{
    /// <summary>
    /// End to end against the running site.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Log-on state is read from the .TALDAVELAUTH cookie in the jar, and a cookie with an
        /// empty value counts as no cookie.
        /// </summary>
        private static bool HasAuthCookie(Browser browser)
        {
            Cookie cookie = browser.Cookies.GetCookies(new Uri(Browser.Site))[".TALDAVELAUTH"];
            return cookie != null && cookie.Value.Length > 0;
        }

        /// <summary>
        /// Fetches Default.aspx first so that Post has that page's hidden fields and address.
        /// </summary>
        private static void ChangePassword(Browser browser, string password)
        {
            browser.Get("Default.aspx");
            browser.Post(new Dictionary<string, string> { { "ctl00$main$newPassword", password }, { "ctl00$main$changePasswordButton", "Change password" } });
        }

        [Fact]
        public void LogOnShowsTheUsersFullName()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "secret");

            Assert.True(HasAuthCookie(browser));
            Assert.EndsWith("/Default.aspx", browser.Response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("<span class=\"fullname\">Ada Admin</span>", browser.Html);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "not the password");

            Assert.False(HasAuthCookie(browser));
            Assert.Contains(WebLabels.LogOnFailed, browser.Html);
        }

        [Fact]
        public void PasswordChangeAndLogOut()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "secret");
            ChangePassword(browser, "secret2");
            Assert.Contains(WebLabels.PasswordChanged, browser.Html);

            // Setting __EVENTTARGET to the log-out control raises its postback event without
            // pressing a button.
            browser.Post(new Dictionary<string, string> { { "__EVENTTARGET", "ctl00$logOut" } });
            Assert.False(HasAuthCookie(browser));
            Assert.Contains("login.aspx", browser.Response.RequestMessage.RequestUri.AbsolutePath);

            // Logging on with the new password proves the change. The last step restores secret so
            // other tests can still log on as admin.
            browser.LogOn("admin", "secret2");
            Assert.True(HasAuthCookie(browser));
            ChangePassword(browser, "secret");
        }

        [Fact]
        public void UnhandledErrorLandsOnTheErrorPage()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "secret");
            browser.Get("report.aspx?report=NoSuchReport");

            Assert.Contains("<h1>Error</h1>", browser.Html);
            Assert.Contains("NoSuchReport.rdl", browser.Html);
            // The failing request's URL is written to the site's trace log under the home folder.
            Assert.Contains("URL: " + Browser.Site + "report.aspx?report=NoSuchReport", File.ReadAllText(Home.Path("logs", "server", "trace_net0.log")));
        }

        [Fact]
        public void SecureLoginRedirectsToHttps()
        {
            Home.SetSiteSetting(settings => settings.WebSecureLogin = true);
            try
            {
                Browser browser = new Browser();
                // Sent with redirect following off, so the 302 itself and its Location header can
                // be checked.
                browser.Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, "login.aspx"), false);

                Assert.Equal(HttpStatusCode.Found, browser.Response.StatusCode);
                // The redirect keeps the site's host and port but switches the scheme to https.
                Assert.Equal("https://127.0.0.1:" + new Uri(Browser.Site).Port + "/login.aspx", browser.Response.Headers.Location.ToString());
            }
            finally
            {
                Home.SetSiteSetting(settings => settings.WebSecureLogin = false);
            }
        }

        [Fact]
        public void MissingRegistryEndsOnTheErrorPage()
        {
            // NOREG_SITE_URL and NOREG_HOME name a second site and its home folder, one whose
            // registry is missing.
            Browser browser = new Browser(Environment.GetEnvironmentVariable("NOREG_SITE_URL"));
            browser.Get("login.aspx");

            Assert.Contains("<h1>Error</h1>", browser.Html);
            string messages = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("NOREG_HOME"), "logs", "server", "message_net0.log"));
            Assert.Contains(CommonMessages.REGISTRY_ACCESS_ERROR, messages);
        }

        [Fact]
        public void LabelsAndProfileCookie()
        {
            Browser browser = new Browser();
            browser.LogOn("admin", "secret");
            // Right after log-on, no report entries are listed. The expand=10 request sets the
            // TALDAVELReporting cookie, and the next plain request lists the ClientUsage report.
            Assert.DoesNotContain("<li class=\"report\">", browser.Html);

            browser.Get("Default.aspx?expand=10");
            Assert.NotNull(browser.Cookies.GetCookies(new Uri(Browser.Site))["TALDAVELReporting"]);
            browser.Get("Default.aspx");
            Assert.Contains("<li class=\"report\"><a href=\"report.aspx?report=ClientUsage\">", browser.Html);

            browser.Get("login.aspx");
            Assert.Contains(">" + WebLabels.UserId + "</label>", browser.Html);
        }
    }
}
