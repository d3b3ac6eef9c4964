namespace Torleren.Common.VelleliaGraph
{
	/// <summary>
	/// Provides a mechanism to create a new <see cref="XPathProxy"/>.
	/// </summary>
	public interface IVelleliaXPathProxyCreator
	{
		/// <summary>
		/// Creates a new <see cref="XPathProxy"/>.
		/// </summary>
		/// <param name="parent">The parent of the new <see cref="XPathProxy"/>.</param>
		/// <returns>A new instance of a <see cref="XPathProxy"/>.</returns>
		XPathProxy CreateProxy(XPathProxy parent);
	}
}
