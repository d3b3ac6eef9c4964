namespace Torleren.Common
{
	/// <summary>
	/// Enumeration that represents a protocol used during remoting.
	/// </summary>
	public enum RemotingProtocol
	{
		/// <summary>
		/// HTTP Protocol
		/// </summary>
		Http,

		/// <summary>
		/// TCP Protocol
		/// </summary>
		Tcp
	}
}
