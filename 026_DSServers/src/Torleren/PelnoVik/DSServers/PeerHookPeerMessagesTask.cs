/*
 * Queued task that registers the peer message callback and its user data pointer with the shared
 * peer driver communications.
 */
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.DSServers
{
    public partial class PeerHookPeerMessagesTask : BaseTask
    {
        protected unsafe override void ExecuteTask()
        {
            // IODataSource.IOPeerDriverComms must be assigned before this task runs.
            IODataSource.IOPeerDriverComms.RegisterMessageHandler(m_userData, m_peerMsgCallback);
        }

        private unsafe void* m_userData;
    }
}
