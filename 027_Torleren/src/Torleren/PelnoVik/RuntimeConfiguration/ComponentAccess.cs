/*
 * Wraps native configuration structures, reached through pointers, in managed objects and copies
 * names, addresses and numbers into managed values on demand.
 * SystemConfigurationWrapper.Initialise is the entry point: it initialises the runtime
 * configuration, creates the native system configuration, wraps each component by its kind and
 * collects the system's network points. Server and connector wrappers share CopyNetworkPoints to
 * fill their own network point lists, and the connector also wraps each of its data sources.
 * GetEnvStr reads one parameter value through a fixed-size stack buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torleren.Runtime.Configuration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class TorlerenComponentWrapper
    {
        /// <summary>
        /// Each call builds a new managed string from the native field.
        /// </summary>
        public unsafe string GetName() { return new string(m_pComponent->Name); }

        public unsafe string GetCluster() { return new string(m_pComponent->Cluster); }

        public unsafe int GetPort() { return m_pComponent->Port; }

        public unsafe int GetCPU() { return m_pComponent->Cpu; }

        /// <summary>
        /// Appends without clearing, so calling it twice duplicates the entries. A zero
        /// NetworkPointCount adds nothing.
        /// </summary>
        internal static unsafe void CopyNetworkPoints(TorlerenComponent* component, List<NetworkPointWrapper> list)
        {
            for (int i = 0; i < component->NetworkPointCount; i++)
                list.Add(new NetworkPointWrapper { Name = new string(component->NetworkPoints[i].Name), NetworkAddress = new string(component->NetworkPoints[i].Address) });
        }
    }

    public partial class TorlerenServerWrapper
    {
        /// <summary>
        /// Hides object.GetType. The native number is cast directly, so a value outside the enum
        /// still casts without error.
        /// </summary>
        public new unsafe ServerTypeWrapper GetType() { return (ServerTypeWrapper)m_pComponent->ServerType; }

        unsafe void copyNetworkPointList() { CopyNetworkPoints(m_pComponent, m_pNetworkPointList); }
    }

    public partial class TorlerenConnectorWrapper
    {
        unsafe void copyDatasourceInstanceList()
        {
            // Each data source wrapper holds a pointer into the component's native array, which is
            // valid only while that native memory lives.
            for (int i = 0; i < m_pComponent->DatasourceCount; i++)
                m_pDatasourceInstances.Add(new TorlerenDatasourceInstanceWrapper(this, &m_pComponent->Datasources[i]));
        }

        unsafe void copyNetworkPointList() { CopyNetworkPoints(m_pComponent, m_pNetworkPointList); }
    }

    public partial class SystemConfigurationWrapper
    {
        /// <summary>
        /// Initialises the runtime configuration with the ini path and project, and builds the
        /// component and network point lists. Returns false when the configuration cannot be read.
        /// </summary>
        public unsafe Boolean Initialise()
        {
            // A repeated call returns true at once, without rebuilding or duplicating the lists.
            if (m_Initialised)
                return true;
            // The runtime configuration must be initialised before the native system configuration
            // is created.
            if (!RuntimeConfigurationWrapper.Initialise(m_torlerenINIpath, m_projectPath))
                return false;
            m_pSystemConfig = NativeMethods.CreateSystemConfiguration();
            if (m_pSystemConfig == null)
                return false;
            for (int i = 0; i < m_pSystemConfig->ComponentCount; i++)
            {
                TorlerenComponent* component = &m_pSystemConfig->Components[i];
                // Kind 0 becomes a client and kind 1 a server. Any other kind, for example 2 or 7,
                // becomes a connector.
                TorlerenComponentWrapper wrapper =
                    component->Kind == 0 ? new TorlerenClientWrapper((TorlerenClient*)component)
                    : component->Kind == 1 ? new TorlerenServerWrapper((TorlerenServer*)component)
                    : (TorlerenComponentWrapper)new TorlerenConnectorWrapper((TorlerenConnector*)component);
                m_pAllComponentList.Add(wrapper);
                // Components with a nonzero Mine also go into the own-component list, so that list
                // is always a subset of the full list.
                if (component->Mine != 0)
                    m_pMyComponentList.Add(wrapper);
            }
            for (int i = 0; i < m_pSystemConfig->NetworkPointCount; i++)
                m_pNetworkPointList.Add(new NetworkPointWrapper { Name = new string(m_pSystemConfig->NetworkPoints[i].Name), NetworkAddress = new string(m_pSystemConfig->NetworkPoints[i].Address) });
            // Set only after every list is filled. A failed call leaves it false, so a later call
            // tries again.
            m_Initialised = true;
            return true;
        }
    }

    public partial class TorlerenParameterWrapper
    {
        /// <summary>
        /// The value of key in section, or data when it is absent.
        /// </summary>
        unsafe public static string GetEnvStr(string section, string key, string data)
        {
            // The buffer size of 1024 is passed alongside the buffer, so the two numbers must
            // change together.
            SByte* buffer = stackalloc SByte[1024];
            GetEnvStrBuf(section, key, buffer, 1024, data);
            return new string(buffer);
        }
    }
}
