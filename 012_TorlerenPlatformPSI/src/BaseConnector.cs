/*
 * Keeps a registry of named datasources, each with a priority and a sequential integer id, and
 * answers tag lookups by querying the registered datasources in turn. Registration and
 * unregistration take the writer lock, while lookups and shutdown take the reader lock. The three
 * name-keyed dictionaries are added to and removed from together, so a name in one is in all
 * three. Unregistered datasources wait in a queue until Shutdown freezes them, and FinaliseService
 * calls Shutdown. Subclasses supply static tag updates, status handling and the listener session.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.PSI.Settings;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.Collections;
using Torleren.Platform.Threading;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
    [ImplementsService(typeof(IConnector))]
    [ServiceImplementer]
    public abstract class BaseConnector : ServiceProviderDescriptor, IConnector,IService
    {
        private const string _connectorNameProp = "connectorName";
        private string _connectorName;
        private readonly int _writerLockTimeout;
        private readonly int _readerLockTimeout;
        private ServiceState _serviceState;
        /// <summary>
        /// Last id handed out. It starts at -1 so the first registered datasource gets 0. Ids only
        /// grow: register A and B to get 0 and 1, unregister A, then register C and it gets 2, so a
        /// removed id is never reused.
        /// </summary>
        private int _currentDatasourceHash = -1;
        private KeyNotFoundNullReturnDictionary<string, IDatasource> _datasources;
        private KeyNotFoundNullReturnDictionary<string, Int16> _datasourcePriorities;
        private KeyNotFoundNullReturnDictionary<string, int> _datasourceHashMap;
        /// <summary>
        /// Datasources removed by UnregisterDatasource that have not yet been frozen; Shutdown
        /// drains this list.
        /// </summary>
        private List<IDatasource> _datasourcesToShutdown;


        private IReaderWriterLock _rwl;

        protected BaseConnector()
        {
            _rwl = new ReaderWriterLockWrapper();
            _datasources = new KeyNotFoundNullReturnDictionary<string, IDatasource>();
            _datasourcesToShutdown = new List<IDatasource>();
            _datasourcePriorities = new KeyNotFoundNullReturnDictionary<string, Int16>();
            _datasourceHashMap = new KeyNotFoundNullReturnDictionary<string, int>();

            // Lock timeouts come from application settings when available; the connector name read
            // here is replaced in InitialiseService.
            BaseConnectorSettings settings = BaseConnectorSettings.Default;

            if (settings != null)
            {
                _connectorName = settings.ConnectorName;
                _writerLockTimeout = settings.WriterLockTimeout;
                _readerLockTimeout = settings.ReaderLockTimeout;
            }
            else
            {
                // Fallback when no settings object exists: an empty name and 5000 for both lock
                // timeouts.
                _connectorName = String.Empty;
                _writerLockTimeout = 5000;
                _readerLockTimeout = 5000;
            }

            _serviceState = ServiceState.UnInitialised;
        }

        public string ConnectorName
        {
            get
            {
                return _connectorName;
            }
        }

        public ClusterReference Cluster
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public ISession Listener
        {
            get 
            {
                return _listener;
            }
        }

        public void RegisterDatasource(string name, Int16 priority, IDatasource datasource)
        {
            // An ApplicationException raised while locking or adding is caught and ignored, so the
            // caller gets no signal and the datasource is simply not registered.
            try
            {
                _rwl.AcquireWriterLock(_writerLockTimeout);
                try
                {
                    // A name that is already registered is left unchanged, so re-registering
                    // cannot alter its datasource, priority or id.
                    if (_datasources[name] == null)
                    {
                        _datasources.Add(name, datasource);
                        _datasourcePriorities.Add(name, priority);
                        // Pre-increment gives the new entry the next id after the last one issued.
                        _datasourceHashMap.Add(name, ++_currentDatasourceHash);
                    }
                }
                finally
                {
                    _rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException exc) { }
        }

        public void UnregisterDatasource(string name)
        {
            try
            {
                _rwl.AcquireWriterLock(_writerLockTimeout);
                try
                {
                    IDatasource ds = _datasources[name];

                    if (ds != null)
                    {
                        // Prevents the same instance from being frozen twice if it was registered
                        // under two names and both names are removed.
                        if (!_datasourcesToShutdown.Contains(ds))
                        {
                            _datasourcesToShutdown.Add(ds);
                        }
                        // All three maps drop the name together, so later lookups report it as
                        // absent, for example -1 from GetHashCodeForDatasource.
                        _datasources.Remove(name);
                        _datasourcePriorities.Remove(name);
                        _datasourceHashMap.Remove(name);
                    }
                }
                finally
                {
                    _rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException exc) { }
        }

        protected ICollection<IDatasource> Datasources
        {
            get
            {
                return _datasources.Values;
            }
        }

        public void Shutdown(ConnectorShutdownMode mode)
        {
            try
            {
                _rwl.AcquireReaderLock(_readerLockTimeout);
                try
                {
                    // Only queued, already-unregistered datasources are frozen here; datasources
                    // that are still registered are not touched.
                    foreach (IDatasource ds in _datasourcesToShutdown)
                        ds.Shutdown(DatasourceShutdownMode.Freeze);

                    _datasourcesToShutdown.Clear();
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException exc) { }
        }

        public virtual void InitialiseService()
        {
            // Clears any name taken from settings, so after initialisation the name is empty
            // unless the host environment supplies "connectorName".
            _connectorName = String.Empty;

            if (HostEnvironment != null && HostEnvironment.ContainsKey(_connectorNameProp))
            {
                _connectorName = HostEnvironment[_connectorNameProp];
            }
        }

        public virtual void FinaliseService()
        {
            Shutdown(ConnectorShutdownMode.DisconnectOnly);
        }

        public ServiceState ServiceState
        {
            get
            {
                return _serviceState;
            }
        }

        public int GetHashCodeForDatasource(string datasourceName)
        {
            // Stays 0 when an ApplicationException is caught before the lookup, so a failed call
            // returns 0, which is also the id of the first datasource registered.
            int retVal = 0;
            try
            {
                _rwl.AcquireReaderLock(_readerLockTimeout);
                try
                {
                    // Names that are not registered give -1, which is never a registered id.
                    if (!_datasourceHashMap.ContainsKey(datasourceName))
                    {
                        return -1;
                    }
                    retVal = _datasourceHashMap[datasourceName];
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }

            }
            catch (ApplicationException exc) { }
            return retVal;
        }



        #region IConnector Members

        public bool TagExists(TagReference reference, out IDatasource datasourceTheTagExistsIn, out int datasourceHash, out Int16 priority)
        {
            bool result = false;
            datasourceTheTagExistsIn = null;
            priority = 0;
            datasourceHash = -1;
            try
            {
                _rwl.AcquireReaderLock(_readerLockTimeout);
                try
                {

                    // Datasources are tried in the dictionary's key order rather than by priority,
                    // and the first match wins; the priority is only reported back to the caller.
                    foreach (string dsName in _datasources.Keys)
                    {
                        IDatasource ds = _datasources[dsName];
                        // A datasource that reports dynamic tag support must also implement
                        // ITagResolver for this cast to succeed.
                        if (ds.SupportsDynamicTags && ((ITagResolver)ds).TagExists(reference))
                        {
                            priority = _datasourcePriorities[dsName];
                            datasourceHash = _datasourceHashMap[dsName];
                            datasourceTheTagExistsIn = ds;
                            result = true;
                            break;
                        }
                    }
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException exc) { }
            return result;
        }

        public ITag ResolveTag(TagReference reference, out IDatasource datasourceTheResolvegTagIsIn, out int datasourceHash, out Int16 priority)
        {
            ITag resolvedTag = null;
            datasourceTheResolvegTagIsIn = null;
            // Out values stay at null, -1 and 0 when no datasource resolves the reference.
            datasourceHash = -1;
            priority = 0;
            try
            {
                _rwl.AcquireReaderLock(_readerLockTimeout);
                try
                {

                    foreach (string dsName in _datasources.Keys)
                    {
                        IDatasource ds = _datasources[dsName];
                        if (ds.SupportsDynamicTags)
                        {
                            // A null result means this datasource could not resolve the reference,
                            // so the loop moves on to the next one.
                            resolvedTag = ((ITagResolver)ds).ResolveTag(reference);
                            if (resolvedTag != null)
                            {
                                priority = _datasourcePriorities[dsName];
                                datasourceHash = _datasourceHashMap[dsName];
                                datasourceTheResolvegTagIsIn = ds;
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException exc) { }
            return resolvedTag;
        }

        /// <summary>
        /// Returned by Listener; nothing in this class assigns it.
        /// </summary>
        protected ISession _listener;

        /// <summary>
        /// Implemented by subclasses to update the named static tags belonging to the given
        /// datasource.
        /// </summary>
        public abstract void UpdateStaticTags(IDatasource datasource, IList<string> tagNames);

        public abstract void UpdateDataSourceStatus(object sender);


        #endregion
    }
}
