using System;
using CYBEZA.Web.UI;
using System.Web.Compilation;

namespace CYBEZA.Providers
{
    /// <summary>
    /// CustomResourceProviderFactory class
    /// </summary>
    public class CustomResourceProviderFactory : ResourceProviderFactory
    {
        /// <summary>
        /// CreateGlobalResourceProvider method
        /// </summary>
        /// <param name="classKey">Class key string</param>
        /// <returns>IResourceProvider object</returns>
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            // Each global resource class key gets its own provider, backed by the messages
            // assembly.
            return new CustomResourceProvider(classKey);
        }

        /// <summary>
        /// CreateLocalResourceProvider method
        /// </summary>
        /// <param name="virtualPath">virtual path</param>
        /// <returns>IResourceProvider object</returns>
        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            // Page-local resources are not supported; any local resource lookup throws.
            throw new NotSupportedException("CustomResourceProviderFactory");
        }
    }
}
