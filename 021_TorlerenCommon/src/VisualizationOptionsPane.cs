/*
 * Edits a VisualizationOptions object through a pane with local, UTC and specific time zone
 * choices, a sorted time zone list and an advanced-features check box. OnLoad copies the options
 * into the controls, SaveOptions copies the controls back into the options object given to the
 * constructor, and the event handlers keep the radio buttons and the list in step in between. An
 * explicit test interface exposes the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Torleren.Common.Globalization;

namespace Torleren.Common
{
    /// <summary>
    /// Options pane for the visualization settings, such as the time zone used to display dates and times.
    /// </summary>
    public sealed partial class VisualizationOptionsPane : OptionsPane, IVisualizationOptionsPaneTest
    {
        private readonly VisualizationOptions options;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationOptionsPane"/> class.
        /// </summary>
        /// <param name="options">The visualization options to edit.</param>
        public VisualizationOptionsPane(VisualizationOptions options)
        {
            // The null check runs before InitializeComponent, so no controls are built for a pane
            // without options.
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            this.options = options;
            InitializeComponent();
        }

        /// <summary>
        /// Gets the display name of the pane.
        /// </summary>
        public override string DisplayName
        {
            get { return "Visualization"; }
        }

        /// <summary>
        /// Fills the time zone list and shows the current options.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                // Redraw is suspended while items are added; the finally block ends the update
                // even if loading a zone or reading an option throws.
                timeZoneCombo.BeginUpdate();

                List<TimeZoneInformation> zones = new List<TimeZoneInformation>(TimeZoneInformation.GetAvailableZones());
                // Sort relies on the default comparer of TimeZoneInformation.
                zones.Sort();

                foreach (TimeZoneInformation zone in zones)
                {
                    int index = timeZoneCombo.Items.Add(zone);
                    // Reference equality: only the very instance returned by CurrentTimeZone is
                    // preselected, not an equal copy.
                    if (ReferenceEquals(zone, TimeZoneInformation.CurrentTimeZone))
                    {
                        timeZoneCombo.SelectedIndex = index;
                        timeZoneCombo.Text = zone.DisplayName;
                    }
                }

                // An option value outside these three cases leaves the designer default, Local,
                // checked.
                switch (options.TimeZoneDisplayOption)
                {
                    case TimeZoneDisplayOption.Local:
                        localRadioButton.Checked = true;
                        break;
                    case TimeZoneDisplayOption.Utc:
                        utcRadioButton.Checked = true;
                        break;
                    case TimeZoneDisplayOption.Specific:
                        specificRadioButton.Checked = true;
                        timeZoneCombo.SelectedItem = TimeZoneInformation.FromId(options.TimeZoneId);
                        break;
                }

                showAdvancedFeaturesCheckBox.Checked = options.ShowAdvancedFeatures;
            }
            finally
            {
                timeZoneCombo.EndUpdate();
            }
        }

        /// <summary>
        /// Saves the selected options.
        /// </summary>
        public override void SaveOptions()
        {
            // When neither Local nor UTC is checked, the option is Specific; the zone id is stored
            // from the list selection in every case.
            if (localRadioButton.Checked)
            {
                options.TimeZoneDisplayOption = TimeZoneDisplayOption.Local;
            }
            else if (utcRadioButton.Checked)
            {
                options.TimeZoneDisplayOption = TimeZoneDisplayOption.Utc;
            }
            else
            {
                options.TimeZoneDisplayOption = TimeZoneDisplayOption.Specific;
            }
            options.TimeZoneId = ((TimeZoneInformation)timeZoneCombo.SelectedItem).Id;
            options.ShowAdvancedFeatures = showAdvancedFeaturesCheckBox.Checked;
        }

        /// <summary>
        /// Opening the list implies a specific zone, so the Specific radio button is checked.
        /// </summary>
        private void timeZoneCombo_DropDown(object sender, EventArgs e)
        {
            specificRadioButton.Checked = true;
        }

        /// <summary>
        /// Runs on both checking and unchecking, since it does not test Checked, and selects the
        /// zone with id GMT Standard Time.
        /// </summary>
        private void utcRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            timeZoneCombo.SelectedItem = TimeZoneInformation.FromId("GMT Standard Time");
        }

        /// <summary>
        /// Like the UTC handler, this also runs when the button is unchecked, reselecting the zone
        /// from CurrentTimeZone.
        /// </summary>
        private void localRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            timeZoneCombo.SelectedItem = TimeZoneInformation.CurrentTimeZone;
        }

        /// <summary>
        /// Explicit interface members expose the controls only through
        /// IVisualizationOptionsPaneTest, not on the pane's public surface.
        /// </summary>
        RadioButton IVisualizationOptionsPaneTest.LocalRadioButton
        {
            get { return localRadioButton; }
        }

        RadioButton IVisualizationOptionsPaneTest.UtcRadioButton
        {
            get { return utcRadioButton; }
        }

        RadioButton IVisualizationOptionsPaneTest.SpecificRadioButton
        {
            get { return specificRadioButton; }
        }

        ComboBox IVisualizationOptionsPaneTest.TimeZoneCombo
        {
            get { return timeZoneCombo; }
        }

        CheckBox IVisualizationOptionsPaneTest.ShowAdvancedProperties
        {
            get { return showAdvancedFeaturesCheckBox; }
        }

        string IVisualizationOptionsPaneTest.DisplayName
        {
            get { return DisplayName; }
        }
    }
}
