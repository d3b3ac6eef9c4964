using System.Windows.Forms;

namespace Torleren.Common
{
    /// <summary>
    /// Base class of the panes that an <see cref="OptionsSection"/> offers to edit its options.
    /// </summary>
    public abstract class OptionsPane : UserControl
    {
        /// <summary>
        /// Gets the name under which the pane is listed.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Writes the values shown in the pane back into its options section.
        /// </summary>
        public abstract void SaveOptions();
    }
}
