/*
 * Represents the signed-in web principal and carries it between requests inside the forms
 * authentication cookie. The Logon overloads look the user up in the database, or first check the
 * credentials against a REST endpoint when configured, then build the User from a data row, which
 * grants roles, sets it on the current HttpContext and writes the cookie through Update.
 * GenerateCookie serializes the User to XML and places that string in the encrypted ticket's user
 * data; the string constructor reads it back. Each User also creates a UserProfile, which reads
 * its own separate cookie from the current request.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Security;
using System.Web.Security;
using System.Collections.Specialized;
using CYBEZA.Data;

namespace CYBEZA.Web
{
    /// <summary>
    /// Implements IPrincipal with roles held as plain strings; the public read/write properties not
    /// marked XmlIgnore are what XmlSerializer writes into and reads from the cookie.
    /// </summary>
    public class User : IPrincipal
    {
        #region Members
        /// <summary>
        /// Starts with an empty name and only the XML constructor replaces it, so a User built by
        /// Logon from a data row keeps this empty identity.
        /// </summary>
        GenericIdentity _identity = new GenericIdentity("");
        StringCollection _roles = new StringCollection();

        bool _isAuthenticated;

        string _name = String.Empty;
        string _fullName = String.Empty;
        string _groupId = String.Empty;
        string _accountStructure = String.Empty;
        DateTime _lastReportingDate;
        UserProfile _profile;

        /// <summary>
        /// Unused marks that no logon outcome has been recorded yet.
        /// </summary>
        HttpStatusCode _httpStatusCode = HttpStatusCode.Unused;
        #endregion

        #region Construction
        public User()
        {
            // Needs HttpContext.Current, because UserProfile reads the request cookie in its
            // constructor.
            _profile = new UserProfile(this);
        }

        public User(string xml)
        {
            // On null or empty XML it returns before the profile is created, so Profile stays null
            // for such a User.
            if (xml == null || xml.Length == 0)
            {
                return;
            }

            // Deserializing goes through the parameterless constructor, building a second User
            // (with its own UserProfile) whose fields are then copied here.
            XmlSerializer serializer = new XmlSerializer(GetType());
            StringReader reader = new StringReader(xml);

            User user = null;

            // Only XmlException is caught; on it the constructor returns with default fields and
            // Profile null.
            try
            {
                user = serializer.Deserialize(reader) as User;
            }
            catch (System.Xml.XmlException)
            {
                return;
            }
            reader.Close();

            if (user != null)
            {
                _identity = new GenericIdentity(user.Name);
                _roles = user.Roles;

                _name = user.Name;
                _groupId = user.GroupId;
                _fullName = user.FullName;
                _accountStructure = user.AccountStructure;

                _isAuthenticated = user.IsAuthenticated;
                _httpStatusCode = user.HttpStatusCode;
                _lastReportingDate = user.LastReportingDate;
            }
            _profile = new UserProfile(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the appropiate redirect URL for the authenticated user.
        /// </summary>
        public string RedirectUrl
        {
            get
            {
                // Asks forms authentication for the return URL of the current request and falls
                // back to the site default page when that is null or empty.
                string result = FormsAuthentication.GetRedirectUrl(Name, true);

                if (result == null || result == String.Empty)
                {
                    result = "~/Default.aspx";
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the profile of this user.
        /// </summary>
        public UserProfile Profile
        {
            get
            {
                return _profile;
            }
        }

        #region Serialized Information
        /// <summary>
        /// Gets the logon status of this user.
        /// </summary>
        [XmlIgnore]
        public IIdentity Identity
        {
            get
            {
                return _identity;
            }
        }

        /// <summary>
        /// Gets or sets the Logon ID of this user.
        /// </summary>
        [XmlAttribute("N")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the account structure of this user (as originally assigned).
        /// </summary>
        [XmlAttribute("S")]
        public string AccountStructure
        {
            get
            {
                return _accountStructure;
            }
            set
            {
                _accountStructure = value;
            }
        }

        /// <summary>
        /// Gets or sets the grouping ID of this user.
        /// </summary>
        [XmlAttribute("G")]
        public string GroupId
        {
            get
            {
                return _groupId;
            }
            set
            {
                _groupId = value;
            }
        }

        /// <summary>
        /// Gets or sets the last reporting date for this user.
        /// </summary>
        [XmlAttribute("LRD")]
        public DateTime LastReportingDate
        {
            get
            {
                return _lastReportingDate;
            }
            set
            {
                _lastReportingDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the full name of this user.
        /// </summary>
        [XmlAttribute("F")]
        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                _fullName = value;
            }
        }

        /// <summary>
        /// Serialized as an RL element holding one R element per role.
        /// </summary>
        [XmlArrayItem("R")]
        [XmlArray("RL")]
        public StringCollection Roles
        {
            get
            {
                return _roles;
            }
            set
            {
                _roles = value;
            }
        }

        [XmlAttribute("A")]
        public bool IsAuthenticated
        {
            get
            {
                return _isAuthenticated;
            }
            set
            {
                _isAuthenticated = value;
            }
        }

        /// <summary>
        /// Records the outcome of the last logon attempt, for example Forbidden when the LDAP row
        /// lookup finds nothing; it travels in the cookie with the other attributes.
        /// </summary>
        [XmlAttribute("HSC")]
        public HttpStatusCode HttpStatusCode
        {
            get
            {
                return _httpStatusCode;
            }
            set
            {
                _httpStatusCode = value;
            }
        }
        #endregion

        [XmlIgnore]
        public string AuthenticationType
        {
            get
            {
                return "ITUAMWeb";
            }
        }

        /// <summary>
        /// Signs in by domain account name without a password: the first matching row, if any,
        /// becomes the User, otherwise an unauthenticated blank User is returned; the outcome is
        /// traced either way.
        /// </summary>
        public static User Logon(string domainUserName)
        {
            User result = null;

            DataTable domainUser = DataCollection.GetUserDataTable(domainUserName);

            if (domainUser.Rows.Count > 0)
            {
                result = Logon(domainUser.Rows[0]);
            }

            if (result == null)
            {
                // Callers always get a non-null User and test IsAuthenticated instead of checking
                // for null.
                result = new User();
            }

            if (result.IsAuthenticated)
            {
                Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                    String.Format("Auto Logon attempt successful : domainUserName = '{0}' User = '{1}'."
                    , domainUserName, result.Name));
            }
            else
            {
                Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                    String.Format("Auto Logon attempt failed : domainUserName =  '{0}' .", domainUserName));
            }

            return result;
        }

        /// <summary>
        /// Password logon with two paths chosen by the UseLDAPinWWR setting: with it, credentials
        /// are checked over HTTP first and the user row is read only on an OK status; without it,
        /// the database lookup itself matches user and password. The returned User is never null.
        /// </summary>
        public static User Logon(string userId, string password)
        {
            User result = null;

            if (Common.ConfigurationSettings.Current.UseLDAPinWWR)
            {
                HttpStatusCode logonStatus = logonToLDAP(userId, password);
                if (logonStatus == HttpStatusCode.OK)
                {
                    DataTable user = DataCollection.GetLDAPUserDataTable(userId, password);

                    if (user.Rows.Count > 0)
                    {
                        result = Logon(user.Rows[0]);
                    }
                    else
                    {
                        // Credentials passed the remote check but no matching row exists, so an
                        // unauthenticated User marked Forbidden is returned.
                        result = new User();
                        result.HttpStatusCode = HttpStatusCode.Forbidden;
                    }

                    if (result.IsAuthenticated)
                    {
                        Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                           String.Format("Logon authenticated successfully : User = '{0}' .", userId));

                        if (result.HttpStatusCode == HttpStatusCode.Unauthorized)
                        {
                            Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                           String.Format("Logon unauthorised : User = '{0}' .", userId));
                        }
                        else if (result.HttpStatusCode == HttpStatusCode.OK)
                        {
                            Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                           String.Format("Logon authorised sucessfully: User = '{0}' .", userId));
                        }
                    }
                    else
                    {
                        Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                            String.Format("Logon attempt failed : User = '{0}' .", userId));
                    }

                }
                else
                {
                    if (result == null)
                    {
                        result = new User();
                    }
                    // Returns a blank, unauthenticated User carrying the remote status, for
                    // example Unauthorized, or Unused when the request failed without a response.
                    result.HttpStatusCode = logonStatus;
                }
            }
            else
            {
                DataTable user = DataCollection.GetUserDataTable(userId, password);

                if (user.Rows.Count > 0)
                {
                    result = Logon(user.Rows[0]);
                }
                // When the row's PASSWORDHASH column exists but is null, the supplied password is
                // stored as that user's hash right after the successful logon; the returned error
                // message is not used.
                if (result != null && user.Columns.Contains("PASSWORDHASH") && user.Rows[0].IsNull("PASSWORDHASH"))
                {
                    string errorMessage;
                    result.ChangePassword(password, out errorMessage);
                }

                if (result == null)
                {
                    result = new User();
                }
                if (result.IsAuthenticated)
                {
                    Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                        String.Format("Logon attempt successful : User = '{0}' .", userId));
                }
                else
                {
                    Common.Trace.Write(Type.GetType("CYBEZA.Web.User"), "Logon",
                        String.Format("Logon attempt failed : User = '{0}' .", userId));
                }
            }
            return result;
        }

        /// <summary>
        /// Checks credentials by sending them as network credentials on a GET to a fixed REST path
        /// on the configured server, and maps the result to a status: OK on any normal response,
        /// the server's code on an HTTP error status, Unused when the request fails without a
        /// response.
        /// </summary>
        public static HttpStatusCode logonToLDAP(string userId, string password)
        {
            string taldavelUrl = Common.ConfigurationSettings.Current.TALDAVELServerURL;
            if (taldavelUrl.IndexOf("//") == -1)
            {
                if (taldavelUrl.IndexOf(":") == -1)
                {
                    taldavelUrl = taldavelUrl + ":16311";
                }
                taldavelUrl = "https://" + taldavelUrl + "/taldavelConsole/rest/auth/user";
            }
            else
            {
                if (taldavelUrl.IndexOf(":") == taldavelUrl.LastIndexOf(":"))
                {
                    taldavelUrl = taldavelUrl + ":16311";
                }
                taldavelUrl = taldavelUrl + "/taldavelConsole/rest/auth/user";
            }
            HttpStatusCode logonStatus = HttpStatusCode.Unused;

            HttpWebRequest httpWebRequest;
            HttpWebResponse response = null;

            // Installs MyPolicy on ServicePointManager, a process-wide setting, so it also governs
            // certificate checks for requests made afterwards anywhere in the process.
            System.Net.ServicePointManager.CertificatePolicy = new MyPolicy();
            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(taldavelUrl);
                httpWebRequest.Credentials = new NetworkCredential(userId, password);
                httpWebRequest.UserAgent = ".NET Sample";
                httpWebRequest.KeepAlive = false;
                // Limit in milliseconds; a timeout raises WebException without a Response, leaving
                // the status Unused.
                httpWebRequest.Timeout = 15000;
                response = (HttpWebResponse)httpWebRequest.GetResponse();

                if (httpWebRequest.HaveResponse && response != null)
                {
                    // Any response without an error status counts as OK; the body is read only to
                    // write it to the console.
                    logonStatus = HttpStatusCode.OK;
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    StringBuilder output = new StringBuilder(reader.ReadToEnd());
                    Console.WriteLine(output.ToString());
                }
            }
            catch(WebException e)
            {
                // A 401 or other error status arrives here as a WebException whose Response
                // carries the code; disposing it closes that response.
                if (e.Response != null)
                {
                    using (HttpWebResponse httpResponse = (HttpWebResponse)e.Response)
                    {
                        logonStatus = httpResponse.StatusCode;
                    }
                }
            }
            finally
            {
                if (response != null) response.Close();
            }
            return logonStatus;
        }

        /// <summary>
        /// Builds an authenticated User from a row whose column names are upper case, as the
        /// ToUpperInvariant lookups require. It also writes the auth cookie through Update and sets
        /// HttpContext.Current.User, so it must run inside a request.
        /// </summary>
        static User Logon(DataRow userDataRow)
        {
            User user = new User();
            user.Name = userDataRow["UserID".ToUpperInvariant()].ToString().Trim();
            user.FullName = userDataRow["UserFullName".ToUpperInvariant()].ToString().Trim();
            user.GroupId = userDataRow["GroupID".ToUpperInvariant()].ToString().Trim();

            // A null date leaves LastReportingDate at DateTime.MinValue.
            if (userDataRow["LastReportingDate".ToUpperInvariant()].Equals(DBNull.Value) == false)
            {
                user.LastReportingDate = (DateTime)userDataRow["LastReportingDate".ToUpperInvariant()];
            }

            user.AccountStructure = userDataRow["AccountStructureName".ToUpperInvariant()].ToString().Trim();

            user.IsAuthenticated = true;
            user.HttpStatusCode = HttpStatusCode.OK;

            // Each flag column grants its role only when its text is exactly "9"; any other value,
            // including DBNull whose text is empty, grants nothing.
            if (userDataRow["AllowFinModeler".ToUpperInvariant()].ToString().Equals("9"))
            {
                user.AddRole("AllowFinModeler");
            }

            if (userDataRow["TransactionSecurity".ToUpperInvariant()].ToString().Equals("9"))
            {
                user.AddRole("TransactionSecurity");
            }

            if (userDataRow["AllowWebConsole".ToUpperInvariant()].ToString().Equals("9"))
            {
                user.AddRole("AllowWebConsole");
            }

            // GroupType "9" adds Admin and "1" adds Client; any other value adds no group role.
            switch (userDataRow["GroupType".ToUpperInvariant()].ToString())
            {
                case "9":
                    user.AddRole("Admin");
                    break;
                case "1":
                    user.AddRole("Client");
                    break;
            }

            // Runs after all roles are added, because the cookie captures the User's XML at this
            // moment.
            user.Update();

            System.Web.HttpContext.Current.User = user;

            return user;
        }

        /// <summary>
        /// Signs out by overwriting the auth cookie with one built from a blank User and dated a
        /// year back so the browser discards it, then redirects to the blank User's RedirectUrl;
        /// the one-argument Response.Redirect ends the request.
        /// </summary>
        public void Logout()
        {
            Common.Trace.Write(GetType(), "Logout", String.Format("{0} logged out.", Name));

            HttpResponse response = HttpContext.Current.Response;

            User blankUser = new User();
            HttpCookie blankCookie = blankUser.GenerateCookie();
            blankCookie.Expires = DateTime.Today.AddYears(-1);

            response.Cookies.Add(blankCookie);
            response.Redirect(blankUser.RedirectUrl);
        }

        /// <summary>
        /// Hashes the new password with Security.Hash.SHA1 and refuses it when it equals the stored
        /// hash; otherwise writes the hash and returns true only when exactly one row was updated.
        /// On refusal or failure errorMessage holds a text from Messages.WebLabels.
        /// </summary>
        public bool ChangePassword(string password, out string errorMessage)
        {
            errorMessage = "";

            string currentPassword = "";
            string hash = Security.Hash.SHA1(password);
            DataTable user = DataCollection.SelectUser(Name);
            // A missing user row leaves the comparison value empty, and the update is still
            // attempted.
            if (user.Rows.Count > 0)
            {
                currentPassword = user.Rows[0]["PasswordHash"].ToString();
            }
            if (currentPassword.Equals(hash))
            {
                errorMessage = Messages.WebLabels.NewPasswordNochange;
                return false;
            }

            int result = DataCollection.SetUserPassword(Name, hash);
            if (result != 1)
            {
                errorMessage = Messages.WebLabels.ChangePasswordException;
                Common.Trace.WriteMessages(Logging.TraceType.NOTE, Logging.Level.INFO, GetType(), "ChangePassword",
                    "CYBEZA.Messages.WebLabels",
                    "Could not change password for user {0}.\n{1}", new object[] { Name, errorMessage },
                    "ChangePasswordException", null);
            }
            else
            {
                Common.Trace.Write(GetType(), "ChangePassword",
                    String.Format("Password changed for user '{0}'.", Name));
            }

            return (1 == result);
        }

        /// <summary>
        /// Re-issues the auth cookie from the current state; call it after changing any serialized
        /// property so later requests see the change.
        /// </summary>
        public void Update()
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Cookies.Add(GenerateCookie());
        }

        /// <summary>
        /// Appends without checking for an existing entry, so a role can appear twice.
        /// </summary>
        public void AddRole(string role)
        {
            _roles.Add(role);
        }

        /// <summary>
        /// Exact, case-sensitive match against the stored role strings.
        /// </summary>
        public bool IsInRole(string role)
        {
            return _roles.Contains(role);
        }

        /// <summary>
        /// Version 1 persistent ticket named after the user, expiring SessionTimeoutMinutes from
        /// now, whose user data is this User's XML; it is encrypted with the forms authentication
        /// settings.
        /// </summary>
        public HttpCookie GenerateCookie()
        {
            HttpCookie cookie = new HttpCookie(FormsAuthentication.FormsCookieName);
            cookie.Path = FormsAuthentication.FormsCookiePath;

            cookie.Value = FormsAuthentication.Encrypt(new FormsAuthenticationTicket(
                1, _name, DateTime.Now, DateTime.Now.AddMinutes(Common.ConfigurationSettings.Current.SessionTimeoutMinutes), true, ToXml()));

            return cookie;
        }

        /// <summary>
        /// The result feeds the ticket user data in GenerateCookie and is what the string
        /// constructor parses back.
        /// </summary>
        private string ToXml()
        {
            StringWriter writer = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                writer = new StringWriter();

                serializer.Serialize(writer, this);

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
    }
}
