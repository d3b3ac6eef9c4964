/*
 * Extends the transport server contract with adding data sources and attaching sessions that
 * belong to named peer servers.
 */
using Torleren.Platform.PSI;

namespace Torleren.Platform.PSI.Server
{
    public interface IDSServer : Torleren.Platform.Transport.IServer
    {
        void AddDatasource(IDataSource dataSource);

        void AddPeerSession(Torleren.Platform.Transport.ISession session, string peerServerName);
    }
}
