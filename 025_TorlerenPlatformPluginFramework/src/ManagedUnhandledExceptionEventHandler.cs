using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Handles an unhandled exception of the application domain that hosts the plugins.
    /// </summary>
    /// <param name="message">The exception's message and stack trace, or empty when the thrown object is not an Exception.</param>
    public delegate void ManagedUnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e, string message);
}
