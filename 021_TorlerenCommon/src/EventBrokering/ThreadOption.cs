namespace Torleren.Common.EventBrokering
{
    /// <summary>
    /// Describes the ThreadOption enumerator.
    /// </summary>
    /// <remarks>
    /// <para>
    ///     Governs how Events are handled in the Broker.
    /// </para>
    /// <para>
    /// <code>
    /// ThreadOption.Publisher
    /// </code>
    ///     Subscribers are run on the same thread of the publisher.  If the Publisher thread is a non-user interface thread
    ///     the this option should be used with caution as it may result in threading violations.
    /// </para>
    /// <para>
    /// <code>
    /// ThreadOption.Background
    /// </code>
    ///     The Subscribers are run on a background thread.  Using this option, the message may be delivered after Publisher
    ///     thread has completed it's code execution.
    /// </para>
    /// <para>
    /// <code>
    /// ThreadOption.UserInterface
    /// </code>  
    ///     The subscribers are run on the thread that is associated with the user interface.  This option can be used in any
    ///     scenario where the publisher thread may not be appropriate to make direct UI interaction with the user interface.  
    ///     For example, if the publisher kicks of a long process with abort options via a thread.  In this case, if the thread
    ///     needs to signal the user interface to redraw or act in some form, this option should be used.  Using this option, 
    ///     the message may be delivered after the Publisher thread has completed it's code execution.    
    /// </para>
    /// </remarks>
    public enum ThreadOption
    {
        /// <summary>
        /// Explicit values mean that adding or reordering members cannot renumber existing ones.
        /// Code that stores or casts these numbers therefore keeps working.
        /// </summary>
        Publisher = 0,
        Background = 1,
        UserInterface = 2
    }
}
