/*
 * Queued task that registers the peer validation and validation-acknowledge callbacks, with their
 * user data pointer, on the shared peer driver communications.
 */
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.DSServers
{
    public partial class PeerHookPeerValidationTask : BaseTask
    {
        protected unsafe override void ExecuteTask()
        {
            IODataSource.IOPeerDriverComms.RegisterPeerValidatorHandler(m_userData, m_peerValidationCallback, m_peerValidationAckCallback);
        }

        private unsafe void* m_userData;
    }
}
