/*
 * Draws a time-series trend of instrument samples inside the control's drawing area. Samples
 * appear as bars or as marker-joined lines, with optional target and budget series, threshold
 * colour bands and markers, y-axis gridlines and labels, a title with subtitle, a legend, and an
 * x-axis label for the sample under the mouse. OnInstrumentPaint drives painting only when the
 * base paint reports it did nothing. sizeRectangles runs first and lays out the title, y-label,
 * marker, legend, x-label and graph rectangles that every later draw step reads. drawSample draws
 * bar-styled series at once and stores line-styled points in per-index arrays, which are joined
 * afterwards. The mouse handlers set currentMouseIndex, which drawXAxis uses to pick the sample it
 * labels.
 */
namespace Torleren.Vellelia.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Globalization;

    using Torleren.Vellelia.Controls.DataHelper;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Inherits the data and scale it draws (Samples, Thresholds, Minimum, Maximum, Step,
    /// MinorStep, Format, Target, Budget) and drawing helpers such as DrawingPen, ForeBrush and
    /// GetGradientBrush from ProgressGraphics.
    /// </summary>
    public class TimeSeriesTrend : ProgressGraphics
    {
        #region enumeration
        /// <summary>
        /// Graph Style
        /// </summary>
        public enum GraphStyle : int
        {
            /// <summary>
            /// Values are joined by a line with a marker at each point.
            /// </summary>
            LineChart,
            /// <summary>
            /// Values are drawn as bars.
            /// </summary>
            BarChart,
        }

        /// <summary>
        /// Line Graph Options
        /// </summary>
        public enum LineGraphMarkerStyle : int
        {
            Circle,
            Diamond,
            Triangle,
            Square,
        }
        #endregion

        #region private fields
        /// <summary>
        /// Initial styles draw samples as bars and target and budget as lines, matching the
        /// DefaultValue attributes on the matching properties.
        /// </summary>
        private GraphStyle sampleGraphStyle = GraphStyle.BarChart;
        private GraphStyle targetGraphStyle = GraphStyle.LineChart;
        private GraphStyle budgetGraphStyle = GraphStyle.LineChart;
        /// <summary>
        /// Plot area, recomputed by sizeRectangles on every instrument paint. sampleRectangle,
        /// valueProgressPosition and mouse hit-testing all depend on it, so before the first paint
        /// it is empty and mouse moves find no sample.
        /// </summary>
        private RectangleF graphR;
        /// <summary>
        /// The remaining layout rectangles are also filled only by sizeRectangles; markerR is a 10
        /// px strip at the right edge that holds the threshold triangles.
        /// </summary>
        private RectangleF markerR;
        private RectangleF titleR;
        private RectangleF xlabelR;
        private RectangleF ylabelR;
        private RectangleF legendR;
        private string targetTitle = "Target";
        private string budgetTitle = "Budget";
        private Pen gridPen;
        /// <summary>
        /// True only when showXAxisLabel is set and at least one sample carries axis text or a
        /// timestamp; written only by determineEffectiveShowXAxis and read by sizeRectangles and
        /// OnInstrumentPaint.
        /// </summary>
        private bool effectiveShowXAxisLabel;
        private bool showGridLines = true;
        private bool showXAxisLabel = true;
        private bool showLegend = true;
        private bool showPeriodStartTime = true;
        private bool showValueWithLabel = true;
        /// <summary>
        /// int.MinValue means no sample has been picked by the mouse; drawXAxis treats any
        /// out-of-range value by falling back to the last sample and storing that index here.
        /// </summary>
        private int currentMouseIndex = int.MinValue;

        /// <summary>
        /// Rebuilt on every paint with one slot per sample; a slot left as PointF.Empty is skipped
        /// by drawLine, so bar-styled or hidden series leave their arrays empty.
        /// </summary>
        private PointF[] samplePoints;
        private PointF[] budgetPoints;
        private PointF[] targetPoints;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeSeriesTrend()
            : base()
        {
            // Initialise members
            this.ShowMultiColorProgress = false;
            // The control owns this pen and disposes it in Dispose; GridColor reads and writes its
            // Color directly, and the draw methods switch its DashStyle between dotted and solid.
            this.gridPen = new Pen(Color.Silver, 1.0f);
            // Mouse tracking picks the sample band under the cursor so the x-axis label can
            // describe it.
            this.MouseMove += new MouseEventHandler(mouseMoveHandler);
            this.MouseLeave += new EventHandler(mouseLeaveHandler);
        }

        /// <summary>
        /// Mouse Leave handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mouseLeaveHandler(object sender, EventArgs e)
        {
            // Only the title area is invalidated here, so the x-axis label is not redrawn at once;
            // on the next full paint drawXAxis finds int.MinValue out of range and labels the last
            // sample.
            this.currentMouseIndex = int.MinValue;
            this.Invalidate(Rectangle.Ceiling(this.titleR));
        }

        /// <summary>
        /// Mouse Move handler
        /// </summary>
        /// <param name="target"></param>
        /// <param name="e"></param>
        private void mouseMoveHandler(object target, MouseEventArgs e)
        {
            // Hit-test the pointer against each sample band in order and keep the first band that
            // contains it; a pointer outside graphR leaves lastIndex at int.MinValue.
            int lastIndex = int.MinValue;
            if (this.graphR.Contains(e.X, e.Y))
            {
                for (int i = 0; i < Samples.Count; i++)
                {
                    if (this.sampleRectangle(i).Contains(e.X, e.Y))
                    {
                        lastIndex = i;
                        break;
                    }
                }
            }
            // The index changes only when the pointer enters a different band, so moving off the
            // plot keeps the last pick. A full repaint is requested only when the x-axis label is
            // enabled, since that label is the only drawing that uses the index.
            if (lastIndex != currentMouseIndex && lastIndex != int.MinValue)
            {
                currentMouseIndex = lastIndex;
                if (this.showXAxisLabel)
                {
                    this.Invalidate();
                }
            }
        }
        #endregion

        #region Public properties

		#region Category: Appearance
		/// <summary>
		/// Gets or sets the color of the gridlines.
		/// </summary>
		[Category("Property.Category.Appearance")]
		[DefaultValue(typeof(Color), "Silver")]
		[Description("Property.Description.GridColor")]
		[HtmlExport(true)]
		public Color GridColor
		{
			// The colour lives only on gridPen, so there is no separate field to keep in sync.
			get { return this.gridPen.Color; }
			set { this.gridPen.Color = value; }
		}

		/// <summary>
		/// Gets or sets whether gridlines are shown.
		/// </summary>
		[Category("Property.Category.Appearance")]
		[DefaultValue(true)]
		[Description("Property.Description.ShowGridLines")]
		[HtmlExport(true)]
		public bool ShowGridLines
		{
			// Plain flags like this one do not invalidate the control; the change shows on the
			// next paint.
			get { return this.showGridLines; }
			set { this.showGridLines = value; }
		}

		/// <summary>
		/// Gets or sets whether legend is shown.
		/// </summary>
		[Category("Property.Category.Appearance")]
		[DefaultValue(true)]
		[Description("Property.Description.ShowLegend")]
		[HtmlExport(true)]
		public bool ShowLegend
		{
			get { return this.showLegend; }
			set { this.showLegend = value; }
		}

		/// <summary>
		/// Gets or sets whether the x-axis label is shown.
		/// </summary>
		[Category("Property.Category.Appearance")]
		[DefaultValue(true)]
		[Description("Property.Description.ShowXAxisLabel")]
		[HtmlExport(true)]
		public bool ShowXAxisLabel
		{
			get { return this.showXAxisLabel; }
			set
			{
				// Each label option recomputes the effective flag at once, because sizeRectangles
				// sizes the x-label band from it on the next paint.
				this.showXAxisLabel = value;
				this.determineEffectiveShowXAxis();
			}
		}

		/// <summary>
		/// Gets or sets whether to show the period start time on the x-axis label.
		/// </summary>
		[Category("Property.Category.Appearance")]
		[DefaultValue(true)]
		[Description("Property.Description.ShowPeriodStartTimeWithLabel")]
		[HtmlExport(true)]
		public bool ShowPeriodStartTimeWithLabel
		{
			get { return this.showPeriodStartTime; }
			set
			{
				this.showPeriodStartTime = value;
				this.determineEffectiveShowXAxis();
			}
		}

		/// <summary>
		/// Gets or sets whether to show the x-axis value with the axis label.
		/// </summary>
		[Category("Property.Category.Appearance")]
		[DefaultValue(true)]
		[Description("Property.Description.ShowValueWithLabel")]
		[HtmlExport(true)]
		public bool ShowValueWithLabel
		{
			get { return this.showValueWithLabel; }
			set
			{
				this.showValueWithLabel = value;
				this.determineEffectiveShowXAxis();
			}
		}
		#endregion

		#region Category: Instruments

		/// <summary>
		/// A hidden property not appropriate for the time series trend
		/// </summary>
		/// <value>The color of the default ProgressSpan instrument.</value>
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.DefaultProgressColor")]
		[Browsable(false)]
		public override Color DefaultProgressColor
		{
			// Overridden only to hide the property from the designer with Browsable(false); reads
			// and writes pass straight to the base.
			get { return base.DefaultProgressColor; }
			set { base.DefaultProgressColor = value; }
		}

		/// <summary>
		/// A hidden property not appropriate for the time series trend
		/// </summary>
		/// <value>whether to display a progress value in a different colour depending which threshold band it lies within.</value>
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.ShowMultiColorProgress")]
		[Browsable(false)]
		public override bool ShowMultiColorProgress
		{
			// Also hidden from the designer; the constructor sets it to false for this control.
			get { return base.ShowMultiColorProgress; }
			set { base.ShowMultiColorProgress = value; }
		}
		#endregion

		#region Category: Samples
		/// <summary>
		/// Gets or sets the how to graph the samples.
		/// </summary>
		[Category("Property.Category.Samples")]
		[DefaultValue(GraphStyle.BarChart)]
		[Description("Property.Description.BudgetGraphStyle")]
		[HtmlExport(true)]
		public GraphStyle SampleGraphStyle
		{
			// Changing a graph style does not invalidate the control; determineOffsets and the
			// draw methods read it on the next paint.
			get { return this.sampleGraphStyle; }
			set { this.sampleGraphStyle = value; }
		}

		/// <summary>
		/// Gets or sets the how to graph the Target.
		/// </summary>
		[Category("Property.Category.Samples")]
		[DefaultValue(GraphStyle.LineChart)]
		[Description("Property.Description.BudgetGraphStyle")]
		[HtmlExport(true)]
		public GraphStyle TargetGraphStyle
		{
			get { return this.targetGraphStyle; }
			set { this.targetGraphStyle = value; }
		}

		/// <summary>
		/// Gets or sets the how to graph the Budget.
		/// </summary>
		[Category("Property.Category.Samples")]
		[DefaultValue(GraphStyle.LineChart)]
		[Description("Property.Description.BudgetGraphStyle")]
		[HtmlExport(true)]
		public GraphStyle BudgetGraphStyle
		{
			get { return this.budgetGraphStyle; }
			set { this.budgetGraphStyle = value; }
		}
		#endregion

        #endregion

        #region protected properties

        protected string SampleTitle
        {
            get
            {
                // Legend text for the sample series: the control's Title when it is non-null and
                // non-empty, otherwise the literal "Sample".
                string result = this.Title;
                if (result != null && result.Length > 0)
                {
                    return result;
                }
                return "Sample";
            }
        }

        #endregion

        #region overriden properties

        /// <summary>
        /// Overrides the default request duration.
        /// </summary>
        protected override string DefaultRequestDuration
        {
            get
            {
                // Returned as a string, not a number, to match the base property's type.
                return "10";
            }

        }
        #endregion

        #region public methods
        /// <summary>
        /// On data updated determine whether the x-axis label is shown.
        /// </summary>
        public override void OnDataUpdated()
        {
            // The base runs first so the sample list is already updated when the axis data scan
            // looks at it.
            base.OnDataUpdated();

            this.determineEffectiveShowXAxis();
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Releases the unmanaged resources used by the Image and optionally releases
        /// the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources;
        /// false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The grid pen is released only on an explicit dispose, and any exception from that is
            // swallowed so base.Dispose still runs.
            if (disposing)
            {
                // free managed resources
                try
                {
                    if (gridPen != null) gridPen.Dispose();
                }
                catch
                {
                    // eat
                }
            }
            
            // call the base class' Dispose(Boolean)
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the tooltip text
        /// </summary>
        /// <returns></returns>
        protected override string GetTooltip()
        {
            // int.MinValue fails the range check in the indexed overload, so the general tooltip
            // holds the title, minimum, maximum and last update but no per-sample lines.
            return GetTooltip(int.MinValue);
        }
        
        /// <summary>
        /// Returns the tooltip at the sample index indicated
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual string GetTooltip(int index)
        {
            // Builds the text by appending one resource-formatted piece after another. Formatted
            // values may contain the literal EU from Format, which is replaced with EscapedUnits
            // after formatting.
            string toolTip = "";
            try
            {
                toolTip += String.Format("{0}", this.Title);

                // Per-sample details are added only for a valid index; any other index skips
                // straight to the range and update lines.
                if (index >= 0 && index < Samples.Count)
                {
                    InstrumentValue sample = Samples[index];
                    toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_14, sample.Value.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", EscapedUnits));
                    // Axis text is added only when it is non-empty, and the timestamp only when it
                    // differs from DateTime.MinValue, which this class treats as "no timestamp"
                    // everywhere.
                    if (sample.Axis != null && sample.Axis.ToString() != string.Empty) toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_13, sample.Axis.ToString());
                    if (sample.Timestamp != DateTime.MinValue) toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_12, sample.Timestamp.ToString());
                    if (this.ShowTarget) toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_11, Target.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", EscapedUnits));
                    if (this.ShowBudget) toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_10, Budget.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", EscapedUnits));
                }
                // Minimum and maximum are formatted with the current culture only, without the
                // instrument Format.
                toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_9, Minimum.ToString(CultureInfo.CurrentCulture));
                toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_8, Maximum.ToString(CultureInfo.CurrentCulture));
                toolTip += String.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_7, LastUpdate);
            }
            catch
            {
                // expected if the first sample has not been collected yet
                // eat
            }
            // If any step throws, the catch swallows it and the text built up to that point is
            // returned.
            return toolTip;
        }

        /// <summary>
        /// Paints the trend when the base class has not painted the instrument.
        /// </summary>
        /// <param name="e">A PaintEventArgs.</param>
        protected override bool OnInstrumentPaint(PaintEventArgs e)
        {
            // When the base has already painted the instrument, it returns true and nothing below
            // runs.
            bool result = base.OnInstrumentPaint(e);

            if (!result && this.IsHandleCreated && !this.IsDisposed)
            {
                // Layout must come first because every later step reads the rectangles it sets.
                // The background bands are drawn before the gridlines and markers so those stay
                // visible on top.
                sizeRectangles(e.Graphics);

                drawGraphBackground(e.Graphics);

                drawThresholdMarkers(e.Graphics);

                drawTitle(e.Graphics);

                drawProgressMarkers(e.Graphics);

                drawGraphAxis(e.Graphics);

                // The x-axis label is drawn only when it is enabled and some sample has axis or
                // time data, matching the band height sizeRectangles reserved.
                if (this.effectiveShowXAxisLabel)
                {
                    drawXAxis(e.Graphics);
                }
                
                if (this.showLegend)
                {
                    drawLegend(e.Graphics);
                }

                // Fresh arrays sized to the current sample count must exist before drawSample
                // writes slot i of each one.
                this.samplePoints = new PointF[Samples.Count];
                this.budgetPoints = new PointF[Samples.Count];
                this.targetPoints = new PointF[Samples.Count];
                for (int i = 0; i < Samples.Count; i++)
                {
                    drawSample(e.Graphics, i);
                }
                // Lines are joined after all bands are drawn so that they and their markers sit
                // over any bars; budget and target lines also need their Show flag.
                if (this.SampleGraphStyle == GraphStyle.LineChart) this.drawLine(e.Graphics, this.samplePoints, this.SampleColor);
                if (this.BudgetGraphStyle == GraphStyle.LineChart && ShowBudget) this.drawLine(e.Graphics, this.budgetPoints, this.BudgetColor);
                if (this.TargetGraphStyle == GraphStyle.LineChart && ShowTarget) this.drawLine(e.Graphics, this.targetPoints, this.TargetColor);
                result = true;
            }

            return result;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Determines whether, at this point, effective the x-axis will be shown.
        /// </summary>
        private void determineEffectiveShowXAxis()
        {
            // Stops at the first sample with non-empty axis text or a real timestamp; an empty
            // sample list leaves hasAxisData false, so the effective flag is false.
            bool hasAxisData = false;
            foreach (InstrumentValue value in Samples)
            {
                if ((value.Axis != null && value.Axis.ToString() != string.Empty) || value.Timestamp != DateTime.MinValue)
                {
                    hasAxisData = true;
                    break;
                }
            }
            this.effectiveShowXAxisLabel = showXAxisLabel && hasAxisData;
        }

        private void drawBar(Graphics graphics, float valueX, float valueY, float barWidth, float offset, Color color)
        {
            try
            {
                // The bar runs from the value's y down to the graph bottom and is centred on
                // valueX, then shifted by offset. For example, valueX 100, barWidth 20 and offset
                // -6 give a bar whose left edge is at 84.
                RectangleF barRectangle = new RectangleF(valueX - (barWidth / 2) + offset, valueY, barWidth, this.graphR.Bottom - valueY);
                Brush brush = GetGradientBrush(color, barRectangle);
                // The brush is disposed once the bar is filled and outlined; any exception while
                // drawing one bar is swallowed so the rest of the chart still paints.
                graphics.FillRectangle(brush, barRectangle.X, barRectangle.Y, barRectangle.Width, barRectangle.Height);
                graphics.DrawRectangle(this.DrawingPen, barRectangle.X, barRectangle.Y, barRectangle.Width, barRectangle.Height);
                brush.Dispose();
            }
            catch
            {
                //eat
            }
        }

        /// <summary>
        /// Draw graph background color.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        protected virtual void drawGraphBackground(Graphics graphics)
        {
            // Fills one translucent band per threshold, walking from the last threshold to the
            // first. Each band runs from the previous marker's y down to this threshold's onset.
            // With onsets 0 (green), 50 (amber) and 80 (red) on a 0 to 100 scale, red fills 100 to
            // 80, amber 80 to 50 and green 50 to 0. This layout holds when the list is in
            // ascending onset order.
            if (this.ShowThresholdMarkers && Thresholds.Count > 0)
            {
                PointF topMarker = new PointF(graphR.Left, graphR.Top);
                for (int i = Thresholds.Count - 1; i >= 0; i--)
                {
                    Threshold t = Thresholds[i];
                    PointF marker = valueLocation((float)t.Onset, graphR);
                    // The alpha comes from AlphaBlendFactor, so gridlines and series stay visible
                    // through the band colour.
                    Brush brush = new SolidBrush(Color.FromArgb(AlphaBlendFactor, t.ColorBand));
                    graphics.FillRectangle(brush, graphR.Left, topMarker.Y, graphR.Width, marker.Y - topMarker.Y);
                    brush.Dispose();
                    topMarker = marker;
                }
            }
        }

        /// <summary>
        /// Draw graph x and y axis.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        protected virtual void drawGraphAxis(Graphics graphics)
        {
            // Builds an L shape: the left edge of graphR from top to bottom, then the bottom edge
            // from left to right.
            GraphicsPath axis = new GraphicsPath();
            axis.AddLine(graphR.Left, graphR.Top, graphR.Left, graphR.Bottom);
            axis.AddLine(graphR.Left, graphR.Bottom, graphR.Right, graphR.Bottom);
            graphics.DrawPath(this.DrawingPen, axis);
        }

        /// <summary>
        /// Draw the legend.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawLegend(Graphics graphics)
        {
            // Inset 10 px on each side so the entries do not touch the control edges.
            RectangleF legendArea = legendR;
            legendArea.Inflate(-10, 0);

            Font font = new Font(this.Font.FontFamily, this.Font.SizeInPoints * 0.8f);

            // Starts with one entry each for sample, target and budget, then drops the hidden
            // series.
            int legendCount = 3;
            
            if (!this.ShowTarget) legendCount--;
            if (!this.ShowBudget) legendCount--;
            
            // Every entry gets the same width: the sample title's measured width plus 15 px for
            // the swatch.
            SizeF titleSize = graphics.MeasureString(SampleTitle, font);
            titleSize.Width += 15;

            float width = (legendArea.Width - 10) / legendCount;
            
            // Drops entries until the available width per entry fits the title. For example, a 200
            // px area gives (200-10)/3 ≈ 63 px; an 80 px entry does not fit, so the count falls to
            // 2 and the width becomes 95 px.
            while (width < titleSize.Width && legendCount > 0)
            {
                legendCount--;
                width = (legendArea.Width - 10) / legendCount;
            }
            
            if (legendCount > 0)
            {
                width = titleSize.Width;
                // Entries are centred as a group: the left edge is the area's centre minus half of
                // count × width. With a centre of 150, 2 entries and width 80, the first entry
                // starts at 70.
                RectangleF rectangle = new RectangleF((legendArea.Left + legendArea.Right) / 2 - legendCount * width / 2, legendArea.Top + 2, width, legendArea.Height - 2);
                drawLegendItem(graphics, rectangle, font, SampleTitle, this.SampleColor, this.SampleGraphStyle);
                // A frame is drawn around all entries with 5 px of padding on each side.
                graphics.DrawRectangle(new Pen(ForeBrush, 1), rectangle.Left - 5, rectangle.Top, width * legendCount + 10, rectangle.Height);
                if (this.ShowTarget)
                {
                    rectangle.Offset(width, 0);
                    drawLegendItem(graphics, rectangle, font, this.targetTitle, this.TargetColor, this.TargetGraphStyle);
                }
                // Budget is drawn when all three slots fit, or when only two slots are used
                // because target is hidden, so budget takes the second slot.
                if (this.ShowBudget && legendCount == 3 || this.ShowBudget && legendCount == 2 && !this.ShowTarget)
                {
                    rectangle.Offset(width, 0);
                    drawLegendItem(graphics, rectangle, font, this.budgetTitle, this.BudgetColor, this.BudgetGraphStyle);
                }
            }
            font.Dispose();
        }

        /// <summary>
        /// Draw a legend item.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="font">The font.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="title">The title.</param>
        /// <param name="color">The color.</param>
        /// <param name="chartStyle">The Chart style.</param>
        private void drawLegendItem(Graphics graphics, RectangleF rectangle, Font font, string title, Color color, GraphStyle chartStyle)
        {
            // Draws the swatch for the style: a 10 px wide filled bar, or a 16 px line with a 6 px
            // dot. The title text then starts 15 px into the entry.
            switch (chartStyle)
            {
                case GraphStyle.BarChart://Bars
                    graphics.FillRectangle(new SolidBrush(color), rectangle.Left + 2, rectangle.Top + 2, 10, rectangle.Height - 4);
                    graphics.DrawRectangle(new Pen(this.ForeColor, 1), rectangle.Left + 2, rectangle.Top + 2, 10, rectangle.Height - 4);
                    break;
                case GraphStyle.LineChart://Line
                    graphics.DrawLine(new Pen(color, 1), rectangle.Left, (rectangle.Top + rectangle.Bottom - 1) / 2, rectangle.Left + 16, (rectangle.Top + rectangle.Bottom - 1) / 2);
                    graphics.FillEllipse(new SolidBrush(color), rectangle.Left + 5, (rectangle.Top + rectangle.Bottom) / 2 - 3, 6, 6);
                    graphics.DrawEllipse(new Pen(this.ForeColor, 1), rectangle.Left + 5, (rectangle.Top + rectangle.Bottom) / 2 - 3, 6, 6);
                    break;
            }
            graphics.DrawString(title, font, this.ForeBrush, rectangle.Left + 15, rectangle.Top);
        }

        /// <summary>
        /// Joins the consecutive points in the points array and marks each point.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="points">The points.</param>
        /// <param name="color">The color.</param>
        private void drawLine(Graphics graphics, PointF[] points, Color color)
        {
            // Works in two passes: first the joining segments, then the 6 px markers, so markers
            // are drawn over the lines.
            if (points.Length > 0)
            {
                Brush brush = null;

                // The same gradient brush fills the 2 px line pen and the markers, and both are
                // disposed after the last marker.
                brush = GetGradientBrush(color);

                Pen pen = new Pen(brush, 2);

                PointF prev = PointF.Empty;
                for (int i = 0; i < points.Length; i++)
                {
                    try
                    {
                        PointF p = points[i];
                        // A segment is drawn only when both ends are non-empty and have a real Y.
                        // Empty slots or NaN values leave a gap. PointF.IsEmpty is also true for
                        // (0,0), which is treated as a missing point.
                        if (!p.IsEmpty && !Double.IsNaN(p.Y) && !prev.IsEmpty && !Double.IsNaN(prev.Y))
                        {
                            graphics.DrawLine(pen, prev, p);
                        }
                        prev = p;
                    }
                    catch
                    {
                        //eat
                    }
                }

                for (int i = 0; i < points.Length; i++)
                {
                    try
                    {
                        PointF p = points[i];
                        // Markers use the same rule as segments, so a gap point gets no marker.
                        if (!p.IsEmpty && !Double.IsNaN(p.Y))
                        {
                            RectangleF ellipse = new RectangleF(p.X - 3, p.Y - 3, 6, 6);
                            graphics.FillEllipse(brush, ellipse.X, ellipse.Y, ellipse.Width, ellipse.Height);
                            graphics.DrawEllipse(DrawingPen, ellipse.X, ellipse.Y, ellipse.Width, ellipse.Height);
                        }
                    }
                    catch
                    {
                        // eat
                    }

                }
                pen.Dispose();
                brush.Dispose();
            }
        }


        /// <summary>
        /// Draw the progress markers along the y-axis.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        protected virtual void drawProgressMarkers(Graphics graphics)
        {
            // Draws dotted minor gridlines first, then solid major gridlines with their labels,
            // all across graphR.
            PointF from, to;
            // Minor lines start one MinorStep above Minimum and continue while the value is at
            // most Maximum.
            double value = this.Minimum + this.MinorStep;
            double position = valueProgressPosition(value);
            if (this.gridPen == null) this.gridPen = new Pen(Color.Silver, 1);
            this.gridPen.DashStyle = DashStyle.Dot;

            // Minor lines are drawn only when Step is nearly a multiple of MinorStep (remainder
            // under 0.1). Step 10 with MinorStep 2.5 gives a remainder of 0, so they are drawn;
            // with MinorStep 3 the remainder is 1, so they are skipped.
            if ((this.Step % this.MinorStep) < 0.1f)
            {
                while (value <= this.Maximum)
                {
                    from = new PointF(graphR.Left, (float)position);
                    to = new PointF(graphR.Right, (float)position);
                    if (this.showGridLines)
                    {
                        graphics.DrawLine(this.gridPen, from, to);
                    }
                    value += this.MinorStep;
                    position = valueProgressPosition(value);
                }
            }

            // The pen returns to solid before the major lines; drawSample later sets dotted again
            // for its vertical lines.
            this.gridPen.DashStyle = DashStyle.Solid;

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Far;
            format.LineAlignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.NoWrap;
            format.Trimming = StringTrimming.EllipsisCharacter;

            // Major lines run from Minimum in steps of Step up to Maximum inclusive. With Minimum
            // 0, Maximum 100 and Step 25, labels read 0, 25, 50, 75 and 100.
            value = (float)this.Minimum;
            position = valueProgressPosition(value);
            while (value <= Maximum)
            {
                from = new PointF(graphR.Left, (float)position);
                to = new PointF(graphR.Right, (float)position);
                if (this.showGridLines)
                {
                    graphics.DrawLine(this.gridPen, from, to);
                }
                // The label drops the EU placeholder and surrounding spaces. It is right-aligned
                // against ylabelR.Right and centred vertically on its line.
                string label = value.ToString(Format, CultureInfo.CurrentCulture).Replace("EU", "").Trim();
                SizeF size = graphics.MeasureString(label, this.Font);
                graphics.DrawString(label, this.Font, this.ForeBrush, ylabelR.Right, to.Y, format);
                value += this.Step;
                position = valueProgressPosition(value);
            }
            format.Dispose();
        }

        /// <summary>
        /// Draw the title and subtitle.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawTitle(Graphics graphics)
        {
            // titleR is set by sizeRectangles; an empty rectangle means there is no room, so the
            // title is skipped.
            if (this.titleR.IsEmpty == false)
            {
                try
                {
                    Font subTitleFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints * 0.8f);
                    Font titleFont = new Font(this.Font, FontStyle.Bold);

                    string subTitle;
                    // The subtitle format depends on whether the KPI display settings for this
                    // period carry a period definition; the format without one shows only the
                    // request duration.
                    DataHelper.KPIDisplaySettingsValue ds = this.KPISettings.GetDisplaySettings(this.KPIPeriod);

                    if (ds != null && ds.PeriodDefinition != null)
                    {
                        subTitle = string.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_15, RequestDuration, ds.PeriodDefinition);
                    }
                    else
                    {
                        subTitle = string.Format(Torleren.Vellelia.Controls.Resources.Strings.Torleren_Vellelia_Controls_MultiLangString_16, (RequestDuration));
                    }

                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    format.Trimming = StringTrimming.EllipsisCharacter;

                    
                    // Subtitle and title share titleR: the subtitle is bottom-aligned in a smaller
                    // font, and the bold title is top-aligned. titleR is 1.8 line heights tall so
                    // both fit.
                    format.LineAlignment = StringAlignment.Far;
                    graphics.DrawString(subTitle, subTitleFont, this.ForeBrush, this.titleR, format);
                    format.LineAlignment = StringAlignment.Near;
                    graphics.DrawString(this.Title, titleFont, this.ForeBrush, this.titleR, format);
                    format.Dispose();

                    subTitleFont.Dispose();
                    titleFont.Dispose();
                }
                catch
                {
                    // eat
                }
            }
        }

        /// <summary>
        /// Draw the sample, target and budget at the given index.
        /// </summary>
        /// <param name="graphics">The graphic context</param>
        /// <param name="index">The index.</param>
        private void drawSample(Graphics graphics, int index)
        {
            // Paint if valid samples
            InstrumentValue sample = null;
            // Only an index inside the sample list yields a sample.
            if (Samples.Count > index)
            {
                sample = Samples[index];
            }

            // Each sample owns an equal-width vertical band of graphR, and its dotted gridline
            // runs through the band centre.
            RectangleF sampleR = this.sampleRectangle(index);

            this.gridPen.DashStyle = DashStyle.Dot;
            float center = (sampleR.Left + sampleR.Right) / 2;
            if (this.showGridLines)
            {
                graphics.DrawLine(this.gridPen, center, graphR.Top, center, graphR.Bottom);
            }

            float sampleOffset = 0f;
            float targetOffset = 0f;
            float budgetOffset = 0f;
            // This starting width is overwritten by determineOffsets, which sets every out value.
            float barWidth = sampleR.Width * .75f;
            determineOffsets(sampleR, out barWidth, out targetOffset, out budgetOffset, out sampleOffset);

            // Budget and target are drawn before the sample, so a sample bar paints over any
            // overlapping target or budget bar.
            drawBudget(index, sampleR, center, graphics, barWidth, budgetOffset);
            
            drawTarget(index, sampleR, center, graphics, barWidth, targetOffset);

            PointF pv = this.valueLocation((float)sample.Value, sampleR);

            // The slot is cleared first; a line-styled sample then stores the band-centre point
            // for drawLine, while a bar-styled sample is drawn now.
            this.samplePoints[index] = PointF.Empty;
            if (sample != null){
                if (this.SampleGraphStyle == GraphStyle.LineChart)
                {
                    this.samplePoints[index] = new PointF(center, pv.Y);
                }
                else if (this.SampleGraphStyle == GraphStyle.BarChart)
                {
                    drawBar(graphics, pv.X, pv.Y, barWidth, sampleOffset, this.SampleColor);                    
                } 
                          
            }

            // The shared grid pen returns to solid because drawProgressMarkers draws its major
            // lines with it and expects that state.
            this.gridPen.DashStyle = DashStyle.Solid;
        }

        /// <summary>
        /// Chooses bar width and horizontal offsets so bars in one band sit side by side. With only
        /// the sample as a bar, it is 0.75 of the band and centred. Adding one other bar gives
        /// width 0.4, with the sample shifted left and the other shifted right by 0.12 of the band.
        /// With target and budget both as bars, width is 0.3 and centres sit at -0.24, 0 and +0.24.
        /// For a 100 px band, those are 30 px bars at -24, 0 and +24.
        /// </summary>
        private void determineOffsets(RectangleF sampleR, out float barWidth, out float targetOffset, out float budgetOffset, out float sampleOffset)
        {
            barWidth = sampleR.Width * .75f;
            targetOffset = 0;
            budgetOffset = 0;
            sampleOffset = 0;
            if (this.SampleGraphStyle == GraphStyle.BarChart)
            {
                if (
                    (this.ShowTarget && this.TargetGraphStyle == GraphStyle.BarChart)
                    ||
                    (this.ShowBudget && this.BudgetGraphStyle == GraphStyle.BarChart)
                    )
                {
                    barWidth = sampleR.Width * .4f;
                    targetOffset = barWidth * .3f;
                    budgetOffset = targetOffset;
                    sampleOffset = -1 * targetOffset;
                }

                if (this.ShowTarget
                    && this.TargetGraphStyle == GraphStyle.BarChart
                    && this.ShowBudget
                   && this.BudgetGraphStyle == GraphStyle.BarChart)
                {
                    barWidth = sampleR.Width * .3f;
                    targetOffset = 0;
                    budgetOffset = barWidth * .8f;
                    sampleOffset = -1 * budgetOffset;
                }
            }
            else
            {
                // When the sample is a line, target and budget bars split the band only if both
                // series have the same style and the same Show flag. Then budget moves right and
                // target left by 0.12 of the band, each 0.4 wide; otherwise the defaults of 0.75
                // and no offset stay.
                if (this.TargetGraphStyle == this.BudgetGraphStyle && this.ShowTarget == this.ShowBudget)
                {
                    barWidth = sampleR.Width * .4f;
                    budgetOffset = barWidth * .3f;
                    targetOffset = -1 * budgetOffset;
                }
            }

        }

        /// <summary>
        /// Draws the budget.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="sampleR">The sample rectangle.</param>
        /// <param name="center">The center X position of the instrument.</param>
        /// <param name="graphics">The graphics.</param>
        /// <param name="barWidth">Width of the bar.</param>
        /// <param name="budgetOffset">The budget offset.</param>
        private void drawBudget(int index, RectangleF sampleR, float center, Graphics graphics, float barWidth, float budgetOffset)
        {
            // The slot is cleared on every paint so a hidden budget leaves nothing for drawLine.
            // Budget is one value for all bands, so as a line it is horizontal, and as bars they
            // are all the same height.
            this.budgetPoints[index] = PointF.Empty;
            if (this.ShowBudget)
            {
                PointF pv = this.valueLocation((float)Budget, sampleR);
                switch (this.BudgetGraphStyle)
                {
                    case GraphStyle.LineChart:
                        budgetPoints[index] = new PointF(center, pv.Y);
                        break;
                    case GraphStyle.BarChart:
                        drawBar(graphics, pv.X, pv.Y, barWidth, budgetOffset, this.BudgetColor);
                        break;
                    default: return;
                }
            }
        }

        /// <summary>
        /// Draws the target.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="sampleR">The sample rect.</param>
        /// <param name="center">The x coordinate of the center of the instrument.</param>
        /// <param name="graphics">The graphics.</param>
        /// <param name="barWidth">Width of the bar.</param>
        /// <param name="targetOffset">The target offset.</param>
        private void drawTarget(int index, RectangleF sampleR, float center, Graphics graphics, float barWidth, float targetOffset)
        {
            // Same rule as the budget: cleared slot, one value for every band, a point for line
            // style or a bar for bar style.
            this.targetPoints[index] = PointF.Empty;
            if (this.ShowTarget)
            {
                PointF pv = this.valueLocation((float)Target, sampleR);
                switch (this.TargetGraphStyle)
                {
                    case GraphStyle.LineChart:
                        targetPoints[index] = new PointF(center, pv.Y);
                        break;
                    case GraphStyle.BarChart:
                        drawBar(graphics, pv.X, pv.Y, barWidth, targetOffset, this.TargetColor);
                        break;
                    default: return;              
                }
            }
        }

        /// <summary>
        /// Draw the threshold markers on the y-axis.
        /// </summary>
        private void drawThresholdMarkers(Graphics graphics)
        {
            // Each triangle's apex sits 2 px inside markerR at the onset's y, and its base is
            // ThresholdMarkerSize to the right, spanning ±ThresholdMarkerSize vertically, so it
            // points left toward the graph.
            float horizontalOffset = 2.0f;
            PointF[] triangle = new PointF[3];
            if (ShowThresholdMarkers && Thresholds.Count > 0)
            {
                foreach (Threshold t in Thresholds)
                {
                    double position = valueProgressPosition(t.Onset);
                    triangle[0] = new PointF(markerR.Left + horizontalOffset, (float)position);
                    triangle[1] = new PointF(triangle[0].X + ThresholdMarkerSize, triangle[0].Y + ThresholdMarkerSize);
                    triangle[2] = new PointF(triangle[0].X + ThresholdMarkerSize, triangle[0].Y - ThresholdMarkerSize);
                    Brush b = new SolidBrush(t.ColorBand);
                    graphics.FillPolygon(b, triangle);
                    b.Dispose();
                }
            }
        }

        /// <summary>
        /// Draw the x-axis label.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void drawXAxis(Graphics graphics)
        {
            string label = string.Empty;
            string timeText = string.Empty;

            InstrumentValue iValue = null;
            try
            {
                // Any index outside the sample list, including int.MinValue before the mouse picks
                // a band, throws here. The catch then labels the last sample and stores that
                // index.
                iValue = Samples[currentMouseIndex];
            }
            catch
            {
                this.currentMouseIndex = Samples.Count - 1;
                iValue = Samples[currentMouseIndex];
            }
            if (iValue != null)
            {
                if (iValue.Axis != null && iValue.Axis.ToString() != string.Empty)
                {
                    // When showValueWithLabel is set and the value is a number, it is added in
                    // brackets after the axis text, with EU replaced by Units; otherwise only the
                    // axis text is shown.
                    if (this.showValueWithLabel && !Double.IsNaN(iValue.Value))
                    {
                        label = string.Format("{0} [{1}]", iValue.Axis.ToString(), iValue.Value.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", Units));
                    }
                    else
                    {
                        label = String.Format("{0}", iValue.Axis.ToString());
                    }
                }
                // The time line is shown only for a real timestamp, not DateTime.MinValue.
                if (iValue.Timestamp != DateTime.MinValue)
                {
                    timeText = iValue.Timestamp.ToString();
                }

                if (label != string.Empty || timeText != string.Empty)
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    format.Trimming = StringTrimming.EllipsisCharacter;

                        // The label is centred vertically in xlabelR. The time is bottom-aligned
                        // only when showPeriodStartTime is set, and sizeRectangles then makes the
                        // band three lines tall instead of two.
                        format.LineAlignment = StringAlignment.Center;
                        graphics.DrawString(label, this.Font, this.ForeBrush, this.xlabelR, format);
                        if (this.showPeriodStartTime)
                        {
                            format.LineAlignment = StringAlignment.Far;
                            graphics.DrawString(timeText, this.Font, this.ForeBrush, this.xlabelR, format);
                        }
     
                    // Draws a pointer from under the centre of the graph up to the selected band's
                    // centre. For an xlabelR 48 px tall starting at y 0, the points' y values are
                    // 16, 9, 9 and 3.
                    RectangleF selectedRectangle = sampleRectangle(currentMouseIndex);
                    PointF[] pointers = new PointF[4];
                    pointers[0] = new PointF((graphR.Left + graphR.Right) / 2, xlabelR.Top + xlabelR.Height / 3);
                    pointers[1] = new PointF((graphR.Left + graphR.Right) / 2, xlabelR.Top + 9 * xlabelR.Height / 48);
                    pointers[2] = new PointF((selectedRectangle.Left + selectedRectangle.Right) / 2, xlabelR.Top + 9 * xlabelR.Height / 48);
                    pointers[3] = new PointF((selectedRectangle.Left + selectedRectangle.Right) / 2, xlabelR.Top + xlabelR.Height / 16);
                    graphics.DrawLines(new Pen(this.ForeColor), pointers);
                    format.Dispose();
                }
            }
        }

        /// <summary>
        /// Calculate the rectangle of a single sample band.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>Return rectangle of band.</returns>
        private RectangleF sampleRectangle(int index)
        {
            // Splits graphR into Samples.Count equal bands. A 300 px graph starting at x 40 with
            // 10 samples gives 30 px bands, and index 2 starts at x 100.
            RectangleF rectangle = RectangleF.Empty;
            try
            {
                float width = this.graphR.Width / this.Samples.Count;
                rectangle = new RectangleF(graphR.Left + (width * index), graphR.Top, width, this.graphR.Height);
            }
            catch
            {
                //eat
            }

            return rectangle;
        }

        /// <summary>
        /// Calculate the layout rectangles from the size of the max value.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void sizeRectangles(Graphics graphics)
        {
            // All layout is measured from the formatted Maximum (without EU): its height h sets
            // line heights and its width sets the y-label column.
            string sampleValue = this.Maximum.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", "").Trim();
            SizeF size = graphics.MeasureString(sampleValue, this.Font);
            // The title band is 1.8h at the top. The y-label column and marker strip start h below
            // the top and are the drawing area's height minus 2h tall.
            this.titleR = new RectangleF(DrawingAreaRectangle.X, DrawingAreaRectangle.Y, DrawingAreaRectangle.Width, size.Height * 1.8f);
            this.markerR = new RectangleF(DrawingAreaRectangle.Right - 10, size.Height + DrawingAreaRectangle.Y, 10, DrawingAreaRectangle.Height - 2 * size.Height);
            this.ylabelR = new RectangleF(DrawingAreaRectangle.X, size.Height + DrawingAreaRectangle.Y, size.Width, DrawingAreaRectangle.Height - 2 * size.Height);
            // The legend takes one line at the bottom, or a zero-height strip at the bottom edge
            // when hidden, so the bands above can always stack on legendR.Top.
            if (this.showLegend)
            {
                this.legendR = new RectangleF(DrawingAreaRectangle.X, DrawingAreaRectangle.Y + DrawingAreaRectangle.Height - size.Height, DrawingAreaRectangle.Width, size.Height);
            }
            else
            {
                this.legendR = new RectangleF(DrawingAreaRectangle.X, DrawingAreaRectangle.Y + DrawingAreaRectangle.Height, DrawingAreaRectangle.Width, 0);
            }
            // The x-label band sits directly above the legend: 3h with the period start time, 2h
            // without it, and h when the effective x-axis label is off.
            if (this.effectiveShowXAxisLabel)
            {
                if (this.showPeriodStartTime)
                {
                    this.xlabelR = new RectangleF(DrawingAreaRectangle.X, this.legendR.Top - size.Height * 3, DrawingAreaRectangle.Width, size.Height * 3);
                }
                else
                {
                    this.xlabelR = new RectangleF(DrawingAreaRectangle.X, this.legendR.Top - size.Height * 2, DrawingAreaRectangle.Width, size.Height * 2);
                }
            }
            else
            {
                this.xlabelR = new RectangleF(DrawingAreaRectangle.X, this.legendR.Top - size.Height, DrawingAreaRectangle.Width, size.Height);
            }

            // The graph fills what remains. For a 400×300 area with h 15, a 30 px label width, a
            // legend and a three-line x label, graphR runs from x 30 with width 360, and from y 27
            // to 240.
            this.graphR = new RectangleF(this.ylabelR.Right, this.titleR.Bottom, DrawingAreaRectangle.Right - this.ylabelR.Right - this.markerR.Width, this.xlabelR.Top - this.titleR.Bottom);
        }

        /// <summary>
        /// Calculate location of point for selected sample value.
        /// </summary>
        /// <param name="value">The sample value.</param>
        /// <param name="sampleR">The sample rectangle.</param>
        /// <returns>PointF value.</returns>
        private PointF valueLocation(double value, RectangleF sampleR)
        {
            // The value first passes through the inherited PrepareSample. It is then scaled
            // linearly so Minimum maps to the rectangle's bottom and Maximum to its top, while x
            // is the rectangle's centre. If PrepareSample leaves 50 unchanged, Minimum 0, Maximum
            // 100, bottom 240 and height 213 give y = 240 − 106.5 = 133.5.
            value = this.PrepareSample(value, true);
            float x = (sampleR.Left + sampleR.Right) / 2;
            float y = sampleR.Bottom - (float)(sampleR.Height * (value - this.Minimum) / (this.Maximum - this.Minimum));
            return new PointF(x, y);
        }

        /// <summary>
        /// Calculate position for the y-axis value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The position.</returns>
        private double valueProgressPosition(double value)
        {
            // Sample bands share graphR's top and height, so this y matches the y that
            // valueLocation gives for a band, which keeps gridlines and sample points aligned.
            return valueLocation(value, this.graphR).Y;
        }
        #endregion
    }
}
