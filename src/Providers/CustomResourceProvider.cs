using System;
using System.Text;
using CYBEZA.Web.UI;
using System.Web.Compilation;
using System.Reflection;
using System.Resources;
using System.Globalization;
using CYBEZA.Messages;

namespace CYBEZA.Providers
{
    /// <summary>
    /// CustomResourceProvider Class
    /// </summary>
    public class CustomResourceProvider : IResourceProvider
    {
        /// <summary>
        /// Constant message assembly name
        /// </summary>
        private const string MESSAGE_ASSEMBLY = "CYBEZA.Messages";

        #region Resource Provider

        /// <summary>
        /// ResourceManager variable
        /// </summary>
        private ResourceManager resourceManager;

        /// <summary>
        /// Constructor - CustomResourceProvider(string classKey)
        /// </summary>
        /// <param name="classKey">Class key string</param>
        public CustomResourceProvider(string classKey)
        {
            // A classKey "Foo" gives the base name "CYBEZA.Messages.Foo". The invariant culture
            // keeps that name the same under any thread culture.
            String resourceFileName = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", MESSAGE_ASSEMBLY, classKey);
            // The messages assembly is loaded by name each time a provider is built; Load throws
            // if it cannot be found.
            Assembly messagesAssembly = Assembly.Load(MESSAGE_ASSEMBLY);
            resourceManager = new ResourceManager(resourceFileName, messagesAssembly);
        }
        
        /// <summary>
        /// GetObject method
        /// </summary>
        /// <param name="resourceKey">Resource Key</param>
        /// <param name="culture">CultureInfo object</param>
        /// <returns>Object</returns>
        public object GetObject(string resourceKey, CultureInfo culture)
        {
            // Every resource is returned as a string. A missing key yields null, and a non-string
            // resource makes GetString throw.
            return GetString(resourceKey, culture);
        }

        /// <summary>
        /// GetString method
        /// </summary>
        /// <param name="resourceKey">Resource Key</param>
        /// <param name="culture">CultureInfo object</param>
        /// <returns>Resource</returns>
        public string GetString(string resourceKey, CultureInfo culture)
        {
            return resourceManager.GetString(resourceKey, culture);
        }

        /// <summary>
        /// ResourceReader property
        /// </summary>
        /// <exception cref="NotSupportedException" />
        public IResourceReader ResourceReader
        {
            get
            {
                // Enumerating the resources is not supported.
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
