using System;
using System.Collections.Generic;
using Torleren.PelnoVik.InterProcessComms;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Interface for controlling Torleren configuration
    /// </summary>
    public interface ITorlerenConfiguration
    {
        /// <summary>
        /// The full path to the Torleren.INI file
        /// </summary>
        String INIPath { get; }
        /// <summary>
        /// Can this instance be Shutdown
        /// </summary>
        bool AccessShutdown { get; }
        /// <summary>
        /// Can this instance super Shutdown with /k argument
        /// </summary>
        bool AccessKernel { get; }
        /// <summary>
        /// Can this instance cancel Shutdown
        /// </summary>
        bool AccessCancel { get; }
        /// <summary>
        /// Hide the console window
        /// </summary>
        bool Hidden { get; }
        /// <summary>
        /// The full path to the Torleren project
        /// </summary>
        String ProjectPath { get; }
        /// <summary>
        /// The Torleren bin path
        /// </summary>
        String BinPath { get; }
        /// <summary>
        /// Shuts down all Torleren Processes and exit Runtime Manager after the shutdown.
        /// </summary>
        bool ExitAfterShutdown { get; }
        /// <summary>
        /// The Torleren project is compiled
        /// </summary>
        bool Compiled { get; }
        /// <summary>
        /// The Torleren project name
        /// </summary>
        String ProjectName { get; }

        /// <summary>
        /// The multi process flag is enabled
        /// </summary>
        bool MultiProcess { get; }

        /// <summary>
        /// The length of time before Runtime Manager will automatically restart a Torleren process if it stops
        /// </summary>
        TimeSpan AutoRestartTrigger { get; }

        /// <summary>
        /// The number of consecutive 'Not Responding' checks that must be received before an error condition is reported.
        /// The total time delay before an error condition is reported is calculated as:
        ///     NotRespondingRetries * (NotRespondingTimeout + refresh rate)
        /// </summary>
        int NotRespondingRetries { get; }

        /// <summary>
        /// The command line arguments
        /// </summary>
        string[] CommandLineArgs { get; }

        /// <summary>
        /// Get the Torleren process details
        /// </summary>
        List<TorlerenProcessDetails> ProcessDetails { get; }

        /// <summary>
        /// The Torleren project timestamps. The last write timestamp for all files in 'Data', 'Generic' directories
        /// </summary>
        string ProjectTimestamp { get; }

        /// <summary>
        /// True when the settings behind this interface differ from those last loaded. The
        /// interface fixes no baseline or comparison rule, so implementations decide both; callers
        /// should not assume the check has no side effects.
        /// </summary>
        bool HasConfigurationChanged();
        /// <summary>
        /// True when the project itself has changed, as opposed to the configuration settings
        /// above. ProjectTimestamp, the last write time across the Data and Generic files, is the
        /// value exposed here for tracking such changes.
        /// </summary>
        bool HasProjectChanged();
        /// <summary>
        /// Reloads the configuration using the given command line arguments; CommandLineArgs is the
        /// property that exposes arguments afterwards. The interface sets no rule for a null or
        /// empty array, so implementations must define that case.
        /// </summary>
        void ResetConfiguration(string[] cmdLineArgs);
    }
   
}
