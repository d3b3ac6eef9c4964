using System;

using System.Collections.Generic;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport.Interfaces;

using Torleren.Platform.Logging;
using System.Runtime.Serialization;

namespace Torleren.Platform.Transport
{        
  public class UserSessionProxy : SessionProxy
  {
    // Whether the SessionProxy will represent a server or client        
    private bool _isServer;
    // We need references to the generic message type, so store them here.
    private Dictionary<Type, ReceivedUserMessageHandler> _receivedMessageHandlers = new Dictionary<Type, ReceivedUserMessageHandler>();
    // Manages the generation of tokens for each user
    private UserTokenManager _tokenManager = new UserTokenManager();

    /// <summary>
    /// Server UserProxy construction
    /// </summary>
    /// <param name="session"></param>
    /// <param name="taskQueue"></param>
    /// <param name="userType"></param>
    public UserSessionProxy(ISession session, ITaskQueue taskQueue, Type userType)
      : base(session, taskQueue)
    {          
      _isServer = session.IsServer;
      Disconnected += DisconnectedEventHandler;

      if (_isServer)
      {
        // Add the default handlers
        IUser defaultUser = (IUser)FormatterServices.GetUninitializedObject(userType);
        IMessage addUserToken = CombinedMessageFactory.Create(defaultUser, _tokenManager.GetCurrentToken());

        // Server registration keys on the runtime type of the combined message, so a throwaway
        // AddUser message wrapping a user/token pair is built only to learn that type.
        Type addUserType = CombinedMessageFactory.Create(new AddUserMessage(), addUserToken).GetType();
        base.RegisterReceivedMessageHandler(addUserType, ReplyHandler);

        Type removeUserType = CombinedMessageFactory.Create(new RemoveUserMessage(), defaultUser).GetType();
        base.RegisterReceivedMessageHandler(removeUserType, ReplyHandler);
      }
      else
      {
        throw new InvalidOperationException("Cannot construct a UserSessionProxy server for a client SessionProxy");
      }
    }

    /// <summary>
    /// Client UserProxy construction
    /// </summary>
    /// <param name="session"></param>
    public UserSessionProxy(ISession session, ITaskQueue taskQueue)
      : base(session, taskQueue)
    {
      _isServer = session.IsServer;
      Disconnected += DisconnectedEventHandler;

      if (_isServer)
      {
        throw new InvalidOperationException("Cannot construct a UserSessionProxy client for a server SessionProxy");
      }
    }

    /// <summary>
    /// Sends a message to the remote host
    /// </summary>
    /// <param name="message">The message to send</param>
    public void Send(IMessage message, IUser user)
    {
      // Can't send messages once we've disconnected
      if (State != ConnectionState.Connected)
        throw new InvalidOperationException("Cannot send messages on a disconnected session");

      IUserToken userToken;
      // A client creates a token the first time it sends for a user and announces it with an
      // AddUser message before the user's own message goes out.
      if (!_tokenManager.TryGetValue(user, out userToken))
      {
        if (!_isServer)
        {
          _tokenManager.AddUserReference(user, out userToken);

          IMessage addUserToken = CombinedMessageFactory.Create(user, userToken);
          IMessage announcement = CombinedMessageFactory.Create(new AddUserMessage(), addUserToken);
          // This announcement is sent ahead of the user message so the server can record the token
          // before it has to resolve it.
          Send(announcement);
        }
        else
        {
          // No client tokens yet, invalid, you should wait until you get a reply
          throw new InvalidOperationException("Cannot create a new UserSession from a server instance");
        }
      }

      // Every user message travels with the user's token, not the user, and the receiver maps the
      // token back to a user.
      Send(CombinedMessageFactory.Create(message, userToken));
    }

    public void RemoveUserReference(IUser user)
    {
      IUserToken userToken;
      if (_tokenManager.TryGetValue(user, out userToken))
      {       
        // Removal carries the user itself rather than a token, matching how the server handler
        // reads the second message as an IUser.
        IMessage message = CombinedMessageFactory.Create(new RemoveUserMessage(), user);
        Send(message);
        // The local token is dropped only after the RemoveUser message is sent, so a failing Send
        // leaves the token in place.
        _tokenManager.RemoveUserReference(user);
      }
      else
      {
        throw new InvalidOperationException("Could not remove user reference from UserSessionProxy as user did not exist. User: " + user.UserName);
      }
    }

