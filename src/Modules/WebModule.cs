/*
 * Hooks into the ASP.NET request pipeline to check the reporting environment, to move the login
 * page to HTTPS and back, to attach a User to each .aspx request, and to log unhandled errors and
 * send them to the error page. Init wires four handlers, and the runtime raises
 * AuthenticateRequest before AuthorizeRequest, so the environment checks and redirects run before
 * the user is built. The check results are cached in application state, which all requests share.
 * OnError stores the exception in HttpContext.Items under "error", and OnAuthorizeRequest reads
 * that key so it does not build a user while an error is being handled.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using CYBEZA.Common;
using CYBEZA.Exceptions;
using CYBEZA.Logging;
using CYBEZA.Web;
using CYBEZA.Messages;

namespace CYBEZA.Modules
{
    class WebModule : IHttpModule
    {
        /// <summary>
        ///  Dispose() member - empty function defined since IHttpModule requires it
        /// </summary>
        public void Dispose() {}
        
        /// <summary>
        /// Return the name of this Module
        /// </summary> 
        public string ModuleName
        {
            get
            {
                return "TALDAVELApplicationModule";
            }
        }
        
        /// <summary>
        /// Init method - defines what the module should do when the application object is available to us.
        /// </summary>
        /// <param name="context">The HttpApplication instance for the client request.</param>
        public void Init(HttpApplication context)
        {
            // The module keeps no fields; everything a handler needs comes from the
            // HttpApplication passed as sender, its HttpContext and application state.
            context.BeginRequest += new EventHandler(this.OnBeginRequest);
            context.AuthenticateRequest += new EventHandler(this.OnAuthenticateRequest);
            context.AuthorizeRequest += new EventHandler(this.OnAuthorizeRequest);
            context.Error += new EventHandler(this.OnError);
        }

        void OnError(object sender, EventArgs e)
        {
            const String methodName = "OnError";
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            HttpServerUtility server = context.Server;
            HttpRequest request = context.Request;
            
            Trace.Write(GetType(), methodName, "Start OnError");
            
            // This is null when the event fires without a recorded exception; nothing is logged
            // then, but the transfer below still runs.
            Exception lastError = server.GetLastError();
            if (lastError != null) 
            {
                // A wrapped exception is replaced by its innermost one, so the log and the error
                // page both see the root cause.
                if (lastError.GetBaseException() != null)
                {
                    lastError = lastError.GetBaseException();
                }
                
                // This makes the exception available to the error page and marks the request so
                // that OnAuthorizeRequest leaves the user alone.
                context.Items.Add("error", lastError);
                
                StringBuilder exceptionMessage = new StringBuilder();
                exceptionMessage.AppendLine(string.Format("MESSAGE: {0}", lastError.Message));
                exceptionMessage.AppendLine(string.Format("SOURCE: {0}", lastError.Source));
                exceptionMessage.AppendLine(string.Format("TARGETSITE: {0}", lastError.TargetSite));
                // Reading the request can itself throw, for example when form or query values fail
                // request validation; the empty catch drops such failures so the exception details
                // gathered above are still logged.
                try
                {
                    if (request != null)
                    {
                        exceptionMessage.AppendLine(string.Format("URL: {0}", request.Url.AbsoluteUri));
                        if (request.Form.Count > 0)
                        {
                            // Only form field names are written, never their values.
                            exceptionMessage.AppendLine(string.Format("FORM: {0}", string.Join(", ", request.Form.AllKeys)));
                        }
                        if (request.QueryString.Count > 0)
                        {
                            // The whole query string is written, values included.
                            exceptionMessage.AppendLine(string.Format("QUERYSTRING: {0}", request.QueryString.ToString()));
                        }
                    }
                }
                catch {}
                // The exception's ToString adds its type and stack trace to the message.
                exceptionMessage.AppendLine(string.Format("Error: {0}", lastError));
                TALDAVELLoggerFactory.Logger.Trace(TraceType.THROW, Level.ERROR, GetType(), methodName, exceptionMessage.ToString());
            }
            
            System.Collections.Specialized.NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
            String showErrors = appSettings != null ? appSettings["ShowErrors"] : "false";
            // ShowErrors takes effect only when it equals "true" in any letter case; a missing
            // setting or another value such as "yes" falls through to the transfer.
            if (!String.IsNullOrEmpty(showErrors) && showErrors.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                // Returning here leaves the error to the runtime's own handling instead of the
                // error page.
                return;
            }
            // The transfer happens on the server and keeps the form and query string (preserveForm
            // is true), so the browser still shows the original URL.
            server.Transfer("errors/error.aspx", true);
        }
        
        /// <summary>
        /// Builds the request's user from the forms cookie or, when intranet auto-login is on and
        /// no cookie value is sent, from the logon identity or a configured request value, and
        /// falls back to an anonymous new User().
        /// </summary>
        void OnAuthorizeRequest(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            HttpRequest request = context.Request;
            
            // Only .aspx pages are handled; error pages and requests already in error handling
            // keep whatever user the runtime set.
            if (!request.FilePath.EndsWith(".aspx", StringComparison.InvariantCultureIgnoreCase) ||
                context.Items["error"] != null || request.FilePath.EndsWith("error.aspx", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            
            ConfigurationSettings config = ConfigurationSettings.Current;
            User user = null;
            HttpCookie authCookie = request.Cookies[FormsAuthentication.FormsCookieName];
            if (authCookie != null && authCookie.Value != null)
            {
                try
                {
                    // The ticket's UserData holds the serialized user. A cookie that fails
                    // decryption raises CryptographicException, which is swallowed, so user stays
                    // null and becomes the anonymous user below.
                    user = new User(FormsAuthentication.Decrypt(authCookie.Value).UserData);
                    if (user == null || !user.IsAuthenticated)
                    {
                        user = new User();
                    }
                }
                catch (CryptographicException)
                { }
            }
            else if (config.IntranetAutoLogin)
            {
                // Auto-login runs only when no forms cookie value is present, so a signed-in user
                // is never replaced by the intranet identity.
                String userName = "";
                if (request.LogonUserIdentity != null)
                {
                    // The Windows logon identity takes priority; the configured source is read
                    // only when it is null.
                    userName = request.LogonUserIdentity.Name;
                }
                else
                {
                    // AuthenticationSource says where AuthenticationName is read from: Header,
                    // Cookie, Form, URL (the query string) or ServerVariables, compared ignoring
                    // case. An unknown source or an absent or empty value leaves userName empty; a
                    // found value is trimmed.
                    String authSource = config.AuthenticationSource;
                    String authName = config.AuthenticationName;
                    if (authSource.Equals("Header", StringComparison.InvariantCultureIgnoreCase) &&
                        request.Headers[authName] != null && request.Headers[authName] != "")
                    {
                        userName = request.Headers[authName].Trim();
                    }
                    else if (authSource.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase) &&
                        request.Cookies[authName] != null && request.Cookies[authName].Value != "")
                    {
                        userName = request.Cookies[authName].Value.Trim();
                    }
                    else if (authSource.Equals("Form", StringComparison.InvariantCultureIgnoreCase) &&
                        request.Form[authName] != null && request.Form[authName] != "")
                    {
                        userName = request.Form[authName].Trim();
                    }
                    else if (authSource.Equals("URL", StringComparison.InvariantCultureIgnoreCase) &&
                        request.QueryString[authName] != null && request.QueryString[authName] != "")
                    {
                        userName = request.QueryString[authName].Trim();
                    }
                    else if (authSource.Equals("ServerVariables", StringComparison.InvariantCultureIgnoreCase) &&
                        request.ServerVariables[authName] != null && request.ServerVariables[authName] != "")
                    {
                        userName = request.ServerVariables[authName].Trim();
                    }
                }
                // Logon is called even with an empty name; a null result is replaced by the
                // anonymous user below.
                user = User.Logon(userName);
            }
            if (user == null)
            {
                user = new User();
            }
            // This is set during AuthorizeRequest, after authentication, so pages see this User
            // rather than any principal set earlier.
            context.User = user;
        }

        /// <summary>
        /// Runs the environment checks for each .aspx request other than error pages and applies
        /// the HTTPS rule for the login page; a failed check throws, which raises the application's
        /// Error event handled by OnError.
        /// </summary>
        void OnAuthenticateRequest(object sender, EventArgs e)
        {
            const String methodName = "OnAuthenticateRequest";
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            HttpApplicationState app = context.Application;
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            
            if (!request.FilePath.EndsWith(".aspx", StringComparison.InvariantCultureIgnoreCase) ||
                request.FilePath.EndsWith("error.aspx", StringComparison.InvariantCultureIgnoreCase))
            {
                // Non-page requests and error pages skip URL authorization and every check below,
                // so the error page can still load when the checks fail.
                context.SkipAuthorization = true;
                return;
            }
            // Only a true cached result ends checking. While the viewer is missing, every request
            // checks again and throws ReportViewerNotFoundException, and any exception from the
            // check counts as not installed.
            bool reportViewerInstalled = app["reportViewerInstalled"] != null ? (bool)app["reportViewerInstalled"] : false;
            if (!reportViewerInstalled)
            {
                try
                {
                    reportViewerInstalled = Common.Configuration.ReportViewerIsInstalled();
                }
                catch
                {
                    reportViewerInstalled = false;
                }
                app["reportViewerInstalled"] = reportViewerInstalled;
                if (!reportViewerInstalled)
                {
                    throw new ReportViewerNotFoundException();
                }
            }
            // Cached the same way as the viewer flag. A RegistryAccessException from the
            // data-source call means the registry cannot be reached; it is logged with the
            // registry file path and then thrown.
            bool registryExists = app["registryExists"] != null ? (bool)app["registryExists"] : false;
            String code;
            String message;
            if (!registryExists)
            {
                try
                {
                    registryExists = Common.DataSource.ReportingDataSource.IsValid();
                    registryExists = true;
                }
                catch (RegistryAccessException)
                {
                    registryExists = false;
                }
                app["registryExists"] = registryExists;
                if (!registryExists)
                {
                    code = "REGISTRY_ACCESS_ERROR";
                    message = string.Format("Error accessing registry file: {0}", Common.Configuration.RegistryFilePath);
                    Common.Trace.WriteMessages(TraceType.NOTE, Level.ERROR, Type.GetType("CYBEZA.Modules.WebModule"), methodName, "CYBEZA.Messages.CommonMessages", message, null, code, null);
                    throw new RegistryAccessException(message);
                }
            }
            // Validity is cached the same way; an invalid source throws DataSourceInvalidException
            // carrying the data source name.
            bool dataSourceIsValid = app["dataSourceIsValid"] != null ? (bool)app["dataSourceIsValid"] : false;
            if (!dataSourceIsValid)
            {
                dataSourceIsValid = Common.DataSource.ReportingDataSource.IsValid();
                app["dataSourceIsValid"] = dataSourceIsValid;
                if (!dataSourceIsValid)
                {
                    throw new DataSourceInvalidException(Common.DataSource.ReportingDataSource.Name);
                }
            }
            ConfigurationSettings config = null;
            try
            {
                config = Common.ConfigurationSettings.Current;
            }
            catch (InvalidOperationException)
            {
                // When the settings cannot be loaded, the cached flag is reset so the next request
                // validates the data source again before it throws.
                app["dataSourceIsValid"] = false;
                throw new DataSourceInvalidException(Common.DataSource.ReportingDataSource.Name);
            }
            if (config.WebSecureLogin)
            {
                // An unsecured request for login.aspx has its scheme prefix changed to https, and
                // Redirect with true ends the response, so the login form is served over TLS.
                if (!request.IsSecureConnection && request.FilePath.EndsWith("login.aspx", StringComparison.InvariantCultureIgnoreCase))
                {
                    response.Redirect(request.Url.AbsoluteUri.Replace("http://", "https://"), true);
                    return;
                }
                else if (request.IsSecureConnection && request.Cookies[FormsAuthentication.FormsCookieName] == null &&
                    !request.FilePath.EndsWith("login.aspx", StringComparison.InvariantCultureIgnoreCase))
                {
                    response.Redirect(request.Url.AbsoluteUri.Replace("https://", "http://"), true);
                }
            }
        }

        /// <summary>
        /// This handler is empty but is still registered in Init.
        /// </summary>
        void OnBeginRequest(object sender, EventArgs e)
        {
            // Note: user is not yet authenticated
        }
    }
}
