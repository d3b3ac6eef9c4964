namespace Torleren.Platform.Transport
{
	/// <summary>
	/// A description of the status of the secure connection upon identification of a new coonnection
	/// </summary>
	public enum SecureConnectionResult
	{
		/// <summary>
		/// connection is not valid or disconnect connection
		/// </summary>
		invalid = 0,

		/// <summary>
		/// incomplete identification to proceed with initial connection
		/// </summary>
		proceedIncomplete,

		/// <summary>
		/// connection is secured from access from other parties
		/// </summary>
		connectedSecured,

		/// <summary>
		/// connection is not secured because of a server's configuration
		/// </summary>
		connectedNotSecuredConfiguration,

		/// <summary>
		/// connection is not secured because of one of the two parties lack of capabilities
		/// </summary>
		connectedNotSecuredCapabilities,

		/// <summary>
		/// connection is not secured because a certificate or protocol is rejected
		/// </summary>
		connectedNotSecuredRejection,

		/// <summary>
		/// the identification failed to determine
		/// </summary>
		disconnectSecureFailed,

		/// <summary>
		/// the identification failed because of an invalid configurationon the server
		/// </summary>
		disconnectInvalidConfiguration
	}
}
