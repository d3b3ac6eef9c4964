/*
 * Holds the system configuration as a native SystemConfiguration pointer plus three managed lists
 * of component and network point wrappers, and answers queries about it. The constructor only
 * stores the two paths and creates empty lists. The query methods read the native pointer and the
 * m_Initialised flag. Dispose and the finalizer both go through cleanup, which empties the lists,
 * frees the native object and resets the flag; cleanup can run more than once because it sets the
 * pointer to null.
 */
using System;
using System.Collections.Generic;
using Torleren.PelnoVik.RuntimeConfiguration;
using System.Runtime.ExceptionServices;
using Torleren.Runtime.Configuration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class SystemConfigurationWrapper : IDisposable
    {
        List<TorlerenComponentWrapper> m_pAllComponentList;
        List<TorlerenComponentWrapper> m_pMyComponentList;
        List<NetworkPointWrapper> m_pNetworkPointList;
        unsafe SystemConfiguration* m_pSystemConfig;
        string m_torlerenINIpath;
        string m_projectPath;
        Boolean m_Initialised;

        public SystemConfigurationWrapper(string commandLineOptions, string projectPath)
        {
            m_Initialised = false;
            // Store the path of the Torleren.ini file
            if (commandLineOptions == null)
                throw new ArgumentNullException("torlerenINIpath");
            if (projectPath == null)
                throw new ArgumentNullException("projectPath");

            m_torlerenINIpath = commandLineOptions;
            m_projectPath = projectPath;
            m_pAllComponentList = new List<TorlerenComponentWrapper>();
            m_pMyComponentList = new List<TorlerenComponentWrapper>();
            m_pNetworkPointList = new List<NetworkPointWrapper>();
        }
        ~SystemConfigurationWrapper()
        {
            cleanup();
        }

        /// <summary>
        /// Returns the live list, so a caller's changes affect this object and cleanup empties the
        /// list the caller holds.
        /// </summary>
        public List<TorlerenComponentWrapper> GetComponentList()
        {
            return m_pAllComponentList;
        }
        public List<TorlerenComponentWrapper> GetMyComponentList()
        {
            return m_pMyComponentList;
        }
        public List<NetworkPointWrapper> GetNetworkPointList()
        {
            return m_pNetworkPointList;
        }
		
		unsafe public List<TorlerenDatasourceInstanceWrapper> GetDatasources(String connectorName)
        {
            // A null or empty name throws ArgumentException. Otherwise the first connector whose
            // GetName matches, ignoring case, wins, and a null return means no connector matched.
            if (connectorName != null && connectorName != string.Empty)
            {
                for (int i = 0; i < m_pAllComponentList.Count; i++)
                {
                    // Components that are not a TorlerenConnectorWrapper become null through as
                    // and are skipped.
                    TorlerenConnectorWrapper connector =
                        m_pAllComponentList[i] as TorlerenConnectorWrapper;
                    if (connector != null &&
                        string.Compare(connector.GetName(), connectorName, true) == 0)
                    {
                        List<TorlerenDatasourceInstanceWrapper> datasourceInstanceList =
                            connector.GetDatasourceInstances();
                        return datasourceInstanceList;
                    }

                }
                GC.KeepAlive(this);
            }
            else throw new ArgumentException("connectorName");
            return null;
        }
        unsafe public Boolean IsMultiProcess()
        {
            Boolean retBool;
            // Before initialisation the native call is skipped and false is returned, so a
            // possibly null pointer is not passed to it.
            if (m_Initialised)
                retBool = NativeMethods.IsMultiProcess(m_pSystemConfig);
            else
                retBool = false;
            GC.KeepAlive(this);
            return retBool;
        }
        unsafe public Boolean IsNetworkingEnabled()
        {
            Boolean retBool;
            if (m_Initialised)
                retBool = NativeMethods.IsNetworkingEnabled(m_pSystemConfig);
            else
                retBool = false;
            GC.KeepAlive(this);
            return retBool;
        }
        unsafe public Boolean IsMyDuplicateServer()
        {
            // Unlike IsMultiProcess and IsNetworkingEnabled, this passes m_pSystemConfig without
            // checking m_Initialised.
            Boolean retBool = NativeMethods.IsMyDuplicateServer(m_pSystemConfig);
            GC.KeepAlive(this);
            return retBool;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        unsafe void cleanup()
        {
            if (m_pAllComponentList != null) m_pAllComponentList.Clear();
            if (m_pMyComponentList != null) m_pMyComponentList.Clear();
            if (m_pNetworkPointList != null) m_pNetworkPointList.Clear();

            // The pointer is copied to a local here and the field is set to null after the delete,
            // so a repeated cleanup finds null and frees nothing again.
            SystemConfiguration* pSystemConfig = m_pSystemConfig;
            if (pSystemConfig != null)
            {
                // This deallocation runs while pSystemConfig is still valid, so it has to come
                // before the delete.
                NativeMethods.DeallocateUnusedSingleServerList(pSystemConfig);
                NativeMethods.delete(pSystemConfig, 0xd8);
                m_pSystemConfig = null;
            }
            m_Initialised = false;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(Boolean disposing)
        {
            // Both branches call cleanup, so disposing and finalizing do the same work.
            if (disposing)
            {
                cleanup();
            }
            else
            {
                cleanup();
            }
        }
    }
}
