/*
 * Structs mirroring a native system configuration. The configuration holds counted arrays of
 * components and network points, and each component holds its own counted arrays of network points
 * and datasource instances. Names are fixed 64-byte buffers.
 */
namespace Torleren.Runtime.Configuration
{
    /// <summary>
    /// The native system configuration structures of Torleren.dll (stand-in: stubs/native/Torleren),
    /// laid out as that library writes them. Kind: 0 client, 1 server, 2 connector.
    /// </summary>
    public unsafe struct TorlerenComponent
    {
        public int Kind, ServerType, Port, Cpu, Mine;
        public fixed sbyte Name[64];
        public fixed sbyte Cluster[64];
        /// <summary>
        /// Each count gives the number of elements at the pointer that follows it, so the two must
        /// be read together.
        /// </summary>
        public int NetworkPointCount;
        public NetworkPoint* NetworkPoints;
        public int DatasourceCount;
        public TorlerenDatasourceInstance* Datasources;
    }

    public struct TorlerenClient { public TorlerenComponent Component; }

    public struct TorlerenServer { public TorlerenComponent Component; }

    public struct TorlerenConnector { public TorlerenComponent Component; }

    public unsafe struct TorlerenDatasourceInstance { public fixed sbyte Name[64]; }

    public unsafe struct NetworkPoint
    {
        public fixed sbyte Name[64];
        public fixed sbyte Address[64];
    }

    public unsafe struct SystemConfiguration
    {
        /// <summary>
        /// These three fields are ints used as flags rather than bools.
        /// </summary>
        public int MultiProcess, NetworkingEnabled, DuplicateServer;
        public int ComponentCount;
        public TorlerenComponent* Components;
        public int NetworkPointCount;
        public NetworkPoint* NetworkPoints;
    }
}
