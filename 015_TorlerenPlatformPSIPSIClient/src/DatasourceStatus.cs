/*
 * Pairs a DatasourceStatusMessage with an ISession by passing both unchanged to the generic
 * PSIMessageWrapper base, adding no members.
 */
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.PSIClient
{
    internal sealed class DatasourceStatus :
        PSIMessageWrapper<DatasourceStatusMessage>
    {
        public DatasourceStatus(ISession session, DatasourceStatusMessage message)
            : base(session, message)
        {
        }
    }
}
