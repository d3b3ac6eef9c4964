// Stand-in for the product's secure client channel sink provider, whose Windows authentication
// and message protection (impersonation level, security package, authentication level) cannot be
// had here: it takes the same settings and passes every message on unprotected. Like the
// protecting sink, which checks a reply as a whole, it reads each reply to its end before handing
// it on; Mono's HTTP client transport frees a connection only once its reply has been read to the
// end, so without that a client stalls after two calls.
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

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
			IClientChannelSink nextSink = next.CreateSink(channel, url, remoteChannelData);
			return nextSink != null ? new SecureClientChannelSink(nextSink) : null;
		}

		sealed class SecureClientChannelSink : BaseChannelSinkWithProperties, IClientChannelSink
		{
			readonly IClientChannelSink next;

			public SecureClientChannelSink(IClientChannelSink next)
			{
				this.next = next;
			}

			public IClientChannelSink NextChannelSink
			{
				get { return next; }
			}

			public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
			{
				next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
				responseStream = readWhole(responseStream);
			}

			public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
			{
				sinkStack.Push(this, null);
				next.AsyncProcessRequest(sinkStack, msg, headers, stream);
			}

			public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
			{
				sinkStack.AsyncProcessResponse(headers, readWhole(stream));
			}

			public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
			{
				return null;
			}

			static Stream readWhole(Stream stream)
			{
				if (stream == null)
					return null;

				MemoryStream whole = new MemoryStream();
				stream.CopyTo(whole);
				stream.Close();
				whole.Position = 0;
				return whole;
			}
		}
	}
}
