/*
 * Defines the contract of a service that opens and releases user sessions, and a client whose
 * Proxy channel calls it. Callers build requests with the static factory methods; ReleaseSession
 * takes a Session object like the one that CreateSession returns. Disposing the client closes it,
 * or aborts it when the channel has faulted.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torleren.Vellelia.WebServiceClients.Security
{
    /// <summary>The security service: opens and releases user sessions.</summary>
    [ServiceContract(Namespace = "http://www.torleren.com/Vellelia/WebServices/Security")]
    public interface ISecurity
    {
        [OperationContract]
        CreateSessionResponse CreateSession(CreateSessionRequest request);

        [OperationContract]
        ReleaseSessionResponse ReleaseSession(ReleaseSessionRequest request);
    }

    /// <summary>A client of the security service; Proxy makes the calls.</summary>
    public class SecurityClient : ClientBase<ISecurity>, IDisposable
    {
        public SecurityClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Returns the client's single channel, so calls made through it share the state that
        /// Dispose checks.
        /// </summary>
        public ISecurity Proxy
        {
            get { return Channel; }
        }

        public static CreateSessionRequest CreateCreateSessionRequest()
        {
            return new CreateSessionRequest();
        }

        /// <summary>A request with its session created.</summary>
        public static ReleaseSessionRequest CreateReleaseSessionRequest()
        {
            // The Session is created here so that callers can set SessionID and User without a
            // null check.
            return new ReleaseSessionRequest { Session = new Session() };
        }

        public void Dispose()
        {
            // In WCF, Close on a faulted channel throws, so a faulted client is aborted instead;
            // this keeps a using block from replacing the original error.
            if (State == CommunicationState.Faulted) Abort(); else Close();
        }
    }

    public class Session
    {
        public string SessionID { get; set; }
        public string User { get; set; }
    }

    public class CreateSessionRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class CreateSessionResponse
    {
        public Session Session { get; set; }
    }

    public class ReleaseSessionRequest
    {
        public Session Session { get; set; }
    }

    public class ReleaseSessionResponse
    {
    }
}
