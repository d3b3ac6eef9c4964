using System;
using Xunit;

namespace Torleren.Vellelia.Controls.Tests
{
	public class InstrumentTests
	{
		[Fact]
		public void GaugeShowsValueTargetAndRisingTrend()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				GaugeProgress gauge = dashboard.Show(new GaugeProgress());

				Assert.Null(gauge.Message);
				// Hourly averages 62, 70, 75, 78, 81: the last 5 hours, the current one last.
				Assert.Equal(5, gauge.Samples.Count);
				Assert.Equal(81, gauge.CurrentSampleValue);
				Assert.Equal(62, gauge.Samples[0].Value);
				Assert.Equal(85, gauge.Target);
				Assert.True(gauge.TrendDirection > 0);
				Assert.Equal("Line 1 OEE", gauge.Title);
				Assert.Equal(100, gauge.Maximum);
				Assert.Equal(3, gauge.Thresholds.Count);
			}
		}
	}
}
