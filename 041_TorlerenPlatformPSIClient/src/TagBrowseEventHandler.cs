namespace Torleren.Platform.PSI.Client
{
    using System;

    using Torleren.Platform.PSI.Interfaces;
    using Torleren.Platform.PSI.Messages.V1;
    using Torleren.Platform.Tasks;

    /// <summary>
    /// Delegate invoked when a tag browse connects or disconnects
    /// </summary>
    /// <param name="sender">The tag browse that raised the event</param>
    public delegate void TagBrowseEventHandler(ITagBrowse sender);
}
