/*
 * Reads the first dataSource element of the registry XML file under the installation folder into a
 * name, provider and connection string that cannot change afterwards. IsValid checks such a source
 * by opening a connection through its ADO.NET provider factory. Inside a web request the parsed
 * result goes into the ASP.NET cache with a dependency on the file, so later requests reuse it
 * until the file is edited. Outside a request the file is parsed on every access.
 */
using System;
using System.Data.Common;
using System.Web;
using System.Web.Caching;
using System.Xml;
using CYBEZA.Exceptions;

namespace CYBEZA.Common
{
    /// <summary>
    /// A data source named in the registry file:
    /// &lt;registry&gt;&lt;dataSource name="" provider="" connectionString=""/&gt;&lt;/registry&gt;
    /// </summary>
    public class DataSource
    {
        private const string CACHE_KEY = "RegistryFile";

        private string name;
        private string providerName;
        private string connectionString;

        public DataSource(string name, string providerName, string connectionString)
        {
            this.name = name;
            this.providerName = providerName;
            this.connectionString = connectionString;
        }

        public string Name
        {
            get { return name; }
        }

        public string ProviderName
        {
            get { return providerName; }
        }

        public string ConnectionString
        {
            get { return connectionString; }
        }

        /// <summary>
        /// The web reporting data source of the registry file. Within a request the parsed file is
        /// cached until the file changes.
        /// </summary>
        public static DataSource ReportingDataSource
        {
            get
            {
                HttpContext context = HttpContext.Current;
                // The as-cast gives null outside a request and also when the entry was never
                // stored or has been evicted; in every such case the file is read again below.
                DataSource result = context != null ? context.Cache[CACHE_KEY] as DataSource : null;
                if (result == null)
                {
                    result = ReadRegistry(Configuration.RegistryFilePath);
                    if (context != null)
                    {
                        // The CacheDependency evicts the entry when the registry file changes, so
                        // the next access rereads it. If ReadRegistry threw, nothing is inserted
                        // and the exception reaches the caller.
                        context.Cache.Insert(CACHE_KEY, result, new CacheDependency(Configuration.RegistryFilePath));
                    }
                }
                return result;
            }
        }

        private static DataSource ReadRegistry(string path)
        {
            try
            {
                XmlDocument registry = new XmlDocument();
                registry.Load(path);
                // A missing dataSource element leaves node null, so GetAttribute throws and the
                // catch below wraps that error; a missing attribute only yields an empty string.
                XmlElement node = (XmlElement)registry.SelectSingleNode("/registry/dataSource");
                return new DataSource(node.GetAttribute("name"), node.GetAttribute("provider"), node.GetAttribute("connectionString"));
            }
            catch (Exception ex)
            {
                throw new RegistryAccessException(string.Format("Error accessing registry file: {0}", path), ex);
            }
        }

        /// <summary>
        /// True when a connection to the data source opens.
        /// </summary>
        public bool IsValid()
        {
            try
            {
                using (DbConnection connection = DbProviderFactories.GetFactory(providerName).CreateConnection())
                {
                    connection.ConnectionString = connectionString;
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is logged. Any failure, including a provider name with no
                // registered factory or a connection that does not open, gives false.
                Trace.Error(GetType(), "IsValid", ex.Message);
                return false;
            }
        }
    }
}
