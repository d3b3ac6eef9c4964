// Stand-in for the product's secure client channel sink provider, whose Windows authentication
// and message protection (impersonation level, security package, authentication level) cannot be
// had here: it takes the same settings and passes every message on unchanged.
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace Torleren.Security.Remoting
{
	/// <summary>
	/// Provides the security sink of a client channel.
	/// </summary>
	public class SecureClientChannelSinkProvider : IClientChannelSinkProvider
	{
		IClientChannelSinkProvider next;

		public SecureClientChannelSinkProvider(IDictionary properties, ICollection providerData)
		{
		}

		public IClientChannelSinkProvider Next
		{
			get { return next; }
			set { next = value; }
		}

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			return next != null ? next.CreateSink(channel, url, remoteChannelData) : null;
		}
	}
}
