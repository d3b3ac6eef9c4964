namespace Torleren.Common.VelleliaGraph
{
	/// <summary>
	/// Provides a mechanism to create proxies for an item.
	/// </summary>
	public interface IVelleliaXPathProxyProvider: IVelleliaXPathProxyCreator
	{
        /// <summary>
        /// Determines if this is the root provider. The root provider is the top level provider
        /// and creates the proxies for the other providers it forms part of.
        /// </summary>
        bool IsRootProvider { get; }
    }
}
