/*
 * Tests gauge controls on the Dashboard helper, which serves a metrics data file on a loopback
 * port and shows the controls on a form. The tests cover the refresh timer picking up an edited
 * data file and the property grid's categories and descriptions. They also cover server errors
 * turning into the control's Message, the balloon a click opens, and logging in again after the
 * server restarts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MetricsService;
using Torleren.Vellelia.Controls.Balloon;
using Xunit;

namespace Torleren.Vellelia.Controls.Tests
{
	public class JobTests
	{
		[Fact]
		public void RefreshTimerFetchesTheNewReadings()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				GaugeProgress gauge = new GaugeProgress();
				// A refresh period of 1 lets the timer pick up the edited file within Pump's 20 s
				// limit.
				gauge.RefreshPeriod = 1;
				dashboard.Show(gauge);
				Assert.Equal(81, gauge.CurrentSampleValue);

				// Inserts a reading of 90 with a later time ahead of the last one, so the gauge
				// must then show 90 as its current sample.
				File.WriteAllText(dashboard.DataFile, Dashboard.Data.Replace("<reading time='2026-12-13T10:15:00' value='81'",
					"<reading time='2026-12-13T11:05:00' value='90' target='85' /><reading time='2026-12-13T10:15:00' value='81'"));

				Assert.True(dashboard.Pump(() => gauge.CurrentSampleValue == 90));
				// Of the seven OEE readings after the edit, five remain and the oldest one kept is
				// 70.
				Assert.Equal(5, gauge.Samples.Count);
				Assert.Equal(70, gauge.Samples[0].Value);
			}
		}

		[Fact]
		public void PropertyGridShowsLocalisedCategoriesAndDescriptions()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				GaugeProgress gauge = dashboard.Show(new GaugeProgress());
				PropertyGrid grid = new PropertyGrid();
				grid.Dock = DockStyle.Right;
				dashboard.Form.Controls.Add(grid);
				grid.SelectedObject = gauge;
				dashboard.Pump(() => grid.SelectedGridItem != null);

				GridItem root = grid.SelectedGridItem;
				while (root.Parent != null)
					root = root.Parent;
				string[] categories = root.GridItems.Cast<GridItem>().Select(item => item.Label).ToArray();
				// Categories must show their localised names, never the raw resource key or the
				// default Behavior category.
				Assert.Contains("Filter", categories);
				Assert.Contains("Connection", categories);
				Assert.Contains("Instrument", categories);
				Assert.DoesNotContain("Behavior", categories);
				Assert.DoesNotContain("Property.Category.Filter", categories);

				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(gauge);
				Assert.Equal("Path of the KPI that the instrument shows.", properties["LocationPath"].Description);
				Assert.Equal("Angle in degrees where the gauge scale starts.", properties["StartAngle"].Description);
				// Dock must be hidden from the property grid.
				Assert.False(properties["Dock"].IsBrowsable);
			}
		}

		[Fact]
		public void ServerErrorsShowAsTheControlsMessage()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				GaugeProgress unknown = dashboard.Show(new GaugeProgress(), "Plant.Line1.Metrics.Nothing");
				GaugeProgress refused = dashboard.Show(new GaugeProgress());
				refused.Password = "wrong";
				// The asserts below read the error straight after this call, so the test expects
				// the request to be complete when UpdateData returns.
				refused.UpdateData();

				Assert.Equal(MessageType.Error, unknown.Message.MessageType);
				// The heading names only the last segment of the KPI path.
				Assert.Equal("No data for Nothing", unknown.Message.Heading);
				Assert.Contains("Unknown KPI 'Plant.Line1.Metrics.Nothing'", unknown.Message.Details);
				Assert.Equal(0, unknown.Samples.Count);
				Assert.Contains("Invalid user name or password", refused.Message.Details);
				// The error goes with the next request that succeeds.
				refused.Password = "secret";
				refused.UpdateData();
				Assert.Null(refused.Message);
			}
		}

		[Fact]
		public void BalloonOpensOnClickWithTheMessage()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				ClickableGauge gauge = dashboard.Show(new ClickableGauge(), "Plant.Line1.Metrics.Nothing");
				// A press and release at one point must open a single InfoTip form whose first
				// control shows the message details.
				gauge.ClickAt(10, 10);

				InfoTip tip = Application.OpenForms.OfType<InfoTip>().Single();
				Assert.True(tip.Visible);
				Assert.Equal(gauge.Message.Details, tip.Controls[0].Text);
				tip.Dispose();
			}
		}

		[Fact]
		public void EndedSessionLogsInAgain()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				GaugeProgress gauge = dashboard.Show(new GaugeProgress());
				// Disposing the server ends the gauge's session. A new server on the same address
				// must let the next UpdateData log in again, clear the message and read 81.
				dashboard.Server.Dispose();
				using (MetricsServer restarted = new MetricsServer(dashboard.DataFile))
				{
					restarted.Start(dashboard.ServerName);
					gauge.UpdateData();

					Assert.Null(gauge.Message);
					Assert.Equal(81, gauge.CurrentSampleValue);
				}
			}
		}

		class ClickableGauge : GaugeProgress
		{
			public void ClickAt(int x, int y)
			{
				// Calls the protected mouse handlers directly, so no real mouse input is needed.
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}
	}
}
