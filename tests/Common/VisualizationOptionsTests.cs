/*
 * Checks the visualization options and their options pane against a user options file with a
 * unique name. The file is deleted from the user application data folder afterwards. Each check
 * shows the pane on a form and inspects it through IVisualizationOptionsPaneTest. It then saves
 * the pane back into the options before closing, so changes made in the pane reach the options
 * object.
 */
using System.IO;
using System.Windows.Forms;
using Torleren.Common;
using Torleren.Common.Globalization;
using Xunit;

namespace Torleren.Common.Tests
{
    public class VisualizationOptionsTests
    {
        [Fact]
        public void PaneShowsTheZonesAndSavesTheChoice()
        {
            // The GUID keeps each run's file apart, so no earlier choices leak in and the finally
            // block deletes only this file.
            string fileName = "CommonTests." + System.Guid.NewGuid().ToString("N") + ".options.config";
            VisualizationOptions options = new VisualizationOptions(new OptionsManager(fileName, OptionsType.User));
            try
            {
                Assert.Equal(TimeZoneDisplayOption.Local, options.TimeZoneDisplayOption);
                showPane(options, controls =>
                {
                    Assert.Equal(TimeZoneInformation.GetAvailableZones().Length, controls.TimeZoneCombo.Items.Count);
                    Assert.True(controls.LocalRadioButton.Checked);
                    Assert.Same(TimeZoneInformation.CurrentTimeZone, controls.TimeZoneCombo.SelectedItem);
                });
                Assert.Same(TimeZoneInformation.CurrentTimeZone, options.TimeZoneInformation);

                // Changing the option and zone id in code before the second showing checks that
                // the pane takes its starting state from the options.
                options.TimeZoneDisplayOption = TimeZoneDisplayOption.Specific;
                options.TimeZoneId = "GMT Standard Time";
                showPane(options, controls =>
                {
                    Assert.Equal("Visualization", controls.DisplayName);
                    Assert.True(controls.SpecificRadioButton.Checked);
                    Assert.Same(TimeZoneInformation.FromId("GMT Standard Time"), controls.TimeZoneCombo.SelectedItem);
                    // Choosing Local moves the combo to the current zone. After Utc is chosen and
                    // saved, the options still hold the GMT zone, as the asserts after the pane
                    // show.
                    controls.LocalRadioButton.Checked = true;
                    Assert.Same(TimeZoneInformation.CurrentTimeZone, controls.TimeZoneCombo.SelectedItem);
                    controls.UtcRadioButton.Checked = true;
                    controls.ShowAdvancedProperties.Checked = true;
                });

                Assert.Equal(TimeZoneDisplayOption.Utc, options.TimeZoneDisplayOption);
                Assert.True(options.ShowAdvancedFeatures);
                Assert.Same(TimeZoneInformation.FromId("GMT Standard Time"), options.TimeZoneInformation);
                Assert.Equal(System.TimeSpan.Zero, System.TimeZoneInfo.FindSystemTimeZoneById(options.TimeZoneId).BaseUtcOffset);
            }
            finally
            {
                File.Delete(Path.Combine(VelleliaEnvironment.UserApplicationData, fileName));
            }
        }

        private static void showPane(VisualizationOptions options, System.Action<IVisualizationOptionsPaneTest> check)
        {
            using (Form dialog = new Form())
            {
                OptionsPane pane = options.OptionsPane;
                dialog.Controls.Add(pane);
                dialog.Show();
                // Processes pending window messages so the pane has finished loading before the
                // check reads its controls.
                Application.DoEvents();
                check((IVisualizationOptionsPaneTest)pane);
                // Saving comes after the check, so the control changes made inside it are written
                // into the options.
                pane.SaveOptions();
                dialog.Close();
            }
        }
    }
}
