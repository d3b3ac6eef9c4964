/*
 * Draws a horizontal KPI progress gauge. It shows one main bar for the control's own data. When a
 * current sample exists, it adds a title, a separator line and a smaller bar for each KPI
 * component, stacked underneath. Component names come from the comma-separated KpiComponents text
 * or, when that is blank and server data is not bypassed, from InstrumentDataProvider. Each
 * component gets its own data parameters, which ResetDataParams and CopyWorkingDataParams map to
 * workingDataParams slots 1..n while slot 0 stays the base KPI. Painting first sizes the main
 * layout rectangles, then re-sizes them one row lower per component, so the shared draw helpers
 * act on whichever bar progressRect currently holds.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Diagnostics;
using Torleren.Vellelia.Controls.DataHelper;

namespace Torleren.Vellelia.Controls
{
	public class OEE : ProgressGraphics
	{
		/// <summary>
		/// Filled length of the bar last drawn by drawProgressBar, or its full width when
		/// ShrinkBars is off. OnInstrumentPaint copies it into currentRect.Width, so with
		/// ShrinkBars on each later child bar spans only the fill of the child before it.
		/// </summary>
		private float barLength;
		/// <summary>
		/// Left edge of the maximum label and right edge of the minimum label from the last
		/// drawMinMaxLabels call; drawProgressMarkers keeps step labels between these two bounds.
		/// </summary>
		private float maxLabelLeft;
		private float minLabelRight;
		/// <summary>
		/// Bar currently being drawn: the main bar after sizeRectangle, then each child bar after
		/// sizeChildProgressRectangle. Value positions, ticks, threshold bands and the frame all
		/// read it.
		/// </summary>
		private RectangleF progressRect;
		private RectangleF valueRect;
		private RectangleF titleRect;
		private RectangleF lablesRect;
		private RectangleF lineRect;
		private RectangleF markersRect;
		/// <summary>
		/// Working rectangle for the fill. It starts as the main bar, its Y and Height move to each
		/// child row, and its Width follows barLength.
		/// </summary>
		private RectangleF currentRect;
		/// <summary>
		/// Brushes and pen are held in fields and replaced while drawing; Dispose releases
		/// whichever are still held.
		/// </summary>
		private Brush thresholdBrush;
		private Brush thresholdAlphaBrush;
		private Brush drawBrush;
		private Pen drawPen;

		private float progressBarThickness = 25;
		private float progressChildBarThickness = 12;
		private readonly float labelsOffset = 2;
		/// <summary>
		/// Fixed height of the title and value text row above each bar.
		/// </summary>
		private readonly float labelHeight = 25;
		private readonly float barOffset = 2;
		private float progressBarBorderThickness = 2;
		private string kpiComponents;
		private string[] kpiComponentNames;
		private bool showCurrentValueMarker = true;
		private bool shrinkBars = true;
		/// <summary>
		/// One parameter set per component name, in the order of kpiComponentNames; index i pairs
		/// with workingDataParams[i + 1].
		/// </summary>
		private InstrumentDataProvider.InstrumentDataParameters[] kpiComponentData;

		public OEE()
			: base(Color.Transparent)
		{
			// Component data is built once the control loads, through OEE_Load.
			this.Load += new EventHandler(OEE_Load);
		}

		#region Properties

		[DefaultValue(25f)]
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.ProgressBarThickness")]
		public float ProgressBarThickness
		{
			get { return progressBarThickness; }
			set
			{
				// A new thickness is kept only when it is less than the drawing area height;
				// otherwise the old value stays.
				if (value < this.DrawingAreaRectangle.Height)
					progressBarThickness = value;
			}
		}
		[DefaultValue(12f)]
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.ProgressChildBarThickness")]
		public float ProgressChildBarThickness
		{
			get { return progressChildBarThickness; }
			set
			{
				// Same rule as ProgressBarThickness: values not below the drawing area height are
				// ignored.
				if (value < this.DrawingAreaRectangle.Height)
					progressChildBarThickness = value;
			}
		}
		[DefaultValue(true)]
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.ShrinkBars")]
		public bool ShrinkBars
		{
			get { return shrinkBars; }
			set { shrinkBars = value; }
		}
		[DefaultValue(true)]
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.ShowCurrentValueMarker")]
		public bool ShowCurrentValueMarker
		{
			get { return showCurrentValueMarker; }
			set { showCurrentValueMarker = value; }
		}
		[DefaultValue("")]
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.KpiComponents")]
		public string KpiComponents
		{
			get { return kpiComponents; }
			set
			{
				// Dropping the component data makes ResetDataParams and the paint loop skip the
				// old components until initializeKPIComponents builds new ones. The names
				// themselves are re-read only after kpiComponentNames is cleared, as Initialize
				// does.
				kpiComponents = value;
				if (kpiComponentData != null)
					kpiComponentData = null;
			}
		}

		#endregion Properties
		#region Override methods

		public override void Initialize()
		{
			// Clearing the names forces initialiseComponentNames to read KpiComponents or the
			// provider again.
			kpiComponentNames = null;
			initializeKPIComponents();
			base.Initialize(false);
		}

		protected override void ResetDataParams()
		{
			// Runs before the copies below so workingDataParams already has
			// kpiComponentData.Length + 1 slots to index into.
			resetWorkingDataParams();

			base.ResetDataParams();

			if (kpiComponentData != null)
			{
				// Component i goes to working slot i + 1; slot 0 belongs to the base KPI.
				for (int i = 0; i < kpiComponentData.Length; i++)
				{
					InstrumentDataProvider.CopyInstrumentDataParameters(kpiComponentData[i],
						ref workingDataParams[i + 1], true);
				}
			}
		}
		protected override void CopyWorkingDataParams()
		{
			base.CopyWorkingDataParams();

			// Copies back the other way: working slot i returns to kpiComponentData[i - 1].
			// Starting at 1 leaves slot 0 to the base call.
			for (int i = 1; i < workingDataParams.Length; i++)
			{
				InstrumentDataProvider.CopyInstrumentDataParameters(workingDataParams[i],
					ref kpiComponentData[i - 1], false);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposal errors are ignored, and the finally block clears all four fields either
				// way.
				try
				{
					if (thresholdBrush != null)
						thresholdBrush.Dispose();
					if (thresholdAlphaBrush != null)
						thresholdAlphaBrush.Dispose();
					if (drawBrush != null)
						drawBrush.Dispose();
					if (drawPen != null)
						drawPen.Dispose();
				}
				catch (Exception)
				{
				}
				finally
				{
					thresholdBrush = null;
					thresholdAlphaBrush = null;
					drawBrush = null;
					drawPen = null;
				}
			}
			// The Load handler is removed together with the drawing objects.
			this.Load -= new EventHandler(this.OEE_Load);
			base.Dispose(disposing);
		}

		protected override bool OnInstrumentPaint(PaintEventArgs e)
		{
			// Starts as the control's KPI name and is updated per component, so an error message
			// names the bar whose drawing failed.
			string componentName = this.KPIName;
			try
			{
				sizeRectangle(e.Graphics);
				// currentRect starts as the main bar; the component loop then moves it down row by
				// row.
				currentRect = progressRect;

				// Nothing is drawn when the layout leaves no room, but true is still returned.
				if (currentRect.IsEmpty || currentRect.Width <= 0 || currentRect.Height <= 0)
					return (true);

				// Order matters here. The fill goes first so the frame and markers sit on top of
				// it. drawMinMaxLabels must precede drawProgressMarkers because it sets the label
				// bounds that the step labels avoid.
				drawProgressBar(e.Graphics, dataParams);
				drawValue(e.Graphics, dataParams);
				drawMinMaxLabels(e.Graphics, dataParams);

				drawProgressBarFrame(e.Graphics);
				drawProgressMarkers(e.Graphics, dataParams);
				drawThresholdMarkers(e.Graphics, dataParams);
				drawTargetValue(e.Graphics, dataParams);
				drawBudgetValue(e.Graphics, dataParams);

				drawCurrentValue(e.Graphics, dataParams);

				if (CurrentSample != null)
				{
					drawTitle(e.Graphics);
					if (CurrentSample.SampleItems.Count > 0)
					{
						// The separator line is drawn only when the sample has items.
						drawHorizontalBar(e.Graphics, lineRect);
					}
					if (kpiComponentData != null && kpiComponentData.Length > 0)
						foreach (InstrumentDataProvider.InstrumentDataParameters componentParams in kpiComponentData)
						{
							componentName = getKPIName(componentParams);
							// Moves progressRect and currentRect to the next row; every draw call
							// after it paints that child bar.
							sizeChildProgressRectangle(e.Graphics, componentParams);
							drawProgressBar(e.Graphics, componentParams);
							drawSubTitle(e.Graphics, componentParams);
							drawSubValue(e.Graphics, componentParams);
							// With ShrinkBars on, child bars show only fill, title, value, frame
							// and current-value marker. sizeRectangle reserves no label row for
							// them in that case.
							if (!this.ShrinkBars)
							{
								drawMinMaxLabels(e.Graphics, componentParams);
								drawProgressMarkers(e.Graphics, componentParams);
								drawThresholdMarkers(e.Graphics, componentParams);
								drawTargetValue(e.Graphics, componentParams);
								drawBudgetValue(e.Graphics, componentParams);
							}
							drawProgressBarFrame(e.Graphics);
							drawCurrentValue(e.Graphics, componentParams);
							// Hands this bar's fill length to the next child as its width; see
							// barLength.
							currentRect.Width = barLength;
						}
				}
			}
			catch (Exception ex)
			{
				// Errors are reported through Message rather than escaping the paint, and the
				// method still returns true.
				string message = string.Format(Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_6, componentName, ex.Message);
				this.Message = new Message(MessageType.Error, message, ex.StackTrace);
			}
			return (true);
		}

		protected override string FormatSample(double value)
		{
			// Formats with the control's Format and replaces each "EU" in the result with Units.
			return (value.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", Units));
		}
		protected override Brush GetGradientBrush(Color color, RectangleF rect, LinearGradientMode mode)
		{
			// The gradient runs from transparent to a darker shade of the given color.
			Color colorBrighter = base.GetGradientColor(color, ColorBrightness.Darker);
			// LinearGradientBrush rejects a rectangle with zero width or height, so each side is
			// raised to at least 1.
			if (rect.Width < 1f)
				rect.Width = 1f;
			if (rect.Height < 1f)
				rect.Height = 1;
			return new LinearGradientBrush(rect, Color.Transparent, colorBrighter, mode);
		}

		#endregion Override methods
		#region Private methods

		private void resetWorkingDataParams()
		{
			// The array is rebuilt only when components exist and its length differs from the
			// component count + 1. Each slot then gets a fresh parameter set with an empty sample
			// collection.
			if (kpiComponentData != null)
				if (workingDataParams.Length != kpiComponentData.Length + 1)
				{
					workingDataParams = new InstrumentDataProvider.InstrumentDataParameters[kpiComponentData.Length + 1];
					for (int i = 0; i < workingDataParams.Length; i++)
					{
						workingDataParams[i] = new InstrumentDataProvider.InstrumentDataParameters();
						workingDataParams[i].Samples = new InstrumentValueCollection();
					}
				}
		}

		private void initializeKPIComponents()
		{
			// A false return means the names were just fetched and this method already ran again
			// from inside initialiseComponentNames, so the outer call stops here.
			if (!initialiseComponentNames()) return;
			// No component data is built when server data is bypassed, yet UpdateData below still
			// runs.
			if (kpiComponentNames != null && kpiComponentNames.Length > 0 && !this.BypassServerData)
			{
				kpiComponentData = new InstrumentDataProvider.InstrumentDataParameters[kpiComponentNames.Length];
				for (int i = 0; i < kpiComponentNames.Length; i++)
				{
					InstrumentDataProvider.InstrumentDataParameters dataParams = new InstrumentDataProvider.InstrumentDataParameters();

                    // Each component inherits the parent's period, module, view, sample period and
                    // display switches; only LocationPath differs, holding the component name.
                    dataParams.GroupBy = this.KPIPeriod;
                    dataParams.KpiSettings = new KPISettingsValue();
					dataParams.Samples = new InstrumentValueCollection();
					dataParams.LocationPath = kpiComponentNames[i];
					dataParams.ModuleName = this.ModuleName;
					dataParams.ViewName = this.ViewName;
					dataParams.SamplePeriod = this.SamplePeriod;
					dataParams.ShowBudget = this.ShowBudget;
					dataParams.ShowTarget = this.ShowTarget;
					dataParams.ShowTrendDirection = this.ShowTrendDirection;
					dataParams.LocationPath = kpiComponentNames[i];
					kpiComponentData[i] = dataParams;
				}
			}
			base.UpdateData();
		}

		private bool initialiseComponentNames()
		{
			// Names are resolved only while null, and explicit KpiComponents text wins over the
			// provider. Split does not trim, so "A.B, A.C" yields "A.B" and " A.C". Blank text
			// with BypassServerData set leaves the names null and returns true.
			if (kpiComponentNames == null)
			{
				if (this.KpiComponents != null && KpiComponents.Trim().Length > 0)
					kpiComponentNames = this.KpiComponents.Split(',');
				else
					if (!BypassServerData)
					{
						kpiComponentNames = InstrumentDataProvider.Instance.GetKPIComponents(this);
						initializeKPIComponents(); return (false);
					}
			}
			return (true);
		}

		private void OEE_Load(object sender, EventArgs e)
		{
			initializeKPIComponents();
		}

		/// <summary>
		/// The display-setting getters below fall back when the lookup throws: minimum 0, maximum
		/// 100, format "##0.0EU", minor step 5, step 20, empty thresholds and empty title.
		/// </summary>
		private double getMinimum(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).Minimum);
			}
			catch
			{
				return (0);
			}
		}
		private double getMaximum(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).Maximum);
			}
			catch
			{
				return (100);
			}
		}
		private string getFormat(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).Format);
			}
			catch
			{
				return ("##0.0EU");
			}
		}
		/// <summary>
		/// Budget, value and target read the newest sample, the last in Samples. Budget and value
		/// give NaN with no samples and 0 if the lookup throws. The target gives 0 both for a
		/// missing sample and for a NaN target.
		/// </summary>
		private static double getBudgetValue(InstrumentDataProvider.InstrumentDataParameters dataParams)
		{
			try
			{
				InstrumentValue newSample = dataParams.Samples.Count > 0 ?
					dataParams.Samples[dataParams.Samples.Count - 1] : null;
				return (newSample != null ? newSample.Budget : Double.NaN);
			}
			catch
			{
				return (0);
			}
		}
		private string getTitle(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).Title);
			}
			catch
			{
				return string.Empty;
			}
		}
		private static double getValue(InstrumentDataProvider.InstrumentDataParameters dataParams)
		{
			try
			{
				InstrumentValue newSample = dataParams.Samples.Count > 0 ?
					dataParams.Samples[dataParams.Samples.Count - 1] : null;
				return (newSample != null ? newSample.Value : Double.NaN);
			}
			catch
			{
				return (0);
			}
		}
		private static double getTargetValue(InstrumentDataProvider.InstrumentDataParameters dataParams)
		{
			try
			{
				InstrumentValue newSample = dataParams.Samples.Count > 0 ?
					dataParams.Samples[dataParams.Samples.Count - 1] : null;
				return (newSample != null && !Double.IsNaN(newSample.Target) ? newSample.Target : 0);
			}
			catch
			{
				return (0);
			}
		}
		private double getMinorStep(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).MinorStep);
			}
			catch
			{
				return (5);
			}
		}
		private double getStep(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).Step);
			}
			catch
			{
				return (20);
			}
		}
		private ThresholdCollection getThresholds(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			try
			{
				return (dataParameters.KpiSettings.GetDisplaySettings(this.KPIPeriod).Thresholds);
			}
			catch
			{
				return (new ThresholdCollection());
			}
		}
		private static string getKPIName(InstrumentDataProvider.InstrumentDataParameters dataParams)
		{
			// Returns the text after the last dot, or the whole path when there is none, since
			// LastIndexOf then returns -1. Example: "Plant.Line1.Availability" gives
			// "Availability".
			return (dataParams.LocationPath.Substring(dataParams.LocationPath.LastIndexOf(".") + 1));
		}
		private Color getSampleValueColor(InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			Color colorToDraw = this.DefaultProgressColor;
			double result = base.PrepareSample(getValue(dataParameters));
			if (!Double.IsNaN(result))
			{
				ThresholdCollection currentThresholds = getThresholds(dataParameters);
				// Thresholds are scanned from last to first, returning the first whose onset the
				// value reaches. With onsets 0, 60 and 85 in that order, 70 stops at 60. A value
				// below every onset, or NaN, keeps DefaultProgressColor.
				for (int i = currentThresholds.Count - 1; i >= 0; i--)
				{
					if (result >= currentThresholds[i].Onset)
						return (currentThresholds[i].ColorBand);
				}
			}
			return (colorToDraw);
		}

		private void drawCurrentValue(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			double valueToDraw = base.PrepareSample(getValue(dataParameters), true);
			// The marker shows only when enabled and the prepared value is a number.
			if (this.ShowCurrentValueMarker && !Double.IsNaN(valueToDraw))
				this.drawValueMarker(graphics, (float)valueToDraw, this.SampleColor);
		}
		private void drawValueMarker(Graphics graphics, float valueToDraw, Color color)
		{
			// Values outside the base Minimum..Maximum draw no marker.
			if (valueToDraw >= this.Minimum && valueToDraw <= this.Maximum)
			{
				drawBrush = new SolidBrush(color);
				drawPen = new Pen(color, 3);

				float gap = 2;
				double top;
				double bottom;
				double left;
				double height;
				PointF[] triangle = new PointF[3];
				// Draws a down-pointing triangle just above the bar, a 3-pixel vertical line
				// through the bar, and an up-pointing triangle just below it.
				left = valueProgressPosition(valueToDraw);
				top = progressRect.Top - gap;
				height = progressRect.Height + 2 * (gap - this.ThresholdMarkerSize + 1);
				triangle[0] = new PointF((float)left - this.ThresholdMarkerSize, (float)top);
				triangle[1] = new PointF((float)left, (float)top + this.ThresholdMarkerSize);
				triangle[2] = new PointF((float)left + this.ThresholdMarkerSize, (float)top);
				graphics.FillPolygon(drawBrush, triangle);

				graphics.DrawLine(drawPen, (float)left, (float)top + this.ThresholdMarkerSize - 1,
					(float)left, (float)top + this.ThresholdMarkerSize + (float)height);

				top = progressRect.Bottom + gap;
				triangle[0] = new PointF((float)left - this.ThresholdMarkerSize, (float)top);
				triangle[1] = new PointF((float)left, (float)top - this.ThresholdMarkerSize);
				triangle[2] = new PointF((float)left + this.ThresholdMarkerSize, (float)top);
				graphics.FillPolygon(drawBrush, triangle);

				drawPen.Dispose(); drawBrush.Dispose();
			}
		}
		private double valueProgressPosition(double progressValue)
		{
			// At or above Maximum the position lands 0.01 past the right edge, so tick loops
			// testing left < progressRect.Right end. Example: Left 10, Width 200, range 0..100 and
			// value 25 give 10 + 25 * 2 = 60.
			if (progressValue >= this.Maximum)
				return (progressRect.Left + progressRect.Width + 0.01);
			if (progressValue <= this.Minimum)
				return (progressRect.Left);

			double maxMinSpan = progressRect.Width / (this.Maximum - this.Minimum);
			double progressSpan = progressValue - this.Minimum;
			double rightValue = progressSpan * maxMinSpan;
			return (progressRect.Left + rightValue);
		}
		private void drawProgressBar(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			// Without a usable sample the fill ends where it starts, giving zero width.
			double right = currentRect.Left;
			double sampleValue = base.PrepareSample(getValue(dataParameters), true);
			if (!Double.IsNaN(sampleValue))
				right = valueProgressPosition((float)sampleValue);

			// The faint threshold background goes down before the solid fill, so the fill covers
			// it.
			drawProgressBarRainbow(graphics, dataParameters);

			barLength = (float)(right - currentRect.X);
			RectangleF rect = new RectangleF(currentRect.X, currentRect.Y, barLength, progressRect.Height);
			// An empty fill draws nothing; with ShrinkBars off the next child still gets the full
			// width.
			if (rect.Width == 0)
			{
				if (!this.ShrinkBars) barLength = progressRect.Width;
				return;
			}
			Color colorToFill = getSampleValueColor(dataParameters);
			if (thresholdBrush != null)
				thresholdBrush.Dispose();
			thresholdBrush = base.GetGradientBrush(colorToFill, rect);
			// draw the rounded ends if we're more than 30 pixels, otherwise just
			// draw a rectangle - it looks a little flat but is more readable
			if (right > 30)
			{
				// arcSize, half the bar height, is each arc's bounding size, so corners round with
				// a radius of a quarter of the bar height. For example, height 25 gives arcSize 12
				// and radius 6.
				GraphicsPath path = new GraphicsPath();

				path.StartFigure();
				int arcSize = (int)(progressRect.Height / 2);
				path.AddLine(rect.Left + arcSize, rect.Top, rect.Right - arcSize, rect.Top);
				path.AddArc(rect.Right - arcSize, rect.Top, arcSize, arcSize, 270, 90);
				path.AddLine(rect.Right, rect.Top + arcSize, rect.Right, rect.Bottom - arcSize);
				path.AddArc(rect.Right - arcSize, rect.Bottom - arcSize, arcSize, arcSize, 0, 90);
				path.AddLine(rect.Right - arcSize, rect.Bottom, rect.Left + arcSize, rect.Bottom);
				path.AddArc(rect.Left, rect.Bottom - arcSize, arcSize, arcSize, 90, 90);
				path.AddLine(rect.Left, rect.Bottom - arcSize, rect.Left, rect.Top + arcSize);
				path.AddArc(rect.Left, rect.Top, arcSize, arcSize, 180, 90);
				path.CloseFigure();

				graphics.FillPath(thresholdBrush, path);
				graphics.DrawPath(new Pen(this.ForeColor, 2), path);
			}
			else
			{
				graphics.FillRectangle(thresholdBrush, rect);
				using (Pen progBorderPen = new Pen(this.ForeColor, this.progressBarBorderThickness))
					graphics.DrawRectangle(progBorderPen, rect.Left, rect.Top, rect.Width, rect.Height);
			}
			// Set after drawing so the fill itself keeps its true length.
			if (!this.ShrinkBars) barLength = progressRect.Width;
		}
		private void drawProgressBarRainbow(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			// Background bands appear only while ShowThresholdMarkers is on.
			if (!this.ShowThresholdMarkers) return;

			ThresholdCollection thresholds = getThresholds(dataParameters);
			if (thresholds != null && thresholds.Count > 0)
			{
				double right = progressRect.Right;

				// Bands are laid from the right, each spanning from its clamped onset to the left
				// edge of the band after it. Example: onsets 0, 60 and 85 over 0..100 on a
				// 200-wide bar at x 0 give 170..200, 120..170 and 0..120.
				for (int i = thresholds.Count - 1; i >= 0; i--)
				{
					Threshold threshold = thresholds[i];

					double thresholdValue = threshold.Onset < getMaximum(dataParameters) ? threshold.Onset :
						getMaximum(dataParameters);
					thresholdValue = thresholdValue > getMinimum(dataParameters) ? thresholdValue :
						getMinimum(dataParameters);

					double left = valueProgressPosition(thresholdValue);
					double width = right - left;

					// An empty band color falls back to DefaultProgressColor, and AlphaBlendFactor
					// makes the band translucent.
					Color colorToFill = threshold.ColorBand.IsEmpty ? this.DefaultProgressColor :
						threshold.ColorBand;
					RectangleF rect = new RectangleF((float)left, progressRect.Y, (float)width, progressRect.Height);

					if (thresholdAlphaBrush != null)
						thresholdAlphaBrush.Dispose();
					thresholdAlphaBrush = new SolidBrush(Color.FromArgb(this.AlphaBlendFactor, colorToFill));
					graphics.FillRectangle(thresholdAlphaBrush, rect);
					right = right - width;
				}
			}
			else
			{
				// Without thresholds the whole bar is tinted with the value's color.
				Color sampleColor = getSampleValueColor(dataParameters);
				Color alphaColor = Color.FromArgb(this.AlphaBlendFactor, sampleColor);
				if (thresholdAlphaBrush != null)
					thresholdAlphaBrush.Dispose();
				thresholdAlphaBrush = new SolidBrush(alphaColor);
				graphics.FillRectangle(thresholdAlphaBrush, progressRect.X, progressRect.Y,
					progressRect.Width, progressRect.Height);
			}
		}

		private void sizeRectangle(Graphics graphics)
		{
			// The main bar border is 2 and sizeChildProgressRectangle lowers it to 1 for child
			// bars, so it is reset at each paint.
			this.progressBarBorderThickness = 2;

			// The height of a short numeric string sets the text spacing; x_offset is 1.1 times
			// it.
			SizeF size = graphics.MeasureString("0.0", this.Font);

			float x_offset = size.Height * 1.1f;
			float y_offset = 0;
			float text_offset;
			float half_width;

			half_width = DrawingAreaRectangle.Width / 2;
			int kpiComponentsCount = 0;
			if (CurrentSample != null)
				kpiComponentsCount = CurrentSample.SampleItems.Count;

			// Total stack height, used to centre the stack vertically. Each child row adds its
			// bar, a text row and barOffset, plus a label row when ShrinkBars is off. The main
			// block adds its bar, title row, labels and lineRect.Height, which comes from the
			// previous layout (0 before the first). The child count comes from
			// CurrentSample.SampleItems, not from kpiComponentData.
			float totalHeight = kpiComponentsCount * (this.ProgressChildBarThickness + size.Height + barOffset +
				(this.ShrinkBars ? 0 : labelsOffset + size.Height + 5)) + (this.ProgressBarThickness + labelHeight +
				labelsOffset + size.Height + lineRect.Height);

			// Example: area top 0, height 200, text height 15 and two shrunk children give 2 * (12
			// + 15 + 2) = 58 and a main block of 25 + 25 + 2 + 15 + 3 = 70. The total is 128, so
			// the title row starts at 3 + (200 - 128) / 2 = 39.
			text_offset = this.DrawingAreaRectangle.Top + 3 + (DrawingAreaRectangle.Height - totalHeight) / 2;
			// The trend indicator pushes the row down when it would overlap.
			if (this.ShowTrendDirection)
				text_offset = Math.Max((float)(this.TrendDirectionRectangle.Bottom), text_offset);

			barLength = this.DrawingAreaRectangle.Width;
			// The bar sits one x_offset below the title row. Below it come the marker strip (zero
			// high without threshold markers), the label row and a 3-pixel separator line. The
			// title takes the left half of the top row and the value the right half.
			progressRect = new RectangleF(this.DrawingAreaRectangle.Left, text_offset + x_offset,
				this.DrawingAreaRectangle.Width, this.progressBarThickness);
			markersRect = new RectangleF(this.progressRect.Left, this.progressRect.Bottom +
				y_offset, this.progressRect.Width,
				this.ShowThresholdMarkers ? this.ThresholdMarkerSize : 0);
			lablesRect = new RectangleF(this.progressRect.Left, this.markersRect.Bottom + labelsOffset,
				this.progressRect.Width, size.Height + labelsOffset);
			valueRect = new RectangleF(this.progressRect.Right - half_width, text_offset,
				half_width, this.labelHeight);
			titleRect = new RectangleF(this.progressRect.Left, this.valueRect.Y, half_width,
				this.labelHeight);
			lineRect = new RectangleF(this.progressRect.Left, lablesRect.Bottom + labelsOffset,
				this.progressRect.Width, 3);
		}
		private void sizeChildProgressRectangle(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			// The child row height replaces the main bar thickness before the new position is
			// worked out.
			currentRect.Height = this.ProgressChildBarThickness;
			this.progressBarBorderThickness = 1;
			// Text height is measured on the formatted maximum with "EU" removed.
			string maxString = getMaximum(dataParameters).ToString(getFormat(dataParameters), CultureInfo.CurrentCulture).Replace(
				"EU", "");
			SizeF size = graphics.MeasureString(maxString, this.Font);
			float yOffset = 0;
			float half_width = currentRect.Width / 2;
			float x_offset = size.Height * 1.1f;
			float totalHeight = barOffset + x_offset;

			// While lineRect lies below the current row, as for the first child, the row goes
			// under the separator. Otherwise it goes under the previous bar, plus that bar's label
			// row when ShrinkBars is off.
			if (lineRect.Bottom > currentRect.Bottom)
				totalHeight = totalHeight + lineRect.Bottom;
			else
			{
				totalHeight = totalHeight + currentRect.Bottom;
				if (!this.ShrinkBars)
					totalHeight = totalHeight + size.Height + labelsOffset + 5;
			}

			// Net effect: currentRect.Y becomes totalHeight, the same top as the new progressRect,
			// because its Y + Height cancels against its Bottom.
			currentRect.Y = currentRect.Y + currentRect.Height + (totalHeight - currentRect.Bottom);

			// The value text sits in the text row above the bar. When the row width has shrunk to
			// zero, the value spans the whole drawing area width instead.
			this.valueRect = new RectangleF(currentRect.Right - half_width, totalHeight - x_offset,
							half_width == 0 ? this.DrawingAreaRectangle.Width : half_width, this.labelHeight);
			this.titleRect = new RectangleF(this.currentRect.Left, this.valueRect.Y, half_width,
				this.labelHeight);
			progressRect = new RectangleF(this.currentRect.Left, totalHeight, currentRect.Width,
				this.ProgressChildBarThickness);
			this.markersRect = new RectangleF(this.currentRect.Left, this.currentRect.Bottom +
				yOffset, this.currentRect.Width,
				this.ShowThresholdMarkers ? this.ThresholdMarkerSize : 0);
			this.lablesRect = new RectangleF(this.currentRect.Left, this.markersRect.Bottom +
				labelsOffset, this.currentRect.Width, size.Height + labelsOffset);
		}

		private void drawTitle(Graphics graphics)
		{
			if (this.titleRect.Height > 0)
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Near;
					format.FormatFlags = StringFormatFlags.NoWrap;
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.LineAlignment = StringAlignment.Near;

					using (Font boldFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints,
						System.Drawing.FontStyle.Bold))
						graphics.DrawString(this.Title, boldFont, this.ForeBrush, titleRect, format);
				}
		}
		private void drawSubTitle(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			if (this.titleRect.Height > 0)
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Near;
					format.FormatFlags = StringFormatFlags.NoWrap;
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.LineAlignment = StringAlignment.Near;

					// Component titles come from display settings, drawn at 90% of the font size
					// in regular style.
					using (Font boldFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints * .9f,
						System.Drawing.FontStyle.Regular))
						graphics.DrawString(getTitle(dataParameters), boldFont, this.ForeBrush, titleRect, format);
				}
		}
		private void drawValue(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			if (this.valueRect.Height > 0)
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Far;
					format.FormatFlags = StringFormatFlags.NoWrap;
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.LineAlignment = StringAlignment.Near;

					// Shows the prepared newest value through FormatSample, right-aligned in the
					// value row.
					string text = this.FormatSample(base.PrepareSample(getValue(dataParameters), true));
					using (Font boldFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints,
						System.Drawing.FontStyle.Bold))
						graphics.DrawString(text, boldFont, this.ForeBrush, valueRect, format);
				}
		}
		private void drawSubValue(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			if (this.valueRect.Height > 0)
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Far;
					format.FormatFlags = StringFormatFlags.NoWrap;
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.LineAlignment = StringAlignment.Near;

					string text = this.FormatSample(base.PrepareSample(getValue(dataParameters), true));
					// Same as drawValue but at 80% of the font size, for child rows.
					using (Font boldFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints * .8f,
						System.Drawing.FontStyle.Bold))
						graphics.DrawString(text, boldFont, this.ForeBrush, valueRect, format);
				}
		}

		private void drawMinMaxLabels(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			using (StringFormat format = new StringFormat())
			{
				format.FormatFlags = StringFormatFlags.NoWrap;
				format.Trimming = StringTrimming.EllipsisCharacter;

				string text = getMinimum(dataParameters).ToString(this.getFormat(dataParameters), CultureInfo.CurrentCulture).Replace(
					"EU", "").Trim();
				SizeF size = graphics.MeasureString(text, Font);

				// When the label row is shorter than the text, neither label is drawn and the
				// bounds from the previous call stay.
				if (lablesRect.Height < size.Height)
					return;

				// write minimum label
				format.Alignment = StringAlignment.Near;
				format.LineAlignment = StringAlignment.Near;
				graphics.DrawString(text, Font, ForeBrush, lablesRect, format);
				// Records where each label ends so step labels from drawProgressMarkers can keep
				// clear of them.
				minLabelRight = lablesRect.Left + size.Width;

				// write maximum label
				text = getMaximum(dataParameters).ToString(this.getFormat(dataParameters), CultureInfo.CurrentCulture).Replace(
					"EU", "").Trim();
				size = graphics.MeasureString(text, Font);
				format.Alignment = StringAlignment.Far;
				format.LineAlignment = StringAlignment.Near;
				graphics.DrawString(text, Font, ForeBrush, lablesRect, format);
				maxLabelLeft = lablesRect.Right - size.Width;
			}
		}
		private void drawProgressMarkers(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			PointF markerTop;
			PointF markerBottom;
			double minorValue = getMinorStep(dataParameters);
			double dataValue = getMinimum(dataParameters) + minorValue;
			double left = valueProgressPosition(dataValue);

			// Minor ticks are drawn only when Step % minor step is below 0.1. Example: step 20 and
			// minor 5 give remainder 0, so ticks fall at 5, 10 ... 95 from 0; 100 maps past the
			// right edge and ends the loop.
			if (getStep(dataParameters) % minorValue < 0.1f)
				while (left < progressRect.Right)
				{
					markerTop = new PointF((float)left, progressRect.Bottom);
					// Minor ticks rise a quarter of the bar height from its bottom; the step ticks
					// below rise half.
					markerBottom = new PointF(markerTop.X, markerTop.Y - (progressRect.Height * 0.25f));
					graphics.DrawLine(this.DrawingPen, markerTop, markerBottom);
					dataValue += minorValue;
					left = valueProgressPosition(dataValue);
				}

			using (StringFormat format = new StringFormat())
			{
				format.LineAlignment = StringAlignment.Near;
				format.Alignment = StringAlignment.Center;
				format.FormatFlags = StringFormatFlags.NoWrap;
				format.Trimming = StringTrimming.EllipsisCharacter;

				SizeF labelsize;
				float prevLabelRight = -1;

				// Step ticks use the base Minimum, Step and Format rather than the per-parameter
				// display settings.
				dataValue = this.Minimum + this.Step;
				left = valueProgressPosition(dataValue);

				using (Font font = new Font(this.Font.FontFamily, this.Font.Size * 0.8f))
				{
					while (left < progressRect.Right)
					{
						markerTop = new PointF((float)left, progressRect.Bottom);
						markerBottom = new PointF(markerTop.X, markerTop.Y - (progressRect.Height * 0.5f));
						graphics.DrawLine(this.DrawingPen, markerTop, markerBottom);

						string text = dataValue.ToString(this.Format, CultureInfo.CurrentCulture).Replace(
							"EU", "").Trim();
						labelsize = graphics.MeasureString(text, font);

						// A label is drawn only if it fits the label row's height, clears both the
						// min and max labels, and starts right of the last label drawn. Skipped
						// labels still keep their ticks.
						if (lablesRect.Height > labelsize.Height && markerBottom.X - (labelsize.Width / 2) > minLabelRight &&
							markerBottom.X + (labelsize.Width / 2) < maxLabelLeft && (markerBottom.X - (labelsize.Width / 2)) > prevLabelRight)
						{
							graphics.DrawString(text, font, this.ForeBrush, markerBottom.X,
								this.lablesRect.Top, format);
							prevLabelRight = markerBottom.X + (labelsize.Width / 2);
						}
						dataValue += this.Step;
						left = valueProgressPosition(dataValue);
					}
				}
			}
		}
		private void drawThresholdMarkers(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			float yOffset = 2;
			PointF[] triangle = new PointF[3];
			ThresholdCollection thresholds = getThresholds(dataParameters);
			// Up-pointing triangles in the marker strip mark each threshold onset that lies inside
			// the base range.
			if (this.ShowThresholdMarkers && thresholds.Count > 0 && this.markersRect.Height > 0)
				foreach (Threshold threshold in thresholds)
					if (threshold.Onset >= Minimum && threshold.Onset <= Maximum)
					{
						double left = valueProgressPosition(threshold.Onset);
						triangle[0] = new PointF((float)left, this.markersRect.Top + yOffset);
						triangle[1] = new PointF((float)left + this.ThresholdMarkerSize,
							this.markersRect.Top + yOffset + this.ThresholdMarkerSize);
						triangle[2] = new PointF((float)left - this.ThresholdMarkerSize,
							this.markersRect.Top + yOffset + this.ThresholdMarkerSize);
						thresholdBrush = new SolidBrush(threshold.ColorBand);
						graphics.FillPolygon(thresholdBrush, triangle);
						graphics.DrawPolygon(new Pen(this.ForeColor, 1), triangle);
					}
		}
		private void drawTargetValue(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			// Target and budget markers reuse drawValueMarker, each with its own color and Show
			// switch.
			double valueToDraw = base.PrepareSample(getTargetValue(dataParameters), true);
			if (this.ShowTarget && !Double.IsNaN(valueToDraw))
				this.drawValueMarker(graphics, (float)valueToDraw, this.TargetColor);
		}
		private void drawBudgetValue(Graphics graphics, InstrumentDataProvider.InstrumentDataParameters dataParameters)
		{
			double valueToDraw = base.PrepareSample(getBudgetValue(dataParameters), true);
			if (this.ShowBudget && !Double.IsNaN(valueToDraw))
				this.drawValueMarker(graphics, (float)valueToDraw, this.BudgetColor);
		}
		private void drawProgressBarFrame(Graphics graphics)
		{
			// Only the left, bottom and right sides are drawn; the path is not closed, so the top
			// stays open.
			PointF[] points = new PointF[4];
			points[0] = new PointF(progressRect.X, progressRect.Top);
			points[1] = new PointF(progressRect.X, progressRect.Bottom);
			points[2] = new PointF(progressRect.X + progressRect.Width, progressRect.Bottom);
			points[3] = new PointF(progressRect.X + progressRect.Width, progressRect.Top);

			GraphicsPath path = new GraphicsPath();
			path.AddLines(points);
			graphics.DrawPath(this.DrawingPen, path);
		}
		private void drawHorizontalBar(Graphics graphics, RectangleF rectangle)
		{
			// Uses this class's GetGradientBrush override, fading from transparent to a darker
			// BackColor across the separator.
			using (Brush brush = this.GetGradientBrush(this.BackColor, rectangle, LinearGradientMode.Horizontal))
			{
				graphics.FillRectangle(brush, rectangle.X, rectangle.Y, rectangle.Width,
					rectangle.Height);
			}
		}
		#endregion
	}
}
