using System;
using System.IO;
using System.Reflection;

namespace CYBEZA.Common
{
    /// <summary>
    /// Locations of the installation (TALDAVEL_HOME) and the files kept under it.
    /// </summary>
    public static class Configuration
    {
        private const string REGISTRY_FILE = "registry.xml";

        /// <summary>
        /// The TALDAVEL_HOME folder, ending with a directory separator.
        /// </summary>
        public static string InstallPath
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("TALDAVEL_HOME") ?? "";
                if (!home.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    home += Path.DirectorySeparatorChar;
                }
                return home;
            }
        }

        public static string LoggingProperties
        {
            get { return Path.Combine(InstallPath, "config", "logging.properties"); }
        }

        public static string RegistryFilePath
        {
            get { return Path.Combine(InstallPath, "config", REGISTRY_FILE); }
        }

        /// <summary>
        /// True when the report viewer assembly can be loaded.
        /// </summary>
        public static bool ReportViewerIsInstalled()
        {
            return Assembly.Load("Microsoft.ReportViewer.WebForms") != null;
        }
    }
}
