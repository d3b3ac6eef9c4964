using System;
using System.Net.Sockets;
using System.Security.Permissions;

using Torleren.Platform.Collections;
using Torleren.Platform.Logging;
using Torleren.Platform.Net;
using Torleren.Platform.PSI.DataSource;
using Torleren.Platform.PSI.Messages;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
  public class ConnectorListenerSession : IDisposable
  {
    private const short _serverMessageVersion = 1;
    private readonly PsiConnector _connector;
    private VersionAdapter _versionAdapter;
    private bool _versionSet;
    private short _firstMessageVersion;
    private MessageHandlerBuilder _messageHandlerBuilder;
    private ISession _serverSession;

    #region CTOR
    public ConnectorListenerSession(PsiConnector connector, MessageHandlerBuilder messageHandlerBuilder, ISession serverSession)
    {
      _connector = connector;
      _messageHandlerBuilder = messageHandlerBuilder;

      _serverSession = serverSession;
      _serverSession.ReceivedEventHandler += ServerReceivedEventHandler;
      _serverSession.DisconnectedEventHandler += ListenerDisconnectedEventHandler;
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose of this object.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose of this object
    /// </summary>
    /// <param name="disposing">If <value>true</value>, finalize as well as dispose</param>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    protected virtual void Dispose(bool disposing)
    {
      // Unsubscribing touches another managed object, so it happens only on explicit Dispose and
      // never from the finalizer.
      if (disposing) //Free other state (managed objects).
      {
        _serverSession.ReceivedEventHandler -= ServerReceivedEventHandler;
        _serverSession.DisconnectedEventHandler -= ListenerDisconnectedEventHandler;
        // Null marks this session as disposed for PendingRequests_OnElementAvailable.
        _serverSession = null;
      }
    }

    ~ConnectorListenerSession()
    {
      Dispose(false);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Returns null for version 1 and for every version other than 2. A null adapter sends the
    /// request down the direct path.
    /// </summary>
    private VersionAdapter CreateVersionAdapterFor(short version, ISession actualSession)
    {
      VersionAdapter adapter = null;

      // if this is the latest version, we dont need an adapter
      if(1 == version)
      {
        return null;
      }

      switch(version)
      {
      case 2:
        adapter = new PassThroughVersionAdapter(actualSession);
        break;
      default:
        adapter = null;
        break;
      }

      return adapter;
    }

    // handle the incoming request messages
    public void PendingRequests_OnElementAvailable(BasePsiRequestMessage clientRequest)
    {
      // Copied to a local because Dispose can null the field while a request is in progress. A
      // null here means the session is disposed, and the request is dropped without a reply.
      ISession serverSession = _serverSession;
      if (serverSession == null)
      {
        return;
      }

      // do initial one time session initialisation once we receive our first request/messages
      // eg set up version adapter

      if (!_versionSet)
      {  
        // Only the first request sets these, so a later request can never change the adapter or
        // the accepted version.
        _versionAdapter = CreateVersionAdapterFor(clientRequest.Version, serverSession);
        _firstMessageVersion = clientRequest.Version;
        _versionSet = true;

        // send data source stats - we now have a version
        _connector.UpdateDataSourceStatus(serverSession);
      }

      // require the version is consitant
      if(_firstMessageVersion != clientRequest.Version)
      {
        //end the session
          serverSession.Disconnect();
          // The mismatched request is never handled, and no reply is sent for it.
          return;
      }

      // version adapter means that the request has to convert the request down on the way in and back up on
      // on the way out

      if (_versionAdapter != null)
      {
        BasePsiRequestMessage adaptedRequest = _versionAdapter.ConvertRequest(clientRequest);

        // map the request to the correct handler
        BaseConnectorMessageHandler handler = _messageHandlerBuilder.GetHandler(adaptedRequest.GetType());
        // The adapter is passed in place of the session so that anything the handler sends also
        // goes through it.
        BasePsiReplyMessage reply = handler.ProcessRequest(adaptedRequest, _connector, _versionAdapter);
        if (reply != null)
        {
          _versionAdapter.Send(reply);
        }
      }
      else
      {
        // else simple reply
        if (Logger.ShouldLog(LogLevel.Debug, Category.Error))
        {
          Logger.Trace(LogLevel.Debug, Category.Error, string.Empty, "connector received message (type)", clientRequest.GetType());
        }

        // map the request to the correct handler
        BaseConnectorMessageHandler handler = _messageHandlerBuilder.GetHandler(clientRequest.GetType());
        BasePsiReplyMessage reply = handler.ProcessRequest(clientRequest, _connector, serverSession);
        if (reply != null)
        {
          serverSession.Send(reply);
        }
      }
    }

    public void ServerReceivedEventHandler(object sender, SessionEventArgs e)
    {

      // Messages that are not requests are ignored.
      BasePsiRequestMessage request = e.Message as BasePsiRequestMessage;
      if (request == null)
      {
        return;
      }
      _connector.RecieveMessage(this, request);
    }

    
    public void ListenerDisconnectedEventHandler(object sender, SessionEventArgs e)
    {
      // disconnect
      Dispose();
    }
    #endregion
  }
}
