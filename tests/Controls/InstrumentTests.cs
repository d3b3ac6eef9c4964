/*
 * Each test creates a Dashboard, shows one instrument control on it, sometimes for a named metric
 * path, and checks the samples, target, trend, thresholds or rendered pixels the control ends up
 * with. The expected numbers come from the data the dashboard serves, shared by several tests: the
 * gauge series ends at 81, which both the OEE and threshold tests use. Rendering tests count or
 * sample pixels of the bitmap Dashboard.Render produces. The values helper turns a control's
 * Samples into a double array for comparison.
 */
using System;
using System.Drawing;
using Xunit;

namespace Torleren.Vellelia.Controls.Tests
{
	/// <summary>Each control loads, gets its KPI through the provider and shows value, target and trend.</summary>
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
				Assert.Equal(new double[] { 62, 70, 75, 78, 81 }, values(gauge));
				Assert.Equal(85, gauge.Target);
				// The series rises from 62 to 81, so the trend is positive and its image green.
				Assert.True(gauge.TrendDirection > 0);
				Assert.Equal("Line 1 OEE", gauge.Title);
				Assert.Equal(100, gauge.Maximum);
				Assert.Equal(3, gauge.Thresholds.Count);
				Assert.Equal(Color.Green.ToArgb(), Dashboard.TrendImageColor(gauge).ToArgb());
			}
		}

		[Fact]
		public void HorizontalBarShowsFallingTrend()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				HorizontalProgress bar = dashboard.Show(new HorizontalProgress(), "Plant.Line1.Metrics.Availability");

				// Only two samples, 95 then 90: a falling series, so the trend is negative and its
				// image red.
				Assert.Equal(new double[] { 95, 90 }, values(bar));
				Assert.Equal(90, bar.Target);
				Assert.True(bar.TrendDirection < 0);
				Assert.Equal(Color.Red.ToArgb(), Dashboard.TrendImageColor(bar).ToArgb());
			}
		}

		[Fact]
		public void MultiColourBarsWithoutThresholdsAreFilledUpToTheValue()
		{
			// Each bar gets a fresh dashboard; with ShowMultiColorProgress and no thresholds, the
			// filled part is drawn in DefaultProgressColor.
			foreach (ProgressGraphics bar in new ProgressGraphics[] { new HorizontalProgress(), new VerticalProgress() })
				using (Dashboard dashboard = new Dashboard())
				{
					bar.ShowMultiColorProgress = true;
					bar.DefaultProgressColor = Color.Magenta;
					dashboard.Show(bar, "Plant.Line1.Metrics.Availability");

					int magenta = 0;
					using (Bitmap bitmap = Dashboard.Render(bar))
						for (int x = 0; x < bitmap.Width; x++)
							for (int y = 0; y < bitmap.Height; y++)
								if (bitmap.GetPixel(x, y).ToArgb() == Color.Magenta.ToArgb())
									magenta++;
					// The bound of 50 is loose on purpose: it checks that the bar is filled at
					// all, not the exact fill length.
					Assert.True(magenta > 50, bar.GetType().Name + ": " + magenta + " magenta pixels");
				}
		}

		[Fact]
		public void VerticalBarShowsFlatTrend()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				VerticalProgress bar = dashboard.Show(new VerticalProgress(), "Plant.Line1.Metrics.Scrap");

				Assert.Equal(2, bar.CurrentSampleValue);
				Assert.Equal(1, bar.Target);
				Assert.Equal(10, bar.Maximum);
				// The trend is 0 although the value 2 is above the target 1, so trend and
				// value-against-target are checked separately.
				Assert.Equal(0, bar.TrendDirection);
				Assert.Equal(Color.Black.ToArgb(), Dashboard.TrendImageColor(bar).ToArgb());
			}
		}

		[Fact]
		public void OeeShowsItsComponentsFromTheServer()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				OEE oee = dashboard.Show(new OEE());

				Assert.Null(oee.Message);
				Assert.Equal(81, oee.CurrentSampleValue);
				// Availability and Quality of the current hour, in the server's order.
				Assert.Equal(new double[] { 90, 98 }, new double[] {
					oee.CurrentSample.SampleItems[0].Value, oee.CurrentSample.SampleItems[1].Value });
				// The component carries its own target, 90, apart from the gauge's 85.
				Assert.Equal(90, oee.CurrentSample.SampleItems[0].Target);
			}
		}

		[Fact]
		public void TimeSeriesTrendShowsPeriodsWithTargetAndBudget()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				TimeSeriesTrend trend = new TimeSeriesTrend();
				trend.ShowBudget = true;
				// Asks for three periods, so the series is the last three hourly values of the
				// gauge's series: 75, 78, 81.
				trend.RequestDuration = "3";
				dashboard.Show(trend);

				Assert.Equal(new double[] { 75, 78, 81 }, values(trend));
				Assert.Equal(new[] { "08:00", "09:00", "10:00" },
					new[] { trend.Samples[0].Axis, trend.Samples[1].Axis, trend.Samples[2].Axis });
				Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), trend.CurrentSample.Timestamp);
				Assert.Equal(80, trend.Budget);
				Assert.Equal(85, trend.Target);
			}
		}

		[Fact]
		public void ThresholdImagerLightsTheColourOfTheValuesThreshold()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				ThresholdImager imager = dashboard.Show(new ThresholdImager());

				// 81 lies in the "Fair" band (60 to 85): yellow.
				Assert.Equal("Fair", imager.Thresholds.Find(imager.CurrentSampleValue).Name);
				using (Bitmap bitmap = Dashboard.Render(imager))
					Assert.Equal(Color.Yellow.ToArgb(), bitmap.GetPixel(imager.Width / 2, imager.Height / 2).ToArgb());
			}
		}

		[Fact]
		public void ThresholdImagerShowsTheCustomImageOfTheValuesThreshold()
		{
			// A unique temporary folder holds the three images and is deleted in the finally block
			// even when an assertion fails.
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			try
			{
				foreach (var image in new[] { Tuple.Create("poor.png", Color.Red), Tuple.Create("fair.png", Color.Blue), Tuple.Create("good.png", Color.Green) })
					using (Bitmap bitmap = new Bitmap(8, 8))
					{
						using (Graphics graphics = Graphics.FromImage(bitmap))
							graphics.Clear(image.Item2);
						bitmap.Save(System.IO.Path.Combine(folder, image.Item1), System.Drawing.Imaging.ImageFormat.Png);
					}
				using (Dashboard dashboard = new Dashboard())
				{
					ThresholdImager imager = new ThresholdImager();
					// The trailing slash makes the image names resolve inside the folder when
					// combined with this file URI.
					imager.BaseImageUrl = new Uri(folder + "/").AbsoluteUri;
					// Images are listed in threshold order, poor, fair, good, so the second band
					// picks the second image.
					imager.CustomImageArray = "poor.png,fair.png,good.png";
					imager.ImageLightStyle = ThresholdImager.LightStyle.Custom;
					dashboard.Show(imager);

					// 81 lies in the "Fair" band, the second image.
					using (Bitmap bitmap = Dashboard.Render(imager))
						Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(imager.Width / 2, imager.Height / 2).ToArgb());
				}
			}
			finally
			{
				System.IO.Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void GaugeBandIsDrawnInTheColourOfTheValuesThreshold()
		{
			using (Dashboard dashboard = new Dashboard())
			{
				GaugeProgress gauge = dashboard.Show(new GaugeProgress());

				// 81 lies in the "Fair" band (60 to 85), whose colour the server sends as 16776960.
				int yellow = 0;
				using (Bitmap bitmap = Dashboard.Render(gauge))
					for (int x = 0; x < bitmap.Width; x++)
						for (int y = 0; y < bitmap.Height; y++)
						{
							Color c = bitmap.GetPixel(x, y);
							// Counts pixels close to yellow rather than exactly yellow, so blended
							// pixels of the band also count.
							if (c.R > 200 && c.G > 200 && c.B < 100)
								yellow++;
						}
				Assert.True(yellow > 50, yellow + " yellow pixels");
			}
		}

		static double[] values(InstrumentData control)
		{
			// One value per sample, in the control's sample order.
			double[] result = new double[control.Samples.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = control.Samples[i].Value;
			return result;
		}
	}
}
