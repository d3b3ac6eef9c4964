/*
 * Records the calling client's IP address for remoted server code. The provider sits in a server
 * channel's sink chain and builds an IPCheckerSink in front of whatever sink its Next provider
 * creates. That sink copies the transport's "__IPAddress" header into the call context under
 * "ClientIPAddress" before passing the request down the chain. Code that runs later in the same
 * call can then read the value back with CallContext.GetData.
 */
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace IPChecker
{
	/// <summary>
	/// Provides <see cref="IPCheckerSink"/> instances for a server channel.
	/// </summary>
	public class IPCheckerSinkProvider : IServerChannelSinkProvider
	{
		private IServerChannelSinkProvider next;

		/// <summary>
		/// The configuration properties and provider data are accepted to match the constructor
		/// shape that remoting configuration calls, but nothing from them is kept.
		/// </summary>
		public IPCheckerSinkProvider(IDictionary properties, ICollection providerData)
		{
		}

		public void GetChannelData(IChannelDataStore channelData)
		{
		}

		public IServerChannelSink CreateSink(IChannelReceiver channel) 
		{ 
			IServerChannelSink nextSink = null; 
 
			// With no Next provider, the sink gets a null next sink, and ProcessMessage then ends
			// every request as Complete with no response message, headers or stream.
			if (next != null) 
			{ 
				nextSink = next.CreateSink(channel); 
			} 
 
			return new IPCheckerSink(nextSink); 
		} 
 
		public IServerChannelSinkProvider Next 
		{ 
			get 
			{
				return next; 
			}
			set 
			{
				next = value; 
			}
		}
	}

	/// <summary>
	/// Stores the client's IP address in the call context before passing the message on to the next sink.
	/// </summary>
	public class IPCheckerSink : BaseChannelObjectWithProperties, IServerChannelSink
	{
		private IServerChannelSink _next;

		public IPCheckerSink(IServerChannelSink next)
		{
			_next = next;
		}

		#region IServerChannelSink Members

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, System.Runtime.Remoting.Messaging.IMessage msg, ITransportHeaders headers, System.IO.Stream stream)
		{
		}

		public System.IO.Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, System.Runtime.Remoting.Messaging.IMessage msg, ITransportHeaders headers)
		{
			return null;
		}

		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, System.Runtime.Remoting.Messaging.IMessage requestMsg, ITransportHeaders requestHeaders, System.IO.Stream requestStream, out System.Runtime.Remoting.Messaging.IMessage responseMsg, out ITransportHeaders responseHeaders, out System.IO.Stream responseStream)
		{
			if (_next != null)
			{
                // The value is stored before the call goes further down the chain, so it is
                // already in the call context while later sinks and the server object run.
                System.Runtime.Remoting.Messaging.CallContext.SetData("ClientIPAddress", requestHeaders["__IPAddress"].ToString());
				ServerProcessing processingState = _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
				return processingState;
			}
			else
			{
				// Out parameters must be assigned on every path, so this branch sets them to null
				// when no next sink exists.
				responseMsg = null;
				responseHeaders = null;
				responseStream = null;
				return ServerProcessing.Complete;
			}
		}

		public IServerChannelSink NextChannelSink
		{
			get { return _next; }
			set { _next = value; }
		}

		#endregion
	}
}
