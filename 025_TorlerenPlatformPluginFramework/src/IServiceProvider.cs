namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// A configured provider of a service: the assembly that holds it and how it is loaded.
    /// </summary>
    public interface IServiceProvider
    {
        /// <summary>
        /// Gets the full display name of the assembly.
        /// </summary>
        string AssemblyName { get; }

        /// <summary>
        /// Gets the path the assembly is loaded from instead of by its name, or an empty string.
        /// </summary>
        string AltAssemblyLocation { get; }

        /// <summary>
        /// Gets the loading style, a <see cref="PluginFramework.LoadingStyle"/> name.
        /// </summary>
        string LoadingStyle { get; }

        /// <summary>
        /// Sets the host object.
        /// </summary>
        void SetHost(IPluginHost host);
    }
}
