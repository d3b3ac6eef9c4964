using System.Windows.Forms;

namespace Torleren.Common
{
    /// <summary>
    /// Exposes the pane's controls so tests can set them directly. The three radio buttons
    /// correspond to the Local, Utc and Specific display options, and TimeZoneCombo applies to
    /// Specific.
    /// </summary>
    public interface IVisualizationOptionsPaneTest
    {
        /// <summary>
        /// Gets the radio button for local time mode display.
        /// </summary>
        /// <value>The radio button corresponding to local time display mode.</value>
        RadioButton LocalRadioButton { get; }

        /// <summary>
        /// Gets the radio button for UTC time display mode.
        /// </summary>
        /// <value>The radio button corresponding to UTC time display mode.</value>
        RadioButton UtcRadioButton { get; }

        /// <summary>
        /// Gets the radio button for specific time zone time display mode.
        /// </summary>
        /// <value>The radio button corresponding to specific time display mode.</value>
        RadioButton SpecificRadioButton { get; }

        /// <summary>
        /// Gets the combo-box used to select the time zone.
        /// </summary>
        /// <value>The combo-box with the available time zones.</value>
        ComboBox TimeZoneCombo { get; }

        /// <summary>
        /// Gets the check-box to show advanced properties.
        /// </summary>
        /// <value>The check-box to show advanced properties.</value>
        CheckBox ShowAdvancedProperties { get; }

        /// <summary>
        /// Gets the display name for this option pane.
        /// </summary>
        string DisplayName { get; }
    }
}
