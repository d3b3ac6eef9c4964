using System.Collections.Generic;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Supplies service provider descriptors to the host at run time. Implementers are found in
    /// the assemblies that the pluginDynamicConfiguration section names.
    /// </summary>
    public interface IServiceDescriptorExplorer
    {
        /// <summary>
        /// Sets the host object.
        /// </summary>
        void SetHost(IPluginHost host);

        /// <summary>
        /// Gets the descriptors of the service providers.
        /// </summary>
        IList<ServiceProviderDescriptor> GetServiceDescriptors();
    }
}
