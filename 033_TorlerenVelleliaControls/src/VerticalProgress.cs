using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Torleren.Vellelia.Controls
{
    /// <summary>
    /// Provides a vertical progress control.
    /// </summary>
    public class VerticalProgress : ProgressGraphics
    {
        RectangleF progressRect;
        RectangleF titleRect;
        RectangleF valueRect;
        RectangleF markersRect;
        RectangleF labelsRect;    // The rectangle containing the labels.
        float labelsOffset = 10f; // The offset between the labels rectangle and the markers rectangle.
        float progressBarThickness = 25f;
        bool showCurrentValueMarker = true;

        Brush thresholdBrush;       // Used to draw the threshold background color when the percentage has been reached.
        Brush thresholdAlphaBrush;  // Used to draw the threshold background color when the percentage has not been reached.
        Brush drawBrush;            // Used when drawing the target and budget markers.
        Pen drawPen;                // Used when drawing the target and budget markers.

        /// <summary>
        /// Initializes a new instance of the <see cref="VerticalProgress"/> class.
        /// </summary>
        public VerticalProgress()
            : base(Color.Transparent)
        {
        }

        #region Instrument Properties

        /// <summary>
        /// Gets or sets the thickness of the progress bar in pixels.
        /// </summary>
        [Category("Property.Category.Instruments"), Description("Property.Description.ProgressBarThickness"), DefaultValue(25.0f), HtmlExport(true)]
        public float ProgressBarThickness
        {
            get
            {
                return this.progressBarThickness;
            }
            set
            {
                // A thickness at or above the drawing area height is ignored, and the previous
                // value is kept.
                if (value < this.DrawingAreaRectangle.Height)
                {
                    this.progressBarThickness = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the current value marker is shown.
        /// </summary>
        [Category("Property.Category.Instruments"), Description("Property.Description.ShowCurrentValueMarker"), DefaultValue(true), HtmlExport(true)]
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
        /// Gets or sets the color of the area when it is a sample.
        /// </summary>
        [Description("Property.Description.SampleColor")]
        [Category("Property.Category.Appearance")]
        [HtmlExport(true)]
        [DefaultValue(typeof(Color), "Transparent")]
        public override Color SampleColor
        {
            get { return base.SampleColor; }
            set { base.SampleColor = value; }
        }
        #endregion
        /// <summary>
        /// Sizes the rectangles.
        /// </summary>
        /// <param name="graphics">The graphics we will use to measure the size.</param>
        private void sizeRectangles(Graphics graphics)
        {
            float space = 2; // Small spacing used when calculating the layout.
            float valueSpacing = 5;
            // The label width is measured from Maximum, formatted with the same Format and "EU"
            // removal used for the tick labels. This is meant to fit the widest scale label,
            // although the variable is named minimumString.
            string minimumString = Maximum.ToString(Format, System.Globalization.CultureInfo.CurrentCulture).Replace("EU", "").Trim();
            SizeF oneLineSize = graphics.MeasureString(minimumString, Font);

            // The bar is centred horizontally, together with the threshold marker column when that
            // column is shown.
            float pbLeft = DrawingAreaRectangle.Left + (DrawingAreaRectangle.Width - this.progressBarThickness - (ShowThresholdMarkers ? ThresholdMarkerSize : 0)) / 2;

            // Check if there is a current value being displayed, this will affect the title
            // and progress bar size.
            float valueHeight = double.IsNaN(PrepareSample(CurrentSampleValue)) ?
                0.0f : oneLineSize.Height + valueSpacing;

            titleRect = new RectangleF(
                    DrawingAreaRectangle.Left,
                    DrawingAreaRectangle.Top,
                    DrawingAreaRectangle.Width,
                    Title == string.Empty ? 0.0f : oneLineSize.Height);

            valueRect = new RectangleF(
                    DrawingAreaRectangle.Left,
                    DrawingAreaRectangle.Bottom - valueHeight,
                    DrawingAreaRectangle.Width,
                    valueHeight);

            // The bar height is what is left between the title and the value row, less one
            // valueSpacing on each side. A control that is too short can make this height
            // negative.
            progressRect = new RectangleF(pbLeft,
                    titleRect.Bottom + valueSpacing,
                    progressBarThickness,
                    valueRect.Top - titleRect.Bottom - (valueSpacing * 2));

            markersRect = new RectangleF(
                    progressRect.Right,
                    progressRect.Top,
                    ShowThresholdMarkers ? ThresholdMarkerSize + space : 0,
                    progressRect.Height);

            labelsRect = new RectangleF(
                    markersRect.Right + labelsOffset,
                    progressRect.Top,
                    oneLineSize.Width,
                    progressRect.Height);
        }

        /// <summary>
        /// Draws the title.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawTitle(Graphics graphics)
        {
            // There is no title row when Title is empty, because sizeRectangles gave it zero
            // height.
            if (titleRect.Height > 0)
            {
                StringFormat stringFormat = new StringFormat();

                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.FormatFlags = StringFormatFlags.NoWrap; // Draw one line, no wrapping.
                stringFormat.Trimming = StringTrimming.EllipsisCharacter; // Trim any extra text, add ...
                stringFormat.LineAlignment = StringAlignment.Center; // Center on the Y axis.

                Font boldFont = new Font(Font.FontFamily, Font.SizeInPoints, FontStyle.Bold);
                graphics.DrawString(Title, boldFont, ForeBrush, titleRect, stringFormat);
                stringFormat.Dispose();
            }
        }

        /// <summary>
        /// Draws the current value.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawValue(Graphics graphics)
        {
            // The value row has zero height when there is no current sample, so nothing is drawn.
            if (valueRect.Height > 0)
            {
                StringFormat stringFormat = new StringFormat();

                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.FormatFlags = StringFormatFlags.NoWrap; // Draw one line, no wrapping.
                stringFormat.Trimming = StringTrimming.EllipsisCharacter; // Trim any extra text, add ...

                string valueString = this.FormatSample(PrepareSample(CurrentSampleValue, true));
                graphics.DrawString(valueString, Font, ForeBrush, valueRect, stringFormat);

                stringFormat.Dispose();
            }
        }

        /// <summary>
        /// Draws the threshold markers.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawThresholdMarkers(Graphics graphics)
        {
            float space = 2;

            // Triangle pointing to the left
            PointF[] triPoints = new PointF[3];

            //Draw the threshold markers on the right of the progress bar
            if (this.ShowThresholdMarkers && this.Thresholds.Count > 0 && this.markersRect.Width > 0)
            {
                foreach (Threshold threshold in this.Thresholds)
                {
                    double value = valueProgressPosition(threshold.Onset);

                    // The triangle tip points left at the onset position, with its base
                    // ThresholdMarkerSize to the right.
                    triPoints[0] = new PointF(this.markersRect.Left + space, (float)value);
                    triPoints[1] = new PointF(triPoints[0].X + this.ThresholdMarkerSize, triPoints[0].Y + this.ThresholdMarkerSize);
                    triPoints[2] = new PointF(triPoints[0].X + this.ThresholdMarkerSize, triPoints[0].Y - this.ThresholdMarkerSize);

                    this.thresholdBrush = new SolidBrush(threshold.ColorBand);
                    graphics.FillPolygon(this.thresholdBrush, triPoints);
                    graphics.DrawPolygon(new Pen(this.ForeColor, 1), triPoints);
                }
            }
        }

        /// <summary>
        /// Draws the current value.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        public void drawCurrentValue(Graphics graphics)
        {
            double cleanValue = this.PrepareSample(this.CurrentSampleValue, true);
            if (this.showCurrentValueMarker && !double.IsNaN(cleanValue))
            {
                // The marker is placed at the raw CurrentSampleValue. PrepareSample's result is
                // only used to check for NaN.
                drawValueMarker(graphics, (float)CurrentSampleValue, SampleColor);
            }

        }

        /// <summary>
        /// Draws the target value.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        public void drawTargetValue(Graphics graphics)
        {
            double cleanValue = this.PrepareSample(this.CurrentTargetValue, true);
            if (this.ShowTarget && !double.IsNaN(cleanValue))
            {
                drawValueMarker(graphics, (float)CurrentTargetValue, TargetColor);
            }
        }

        /// <summary>
        /// Draws the budget value.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        public void drawBudgetValue(Graphics graphics)
        {
            double cleanValue = this.PrepareSample(this.CurrentBudgetValue, true);
            if (this.ShowBudget && !double.IsNaN(cleanValue))
            {
                drawValueMarker(graphics, (float)CurrentBudgetValue, BudgetColor);
            }

        }
        public void drawValueMarker(Graphics graphics, float valueToDraw, Color color)
        {
            // Values outside Minimum..Maximum draw no marker at all. They are not clamped to the
            // edge of the bar.
            if (valueToDraw >= this.Minimum && valueToDraw <= this.Maximum)
            {
                drawBrush = new SolidBrush(color);
                drawPen = new Pen(color, 3);

                double spacer = 2;
                double valueMidPoint = this.valueProgressPosition(valueToDraw);

                PointF[] triangle = new PointF[3];

                // Draw triangle pointing down on the left of the progress bar

                // Calculate triangle aligned value (slightly to the left)
                double valueHandleXPos = this.progressRect.Left - spacer + this.ThresholdMarkerSize;

                // The maximum length of the line to be drawn
                double yLength = this.progressRect.Width + 2 * (spacer - ThresholdMarkerSize) + 1;

                triangle[0] = new PointF((float)valueHandleXPos, (float)valueMidPoint);
                triangle[1] = new PointF( triangle[0].X - ThresholdMarkerSize, triangle[0].Y - ThresholdMarkerSize);
                triangle[2] = new PointF(triangle[0].X - ThresholdMarkerSize, triangle[0].Y + ThresholdMarkerSize);
           
                graphics.FillPolygon(this.drawBrush, triangle);

                // Draw the value line
                graphics.DrawLine(this.drawPen, (float)valueHandleXPos-1, (float)valueMidPoint, (float)(valueHandleXPos + yLength + 1), (float)valueMidPoint);

                // Draw triangle pointing up on the right of the progress bar

                // Calculate triangle aligned value (slightly to the right)
                valueHandleXPos = this.progressRect.Right + spacer - this.ThresholdMarkerSize;

                triangle[0] = new PointF((float)valueHandleXPos, (float)valueMidPoint);
                triangle[1] = new PointF( triangle[0].X + ThresholdMarkerSize, triangle[0].Y - ThresholdMarkerSize);
                triangle[2] = new PointF( triangle[0].X + ThresholdMarkerSize, triangle[0].Y + ThresholdMarkerSize);
                graphics.FillPolygon(this.drawBrush, triangle);

                this.drawPen.Dispose();
                this.drawBrush.Dispose();
            }
        }

        /// <summary>
        /// Calcualtes the vertical position of the value to be displayed
        /// </summary>
        /// <param name="progressValue">The value to be displayed.</param>
        private double valueProgressPosition(double progressValue)
        {
            // Set positions outside the max and min to the bounds of the control
            if (progressValue >= this.Maximum)
            {
                // This is the same as progressRect.Top.
                return this.progressRect.Bottom - this.progressRect.Height;
            }
            if (progressValue <= this.Minimum)
            {
                return this.progressRect.Bottom;
            }

            // This maps a value linearly onto the bar, with Minimum at the bottom and Maximum at
            // the top. Example: Minimum 0, Maximum 100 and a bar 200 px high give 2 px per unit,
            // so 25 lands 50 px above the bottom. Values at or beyond the range return early,
            // which also keeps the division from running when Maximum equals Minimum.
            double unitHeight = this.progressRect.Height / (Maximum - Minimum);
            double valueUnits = (progressValue - this.Minimum);

            // Value in positive pixels
            double valueInPixels = valueUnits * unitHeight;

            return this.progressRect.Bottom - valueInPixels;
        }
    
        /// <summary>
        /// Draws the progress bar. This includes the background.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawProgressBarFrame(Graphics graphics)
        {
            PointF[] points = new PointF[4];
            points[0] = new PointF(progressRect.Left, progressRect.Top);
            points[1] = new PointF(progressRect.Right, progressRect.Top);
            points[2] = new PointF(progressRect.Right, progressRect.Bottom);
            points[3] = new PointF(progressRect.Left, progressRect.Bottom);
            GraphicsPath path = new GraphicsPath();
            path.AddLines(points);
            graphics.DrawPath(this.DrawingPen, path);
        }

        /// <summary>
        /// Draws the progress bar inside the progress bar area.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <remarks>This draws the foreground progress bar, but does not draw the border
        /// or edge around the progress bar.</remarks>
        private void drawProgressBarRainbow(Graphics graphics)
        {
            double topOfRect;

            // Without threshold markers, no background bands are drawn at all.
            if (!ShowThresholdMarkers)
            {
                return;
            }
            if (Thresholds.Count > 0)
            {
                topOfRect = progressRect.Top;
                // This walks the bands from the top down in the same order as the multi-colour
                // bar. Onsets are clamped to Minimum..Maximum so that every band stays inside
                // progressRect. When onsets rise, the band heights add up and end exactly at the
                // bottom of the bar.
                for (int i = Thresholds.Count - 1; i >= 0; i--)
                {
                    Threshold threshold = Thresholds[i];
                    //Set the start and end values to the maximum and minimum values
                    double startValue = threshold.Onset < this.Maximum ? threshold.Onset : this.Maximum;
                    startValue = startValue > this.Minimum ? startValue : this.Minimum;

                    //Calcualte the y-values
                    double end = valueProgressPosition(startValue);
                    double yValueLength = end - topOfRect;

                    //Build the colour of the rainbow
                    Color colorBand = threshold.ColorBand.IsEmpty ? DefaultProgressColor : threshold.ColorBand;

                    //Draw the block
                    RectangleF rectangleF = new RectangleF(progressRect.Left, (float)topOfRect, progressRect.Width, (float)yValueLength);

                    // The previous brush is disposed before it is replaced, so that a new GDI
                    // brush is not left open on every band and every paint.
                    if (this.thresholdAlphaBrush != null)
                    {
                        this.thresholdAlphaBrush.Dispose();
                    }

                    this.thresholdAlphaBrush = new SolidBrush(Color.FromArgb(AlphaBlendFactor, colorBand));
                    graphics.FillRectangle(this.thresholdAlphaBrush, rectangleF);
                    topOfRect = topOfRect + yValueLength;
                }
            }
            else
            {
                // With no thresholds, the whole bar gets a single alpha tint of the sample value
                // colour.
                Color color = this.GetSampleValueColor();
                Color colorBand = Color.FromArgb(AlphaBlendFactor, color);

                // Draw the transparent fill.
                if (this.thresholdAlphaBrush != null)
                {
                    this.thresholdAlphaBrush.Dispose();
                }

                this.thresholdAlphaBrush = new SolidBrush(colorBand);
                graphics.FillRectangle(this.thresholdAlphaBrush, progressRect.X, progressRect.Y, progressRect.Width, progressRect.Height);
            }
        }

        /// <summary>
        /// Draws the progress bar.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <remarks>The prorgress bar is the rectangular area within the body of the measurement
        /// instrument that changes colour as the value load increases.</remarks>
        private void drawProgressBar(Graphics graphics)
        {
            double valueHandleMidPoint = progressRect.Bottom;

            double sample = PrepareSample(CurrentSampleValue, true);
            if (!double.IsNaN(sample))
            {
                valueHandleMidPoint = this.valueProgressPosition((float)sample);
            }

            // Draw the rainbow
            this.drawProgressBarRainbow(graphics);

            // The fill area
            RectangleF filledArea = new RectangleF(
                    progressRect.Left, 
                    (float)valueHandleMidPoint,
                    this.progressBarThickness,
                    progressRect.Bottom - (float)valueHandleMidPoint );

            // If value == 0 or 'sample' is empty then don't colour the foreground
            if (filledArea.Height == 0)
            {
                return;
            }

            Color color = this.GetSampleValueColor();

            // Draw the solid fill.
            if (this.thresholdBrush != null)
            {
                this.thresholdBrush.Dispose();
            }
            
            this.thresholdBrush = GetGradientBrush(color, filledArea);
                    
            // The corner arcs use half the bar thickness as their diameter. The rounded shape is
            // used only when the fill is taller than that diameter, so that the arcs do not
            // overlap.
            int roundRectDiameter = (int)(this.ProgressBarThickness / 2f);

            // Check if it is large enough to draw a rounded rectangle.
            if (filledArea.Bottom - valueHandleMidPoint > roundRectDiameter)
            {
                // Draw rounded progress bar.
                GraphicsPath gPath = new GraphicsPath();
                gPath.StartFigure();
                gPath.AddArc(filledArea.Right - roundRectDiameter, filledArea.Top, roundRectDiameter, roundRectDiameter, 270, 90);
                gPath.AddArc(filledArea.Right - roundRectDiameter, filledArea.Bottom - roundRectDiameter, roundRectDiameter, roundRectDiameter, 0, 90);
                gPath.AddArc(filledArea.Left, filledArea.Bottom - roundRectDiameter, roundRectDiameter, roundRectDiameter, 90, 90);
                gPath.AddArc(filledArea.Left, filledArea.Top, roundRectDiameter, roundRectDiameter, 180, 90);
                gPath.CloseFigure();

                graphics.FillPath(this.thresholdBrush, gPath);
                graphics.DrawPath(new Pen(this.ForeColor, 2), gPath);
            }
            // Else, there is not enough room left. Just draw a solid rectangle.
            else
            {
                graphics.FillRectangle(this.thresholdBrush, filledArea);
                graphics.DrawRectangle(new Pen(this.ForeColor, 2), filledArea.Left, filledArea.Top, filledArea.Width, filledArea.Height);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Cached brushes and the pen are released only when disposing managed resources. The
            // fields are nulled afterwards, so a repeated Dispose does nothing more.
            if (disposing)
            {
                try
                {
                    if (this.thresholdBrush != null)
                    {
                        this.thresholdBrush.Dispose();
                    }
                    if (this.thresholdAlphaBrush != null)
                    {
                        this.thresholdAlphaBrush.Dispose();
                    }
                    if (this.drawBrush != null)
                    {
                        this.drawBrush.Dispose();
                    }
                    if (this.drawPen != null)
                    {
                        this.drawPen.Dispose();
                    }
                }
                catch
                {
                }

                this.thresholdBrush = null;
                this.thresholdAlphaBrush = null;
                this.drawBrush = null;
                this.drawPen = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the control OnNPaint event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <returns><c>true</c> if there were no errors.</returns>
        protected override bool OnInstrumentPaint(PaintEventArgs e)
        {
            bool ok = base.OnInstrumentPaint(e);
            if (!ok && this.IsHandleCreated)
            {
                // Layout and drawing are skipped entirely when the bar would be as wide as the
                // drawing area or wider. In that case the method still reports the paint as
                // handled.
                if (!this.IsDisposed && this.progressBarThickness < this.DrawingAreaRectangle.Width)
                {
                    // sizeRectangles must run first, because every draw method below reads the
                    // rectangles it computes.
                    this.sizeRectangles(e.Graphics);

                    if (this.ShowMultiColorProgress)
                    {
                        this.drawMultiColorProgressBar(e.Graphics);
                    }
                    else
                    {
                        this.drawProgressBar(e.Graphics);
                    }
                    // The frame is drawn after the fill so that the outline stays visible over the
                    // bands.
                    this.drawProgressBarFrame(e.Graphics);

                    this.drawProgressMarkers(e.Graphics);
                    this.drawThresholdMarkers(e.Graphics);
                    this.drawTitle(e.Graphics);
                    this.drawValue(e.Graphics);

                    //Draw target and budget lines
                    this.drawTargetValue(e.Graphics);
                    this.drawBudgetValue(e.Graphics);
                    this.drawCurrentValue(e.Graphics);
                }

                ok = true;
            }
            return ok;
        }

        protected virtual void drawProgressMarkers(Graphics graphics)
        {
            PointF lineStart;
            PointF lineEnd;
            double value = this.Minimum + this.MinorStep;
            double position = this.valueProgressPosition(value);

            // Minor ticks are drawn only when Step is close to a whole multiple of MinorStep, so
            // that minor ticks do not fall between the major labels at odd positions. A MinorStep
            // of zero gives NaN here, the comparison is false, and the loop is skipped. Without
            // that, the loop would never advance.
            if (Step % MinorStep < 0.1f)
            {
                // The loop stops once a tick reaches the top, because valueProgressPosition pins
                // every value at or above Maximum to Top. The tick at Minimum is not drawn in this
                // loop, since value starts one MinorStep above it.
                while (position - this.progressRect.Top > 0.001f)
                {
                    lineStart = new PointF(progressRect.Right, (float)position);
                    lineEnd = new PointF(lineStart.X - (this.progressBarThickness * 0.25f), (float)position);
                    graphics.DrawLine(DrawingPen, lineStart, lineEnd);
                    value += MinorStep;
                    position = this.valueProgressPosition(value);
                }
            }

            //print the Step markers
            StringFormat stringFormat = new StringFormat();

            stringFormat.Alignment = StringAlignment.Far;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap; // Draw one line, no wrapping.
            stringFormat.Trimming = StringTrimming.EllipsisCharacter; // Trim any extra text, add ...

            value = (float)Minimum;
            position = this.valueProgressPosition(value);
            // Labels start at Minimum and go up by Step. No label is drawn at Maximum itself,
            // because its position equals Top and ends the loop. A Step of zero or less never
            // moves the position upwards, so the loop would not end.
            while (position - this.progressRect.Top > 0.001f)
            {
                lineStart = new PointF(progressRect.Right, (float)position);
                lineEnd = new PointF(lineStart.X - (this.progressBarThickness * 0.5f), (float)position);
                graphics.DrawLine(DrawingPen, lineStart, lineEnd);
                string displayText = value.ToString(Format, System.Globalization.CultureInfo.CurrentCulture).Replace("EU", "").Trim();
                SizeF actualMarkerTextSize = graphics.MeasureString(displayText, Font);

                // The label is right-aligned at labelsRect.Right minus labelsOffset and centred
                // vertically on the tick line.
                graphics.DrawString(displayText, Font, ForeBrush, this.labelsRect.Right - this.labelsOffset, lineEnd.Y, stringFormat);
                value += Step;
                position = this.valueProgressPosition(value);
            }

            stringFormat.Dispose();
        }

        protected virtual void drawMultiColorProgressBar(Graphics graphics)
        {
            double valueHandleMidPoint = progressRect.Bottom;

            double sample = PrepareSample(CurrentSampleValue, true);
            if (!double.IsNaN(sample))
            {
                valueHandleMidPoint = this.valueProgressPosition((float)sample);
            }

            double topOfRect = this.progressRect.Top;
            Color color = this.GetSampleValueColor();
            // Thresholds are walked from last to first, so the bands are stacked from the top of
            // the bar downwards. Each band runs from topOfRect down to its own onset position,
            // which makes the last threshold the highest band on screen. The order of Thresholds
            // therefore has to rise by onset. If it does not, yValueLength goes negative and that
            // band is not filled.
            for (int i = Thresholds.Count - 1; i >= 0; i--)
            {
                //determine the baseline and area
                Threshold threshold = Thresholds[i];
                double startValue = threshold.Onset < this.Maximum ? threshold.Onset : this.Maximum;
                startValue = startValue > this.Minimum ? startValue : this.Minimum;
                double startPosition = this.valueProgressPosition(startValue);
                double yValueLength = startPosition - topOfRect;
                if (ShowMultiColorProgress)
                {
                    color = !threshold.ColorBand.IsEmpty ? threshold.ColorBand : DefaultProgressColor;
                }
               
                // A smaller Y means higher on screen. When the sample marker sits above this whole
                // band, the band lies fully below the value and gets the solid colour. When the
                // marker sits below the band's onset, the band is fully above the value and gets
                // the alpha colour. Otherwise the value falls inside the band, and the band is
                // split at the marker.
                if (valueHandleMidPoint < topOfRect)
                {
                    // Draw the solid fill.
                    RectangleF solidRect = new RectangleF(progressRect.Left, (float)topOfRect, progressRect.Width, (float)yValueLength);
                    this.thresholdBrush = new SolidBrush(color);
                    graphics.FillRectangle(this.thresholdBrush, solidRect);
                    topOfRect += yValueLength;
                }
                //Check if the threshold is higher than the current sample value
                else if (valueHandleMidPoint > startPosition)
                {
                    // Draw the transparent fill.
                    RectangleF transparantRect = new RectangleF(progressRect.Left, (float)topOfRect, progressRect.Width, (float)yValueLength);
                    this.thresholdAlphaBrush = new SolidBrush(Color.FromArgb(AlphaBlendFactor, color));
                    graphics.FillRectangle(this.thresholdAlphaBrush, transparantRect);
                    topOfRect = topOfRect + yValueLength;
                }
                else
                {
                    // Draw the transparent fill up to the current value handle position, and then draw the solid fill after the current value handle position.

                    // Draw the transparent fill.
                    yValueLength = (valueHandleMidPoint - topOfRect);
                    RectangleF transparantRect = new RectangleF(progressRect.Left, (float)topOfRect, progressRect.Width, (float)yValueLength);
                    this.thresholdAlphaBrush = new SolidBrush(Color.FromArgb(AlphaBlendFactor, color));
                    graphics.FillRectangle(this.thresholdAlphaBrush, transparantRect);
                    topOfRect = topOfRect + yValueLength;

                    yValueLength = startPosition - topOfRect;
                    transparantRect = new RectangleF(progressRect.Left, (float)valueHandleMidPoint, progressRect.Width, (float)yValueLength);
                    this.thresholdBrush = new SolidBrush(color);
                    graphics.FillRectangle(this.thresholdBrush, transparantRect);
                    topOfRect = topOfRect + yValueLength;
                }
            }

            // Below the lowest onset (the whole bar when there are no thresholds) no band is
            // drawn, so the bar is filled there up to the sample in the default colour.
            double fillTop = Math.Max(valueHandleMidPoint, topOfRect);
            if (this.thresholdBrush != null)
            {
                this.thresholdBrush.Dispose();
            }
            this.thresholdBrush = new SolidBrush(DefaultProgressColor);
            graphics.FillRectangle(this.thresholdBrush, progressRect.Left, (float)fillTop, progressRect.Width, (float)(progressRect.Bottom - fillTop));
        }
    }
}
