namespace Torleren.Common.DatabaseManagement
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Provides a cache of stored procedure parameters
    /// </summary>
    internal class ParameterCache 
    {
        /// <summary>
        /// A list of cached stored procedure parameters.
        /// </summary>
        private readonly Dictionary<string, IDataParameter[]> parameterCache = new Dictionary<string, IDataParameter[]>();

        /// <summary>
        /// Synchronization lock
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Obtains and sets the parameters for the given command. The new parameters are loaded if they are not already cached.
        /// </summary>
        /// <param name="connectionString">The connection string for which we are caching the parameters.</param>
        /// <param name="command">The command to discover commands for.</param>
        /// <param name="discoverAction">The action used to discover the parameters for the stored procedure.</param>
        public void SetParameters(string connectionString, DbCommand command, Action<DbCommand> discoverAction)
        {
            // Checks run outside the lock. The key is connection string plus CommandText, so the
            // same procedure on two databases is cached separately.
            ArgumentCheck.IsNotNullOrEmpty(connectionString, "connectionString");
            ArgumentCheck.IsNotNull(command, "command");
            ArgumentCheck.IsNotNull(discoverAction, "discoverAction");

            // We are accessing shared state so we lock it here
            lock (syncLock)
            {
                // Check and add happen under one lock, so two threads cannot both discover
                // parameters for the same key.
                if (isParameterSetCached(connectionString, command))
                { 
                    // set the parameters from the cache
                    addParametersFromCache(connectionString, command);
                }
                else
                {
                    // go to the database and get the new parameters 
                    discoverAction(command);

                    // create a copy of the parameters and save them into the cache.
                    IDataParameter[] originalParameters = createParameterCopy(command);
                    // The cache keeps its own clones, not the command's parameter objects, so
                    // later edits to this command's parameters never leak into the cache.
                    addParameterSetToCache(connectionString, command, originalParameters);
                }
            }
        }

        /// <summary>
        /// Clears the cached parameter set.
        /// </summary>
        public void Clear()
        {
            lock (syncLock)
            {
                parameterCache.Clear();
            }
        }

        /// <summary>
        /// Clones the original parameters.
        /// </summary>
        /// <param name="originalParameters">The original parameters.</param>
        /// <returns>A cloned array of the original parameters.</returns>
        private static IDataParameter[] cloneParameters(IDataParameter[] originalParameters)
        {
            // Every parameter must implement ICloneable; a cast failure here throws
            // InvalidCastException.
            IDataParameter[] clonedParameters = new IDataParameter[originalParameters.Length];

            for (int i = 0, originalParametersLength = originalParameters.Length; i < originalParametersLength; i++)
            {
                // Each caller gets fresh parameter objects, because one parameter instance cannot
                // belong to two commands at once.
                clonedParameters[i] = (IDataParameter)((ICloneable)originalParameters[i]).Clone();
            }

            return clonedParameters;
        }

        /// <summary>
        /// Adds the parameter set to cache.
        /// </summary>
        /// <param name="connectionString">The connection string for which the parameters are being cached.</param>
        /// <param name="command">The command to add to the cache.</param>
        /// <param name="parameters">The parameters to add to the cache.</param>
        private void addParameterSetToCache(string connectionString, IDbCommand command, IDataParameter[] parameters)
        {
            string storedProcedure = command.CommandText;
            string hashKey = createHashKey(connectionString, storedProcedure);
            // The indexer overwrites any existing entry with the same key instead of throwing.
            this.parameterCache[hashKey] = parameters;
        }

        /// <summary>
        /// Gets the cached parameter set.
        /// </summary>
        /// <param name="connectionString">The connection string for which we are caching these parameters.</param>
        /// <param name="command">The command.</param>
        /// <returns>A cloned set of cached parameters.</returns>
        private IDataParameter[] getCachedParameterSet(string connectionString, IDbCommand command)
        {
            string storedProcedure = command.CommandText;
            string hashKey = createHashKey(connectionString, storedProcedure);

            // Get from the cache
            IDataParameter[] cachedParms = this.parameterCache[hashKey];

            // Clone the array
            IDataParameter[] cachedParmsCloned = cloneParameters(cachedParms);

            return cachedParmsCloned;
        }

        /// <summary>
        /// Determines whether parameters are cached for the given command.
        /// </summary>
        /// <param name="connectionString">The connection string for which we are caching these parameters.</param>
        /// <param name="command">The command to get the parameters for.</param>
        /// <returns>
        ///    <c>true</c> if the command can use the cached parameters; otherwise, <c>false</c>.
        /// </returns>
        private bool isParameterSetCached(string connectionString, IDbCommand command)
        {
            string hashKey = createHashKey(connectionString, command.CommandText);

            return this.parameterCache.ContainsKey(hashKey);
        }

        /// <summary>
        /// Creates the hash key.
        /// </summary>
        /// <param name="connectionString">The connection string for which we are caching these parameters.</param>
        /// <param name="storedProcedure">The stored procedure.</param>
        /// <returns>The hash key used to cache and look up the command.</returns>
        private static string createHashKey(string connectionString, string storedProcedure)
        {
            // Example: "Server=a;Database=b" with "GetTags" gives the key
            // "Server=a;Database=b:GetTags".
            return connectionString + ':' + storedProcedure;
        }

        /// <summary>
        /// Adds the parameters to the given command that were previously cached.
        /// </summary>
        /// <param name="connectionString">The connection string for which we are caching these parameters.</param>
        /// <param name="command">The command to add parameters to.</param>
        private void addParametersFromCache(string connectionString, DbCommand command)
        {
            // Get from the system cache
            IDataParameter[] cachedParms = getCachedParameterSet(connectionString, command);

            // Add to the command object
            foreach (IDataParameter parameter in cachedParms)
            {
                // Parameters are appended, not replaced, so the command is expected to arrive with
                // an empty parameter list.
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Creates the a copy of the parameters that are part of the given command..
        /// </summary>
        /// <param name="command">The command to retrieve parameters from.</param>
        /// <returns>An array of IDataParameters that are owned by the given command.</returns>
        private static IDataParameter[] createParameterCopy(DbCommand command)
        {
            IDataParameterCollection originalParameters = command.Parameters;
            IDataParameter[] parameterSet = new IDataParameter[originalParameters.Count];
            // The command keeps its own parameters; only the clones made next are stored.
            originalParameters.CopyTo(parameterSet, 0);
            IDataParameter[] parameterSetCopy = cloneParameters(parameterSet);
            return parameterSetCopy;
        }
    }
}
