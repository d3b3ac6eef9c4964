/*
 * Draws a circular gauge that maps values linearly onto an arc running from StartAngle to
 * StartAngle + SweepAngle around a center point. Each paint first runs drawInit, which sets the
 * radii, label anchor points and cached pens that every later drawing step reads, so it must stay
 * first. Next come the coloured threshold bands, then the tick divisions and outline over them,
 * then the needles and the value label. Every point is placed by the same conversion: a value
 * becomes an angle, and the angle plus a radius becomes a point. Pens, the brush and the string
 * format live in fields, are created on demand and are released in Dispose.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Drawing.Drawing2D;


namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Summary description for GaugeProgress.
	/// </summary>
	public class GaugeProgress : ProgressGraphics 
	{
		#region declarations
		/// <summary>
		/// Half the smaller side of the drawing area, recomputed on every paint; Radius falls back
		/// to it when no explicit radius is set.
		/// </summary>
		private float outerRadius;
        private float bandOuterRadius;
        private float bandInnerRadius;
        private float majorDivInnerRadius;
        private float textRadius;
        /// <summary>
        /// Serves both as the band pen width and as the gap between the band's outer and inner
        /// radius.
        /// </summary>
        private float bandWidth = 10;
		private Pen bandPen;
        private Pen outlinePen;
		private SolidBrush onsetMarkerBrush;
		private StringFormat textFormat = new StringFormat();
		private PointF center = PointF.Empty;
		/// <summary>
		/// Anchor points for the title and value text, computed in drawInit; the Point initialiser
		/// converts implicitly to PointF.
		/// </summary>
		private PointF lablePoint = new Point();
		private PointF valuePoint = new Point();		
        /// <summary>
        /// GDI+ angles run clockwise from the positive x-axis, so the defaults of 120 and 300 span
        /// 120° to 420°, leaving a 60° gap centred straight down at 90°.
        /// </summary>
        private float startAngle = 120;
		private bool showValueLabel = true;
		private bool showTitle = true;
		private bool showMarkerLabel = true;
		private Point centerPoint = Point.Empty;
		/// <summary>
		/// NaN means "no explicit radius", and the getter then returns outerRadius.
		/// </summary>
		private float radius = float.NaN;	// Variable to control resetting of Radius
		private float sweepAngle = 300;
		#endregion

		#region constructors
		
		public GaugeProgress() 
			: base() 
		{			
		}
		
		#endregion

		#region control Gauge properties
		
		/// <summary>
		/// Get/Set StartAngle.
		/// </summary>
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[DefaultValue(120.0f)]
		[Description("Property.Description.StartAngle")]
		public float StartAngle
		{
			get { return startAngle; }
			set { startAngle = value; }
		}
		
		[Category("Property.Category.Instruments")]
		[DefaultValue(300.0f)]
		[HtmlExport(true)]
		[Description("Property.Description.SweepAngle")]
		public float SweepAngle
		{
			get { return sweepAngle; }
			set { sweepAngle = value; }
		}
		
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.Radius")]
		[HtmlExport(true)]
		public float Radius
		{
			get 
			{ 
				// Check that the radius variable has not been reset
				if (!float.IsNaN(radius))
					return radius;

				// Before the first paint this is still the field default of 0.
				return outerRadius;
			}
			// Assigning float.NaN restores automatic sizing from the drawing area.
			set 
			{ 
				// Ensure that reset works correctly, on exception, set
				// value back to NaN
				try
				{
					radius = value; 
				}
				catch
				{
					radius =  float.NaN;
				}
			}
		}

		/// <summary>
		/// Designer convention: Radius is persisted only while an explicit value is held.
		/// </summary>
		public bool ShouldSerializeRadius()
		{
			return !float.IsNaN(radius);
		}
	
		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.CenterPoint")]
		public Point CenterPoint 
		{ 
			get 
			{
				// (0,0) counts as unset, so an explicit center at the origin falls back to the
				// computed center.
				if (centerPoint != Point.Empty) 
				{
					return centerPoint; 
				}
				else
				{
					// center comes from drawInit, so before the first paint this is (0,0).
					return Point.Truncate(center); 
				}
			}
			set { centerPoint = value; }
		}
		
		public bool ShouldSerializeCenterPoint() 
		{
			return (centerPoint != Point.Empty);
		}
		
		/// <summary>
		/// For example, a center of (50, 40) gives "50, 40".
		/// </summary>
		public string SerializeCenterPoint()
		{
			return string.Format("{0}, {1}", centerPoint.X, centerPoint.Y);
		}
		
		[Description("Property.Description.ShowMarkerLabel")]
		[Category("Property.Category.Instruments")]
		[DefaultValue(true)]
		[HtmlExport(true)]
		public bool ShowMarkerLabel 
		{ 
			get { return showMarkerLabel; }
			set { showMarkerLabel = value; }
		}
		
		[DefaultValue(true)]
		[Description("Property.Description.ShowTitle")]
		[Category("Property.Category.Instruments")]
		[HtmlExport(true)]
		public bool ShowTitle 
		{ 
			get { return showTitle; }
			set { showTitle = value; }
		}
		
		[Description("Property.Description.ShowValueLabel")]
		[Category("Property.Category.Instruments")]
		[DefaultValue(true)]
		[HtmlExport(true)]
		public bool ShowValueLabel 
		{ 
			get { return showValueLabel; }
			set { showValueLabel = value; }
		}
		
		[DefaultValue(10.0f)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.BandWidth")]
		[HtmlExport(true)]
		public float BandWidth
		{
			get { return bandWidth; }
			set 
			{
				bandWidth = value;
				// Creates the pen if needed so that its stroke width stays equal to the band width
				// even before the first paint.
				if (bandPen == null) 
				{
					bandPen = new Pen(Color.Transparent, bandWidth);
				}									
				bandPen.Width = bandWidth;
			}
		}
		#endregion
		
		#region private properties
		private PointF CenterPointF 
		{
			// Goes through the integer CenterPoint, so getPoint and the hub dot never see a
			// fractional center.
			get { return CenterPoint; }
		}
		#endregion

		#region overrides
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Disposal errors are swallowed, and the fields are nulled either way.
				try
				{
					if (this.textFormat != null)
					{
						textFormat.Dispose();
					}
					if (outlinePen != null)
					{
						this.outlinePen.Dispose();
					}
					if (this.bandPen != null)
					{
						this.bandPen.Dispose();
					}
					if (this.onsetMarkerBrush != null) 
					{
						this.onsetMarkerBrush.Dispose();
					}
				}
				catch {}
				this.bandPen = null;
				this.onsetMarkerBrush = null;
				this.textFormat = null;
				this.outlinePen = null;
			}
			base.Dispose( disposing );
		}
		
		protected override bool OnInstrumentPaint(PaintEventArgs e) 
		{
			bool result = base.OnInstrumentPaint (e);

			// Draws only when the base class has not already handled the paint. Later calls
			// overdraw earlier ones, so the sample needle lies on top of the budget and target
			// needles.
			if (!result && IsHandleCreated && !IsDisposed)
			{
				drawInit(e.Graphics);
				
				drawBands(e.Graphics);
				drawDivisions(e.Graphics);
				drawOutline(e.Graphics);
				
				if (ShowBudget) 
				{
					drawNeedle(e.Graphics, CurrentBudgetValue, BudgetColor);	
				}
				
				if (ShowTarget) 
				{
					drawNeedle(e.Graphics, CurrentTargetValue, TargetColor);
				}
				
				drawNeedle(e.Graphics, CurrentSampleValue, SampleColor);
				
				if (ShowValueLabel) 
				{
					drawValue(e.Graphics);
				}

				result = true;
			}	
			return result;
		}
		#endregion
		
		#region private drawing functions
		private void drawInit(Graphics graphics) 
		{
			// Integer division of the control size; a Width of 101 gives 50.
			center = new PointF(this.Width / 2, this.Height / 2);
            RectangleF rectangle = this.DrawingAreaRectangle;
			// For example, a 200×150 area gives 75.
			outerRadius = Math.Min(rectangle.Width, rectangle.Height) / 2;
			// Leaves a margin of ThresholdMarkerSize outside the band for the onset triangles,
			// whose bases reach out to Radius. With bandWidth 10, the inner band edge sits 10
			// inside and the major tick ends sit 15 inside.
			bandOuterRadius = Radius - this.ThresholdMarkerSize;
			bandInnerRadius = bandOuterRadius - bandWidth;
			majorDivInnerRadius = bandOuterRadius - (1.5f * bandWidth);
			
			// The formatted Maximum, with "EU" removed, is used as the typical label size. Pulling
			// labels in by half its diagonal keeps a centred label clear of the tick ends; a 30×16
			// label is moved about 17 px inward.
			SizeF textSize = graphics.MeasureString(Maximum.ToString(Format.Replace("EU",""),CultureInfo.CurrentCulture), Font);
			textRadius = majorDivInnerRadius - (float)(Math.Sqrt(Math.Pow(textSize.Height, 2) + Math.Pow(textSize.Width, 2))/2);

			// cos(π/2) ≈ 0 and sin(π/2) = 1, so both labels sit on the vertical line through the
			// center. For a height of 150 the offset is 60 px down, with the title 8 px above that
			// and the value 8 px below.
			float middle = (float)(Math.PI / 2);

            lablePoint.X = center.X + rectangle.Width * (float)Math.Cos(middle) / 2.3f;
            lablePoint.Y = (center.Y + rectangle.Height * (float)Math.Sin(middle) / 2.5f) - 8;
            valuePoint.X = center.X + rectangle.Width * (float)Math.Cos(middle) / 2.3f;
            valuePoint.Y = center.Y + rectangle.Height * (float)Math.Sin(middle) / 2.5f + 8;
            
			textFormat.Alignment = StringAlignment.Center;
			textFormat.LineAlignment = StringAlignment.Center;
			
			if (bandPen == null) 
			{
				bandPen = new Pen(Color.Transparent, bandWidth);
			}
			
			if (onsetMarkerBrush == null) 
			{
				onsetMarkerBrush = new SolidBrush(Color.Transparent);
			}

			if (outlinePen == null) 
			{
				outlinePen = new Pen(Color.Black, 2f);
			}
		}
		
		private void drawOutline(Graphics graphics) 
		{
			// Draw a line around the outside of the progress band to create an outline
			RectangleF rect;
			// The outer edge is drawn at 2 px. Inflate(-BandWidth) then shrinks the radius by
			// BandWidth, so the 1 px inner arc lands on bandInnerRadius.
			outlinePen.Width = 2f;
			rect = new RectangleF(CenterPoint.X - bandOuterRadius, CenterPoint.Y - bandOuterRadius, bandOuterRadius * 2, bandOuterRadius * 2);
			graphics.DrawArc(outlinePen, rect, this.startAngle, this.sweepAngle);
			rect.Inflate(-BandWidth, -BandWidth);
			outlinePen.Width = 1f;
			graphics.DrawArc(outlinePen, rect, this.startAngle, this.sweepAngle);
			
			// Drawn with the centred format, so lablePoint is the middle of the title.
			if (ShowTitle) 
			{
				graphics.DrawString(Title, Font, ForeBrush, lablePoint, textFormat); 
			}
		}
		
		private void drawDivisions(Graphics graphics) 
		{
			// Minor ticks span only the band's width, while major ticks run deeper to
			// majorDivInnerRadius. Both loops accumulate the step, so with Minimum 0, Maximum 100
			// and Step 20 the majors fall at 0, 20 … 100.
			outlinePen.Width = 1f;
			double end = Maximum;
			
			double value = Minimum;
			for (; value <= end; value += MinorStep) 
			{
				PointF start = getPoint(value, bandOuterRadius);
				PointF finish = getPoint(value, bandInnerRadius);
				graphics.DrawLine(outlinePen, start, finish);
			}
			
			outlinePen.Width *= 2f;
			value = (float)Minimum;
			for (; value <= end; value += Step) 
			{
				PointF start = getPoint(value, bandOuterRadius);
				PointF finish = getPoint(value, majorDivInnerRadius);
				PointF textStart = getPoint(value, textRadius);
				graphics.DrawLine(outlinePen, start, finish);
				// Labels use the "G" format of the tick value, not the instrument's Format.
				if (ShowMarkerLabel)
					graphics.DrawString(value.ToString("G",CultureInfo.CurrentCulture), Font, ForeBrush, textStart, textFormat);
			}
		}

		private void drawBands(Graphics graphics) 
		{
			// Each threshold paints from its own onset to the next threshold's onset in collection
			// order, and the last one paints up to Maximum. Onsets are clamped into [Minimum,
			// Maximum].
			double currentValue = PrepareSample(this.CurrentSampleValue, true);
			Threshold prevThreshold = null;
			PointF[] markerPoints = new PointF[3];
			outlinePen.Width = 1f;
			
			// The arc follows the band centre line, and the pen of width bandWidth is stroked
			// around it, so it fills from the inner to the outer radius.
			float radiusMiddleOfBand = bandOuterRadius - (bandWidth / 2f);
			RectangleF rect = new RectangleF(CenterPoint.X - radiusMiddleOfBand, CenterPoint.Y - radiusMiddleOfBand, radiusMiddleOfBand * 2, radiusMiddleOfBand * 2);
			float range = (float)(Maximum - Minimum);

			foreach (Threshold threshold in Thresholds) 
			{
				if (prevThreshold != null) 
				{
					double nextOnset = (threshold.Onset < Maximum)? threshold.Onset: Maximum;
					nextOnset = (nextOnset > Minimum)? nextOnset: Minimum;
					drawBand(graphics, prevThreshold, nextOnset, currentValue, rect);

					// Only onsets already inside the range survive the clamp unchanged and get a
					// marker. Markers start at the second threshold, since the first one only
					// seeds prevThreshold.
					if (ShowThresholdMarkers && threshold.Onset == nextOnset) 
					{
						onsetMarkerBrush.Color = threshold.ColorBand;
						markerPoints[0] = getPoint((float)threshold.Onset, bandOuterRadius);
						// The triangle's base half-width in value units is range ×
						// max(BandWidth/2, 10) / 1000; a range of 100 with BandWidth 10 gives 1
						// unit on each side.
						markerPoints[1] = getPoint((float)threshold.Onset + (range * Math.Max(BandWidth/2f, 10f))/1000f, Radius);
						markerPoints[2] = getPoint((float)threshold.Onset - (range * Math.Max(BandWidth/2f, 10f))/1000f, Radius);
						graphics.FillPolygon(onsetMarkerBrush, markerPoints);
						graphics.DrawPolygon(outlinePen, markerPoints);
					}
				}
				prevThreshold = threshold;
			}

			if (prevThreshold != null) 
			{
				drawBand(graphics, prevThreshold, Maximum, currentValue, rect);
			}
		}
		
		/// <summary>
		/// There are three cases. If the sample is past the band, it is fully highlighted. If the
		/// sample is inside the band, it is highlighted up to the sample and shown at
		/// AlphaBlendFactor for the rest. Otherwise the whole band is shown at AlphaBlendFactor.
		/// </summary>
		private void drawBand(Graphics graphics, Threshold threshold, double nextOnset, double currentValue, RectangleF rect) 
		{
			Color hiliteColor = GetSampleValueColor();
			double thresholdOnset = (threshold.Onset < Maximum)? threshold.Onset: Maximum;
			thresholdOnset = (thresholdOnset > Minimum)? thresholdOnset: Minimum;
			nextOnset = (nextOnset < Maximum)? nextOnset: Maximum;
			nextOnset = (nextOnset > Minimum)? nextOnset: Minimum;
		
			double currentAngle = getAngle(thresholdOnset);
			double angle;

			if (ShowMultiColorProgress)
			{
				// With multi-colour progress, each band uses its own colour, or
				// DefaultProgressColor when that colour is empty.
				hiliteColor = (threshold.ColorBand.IsEmpty) ? DefaultProgressColor : threshold.ColorBand;
			}

			if (currentValue >= nextOnset) 
			{
				bandPen.Color = hiliteColor;
				angle = getAngle(nextOnset);
				// Sweeps under one degree, including negative ones from out-of-order onsets, are
				// skipped.
				if (this.isValidArc(currentAngle, angle)) 
				{
					graphics.DrawArc(bandPen, rect, (float)currentAngle, (float)(angle - currentAngle));
				}
			}
			else if (currentValue >= threshold.Onset) 
			{
				bandPen.Color = hiliteColor;
				angle = getAngle(currentValue);
				if (this.isValidArc(currentAngle, angle)) 
				{
					graphics.DrawArc(bandPen, rect, (float)currentAngle, (float)(angle - currentAngle));
				}
				currentAngle = angle;
				angle = getAngle(nextOnset);
				bandPen.Color = Color.FromArgb(AlphaBlendFactor, hiliteColor);
				if (this.isValidArc(currentAngle, angle)) 
				{
					graphics.DrawArc(bandPen, rect, (float)currentAngle, (float)(angle - currentAngle));
				}
			}
			else 
			{
				bandPen.Color = Color.FromArgb(AlphaBlendFactor, hiliteColor);
				angle = getAngle(nextOnset);
				if (this.isValidArc(currentAngle, angle)) 
				{
					graphics.DrawArc(bandPen, rect, (float)currentAngle, (float)(angle - currentAngle));
				}
			}
		}
		
		private void drawNeedle(Graphics graphics, double currentValue, Color color) 
		{
			// The needle is a kite. p0 sits 5% of the band radius behind the center, p1 and p3 are
			// offset sideways by ±90°, and p2 is the tip on the band's outer edge. p4 repeats p0
			// so that DrawLines closes the outline.
			currentValue = PrepareSample(currentValue, true);
			PointF[] p = new PointF[5];
			p[0] = getPoint(currentValue, bandOuterRadius * 0.05d, 180d);
			p[1] = getPoint(currentValue, bandOuterRadius * 0.05d, 90d);
			p[2] = getPoint(currentValue, bandOuterRadius);
			p[3] = getPoint(currentValue, bandOuterRadius * 0.05d, -90d);
			p[4] = p[0];
			
			Brush b = new SolidBrush(color);
			Pen path = new Pen(color, 1f);
			
			graphics.FillPolygon(b, p);
			graphics.DrawLines(path, p);

			// A 4×4 hub dot over the needle base.
			graphics.FillEllipse(this.ForeBrush, (float)this.CenterPointF.X - 2, (float)this.CenterPointF.Y - 2, 4, 4);

            b.Dispose();
			path.Dispose();
		}
		
		private void drawValue(Graphics graphics)
		{
			// The value label uses the one-argument PrepareSample overload before FormatSample.
			string valueString = FormatSample(PrepareSample(this.CurrentSampleValue));
			graphics.DrawString(valueString, Font, ForeBrush, valuePoint, textFormat);
		}
		
		#region utilty functions
		private PointF getPoint(double value, double radius) 
		{
			return getPoint(value, radius, 0.0d);
		}
		
		private PointF getPoint(double value, double radius, double angle) 
		{
			// Radii below 1 are raised to 1, for example the needle's side points on a very small
			// gauge.
			radius = (radius < 1) ? 1 : radius;
			// The angle offset rotates around the center at the given radius; an offset of 180
			// points away from the value's direction.
			double theta = (getAngle(value) + angle) / 180d * Math.PI;
			double x = this.CenterPointF.X + (Math.Cos(theta) * radius);
			double y = this.CenterPointF.Y + (Math.Sin(theta) * radius);
			return new PointF((float)x, (float)y);
		}
		
		private double getAngle(double value) 
		{
			// With Minimum 0, Maximum 100 and the default angles, 50 maps to 0.5 × 300 + 120 =
			// 270°, which is straight up.
			return ((value - Minimum) / (Maximum - Minimum)) * this.sweepAngle + this.startAngle;
		}
		
		private bool isValidArc(double startAngle, double endAngle) 
		{
			// True only when the end exceeds the start by at least one degree.
			return ((endAngle - startAngle) >= 1d);
		}
		#endregion

		#endregion
	}
}