    /// <summary>
    /// Register a handler for this particular UserMessage type
    /// </summary>
    /// <param name="replyMessageType">Receieved as the SecondMessage of the CombinedMessage</param>
    public void RegisterReceivedUserMessageHandler(Type replyMessageType, ReceivedUserMessageHandler receivedMessageHandler)
    {
      // Dictionary.Add throws on a duplicate type, so each reply type can be registered only once
      // until it is unregistered.
      _receivedMessageHandlers.Add(replyMessageType, receivedMessageHandler);

      // The base proxy dispatches on the combined type, so the reply type paired with a token is
      // registered there while the bare reply type keys the local handler table.
      Type messageType = CombinedMessageFactory.Create((ISelfSerializable)FormatterServices.GetUninitializedObject(replyMessageType), _tokenManager.GetCurrentToken()).GetType();

      base.RegisterReceivedMessageHandler(messageType, ReplyHandler);
    }

    /// <summary>
    /// Unregister the handler for this particular UserMessage type
    /// </summary>
    /// <param name="replyMessageType">Receieved as the SecondMessage of the CombinedMessage</param>
    public void UnregisterReceivedUserMessageHandler(Type replyMessageType)
    {
      _receivedMessageHandlers.Remove(replyMessageType);
      Type messageType = CombinedMessageFactory.Create((ISelfSerializable)FormatterServices.GetUninitializedObject(replyMessageType), _tokenManager.GetCurrentToken()).GetType();

      base.UnregisterReceivedMessageHandler(messageType);
    }

    /// <summary>
    /// Handles receipt of CombinedMessage where the first part is an IMessage
    /// and the second part is an IUserToken
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="message"></param>
    /// <param name="originatingTask"></param>
    private void ReplyHandler(SessionProxy sender, IMessage message, ITask originatingTask)
    {
      ICombinedMessage combinedMessage = (ICombinedMessage)message;
      // This is a user message, pass it to the user
      ReceivedUserMessageHandler userMessageHandler;

      IUser targetUser;

      // AddUser and RemoveUser are handled as token bookkeeping only on the server; anything else
      // is looked up by its token.
      if ((combinedMessage.FirstMessage is AddUserMessage) && _isServer)
      {
        ICombinedMessage userToken = combinedMessage.SecondMessage as ICombinedMessage;
        targetUser = userToken.FirstMessage as IUser;

        IUserToken remoteToken = userToken.SecondMessage as IUserToken;
        // The server records the token the client chose, so both sides resolve the same token to
        // the same user.
        _tokenManager.AddUserReferenceWithToken(targetUser, remoteToken);

        if (_receivedMessageHandlers.TryGetValue(typeof(AddUserMessage), out userMessageHandler))
        {
          userMessageHandler(sender, (AddUserMessage)combinedMessage.FirstMessage, originatingTask, targetUser);
        }
      }
      else if ((combinedMessage.FirstMessage is RemoveUserMessage) && _isServer)
      {
        targetUser = combinedMessage.SecondMessage as IUser;
        _tokenManager.RemoveUserReference(targetUser);

        if (_receivedMessageHandlers.TryGetValue(typeof(RemoveUserMessage), out userMessageHandler))
        {
          userMessageHandler(sender, (RemoveUserMessage)combinedMessage.FirstMessage, originatingTask, targetUser);
        }
      }
      else if (_tokenManager.TryGetValue(combinedMessage.SecondMessage as IUserToken, out targetUser))
      {
        if (_receivedMessageHandlers.TryGetValue(combinedMessage.FirstMessage.GetType(), out userMessageHandler))
        {
          userMessageHandler(sender, (IMessage)combinedMessage.FirstMessage, originatingTask, targetUser);
        }
        else if(Logger.ShouldLog(0, System.Diagnostics.TraceEventType.Error, "Transport"))
        {
          Logger.Write("No handler was found for Message type. Type : " + combinedMessage.FirstMessage.GetType().ToString(), 0, System.Diagnostics.TraceEventType.Error, "Transport");
        }
      }
      else if (Logger.ShouldLog(0, System.Diagnostics.TraceEventType.Warning, "Transport"))
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendFormat("User was not found for this user token. This should only occur during multiple successive logins. Message: {0} Token: {1}", combinedMessage.FirstMessage.GetType().ToString(), ((IUserToken)combinedMessage.SecondMessage).ToString());
        Logger.Write(sb, 0, System.Diagnostics.TraceEventType.Warning, "Transport");
           
      }
    }

    private void DisconnectedEventHandler(SessionProxy sender)
    {
      // A fresh manager replaces the old one, so every token is forgotten on disconnect and a
      // client re-announces each user on its next send.
      _tokenManager = new UserTokenManager();
    }
  }  
}
