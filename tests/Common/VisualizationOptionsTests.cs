using System.Windows.Forms;
using Torleren.Common;
using Torleren.Common.Globalization;
using Xunit;

namespace Torleren.Common.Tests
{
    [Collection("WinForms")]
    public class VisualizationOptionsTests
    {
        [Fact]
        public void PaneShowsTheZonesAndSavesTheChoice()
        {
            string fileName = "CommonTests." + System.Guid.NewGuid().ToString("N") + ".options.config";
            VisualizationOptions options = new VisualizationOptions(new OptionsManager(fileName, OptionsType.User));
            Assert.Equal(TimeZoneDisplayOption.Local, options.TimeZoneDisplayOption);
            Assert.Same(TimeZoneInformation.CurrentTimeZone, options.TimeZoneInformation);
            options.TimeZoneDisplayOption = TimeZoneDisplayOption.Specific;
            options.TimeZoneId = "GMT Standard Time";

            using (Form dialog = new Form())
            {
                OptionsPane pane = options.OptionsPane;
                IVisualizationOptionsPaneTest controls = (IVisualizationOptionsPaneTest)pane;
                dialog.Controls.Add(pane);
                dialog.Show();
                Application.DoEvents();

                Assert.Equal("Visualization", pane.DisplayName);
                Assert.Equal(TimeZoneInformation.GetAvailableZones().Length, controls.TimeZoneCombo.Items.Count);
                Assert.True(controls.SpecificRadioButton.Checked);
                Assert.Same(TimeZoneInformation.FromId("GMT Standard Time"), controls.TimeZoneCombo.SelectedItem);

                controls.LocalRadioButton.Checked = true;
                Assert.Same(TimeZoneInformation.CurrentTimeZone, controls.TimeZoneCombo.SelectedItem);
                controls.UtcRadioButton.Checked = true;
                controls.ShowAdvancedProperties.Checked = true;
                pane.SaveOptions();
                dialog.Close();
            }

            Assert.Equal(TimeZoneDisplayOption.Utc, options.TimeZoneDisplayOption);
            Assert.True(options.ShowAdvancedFeatures);
            Assert.Same(TimeZoneInformation.FromId("GMT Standard Time"), options.TimeZoneInformation);
            Assert.Equal(System.TimeSpan.Zero, TimeZoneInfo(options).BaseUtcOffset);
            System.IO.File.Delete(System.IO.Path.Combine(VelleliaEnvironment.UserApplicationData, fileName));
        }

        private static System.TimeZoneInfo TimeZoneInfo(VisualizationOptions options)
        {
            return System.TimeZoneInfo.FindSystemTimeZoneById(options.TimeZoneId);
        }
    }
}
