/*
 * Forwards session creation and release to a security web service client that a factory returns
 * for the host name "localhost". CreateSession sends the username and password and returns the
 * session id from the reply. ReleaseSession sends the username and session id back so the service
 * can end that session. Each method opens and disposes its own client, so the two calls share no
 * state.
 */
using System.Security;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    #region UserScopeService

    /// <summary>
    /// The implementation of the UserScope service.
    /// </summary>
    public class UserScopeService : IUserScopeService
    {
        #region IUserScopeService Members

        /// <summary>
        /// Creates the session.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>The session id.</returns>
        public string CreateSession(string username, string password)
        {
            // The using block disposes the client when the call returns or throws, so no client is
            // kept between calls.
            using (Torleren.Vellelia.WebServiceClients.Security.SecurityClient securityClient = Torleren.Vellelia.WebServiceClients.WebServiceClientFactory.GetSecurityClient("localhost"))
            {
                Torleren.Vellelia.WebServiceClients.Security.CreateSessionRequest sessionRequest = Vellelia.WebServiceClients.Security.SecurityClient.CreateCreateSessionRequest();
                sessionRequest.Username = username;
                sessionRequest.Password = password;
                // The session id is read from the reply inside the using block, so it is taken
                // before the client is disposed.
                return securityClient.Proxy.CreateSession(sessionRequest).Session.SessionID;
            }
        }

        /// <summary>
        /// Releases the session.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="sessionId">The session id.</param>
        public void ReleaseSession(string username, string sessionId)
        {
            using (Torleren.Vellelia.WebServiceClients.Security.SecurityClient securityClient = Torleren.Vellelia.WebServiceClients.WebServiceClientFactory.GetSecurityClient("localhost"))
            {
                Torleren.Vellelia.WebServiceClients.Security.ReleaseSessionRequest sessionRequest = Vellelia.WebServiceClients.Security.SecurityClient.CreateReleaseSessionRequest();
                // Sets fields on the Session object the request already carries instead of
                // assigning a new one.
                sessionRequest.Session.User = username;
                sessionRequest.Session.SessionID = sessionId;
                securityClient.Proxy.ReleaseSession(sessionRequest);
            }
        }

        #endregion
    }
    #endregion
}
