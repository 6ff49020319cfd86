using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Paths and a request context for tests that run the library in-process.
    /// </summary>
    static class Home
    {
        /// <summary>
        /// Reads the provider table from the test config before System.Web's configuration takes
        /// over, and gives the domain the application paths that System.Web's cache reads.
        /// </summary>
        static Home()
        {
            System.Data.Common.DbProviderFactories.GetFactoryClasses();
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public static string Path(params string[] parts)
        {
            return System.IO.Path.Combine(Environment.GetEnvironmentVariable("TALDAVEL_HOME"), System.IO.Path.Combine(parts));
        }

        public static void NewRequest()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
        }

        /// <summary>
        /// Changes a setting in the database and restarts the running site, which then reloads
        /// its settings.
        /// </summary>
        public static void SetSiteSetting(Action<CYBEZA.Common.ConfigurationSettings> change)
        {
            change(new CYBEZA.Common.ConfigurationSettings());
            File.SetLastWriteTime(Path("..", "site", "Web.config"), DateTime.Now);
            System.Threading.Thread.Sleep(3000);
        }
    }

    /// <summary>
    /// A browser-like client for the running site: keeps cookies and posts forms back with their
    /// hidden fields.
    /// </summary>
    class Browser
    {
        public static readonly string Site = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/";
        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient client;
        public HttpResponseMessage Response;
        public string Html = "";

        public Browser(string site = null)
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
            client.BaseAddress = new Uri(site ?? Site);
        }

        public string Get(string url)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), true);
        }

        /// <summary>
        /// Posts the last page's form back to its address with the given fields.
        /// </summary>
        public string Post(Dictionary<string, string> fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            foreach (KeyValuePair<string, string> field in fields)
            {
                form[field.Key] = field.Value;
            }
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Response.RequestMessage.RequestUri);
            request.Content = new FormUrlEncodedContent(form);
            return Send(request, true);
        }

        public string Send(HttpRequestMessage request, bool followRedirects)
        {
            Response = client.SendAsync(request).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
            if (followRedirects && (int)Response.StatusCode / 100 == 3)
            {
                return Get(new Uri(Response.RequestMessage.RequestUri, Response.Headers.Location).ToString());
            }
            return Html;
        }

        public void LogOn(string userId, string password)
        {
            Get("login.aspx");
            Post(new Dictionary<string, string> { { "userId", userId }, { "password", password }, { "logOn", "Log on" } });
        }
    }
}
