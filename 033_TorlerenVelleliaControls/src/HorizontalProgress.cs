/*
 * Draws a horizontal progress instrument and keeps its thresholds in a sorted collection. On each
 * paint, OnInstrumentPaint first lets the base class handle the paint; if it does not,
 * sizeRectangle lays out the bar, marker, label, value and title areas, and the draw helpers then
 * paint into those areas in a fixed order. valueProgressPosition is the shared mapping from values
 * to x pixels. The cached brush and pen fields are replaced on each use and released in Dispose.
 * ThresholdCollection re-sorts its items after every insert, set or remove, and the banding and
 * lookup code walks the thresholds by index on that order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.ComponentModel;
using System.Windows.Forms.Design;


namespace Torleren.Vellelia.Controls
{
  public class HorizontalProgress : ProgressGraphics
  {
    /// <summary>
    /// Bar height in pixels; the setter only accepts values below the drawing area height, and
    /// painting is skipped when this is not below it.
    /// </summary>
    float progressBarThickness = 25;
    bool showCurrentValueMarker = true;
    /// <summary>
    /// The layout rectangles are recomputed by sizeRectangle at the start of every paint, so they
    /// are only valid after it has run.
    /// </summary>
    private RectangleF progressRect;
    private RectangleF titleRect;
    private RectangleF valueRect;
    private RectangleF markersRect;
    private RectangleF labelsRect;
    /// <summary>
    /// Written by drawMinMaxLabels and read by drawProgressMarkers in the same paint, so tick
    /// labels keep clear of the min and max labels. With the initial 0 for maxLabelLeft, no tick
    /// label can pass its bounds check.
    /// </summary>
    private float maxLabelLeft = 0;
    private float minLabelRight = 0;
    /// <summary>
    /// Reused brushes and pen: each draw helper disposes the previous object before making a new
    /// one, and Dispose releases whatever is left.
    /// </summary>
    private Brush thresholdBrush = null;
    private Brush thresholdAlphaBrush = null;
    private Brush drawBrush = null;
    private Pen drawPen = null;

    public HorizontalProgress()
      : base(Color.Transparent)
    {
    }

    [Description("Property.Description.ProgressBarThickness")]
    [Category("Property.Category.Instruments")]
    [DefaultValue(25f)]
    [HtmlExport(true)]
    public float ProgressBarThickness
    {
      get
      {
        return progressBarThickness;
      }
      set
      {
        // A value at or above the current drawing area height is ignored without error, so the old
        // thickness stays.
        if (value < DrawingAreaRectangle.Height) 
        {
          progressBarThickness = value;
        }
      }
    }

    [DefaultValue(true)]
    [Category("Property.Category.Instruments")]
    [Description("Property.Description.ShowCurrentValueMarker")]
    [HtmlExport(true)]
    public bool ShowCurrentValueMarker
    {
      get
      {
        return showCurrentValueMarker;
      }
      set
      {
        showCurrentValueMarker = value;
      }
    }

    /// <summary>
    /// Only re-declares the base property with these designer attributes; both accessors pass
    /// straight through to base.
    /// </summary>
    [Category("Property.Category.Samples")]
    [Description("Property.Description.SampleColor")]
    [DefaultValue(typeof(Color), "Transparent")]
    [HtmlExport(true)]
    public override Color SampleColor
    {
      get
      {
        return base.SampleColor;
      }
      set
      {
        base.SampleColor = value;
      }
    }

    /// <summary>
    /// Stacks the areas top to bottom: title, bar, threshold markers, min/max labels, value text.
    /// The bar is centred in the space left after one label line and the markers. Example: area top
    /// 0, height 100, label height 15, thickness 25, marker size 6 gives progressTop
    /// (100-15-25-6)/2 = 27. Markers then span 52–58, labels 63–83 and value 88–108. Title height
    /// is 27-5 = 22 because that exceeds 15. An area whose bottom passes the drawing area gets
    /// height 0, so the value is hidden here.
    /// </summary>
    private void sizeRectangle(System.Drawing.Graphics graphics)
    {
      float labelSpace = 5f;
      float markersMargin = 0;
      // The maximum label is measured only for its line height, which sizes the label and value
      // rows.
      string maxLabel = this.Maximum.ToString(this.Format, System.Globalization.CultureInfo.CurrentCulture).Replace("EU", "");
      SizeF labelSize = graphics.MeasureString(maxLabel, this.Font);
      float progressTop = this.DrawingAreaRectangle.Top + (this.DrawingAreaRectangle.Height - labelSize.Height -
        this.progressBarThickness - (this.ShowThresholdMarkers ? ThresholdMarkerSize : 0)) / 2;
      this.progressRect = new RectangleF(this.DrawingAreaRectangle.Left, progressTop, this.DrawingAreaRectangle.Width,
        this.progressBarThickness);
      this.markersRect = new RectangleF(this.progressRect.Left,
        this.progressRect.Bottom + markersMargin,
        this.progressRect.Width, this.ShowThresholdMarkers ? ThresholdMarkerSize : 0);

      this.labelsRect = new RectangleF(this.progressRect.Left,
        this.markersRect.Bottom + labelSpace,
        this.progressRect.Width, labelSize.Height + labelSpace);
      this.valueRect = new RectangleF(this.progressRect.Left,
        this.labelsRect.Bottom + labelSpace,
        this.progressRect.Width, labelSize.Height + labelSpace);
      // The title gets the space above the bar minus 5 pixels, but only when that space is taller
      // than one label line; otherwise its height is 0 and drawTitle draws nothing.
      this.titleRect = new RectangleF(this.progressRect.Left, this.DrawingAreaRectangle.Top,
        this.progressRect.Width, (labelSize.Height < progressRect.Top - DrawingAreaRectangle.Top - labelSpace) ?
        progressRect.Top - DrawingAreaRectangle.Top - labelSpace : 0);

      if (this.markersRect.Bottom > this.DrawingAreaRectangle.Bottom)
        this.markersRect.Height = 0f;

      if (this.labelsRect.Bottom > this.DrawingAreaRectangle.Bottom)
        this.labelsRect.Height = 0f;

      if (this.valueRect.Bottom > this.DrawingAreaRectangle.Bottom)
        this.valueRect.Height = 0f;
    }

    private void drawTitle(System.Drawing.Graphics graphics)
    {
      if (this.titleRect.Height > 0)
      {
        StringFormat titleStringFormat = new StringFormat();
        titleStringFormat.Alignment = StringAlignment.Center;
        titleStringFormat.FormatFlags = StringFormatFlags.NoWrap;
        titleStringFormat.Trimming = StringTrimming.EllipsisCharacter;
        titleStringFormat.LineAlignment = StringAlignment.Far;
        // Bold copy of the control font at the same point size; the using block disposes it after
        // the single DrawString.
        using (Font titleFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints, FontStyle.Bold))
          graphics.DrawString(this.Title, titleFont,
            this.ForeBrush, this.titleRect, titleStringFormat);
        titleStringFormat.Dispose();
      }
    }

    private void drawValue(System.Drawing.Graphics graphics)
    {
      if (this.valueRect.Height > 0)
      {
        StringFormat valueStringFormat = new StringFormat();
        valueStringFormat.Alignment = StringAlignment.Center;
        valueStringFormat.FormatFlags = StringFormatFlags.NoWrap;
        valueStringFormat.Trimming = StringTrimming.EllipsisCharacter;
        valueStringFormat.LineAlignment = StringAlignment.Near;
        // Shows the same prepared current sample that the bar and the current value marker use.
        string currentValueStr = this.FormatSample(this.PrepareSample(this.CurrentSampleValue, true));
        graphics.DrawString(currentValueStr, this.Font, this.ForeBrush, this.valueRect, valueStringFormat);
        valueStringFormat.Dispose();
      }
    }

    /// <summary>
    /// Draws an upward-pointing triangle just below the bar at each threshold onset. Onsets outside
    /// Minimum..Maximum are skipped rather than clamped, and nothing is drawn when the marker row
    /// was collapsed by sizeRectangle.
    /// </summary>
    private void drawThresholdMarkers(System.Drawing.Graphics graphics)
    {
      float markersMargin = 2;
      PointF[] markerPoints = new PointF[3];
      if (this.ShowThresholdMarkers && this.Thresholds.Count > 0 && this.markersRect.Height > 0)
      {
        foreach (Threshold tv in this.Thresholds)
        {
          if (tv.Onset >= this.Minimum && tv.Onset <= this.Maximum)
          {
            double pos = this.valueProgressPosition(tv.Onset);
            markerPoints[0] = new PointF((float)pos, this.markersRect.Top + markersMargin);
            // Apex at the onset x, 2 pixels below the marker row top; the base is
            // ThresholdMarkerSize lower and twice that wide.
            markerPoints[1] = new PointF((float)pos + ThresholdMarkerSize, this.markersRect.Top + markersMargin + ThresholdMarkerSize);
            markerPoints[2] = new PointF((float)pos - ThresholdMarkerSize, this.markersRect.Top + markersMargin + ThresholdMarkerSize);
            if (thresholdBrush != null)
              thresholdBrush.Dispose();
            thresholdBrush = new SolidBrush(tv.ColorBand);
            graphics.FillPolygon(thresholdBrush, markerPoints);
            using (Pen markerPen = new Pen(this.ForeColor, 1.0f))
              graphics.DrawPolygon(markerPen, markerPoints);
          }
        }
      }
    }

    public void drawCurrentValue(System.Drawing.Graphics graphics)
    {
      // A NaN from PrepareSample means there is no sample, and then no marker is drawn.
      double currentValue = this.PrepareSample(this.CurrentSampleValue, true);

      if (showCurrentValueMarker && !double.IsNaN(currentValue))
      {
        this.drawValueMarker(graphics, (float)currentValue, this.SampleColor);
      }
    }

    public void drawTargetValue(System.Drawing.Graphics graphics)
    {
      double targetValue = this.PrepareSample(this.CurrentTargetValue, true);

      if (this.ShowTarget && !double.IsNaN(targetValue))
      {
        this.drawValueMarker(graphics, (float)targetValue, TargetColor);
      }
    }

    public void drawBudgetValue(System.Drawing.Graphics graphics)
    {
      double budgetValue = this.PrepareSample(this.CurrentBudgetValue, true);

      if (this.ShowBudget && !double.IsNaN(budgetValue))
      {
        this.drawValueMarker(graphics, (float)budgetValue, BudgetColor);
      }
    }

    /// <summary>
    /// Draws a downward triangle touching the bar top, a 3-pixel vertical line through the bar and
    /// an upward triangle at the bar bottom, all in the given colour. Values outside
    /// Minimum..Maximum draw nothing. Example with thickness 25 and marker size 6: top is bar top -
    /// 2, height is 25 + 2*(2-6+1) = 19. The line runs from bar top + 3 to bar top + 23, and the
    /// lower triangle's apex sits 4 pixels above the bar bottom.
    /// </summary>
    public void drawValueMarker(System.Drawing.Graphics graphics, float valueToDraw, Color color)
    {
      if (valueToDraw >= Minimum && valueToDraw <= Maximum)
      {
        drawBrush = new SolidBrush(color);
        drawPen = new Pen(color, 3);
        float markersMarginHigh = 2;
        double pos = this.valueProgressPosition(valueToDraw);
        double top = (double)this.progressRect.Top - markersMarginHigh;
        double height = this.progressRect.Height + 2 * (markersMarginHigh - this.ThresholdMarkerSize + 1);

        PointF[] targetMarkerPoints = new PointF[3];
        targetMarkerPoints[0] = new PointF((float)pos - ThresholdMarkerSize, (float)top);
        targetMarkerPoints[1] = new PointF((float)pos, (float)top + ThresholdMarkerSize);
        targetMarkerPoints[2] = new PointF((float)pos + ThresholdMarkerSize, (float)top);
        graphics.FillPolygon(drawBrush, targetMarkerPoints);

        graphics.DrawLine(drawPen,
           (float)pos, (float)top + ThresholdMarkerSize - 1, (float)pos, (float)top + ThresholdMarkerSize + (float)height);

        top = this.progressRect.Bottom + markersMarginHigh;
        targetMarkerPoints[0] = new PointF((float)pos - ThresholdMarkerSize, (float)top);
        targetMarkerPoints[1] = new PointF((float)pos, (float)top - ThresholdMarkerSize);
        targetMarkerPoints[2] = new PointF((float)pos + ThresholdMarkerSize, (float)top);
        graphics.FillPolygon(drawBrush, targetMarkerPoints);

        // The pen and brush are disposed here but stay referenced by the fields, so Dispose calls
        // Dispose on them again later.
        drawPen.Dispose();
        drawBrush.Dispose();
      }
    }

    private void drawProgressBarFrame(System.Drawing.Graphics graphics)
    {
      PointF[] borders = new PointF[4];
      borders[0] = new PointF(this.progressRect.X, this.progressRect.Top);
      borders[1] = new PointF(this.progressRect.X, this.progressRect.Bottom);
      borders[2] = new PointF(this.progressRect.X + this.progressRect.Width, this.progressRect.Bottom);
      borders[3] = new PointF(this.progressRect.X + this.progressRect.Width, this.progressRect.Top);

      GraphicsPath borderPath = new GraphicsPath();
      // AddLines leaves the figure open, so left, bottom and right edges are stroked but no top
      // edge.
      borderPath.AddLines(borders);
      graphics.DrawPath(this.DrawingPen, borderPath);
      borderPath.Dispose();
    }

    /// <summary>
    /// Draws the minimum label bottom-left and the maximum label bottom-right of the label row, and
    /// records their inner edges for tick labels. If one line of the minimum label does not fit the
    /// row, it returns before drawing either label. The two edge fields then keep their values from
    /// the previous paint.
    /// </summary>
    private void drawMinMaxLabels(System.Drawing.Graphics graphics)
    {
      StringFormat labelFormat = new StringFormat();
      SizeF labelSize = new SizeF();
      labelFormat.FormatFlags = StringFormatFlags.NoWrap;
      labelFormat.Trimming = StringTrimming.EllipsisCharacter;

      // Formats with the instrument's Format in the current culture, removes every "EU" substring
      // and trims; tick labels and the max label are built the same way.
      string minLabel = minLabel = this.Minimum.ToString(this.Format, System.Globalization.CultureInfo.CurrentCulture).Replace("EU", "").Trim();
      labelSize = graphics.MeasureString(minLabel, this.Font);
      if (this.labelsRect.Height < labelSize.Height)
        return;

      labelFormat.Alignment = StringAlignment.Near;
      labelFormat.LineAlignment = StringAlignment.Far;
      graphics.DrawString(minLabel, this.Font, this.ForeBrush, this.labelsRect, labelFormat);
      this.minLabelRight = this.labelsRect.Left + labelSize.Width;

      string maxLabel = this.Maximum.ToString(this.Format, System.Globalization.CultureInfo.CurrentCulture).Replace("EU", "").Trim();
      labelSize = graphics.MeasureString(maxLabel, this.Font);
      labelFormat.Alignment = StringAlignment.Far;
      labelFormat.LineAlignment = StringAlignment.Far;
      graphics.DrawString(maxLabel, this.Font, this.ForeBrush, this.labelsRect, labelFormat);
      this.maxLabelLeft = this.labelsRect.Right - labelSize.Width;

      labelFormat.Dispose();
    }

    /// <summary>
    /// Maps a value linearly onto the bar, clamping to its left and right edges. Example: Minimum
    /// 0, Maximum 200, bar left 10, width 400 gives 2 pixels per unit, so 50 maps to 10 + 50*2 =
    /// 110. The clamps run first, so when Maximum equals Minimum every value returns an edge before
    /// the division.
    /// </summary>
    private double valueProgressPosition(double progressValue)
    {
      if (progressValue >= this.Maximum)
        return this.progressRect.Left + this.progressRect.Width;

      if (progressValue <= this.Minimum)
      {
        return this.progressRect.Left;
      }
      double pixelPerUnit = this.progressRect.Width / (this.Maximum - this.Minimum);
      double progressAmount = progressValue - this.Minimum;
      double pos = progressAmount * pixelPerUnit;
      return this.progressRect.Left + pos;
    }

    /// <summary>
    /// Draws minor ticks a quarter of the bar high and major ticks half the bar high, both rising
    /// from the bar bottom. Both start one step above Minimum and stop before the right edge. Each
    /// major tick gets a label unless it would overlap the min label, the max label or the last
    /// tick label drawn.
    /// </summary>
    private void drawProgressMarkers(System.Drawing.Graphics graphics)
    {
      PointF start, end;
      double pos = this.Minimum + this.MinorStep;
      double left = this.valueProgressPosition(pos);
      // Example: Step 10 and MinorStep 2 leave remainder 0, so minor ticks are drawn; Step 10 and
      // MinorStep 3 leave 1, so none are.
      if (this.Step % this.MinorStep < 0.1f)// check if division has 0 remainder
      {
        while (left < this.progressRect.Right)
        {
          start = new PointF((float)left, this.progressRect.Bottom);
          end = new PointF(start.X, start.Y - this.progressBarThickness * 0.25f);
          graphics.DrawLine(this.DrawingPen, start, end);
          pos += this.MinorStep;
          left = this.valueProgressPosition(pos);
        }
      }
      StringFormat labelFormat = new StringFormat();
      SizeF labelSize = new SizeF();
      labelFormat.LineAlignment = StringAlignment.Far;
      labelFormat.Alignment = StringAlignment.Center;
      labelFormat.FormatFlags = StringFormatFlags.NoWrap;
      labelFormat.Trimming = StringTrimming.EllipsisCharacter;

      // Right edge of the last tick label drawn; starting at -1 lets the first label through this
      // check.
      float leftLastLabel = -1;
      pos = this.Minimum + this.Step;
      left = this.valueProgressPosition(pos);
      while (left < this.progressRect.Right)
      {
        start = new PointF((float)left, this.progressRect.Bottom);
        end = new PointF(start.X, start.Y - this.progressBarThickness * 0.5f);
        graphics.DrawLine(this.DrawingPen, start, end);
        string tickLabel = pos.ToString(this.Format, System.Globalization.CultureInfo.CurrentCulture).Replace("EU", "").Trim();
        labelSize = graphics.MeasureString(tickLabel, this.Font);
        if (this.labelsRect.Height > labelSize.Height &&
          end.X - labelSize.Width / 2 > this.minLabelRight && end.X + labelSize.Width / 2 < this.maxLabelLeft
          && (end.X - labelSize.Width / 2) > leftLastLabel
          )
        {
          // With a point and LineAlignment Far, the text is centred on the tick and its bottom
          // rests on the label row's bottom edge.
          graphics.DrawString(tickLabel, this.Font, this.ForeBrush, end.X, this.labelsRect.Bottom, labelFormat);
          leftLastLabel = end.X + labelSize.Width / 2;
        }
        pos += this.Step;
        left = this.valueProgressPosition(pos);
      }

      labelFormat.Dispose();

    }

    /// <summary>
    /// Paints the faded threshold background first, then the solid bar from the left edge to the
    /// sample position with the base gradient brush. With no sample (NaN) or a sample at or below
    /// Minimum, the width is 0 and only the background is drawn.
    /// </summary>
    private void drawProgressBar(System.Drawing.Graphics graphics)
    {
      double barRight = this.progressRect.Left;
      double sampleValue = this.PrepareSample(this.CurrentSampleValue, true);
      if (!double.IsNaN(sampleValue))
        barRight = this.valueProgressPosition((float)sampleValue);

      this.drawProgressBarRainbow(graphics);

      RectangleF progressBar = new RectangleF(this.progressRect.X, this.progressRect.Y,
        (float)(barRight - this.progressRect.X), this.progressBarThickness);

      if (progressBar.Width == 0)
      {
        return;
      }

      Color color = this.GetSampleValueColor();
      if (thresholdBrush != null)
        thresholdBrush.Dispose();
      thresholdBrush = this.GetGradientBrush(color, progressBar);

      // The test is on the bar's absolute right x, not its width: beyond 30 pixels the bar gets a
      // rounded path, otherwise a plain rectangle.
      if (barRight > 30)
      {
        GraphicsPath progressBarPath = new GraphicsPath();
        progressBarPath.StartFigure();
        // Half the thickness, truncated; each corner arc uses an ellipse of that width and height.
        int arcRadius = (int)(this.ProgressBarThickness / 2);
        progressBarPath.AddLine(progressBar.Left + arcRadius, progressBar.Top, progressBar.Right - arcRadius, progressBar.Top);
        progressBarPath.AddArc(progressBar.Right - arcRadius, progressBar.Top, arcRadius, arcRadius, 270, 90);
        progressBarPath.AddLine(progressBar.Right, progressBar.Top + arcRadius, progressBar.Right, progressBar.Bottom - arcRadius);
        progressBarPath.AddArc(progressBar.Right - arcRadius, progressBar.Bottom - arcRadius, arcRadius, arcRadius, 0, 90);
        progressBarPath.AddLine(progressBar.Right - arcRadius, progressBar.Bottom, progressBar.Left + arcRadius, progressBar.Bottom);
        progressBarPath.AddArc(progressBar.Left, progressBar.Bottom - arcRadius, arcRadius, arcRadius, 90, 90);
        progressBarPath.AddLine(progressBar.Left, progressBar.Bottom - arcRadius, progressBar.Left, progressBar.Top + arcRadius);
        progressBarPath.AddArc(progressBar.Left, progressBar.Top, arcRadius, arcRadius, 180, 90);
        progressBarPath.CloseFigure();
        graphics.FillPath(thresholdBrush, progressBarPath);

        using (Pen outlinePen = new Pen(ForeColor, 2.0f))
          graphics.DrawPath(outlinePen, progressBarPath);
        progressBarPath.Dispose();
      }
      else 
      {
        graphics.FillRectangle(thresholdBrush, progressBar);
        using (Pen outlinePen = new Pen(ForeColor, 2.0f))
          graphics.DrawRectangle(outlinePen, progressBar.Left, progressBar.Top, progressBar.Width, progressBar.Height);
      }
    }

    /// <summary>
    /// Tints the whole bar area behind the bar at AlphaBlendFactor when threshold markers are
    /// shown. With thresholds, each band runs from its clamped onset to the start of the band above
    /// it, walking from the last index down. Example: range 0..100, bar left 0, width 200, onsets
    /// 30 and 70 give bands 140–200 and then 60–140. The part below the lowest onset stays
    /// untinted. Without thresholds, the whole bar takes the sample colour.
    /// </summary>
    private void drawProgressBarRainbow(System.Drawing.Graphics graphics)
    {
      if (!this.ShowThresholdMarkers)
        return;

      if (this.Thresholds.Count > 0)
      {
        double right = this.progressRect.Right;
        for (int i = Thresholds.Count - 1; i >= 0; i--)
        {
          Threshold tv = Thresholds[i];
          // Clamps the onset into Minimum..Maximum so bands never extend past the bar; an onset
          // above Maximum yields a zero-width band.
          double value = tv.Onset < Maximum ? tv.Onset : Maximum;
          value = value > Minimum ? value : Minimum;
          double pos = this.valueProgressPosition(value);
          double width = right - pos;
          Color color = !tv.ColorBand.IsEmpty ?
            tv.ColorBand : this.DefaultProgressColor;
          RectangleF band = new RectangleF((float)pos, this.progressRect.Y, (float)width, this.progressBarThickness);
          if (thresholdAlphaBrush != null)
            thresholdAlphaBrush.Dispose();
          thresholdAlphaBrush = new SolidBrush(System.Drawing.Color.FromArgb(this.AlphaBlendFactor, color));
          graphics.FillRectangle(thresholdAlphaBrush, band);
          // Equivalent to right = pos, so the next lower band ends where this one starts.
          right -= width;
        }
      }
      else
      {
        Color sampleColor = this.GetSampleValueColor();
        Color blendColor = System.Drawing.Color.FromArgb(this.AlphaBlendFactor, sampleColor);
        if (thresholdAlphaBrush != null)
          thresholdAlphaBrush.Dispose();
        thresholdAlphaBrush = new SolidBrush(blendColor);
        graphics.FillRectangle(thresholdAlphaBrush, progressRect.X, progressRect.Y, progressRect.Width, progressRect.Height);
      }
    }

    /// <summary>
    /// Splits each threshold band at the sample position: band parts left of the sample are solid,
    /// parts right of it are faded by AlphaBlendFactor. Example: range 0..100, width 200, onsets 30
    /// and 70, sample 50 at x 100. Band 140–200 lies right of the sample and is fully faded. Band
    /// 60–140 is faded over 100–140 and solid over 60–100. The final fill then covers 0 to min(100,
    /// 60) = 60.
    /// </summary>
    private void drawMultiColorProgressBar(System.Drawing.Graphics graphics)
    {
      double barRight = this.progressRect.Left;
      double sampleValue = this.PrepareSample(this.CurrentSampleValue, true);
      if (!double.IsNaN(sampleValue))
        barRight = this.valueProgressPosition((float)sampleValue);

      Color color = this.GetSampleValueColor();
      double right = this.progressRect.Right;
      
      Threshold tv=null;
      for (int i = Thresholds.Count - 1; i >= 0; i--)
      {
        tv = Thresholds[i];
        double value = tv.Onset < Maximum ? tv.Onset : Maximum;
        value = value > Minimum ? value : Minimum;
        double pos = this.valueProgressPosition(value);
        double width = right - pos;
        color = !tv.ColorBand.IsEmpty ?
          tv.ColorBand : this.DefaultProgressColor;
        // Sample lies past this band's right end, so the whole band is filled in the solid colour.
        if (barRight > right)
        {
          RectangleF segment1 = new RectangleF((float)pos, this.progressRect.Y, (float)width, this.progressBarThickness);
          if (thresholdBrush != null)
            thresholdBrush.Dispose();
          thresholdBrush = new SolidBrush(color);
          graphics.FillRectangle(thresholdBrush, segment1);
          right -= width;
        }
        else if (barRight < pos)
        {
          RectangleF segment1 = new RectangleF((float)pos, this.progressRect.Y, (float)width, this.progressBarThickness);
          if (thresholdAlphaBrush != null)
            thresholdAlphaBrush.Dispose();
          thresholdAlphaBrush = new SolidBrush(System.Drawing.Color.FromArgb(this.AlphaBlendFactor, color));
          graphics.FillRectangle(thresholdAlphaBrush, segment1);
          right -= width;
        }
        else
        {
          // Sample falls inside the band: first the faded part from the sample to the band end,
          // then the solid part from the band start back to the sample.
          width = right - barRight;
          RectangleF segment1 = new RectangleF((float)barRight, this.progressRect.Y, (float)width, this.progressBarThickness);
          if (thresholdAlphaBrush != null)
            thresholdAlphaBrush.Dispose();
          thresholdAlphaBrush = new SolidBrush(System.Drawing.Color.FromArgb(this.AlphaBlendFactor, color));
          graphics.FillRectangle(thresholdAlphaBrush, segment1);
          right -= width;

          width = right - pos;
          RectangleF segment2 = new RectangleF((float)pos, this.progressRect.Y, (float)width, this.progressBarThickness);
          if (thresholdBrush != null)
            thresholdBrush.Dispose();
          thresholdBrush = new SolidBrush(color);
          graphics.FillRectangle(thresholdBrush, segment2);
          right -= width;
        }
      }
     
      // Below the lowest onset (the whole bar when there are no thresholds) no band is drawn, so
      // the bar is filled there up to the sample in the default colour.
      if (thresholdBrush != null)
        thresholdBrush.Dispose();
      thresholdBrush = new SolidBrush(this.DefaultProgressColor);
      graphics.FillRectangle(thresholdBrush, this.progressRect.X, this.progressRect.Y,
        (float)(Math.Min(barRight, right) - this.progressRect.X), this.progressBarThickness);
    }    

    /// <summary>
    /// Releases the cached brushes and pen; any exception from those calls is swallowed. The fields
    /// are then set to null, so a later Dispose(true) skips them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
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
        catch
        {
        }
        thresholdBrush = null;
        thresholdAlphaBrush = null;
        drawBrush = null;
        drawPen = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Returns the base result unchanged when the base handled the paint. Otherwise, on a live
    /// handle, it lays out and draws, and returns true even when the thickness check skips all
    /// drawing.
    /// </summary>
    protected override bool OnInstrumentPaint(PaintEventArgs e)
    {
      bool done = base.OnInstrumentPaint(e);
      if (!done && this.IsHandleCreated && !this.IsDisposed)
      {
        if (this.progressBarThickness < this.DrawingAreaRectangle.Height)
        {
          // Must run before every draw helper, since each one reads the rectangles computed here.
          this.sizeRectangle(e.Graphics);
          if (this.ShowMultiColorProgress)
            this.drawMultiColorProgressBar(e.Graphics);
          else
            this.drawProgressBar(e.Graphics);
          this.drawProgressBarFrame(e.Graphics);
          // Must come before drawProgressMarkers, which reads the label edges set here.
          this.drawMinMaxLabels(e.Graphics);
          this.drawProgressMarkers(e.Graphics);
          this.drawThresholdMarkers(e.Graphics);
          this.drawTitle(e.Graphics);
          this.drawValue(e.Graphics);
          // The current value marker is drawn last, so it lies on top of the target and budget
          // markers.
          this.drawTargetValue(e.Graphics);
          this.drawBudgetValue(e.Graphics);
          this.drawCurrentValue(e.Graphics);
        }
        done = true;
      }
      return done;
    }
  }


  /// <summary>
  /// Thresholds kept in the order of their own comparison; the sort after each change lets Find,
  /// FindIndex and the band drawing walk them by index.
  /// </summary>
  public class ThresholdCollection : System.Collections.CollectionBase
  {
    public Threshold this[int index]
    {
      get { return List[index] as Threshold; }
      set { List[index] = value; }
    }

    /// <summary>
    /// The returned index is where the item was appended; OnInsertComplete then re-sorts, so the
    /// item may end up at another index.
    /// </summary>
    public int Add(Threshold value)
    {
      return List.Add(value);
    }

    /// <summary>
    /// Returns the last threshold whose Onset is at or below the value, stopping at the first
    /// greater onset. This is only correct when the items are in ascending Onset order. It returns
    /// null when the collection is empty, the value is below the first onset, or the value is NaN.
    /// </summary>
    public Threshold Find(double value)
    {
      Threshold last = null;
      foreach (Threshold tv in this)
      {
        if (tv.Onset <= value)
          last = tv;
        else
          break;
      }

      return last;
    }

    /// <summary>
    /// Scans from the end for the highest index whose Onset is at or below the value. Example:
    /// onsets 0, 50, 80 and value 60 give index 1. A NaN value or one below every onset gives
    /// int.MinValue rather than -1.
    /// </summary>
    public int FindIndex(double value)
    {
      if (!double.IsNaN(value))
      {
        for (int i = this.Count - 1; i >= 0; i--)
        {
          if (value >= this[i].Onset)
          {
            return i;
          }
        }
      }
      return int.MinValue;
    }

    /// <summary>
    /// Builds a new collection of clones of each threshold; each Add re-sorts the copy as it fills.
    /// </summary>
    public ThresholdCollection Copy()
    {
      ThresholdCollection collection = new ThresholdCollection();
      for (int i = 0; i < this.Count; i++)
        collection.Add((Threshold)this[i].Clone());
      return collection;
    }

    /// <summary>
    /// Runs for every insert and set through List, so the indexer setter and Add both reject null
    /// and non-Threshold items.
    /// </summary>
    protected override void OnValidate(Object value)
    {
      if (value == null)
        throw new System.ArgumentNullException("value", "No Threshold added");
      if (!(value is Threshold))
        throw new System.ArgumentException("Not an Threshold", "value");
    }

    protected override void OnInsertComplete(int index, object value)
    {
      base.OnInsertComplete(index, value);
      // InnerList is sorted directly, which bypasses the On* hooks, so sorting does not re-trigger
      // validation or another sort.
      InnerList.Sort();
    }

    protected override void OnSetComplete(int index, object oldValue, object newValue)
    {
      base.OnSetComplete(index, oldValue, newValue);
      InnerList.Sort();
    }

    protected override void OnRemoveComplete(int index, object value)
    {
      base.OnRemoveComplete(index, value);
      InnerList.Sort();
    }
  }
}
