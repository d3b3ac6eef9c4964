// Stand-in for the product's secure server channel sink provider, whose Windows authentication
// and message protection (impersonation level, security package, authentication level) cannot be
// had here: it takes the same settings and passes every message on unchanged.
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace Torleren.Security.Remoting
{
	/// <summary>
	/// Provides the security sink of a server channel.
	/// </summary>
	public class SecureServerChannelSinkProvider : IServerChannelSinkProvider
	{
		IServerChannelSinkProvider next;

		public SecureServerChannelSinkProvider(IDictionary properties, ICollection providerData)
		{
		}

		public IServerChannelSinkProvider Next
		{
			get { return next; }
			set { next = value; }
		}

		public void GetChannelData(IChannelDataStore channelData)
		{
		}

		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			return next != null ? next.CreateSink(channel) : null;
		}
	}
}
