/*
 * Provides the drawing base for instruments. It builds GDI+ brushes from the colour properties,
 * and OnPaintBackground uses them to paint the parent colour and the chosen border. OnPaint then
 * clips subclass drawing to the inside of that border and overlays a trend arrow and any message.
 * RefreshGdiObjects is the hub: colour, font, style and size changes rebuild the brushes and
 * invalidate. DrawBorder rebuilds the clip region that OnPaint applies next, so background
 * painting has to come before instrument painting. Mouse handlers track a Normal, Hover or Pressed
 * state for a 24-pixel message icon, and a completed click on that icon opens an InfoTip for the
 * current message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Torleren.Vellelia.Controls.Helper;
using Torleren.Vellelia.Controls.Balloon;
using System.Windows.Forms.VisualStyles;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Globalization;

namespace Torleren.Vellelia.Controls
{
    /// <summary>
    /// Base class for instruments drawn with a configurable border and background.
    /// </summary>
    public abstract class InstrumentGraphic : InstrumentData
    {
        /// <summary>
        /// Default lightness step for GetGradientColor. Lighter and Darker move the HSL lightness
        /// by the full 75, while Light and Dark move it by 75 / 2, which integer division makes 37.
        /// </summary>
        private const int brightnessChange = 75;

        /// <summary>
        /// Pointer state for the 24-pixel message icon. The mouse handlers move between these
        /// values, and drawMessageIcon picks the icon's look from the current one.
        /// </summary>
        private enum currentDrawStateEnum
        {
            Normal,
            Hover,
            Pressed
        } ;

        private System.ComponentModel.Container components = null;

        private bool antiAlias = true;
        private int borderPadding = 3;
        /// <summary>
        /// Corner radius for the rounded border styles. The BorderWidth setter overwrites it with
        /// the width times 1.5, truncated, so it keeps its initial 10 only until BorderWidth is
        /// assigned.
        /// </summary>
        protected int cornerRadius = 10;
        private bool showMessages = true;
        private bool showErrors = true;
        /// <summary>
        /// Region inside the border. DrawBorder rebuilds it on each background paint and OnPaint
        /// applies it as the Graphics clip. It stays null for DashboardBorderStyle.None, which
        /// leaves instrument drawing unclipped.
        /// </summary>
        private Region clipRegion = null;

        protected int borderWidth = 3;
        protected Color borderColor = Color.Black;
        protected DashboardBorderStyle borderStyle;

        #region pens & brushes and other GDI objects
        /// <summary>
        /// Fills the whole client area before the border is drawn, so the corners left outside a
        /// rounded or elliptical border show this colour rather than BackColor.
        /// </summary>
        protected Color parentBackColor = Color.White;
        protected Brush parentBackBrush = null;
        protected Brush backBrush = null;
        protected Brush borderBrush = null;
        /// <summary>
        /// Pair from GetGradientBrushes used by the gradient border styles: index 0 paints the
        /// outer border band, and index 1, with reversed colours, paints the inner band.
        /// </summary>
        protected Brush[] borderBrushes = new Brush[2];
        private Brush foreBrush = null;
        BackgroundStyleSetting backgroundStyle;
        /// <summary>
        /// Latest tip opened by clicked; every click replaces it with a new InfoTip.
        /// </summary>
        InfoTip infoTip;

        #endregion


        protected InstrumentGraphic()
            : base()
        {
            InitializeComponent();

            // Double buffering with all painting done in WM_PAINT keeps the layered fills of
            // OnPaintBackground and OnPaint from flickering.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // RefreshGdiObjects creates the brushes and updateColors derives the message-icon
            // colours. configureDefaults then pushes the default colours and font through the
            // property setters, and each colour setter rebuilds the brushes again.
            RefreshGdiObjects();
            updateColors();
            configureDefaults();
        }

        [
        DefaultValue(true),
        Category("Property.Category.Appearance"),
        HtmlExport(true),
        Description("Property.Description.AntiAliasing")
        ]
        public bool AntiAlias
        {
            get { return antiAlias; }
            // Does not invalidate, so the new smoothing mode takes effect from the next background
            // and instrument paint.
            set
            {
                antiAlias = value;
            }
        }
        #region messages/errors
        //------------------------------------------------------------
        // show messages
        //------------------------------------------------------------
        [Description("Property.Description.ShowMessages")]
        [DefaultValue(true)]
        [HtmlExport(true)]
        [Category("Property.Category.Messages")]
        public bool ShowMessages
        {
            // Together with ShowErrors this gates only the warning icon and the InfoTip opened on
            // click. Either flag being true enables both, and the message heading is drawn
            // regardless of either.
            get { return showMessages; }
            set { showMessages = value; }
        }

        //------------------------------------------------------------
        // show errors
        //------------------------------------------------------------
        [Category("Property.Category.Messages")]
        [DefaultValue(true)]
        [HtmlExport(true)]
        [Description("Property.Description.ShowErrors")]
        public bool ShowErrors
        {
            get { return showErrors; }
            set { showErrors = value; }
        }
        #endregion

        #region appearance

        //------------------------------------------------------------
        // Number of pixels between outside edge of border and instrument drawing
        //------------------------------------------------------------
        [
        DefaultValue(3),
        Category("Property.Category.Appearance"),
        HtmlExport(true),
        Description("Property.Description.BorderPadding")
        ]
        public int BorderPadding
        {
            get { return borderPadding; }
            set
            {
                // Only invalidates, because no brush depends on the padding; DrawingAreaRectangle
                // is its only reader.
                borderPadding = value;
                this.Invalidate(this.ClientRectangle);
            }
        }

        [Browsable(false)]
        public RectangleF DrawingAreaRectangle
        {
            get
            {
                // For GradientRoundEdge the inset is cornerRadius minus sin(45°) times
                // (cornerRadius - borderWidth). That is where an arc of the inner radius, centred
                // cornerRadius in from each edge, meets the 45-degree diagonal. With cornerRadius
                // 10 and borderWidth 3 it is 10 - 0.707 * 7 = 5.05, truncated to 5, and padding 3
                // makes the inset 8. Other styles inset by BorderWidth plus padding, which is 6
                // with the defaults.
                int corner = 0;
                switch (Border)
                {
                    case DashboardBorderStyle.GradientRoundEdge:

                        corner = (int)(cornerRadius - (Math.Sin(Math.PI / 4) * (cornerRadius - borderWidth)));
                        return InstrumentGraphic.ShrinkRectangle(ClientRectangle, corner + borderPadding);

                    default:
                        return InstrumentGraphic.ShrinkRectangle(ClientRectangle, BorderWidth + borderPadding);
                }
            }
        }

        //------------------------------------------------------------
        // border style
        //------------------------------------------------------------
        [Category("Property.Category.Appearance")]
        [DefaultValue(DashboardBorderStyle.None)]
        [HtmlExport(true)]
        [Description("Property.Description.Border")]
        public DashboardBorderStyle Border
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                this.Invalidate(this.ClientRectangle);
            }
        }

        //------------------------------------------------------------
        // border width
        //------------------------------------------------------------
        [DefaultValue(3)]
        [Category("Property.Category.Appearance")]
        [HtmlExport(true)]
        [Description("Property.Description.BorderWidth")]
        public int BorderWidth
        {
            get { return borderWidth; }
            set
            {
                borderWidth = value;
                // Couples the corner radius to the width: width 3 gives (int)4.5 = 4, and width 6
                // gives 9. It only invalidates, since the border brushes span the whole client
                // area rather than the border.
                cornerRadius = (int)(1.5f * value);
                this.Invalidate();
            }
        }

        [Browsable(false)]
        public RectangleF BorderRectangle
        {
            get
            {
                // Client area inset by BorderWidth on every side; for example, 199 x 199 with
                // width 3 gives (3, 3, 193, 193). DrawBorder fills this rectangle with the
                // background brush and clips to it.
                return InstrumentGraphic.ShrinkRectangle(ClientRectangle, BorderWidth);
            }
        }

        [
        DefaultValue(typeof(Color), "Silver"),
        Category("Property.Category.Appearance"),
        TypeConverter(typeof(WebColorConverter)),
        HtmlExport(true),
        Description("Property.Description.BorderColor")
        ]
        public virtual Color BorderColor
        {
            get { return borderColor; }
            set
            {
                this.borderColor = value;
                // RefreshGdiObjects rebuilds the solid border brush and the gradient pair from the
                // new colour, then invalidates.
                this.RefreshGdiObjects();
            }
        }



        [
        TypeConverter(typeof(WebColorConverter)),
        Category("Property.Category.Appearance"),
        DefaultValue(typeof(Color), "Black"),
        HtmlExport(true),
        Description("Property.Description.ForeColor")
        ]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                // ForeBrush, which draws the message heading, is rebuilt from the new colour.
                RefreshGdiObjects();
            }
        }

        //------------------------------------------------------------
        // Solid or Gradient background
        //------------------------------------------------------------

        [Category("Property.Category.Appearance")]
        [DefaultValue(BackgroundStyleSetting.Gradient)]
        [HtmlExport(true)]
        [Description("Property.Description.BackgroundStyle")]
        public BackgroundStyleSetting BackgroundStyle
        {
            get { return backgroundStyle; }
            set
            {
                backgroundStyle = value;
                // Takes effect through RefreshGdiObjects, which builds backBrush either as a
                // 45-degree gradient of BackColor or as a solid brush.
                RefreshGdiObjects();
            }
        }

        [Browsable(false)]
        public override System.Drawing.Image BackgroundImage 
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; } }

        [
        DefaultValue(typeof(Color), "White"),
        Category("Property.Category.Appearance"),
        TypeConverter(typeof(WebColorConverter)),
        HtmlExport(true),
        Description("Property.Description.BackColor")
        ]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                // BackColor drives both ends of the background gradient, so a change needs the
                // brushes rebuilt.
                base.BackColor = value;
                RefreshGdiObjects();
            }
        }

        //------------------------------------------------------------
        // background colour of parent
        //------------------------------------------------------------
        [
        TypeConverter(typeof(WebColorConverter)),
        Category("Property.Category.Appearance"),
        DefaultValue(typeof(Color), "White"),
        HtmlExport(true),
        Description("Property.Description.ParentBackColor")
        ]
        public Color ParentBackColor
        {
            get { return parentBackColor; }
            set
            {
                parentBackColor = value;
                RefreshGdiObjects();
            }
        }

        [Description("Property.Description.Font")]
        [HtmlExport(true)]
        [Category("Property.Category.Appearance")]
        [TypeConverter(typeof(FontConverter))]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // Assigning through this property rebuilds the brushes. FontString writes
                // base.Font directly and so skips that refresh.
                base.Font = value;
                this.RefreshGdiObjects();
            }
        }

        public string ExportAsFont()
        {
            // Returns the name of the property whose text form stands for Font, as a fixed string.
            return "FontString";
        }

        public bool ShouldSerializeFont()
        {
            // Designer serialization hook: Font is written only when its text form differs from
            // the default that configureDefaults applies.
            return FontString != "Microsoft Sans Serif, 8.25pt";
        }

        [Browsable(false)]
        public virtual string FontString
        {
            // The text form is the family name followed by the size in points, e.g. "Microsoft
            // Sans Serif, 8.25pt", which the setter's FontConverter parses back.
            get { return string.Format("{0}, {1}pt", Font.FontFamily.Name, Font.SizeInPoints); }
            set
            {
                FontConverter converter = new FontConverter();

                try
                {
                    // A string that FontConverter cannot parse leaves the current font unchanged.
                    base.Font = (Font)converter.ConvertFromString(value);
                }
                catch (Exception)
                {
                    //ignore fonts that can not be converted
                }
            }
        }

        [Browsable(false)]
        public Brush ForeBrush
        {
            // Owned by this control and replaced on every RefreshGdiObjects, which disposes the
            // previous brush, so callers should neither keep it nor dispose it.
            get { return foreBrush; }
        }
        #endregion
        #region trend analysis

        [Description("Property.Description.PositiveColor")]
        [Category("Property.Category.Analysis")]
        [DefaultValue(typeof(Color), "Green")]
        [Browsable(true)]
        [HtmlExport(true)]
        public Color PositiveColor
        {
            // The trend colours and images below are read only by DrawTrendIndication. Their
            // setters do not invalidate, so a change shows on the next paint.
            get { return positiveColor; }
            set { positiveColor = value; }
        }
        Color positiveColor = Color.Green;

        //------------------------------------------------------------
        // analysis image
        //------------------------------------------------------------
        [HtmlExport(true)]
        [Description("Property.Description.PositiveImage")]
        [Category("Property.Category.Analysis")]
        [DefaultValue(ImageHelper.ImageTypes.ArrowUp)]
        [Browsable(true)]
        public ImageHelper.ImageTypes PositiveImage
        {
            get { return positiveImage; }
            set { positiveImage = value; }
        }
        ImageHelper.ImageTypes positiveImage = ImageHelper.ImageTypes.ArrowUp;

        //------------------------------------------------------------
        // analysis image
        //------------------------------------------------------------
        [HtmlExport(true)]
        [Description("Property.Description.NegativeImage")]
        [Category("Property.Category.Analysis")]
        [DefaultValue(ImageHelper.ImageTypes.ArrowDown)]
        [Browsable(true)]
        public ImageHelper.ImageTypes NegativeImage
        {
            get { return negativeImage; }
            set { negativeImage = value; }
        }
        ImageHelper.ImageTypes negativeImage = ImageHelper.ImageTypes.ArrowDown;

        //------------------------------------------------------------
        // analysis image forecolor
        //------------------------------------------------------------
        [DefaultValue(typeof(Color), "Red")]
        [Category("Property.Category.Analysis")]
        [Description("Property.Description.NegativeColor")]
        [Browsable(true)]
        [HtmlExport(true)]
        public Color NegativeColor
        {
            get { return negativeColor; }
            set { negativeColor = value; }
        }
        Color negativeColor = Color.Red;

        //------------------------------------------------------------
        // analysis image
        //------------------------------------------------------------
        [Category("Property.Category.Analysis")]
        [Description("Property.Description.ZeroImage")]
        [DefaultValue(ImageHelper.ImageTypes.FlatLine)]
        [Browsable(true)]
        [HtmlExport(true)]
        public ImageHelper.ImageTypes ZeroImage
        {
            get { return zeroImage; }
            set { zeroImage = value; }
        }
        ImageHelper.ImageTypes zeroImage = ImageHelper.ImageTypes.FlatLine;

        //------------------------------------------------------------
        // analysis image forecolor
        //------------------------------------------------------------
        [Category("Property.Category.Analysis")]
        [Description("Property.Description.ZeroColor")]
        [DefaultValue(typeof(Color), "Black")]
        [Browsable(true)]
        [HtmlExport(true)]
        public Color ZeroColor
        {
            get { return zeroColor; }
            set { zeroColor = value; }
        }
        Color zeroColor = Color.Black;


        //------------------------------------------------------------
        // trend direction location
        //------------------------------------------------------------
        [Browsable(true)]
        [Category("Property.Category.Analysis")]
        [DefaultValue(typeof(Point), "Empty")]
        [HtmlExport(true)]
        [Description("Property.Description.TrendDirectionLocation")]
        public Point TrendDirectionLocation
        {
            get
            {
                // Point.Empty means unset, so an explicit (0, 0) is treated the same way and falls
                // back to the top-right corner of the drawing area.
                if (trendDirectionLocation != Point.Empty)
                    return trendDirectionLocation;

                // Example: a 199 x 199 client with a border other than GradientRoundEdge, width 3
                // and padding 3 has a drawing area of (6, 6, 187, 187). The right edge 193 minus
                // the default width 16 yields (177, 6).
                PointF p = new PointF(DrawingAreaRectangle.Right - TrendDirectionSize.Width, 
                    DrawingAreaRectangle.Top);

                return Point.Round(p);
            }
            set
            {
                trendDirectionLocation = value;
            }
        }

        public bool ShouldSerializeTrendDirectionLocation()
        {
            // Only an explicitly set location is serialized; the computed default follows the
            // control's size instead.
            return trendDirectionLocation != Point.Empty;
        }
        public string SerializeTrendDirectionLocation()
        {
            // Writes the stored field as "X, Y", not the computed default.
            return string.Format("{0}, {1}", trendDirectionLocation.X, trendDirectionLocation.Y);
        }
        Point trendDirectionLocation = Point.Empty;

        //------------------------------------------------------------
        // trend direction size
        //------------------------------------------------------------
        [Category("Property.Category.Analysis")]
        [Browsable(true)]
        [Description("Property.Description.TrendDirectionSize")]
        [DefaultValue(typeof(Size), "Empty")]
        [HtmlExport(true)]
        public Size TrendDirectionSize
        {
            get
            {
                // An unset or 0 x 0 size reads back as 16 x 16.
                if (trendDirectionSize != Size.Empty)
                    return trendDirectionSize;
                else
                    return new Size(16, 16);
            }
            set { trendDirectionSize = value; }
        }
        public bool ShouldSerializeTrendDirectionSize()
        {
            return trendDirectionSize != Size.Empty;
        }
        public string SerializeTrendDirectionSize()
        {
            return string.Format("{0}, {1}", trendDirectionSize.Width, trendDirectionSize.Height);
        }
        Size trendDirectionSize = Size.Empty;

        [Browsable(false)]
        protected Rectangle TrendDirectionRectangle
        {
            get
            {
                // Returns Rectangle.Empty when the location resolves to (0, 0).
                if (TrendDirectionLocation.IsEmpty || TrendDirectionSize.IsEmpty)
                    return Rectangle.Empty;

                return new Rectangle(TrendDirectionLocation, TrendDirectionSize);
            }
        }
        #endregion

        #region messages

        [Category("Property.Category.Messages")]
        [Browsable(true)]
        [DefaultValue(typeof(Point), "Empty")]
        [HtmlExport(true)]
        [Description("Property.Description.MessageDirectionLocation")]
        public Point MessageDirectionLocation
        {
            get
            {
                // As with the trend location, (0, 0) doubles as unset. Both the 24 x 24 hit box in
                // mouseEventHandler and the icon in drawMessageIcon start at this point.
                if (messageDirectionLocation != Point.Empty)
                    return messageDirectionLocation;

                //Default: upper left corner
                return new Point(0, 0);
            }
            set
            {
                messageDirectionLocation = value;
            }
        }
        public bool ShouldSerializeMessageDirectionLocation()
        {
            return messageDirectionLocation != Point.Empty;
        }
        public string SerializeMessageDirectionLocation()
        {
            return string.Format("{0}, {1}", messageDirectionLocation.X, messageDirectionLocation.Y);
        }

        Point messageDirectionLocation = Point.Empty;
        #endregion


        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            // Gradient brushes are built for the current ClientRectangle, so they are recreated
            // whenever the size changes to keep the gradients spanning the control.
            RefreshGdiObjects();
        }

        protected override string GetTooltip()
        {
            // Built in three steps, and if a later step throws, the text gathered so far is
            // returned; for example, only the title when formatting the value fails. "EU" in the
            // formatted value becomes EscapedUnits, whereas FormatSample uses Units.
            string tooltip = string.Empty;
            try
            {
                tooltip += string.Format("{0}", Title);
                tooltip += string.Format("\r\n  value = {0}", CurrentSampleValue.ToString(Format, CultureInfo.CurrentCulture).Replace("EU", EscapedUnits));
                tooltip += string.Format("\r\n  last update = {0}", LastUpdate);
            }
            catch (Exception )
            {
                //ignore any exception whilst trying to generate tooltip
            }

            return tooltip;
        }

        protected override void OnPaint(PaintEventArgs pEvent)
        {
            
            // While a message is set the instrument itself is not drawn; only the centred heading
            // and the icon are.
            base.OnPaint(pEvent);

            if (Message != null)
            {
                drawMessage(pEvent);
                return;
            }

            // Graphics.Clip returns a copy, so the using block disposes that copy after finally
            // has put it back.
            using (Region clip = pEvent.Graphics.Clip)
            {
                try
                {
                    if (antiAlias)
                        pEvent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

                    // clipRegion comes from DrawBorder in the preceding OnPaintBackground, so
                    // instrument and trend drawing stay inside the border.
                    if (clipRegion != null)
                        pEvent.Graphics.Clip = clipRegion;

                    // The bool result of OnInstrumentPaint is not used here.
                    OnInstrumentPaint(pEvent);
                    DrawTrendIndication(pEvent);
                }
                //Paint needs to be handled by all controls and the effects of exceptions will NOT
                //be felt until the dashboard goes live.
                catch (Exception )
                {
                }
                finally
                {
                    //if the drawing of the instrument has generated an exception - ignore it, restore the clip and draw the message
                    if (clip != null)
                        pEvent.Graphics.Clip = clip;
                    // Runs even after an exception, with the original clip back in place;
                    // drawMessage itself returns at once when Message is null.
                    drawMessage(pEvent);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // Brushes and the clip region hold GDI+ handles that are released here.
                // RefreshGdiObjects checks IsDisposed, so setters called afterwards do not
                // recreate them.
                disposeOfBrushes();

                if (clipRegion != null)
                    clipRegion.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {            
            try
            {
                base.OnPaintBackground(pevent);
                //fill the entire region with the 'parent' color
                pevent.Graphics.FillRectangle(parentBackBrush, ClientRectangle);

                if (antiAlias)
                    pevent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Also rebuilds clipRegion, which OnPaint reads afterwards.
                DrawBorder(pevent.Graphics);

            }
            //Paint needs to be handled by all controls and the effects of exceptions will NOT
            //be felt until the dashboard goes live.
            catch (Exception )
            {
            }

        }

        protected virtual void DrawBorder(Graphics graphics)
        {
           // Width of the inner gradient band: ShrinkRectangle with -3 grows BorderRectangle by 3
           // on each side. With BorderWidth 6 on 199 x 199, BorderRectangle is (6, 6, 187, 187)
           // and the grown rectangle is (3, 3, 193, 193), leaving a 3-pixel band for each border
           // brush. With BorderWidth 3 the grown rectangle equals the client area and covers the
           // outer band.
           const int startOfGradient = 3;
             
            // The previous region is disposed first because each clipping branch assigns a new
            // one, while None leaves it null.
            if (clipRegion != null)
            {
                clipRegion.Dispose();
                clipRegion = null;
            }
           switch (borderStyle)
            {
               
                case DashboardBorderStyle.None:
                    // With no border, the whole client area gets the background brush.
                    graphics.FillRectangle(backBrush, ClientRectangle);
                    break;
                case DashboardBorderStyle.Square:
                    {
                        graphics.FillRectangle(borderBrush, ClientRectangle);
                        graphics.FillRectangle(backBrush, BorderRectangle);
                        clipRegion = new Region(BorderRectangle);
                    } break;
                case DashboardBorderStyle.RoundEdge:
                    {
                        // The outer path uses cornerRadius and the inner path cornerRadius minus
                        // BorderWidth. Both corner arcs therefore share a centre, and the band
                        // stays BorderWidth thick around the corners.
                        GraphicsPath dpPath = roundEdgePath(ClientRectangle, cornerRadius);

                        graphics.FillPath(borderBrush, dpPath);

                        dpPath = roundEdgePath(BorderRectangle, cornerRadius - BorderWidth);

                        graphics.FillPath(backBrush, dpPath);
                        clipRegion = new Region(dpPath);
                        dpPath.Dispose();
                    } break;
                case DashboardBorderStyle.Ellipse:
                    {
                        graphics.FillEllipse(borderBrush, ClientRectangle);
                        graphics.FillEllipse(backBrush, BorderRectangle);
                        GraphicsPath borderPath = new GraphicsPath();
                        borderPath.AddEllipse(ClientRectangle);
                        borderPath.Dispose();
                        borderPath = new GraphicsPath();
                        borderPath.AddEllipse(BorderRectangle);
                        // The clip follows the inner ellipse, matching the area filled with the
                        // background brush.
                        clipRegion = new Region(borderPath);
                        borderPath.Dispose();
                    } break;
                case DashboardBorderStyle.GradientSquare:
                    {
                        graphics.FillRectangle(borderBrushes[0], ClientRectangle);
                        graphics.FillRectangle(borderBrushes[1], ShrinkRectangle(BorderRectangle, -1 * startOfGradient));
                        graphics.FillRectangle(backBrush, BorderRectangle);
                        clipRegion = new Region(BorderRectangle);
                    } break;
                case DashboardBorderStyle.GradientRoundEdge:
					{
						// Here the inner radius shrinks by only half the width. BorderWidth 6
						// gives cornerRadius 9 and halfBorder 3, so the radii are 9 outside, 9 for
						// the band grown by 3, and 6 inside.
						int halfBorder = BorderWidth / 2;

						GraphicsPath dpPath = roundEdgePath(ClientRectangle, cornerRadius);
						graphics.FillPath(borderBrushes[0], dpPath);
						dpPath.Dispose();

						dpPath = roundEdgePath(ShrinkRectangle(BorderRectangle, -1 * startOfGradient), cornerRadius - halfBorder + startOfGradient);
						graphics.FillPath(borderBrushes[1], dpPath);
						dpPath.Dispose();

						dpPath = roundEdgePath(BorderRectangle, cornerRadius - halfBorder);
						graphics.FillPath(backBrush, dpPath);
						clipRegion = new Region(dpPath);
						dpPath.Dispose();

					} break;
                case DashboardBorderStyle.GradientEllipse:
                    {
                        graphics.FillEllipse(borderBrushes[0], ClientRectangle);
                        graphics.FillEllipse(borderBrushes[1], ShrinkRectangle(BorderRectangle, -1 * startOfGradient));
                        graphics.FillEllipse(backBrush, BorderRectangle);
                        GraphicsPath borderPath = new GraphicsPath();
                        borderPath.AddEllipse(ClientRectangle);
                        borderPath.Dispose();
                        borderPath = new GraphicsPath();
                        borderPath.AddEllipse(BorderRectangle);
                        clipRegion = new Region(borderPath);
                        borderPath.Dispose();
                    } break;
            }
        }
        
        #region Drawing Helper Methods

        protected void RefreshGdiObjects()
        {
            // Property setters can run after disposal; returning here stops new brushes being
            // created for a disposed control.
            if (IsDisposed)
                return;

            // The old brushes are disposed before their fields receive the replacements.
            disposeOfBrushes();
            try
            {
                switch (backgroundStyle)
                {
                    case BackgroundStyleSetting.Gradient:
                        // Gradient at 45 degrees from BackColor lightened by 37 to BackColor
                        // darkened by 37 in HSL lightness, spanning the client area.
                        // LinearGradientBrush throws for a zero-width or zero-height rectangle.
                        // The catch below then skips the remaining assignments until the next
                        // refresh, such as a resize.
                        backBrush = new LinearGradientBrush(
                            ClientRectangle,
                            GetGradientColor(BackColor, ColorBrightness.Light),
                            GetGradientColor(BackColor, ColorBrightness.Dark),
                            45);
                        break;

                    case BackgroundStyleSetting.Solid:
                        backBrush = new SolidBrush(BackColor);
                        break;
                }

                parentBackBrush = new SolidBrush(ParentBackColor);
                foreBrush = new SolidBrush(ForeColor);
                borderBrush = new SolidBrush(BorderColor);
                borderBrushes = GetGradientBrushes(BorderColor);

                // Invalidating makes the next paint use the new brushes.
                Invalidate(ClientRectangle);

            }
            //Paint needs to be handled by all controls and the effects of exceptions will NOT
            //be felt until the dashboard goes live.
            catch (Exception )
            {
            }
            
        }

        protected virtual Brush[] GetGradientBrushes(Color color)
        {
            // The gradient spans the whole client area, lining up with the border fills that also
            // use ClientRectangle.
            return GetGradientBrushes(color, ClientRectangle);
        }
        //------------------------------------------------------------
        // creates 2 gradient brushes for an item
        //------------------------------------------------------------
        protected virtual Brush[] GetGradientBrushes(Color color, RectangleF rect)
        {
            Brush[] brush = new Brush[2];

            Color startColor = GetGradientColor(color, ColorBrightness.Lighter);
            Color endColor = GetGradientColor(color, ColorBrightness.Darker);

            // The same two colours in opposite order: index 0 runs light to dark along the forward
            // diagonal and index 1 runs dark to light, so adjacent border bands shade against each
            // other.
            brush[0] = new LinearGradientBrush(rect, startColor, endColor, LinearGradientMode.ForwardDiagonal);
            brush[1] = new LinearGradientBrush(rect, endColor, startColor, LinearGradientMode.ForwardDiagonal);

            return brush;
        }

        protected virtual Brush GetGradientBrush(Color color, RectangleF rect)
        {
            return GetGradientBrush(color, rect, LinearGradientMode.ForwardDiagonal);
        }

        protected virtual Brush GetGradientBrush(Color color, RectangleF rect, LinearGradientMode mode)
        {
            Color lighter = GetGradientColor(color, ColorBrightness.Lighter);
            Color darker = GetGradientColor(color, ColorBrightness.Darker);
            // Clamping to at least 1 x 1 keeps the LinearGradientBrush constructor from rejecting
            // an empty rectangle.
            if (rect.Width < 1) rect.Width = 1;
            if (rect.Height < 1) rect.Height = 1;
            return new LinearGradientBrush(rect, lighter, darker, mode);
        }

        protected virtual Brush GetGradientBrush(Color color)
        {
            return GetGradientBrush(color, ClientRectangle);
        }

        protected virtual Color GetGradientColor(Color startColor, ColorBrightness brightness)
        {
            return GetGradientColor(startColor, brightness, brightnessChange);
        }

        protected virtual Color GetGradientColor(Color startColor, ColorBrightness brightness, int brightnessChangeWeight)
        {
            // Lightness is adjusted in HSL, so hue and saturation stay as in startColor, and
            // ColorHandler converts in both directions. With the default weight 75, Lighter adds
            // 75 and Light adds 37.
            ColorHandler.RGB rgb = new ColorHandler.RGB(startColor.R, startColor.G, startColor.B);
            ColorHandler.HSL hsl = ColorHandler.RGBtoHSL(rgb);

            switch (brightness)
            {
                case ColorBrightness.Lighter:
                    hsl.Light += brightnessChangeWeight;
                    break;
                case ColorBrightness.Light:
                    hsl.Light += brightnessChangeWeight / 2;
                    break;
                case ColorBrightness.Dark:
                    hsl.Light -= brightnessChangeWeight / 2;
                    break;

                case ColorBrightness.Darker:
                    hsl.Light -= brightnessChangeWeight;
                    break;
            }

            return ColorHandler.HSLtoColor(hsl);
        }
        #endregion
        #region draw methods
        /// <summary>
        /// The default draws nothing. Subclasses override it to paint the instrument, which OnPaint
        /// has already clipped to the border and set up with the smoothing mode.
        /// </summary>
        protected virtual bool OnInstrumentPaint(PaintEventArgs e)
        {
            //No drawing
            return false;
        }

        protected virtual void DrawTrendIndication(PaintEventArgs e)
        {
            // NaN is tested first because every comparison with NaN is false. Negatives, including
            // negative infinity, pick the negative pair, positives pick the positive pair, and
            // exactly zero keeps the zero pair. Example: TrendDirection -0.2 draws NegativeImage
            // in NegativeColor, while NaN draws the error image in yellow.
            if (ShowTrendDirection)
            {
                Color analysisColor = ZeroColor;
                ImageHelper.ImageTypes analysisImageType = ZeroImage;
                if (Double.IsNaN(TrendDirection))
                {
                    analysisColor = Color.Yellow;
                    analysisImageType = ImageHelper.ImageTypes.Error;
                }
                else if (TrendDirection < 0 || Double.IsNegativeInfinity(TrendDirection))
                {
                    analysisColor = NegativeColor;
                    analysisImageType = NegativeImage;
                }
                else if (TrendDirection > 0 || Double.IsPositiveInfinity(TrendDirection))
                {
                    analysisColor = PositiveColor;
                    analysisImageType = PositiveImage;
                }

                // Drawn after OnInstrumentPaint, so the arrow lies on top of the instrument and
                // inside the same clip.
                ImageHelper.DrawImageType(e.Graphics, analysisColor, TrendDirectionRectangle, analysisImageType);
            }
        }

        protected virtual double PrepareSample(double value)
        {
            // Non-finite samples are swapped for the values held by the NaN and Infinity members,
            // and positive and negative infinity both map to the same Infinity value.
            if (Double.IsNaN(value))
                value = NaN;

            if (Double.IsInfinity(value))
                value = Infinity;

            return value;
        }

        protected virtual string FormatSample(double value)
        {
            // Number formatting follows the current culture, then every "EU" in the result becomes
            // Units; for example, "12.3 EU" with Units "kPa" becomes "12.3 kPa".
            return value.ToString(Format, CultureInfo.CurrentCulture).Replace("EU", Units);
        }
        #endregion

        protected static RectangleF ShrinkRectangle(RectangleF rectangle, float width)
        {
            // Offsets by width and reduces each dimension by twice that, so (0, 0, 199, 199) with
            // 3 gives (3, 3, 193, 193). A negative width grows the rectangle, as DrawBorder does
            // with -3.
            RectangleF rect = rectangle;
            rect.Offset(width, width);
            rect.Height -= width * 2;
            rect.Width -= width * 2;
            return rect;
        }


        #region WinForms Designer generated code
        /// <summary>
        /// MouseUp gets mouseEventHandler before mouseUpEventHandler, and that order matters. On a
        /// left release over the icon, mouseEventHandler keeps the state Pressed, then
        /// mouseUpEventHandler sees Pressed, resets to Normal and calls clicked. In the reverse
        /// order the reset would be undone and the icon left drawn as pressed.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // InstrumentGraphic
            // 
            this.Name = "InstrumentGraphic";
            this.Size = new System.Drawing.Size(199, 199);

            this.MouseMove += new MouseEventHandler(mouseEventHandler);
            this.MouseDown += new MouseEventHandler(mouseEventHandler);
            this.MouseLeave += new EventHandler(mouseLeaveEventHandler);
            this.MouseUp += new MouseEventHandler(mouseEventHandler);
            this.MouseUp += new MouseEventHandler(mouseUpEventHandler);
        }

        void mouseUpEventHandler(object sender, MouseEventArgs e)
        {
            // Only a press that is still Pressed counts as a click. Dragging off the icon demotes
            // it to Hover, so releasing there opens nothing.
            if (currentDrawState == currentDrawStateEnum.Pressed)
            {
                currentDrawState = currentDrawStateEnum.Normal;
                this.Invalidate();
                clicked(e);
            }
        }

        void mouseLeaveEventHandler(object sender, EventArgs e)
        {
            // Leaving the control drops any highlight, and repainting happens only when the state
            // actually changes.
            if (currentDrawState != currentDrawStateEnum.Normal)
            {
                currentDrawState = currentDrawStateEnum.Normal;
                this.Invalidate();                
            }
        }

        void mouseEventHandler(object sender, MouseEventArgs e)
        {
            // The 24 x 24 hit box matches IconSize in drawMessageIcon, and it is tested whether or
            // not a message icon is on screen.
            Rectangle messageRectangle = new Rectangle(MessageDirectionLocation.X, MessageDirectionLocation.Y, 24, 24);

            if (messageRectangle.Contains(new Point(e.X, e.Y)))
            {
                // Inside the box, a held left button means Pressed and anything else means Hover.
                if (e.Button == MouseButtons.Left)
                {
                    if (currentDrawState != currentDrawStateEnum.Pressed)
                    {
                        currentDrawState = currentDrawStateEnum.Pressed;
                        this.Invalidate();
                    }
                }
                else
                {
                    if (currentDrawState != currentDrawStateEnum.Hover)
                    {                        
                        currentDrawState = currentDrawStateEnum.Hover;
                        this.Invalidate();
                    }                   
                }

            }
            else
            {
                // Outside the box, a held left button turns Pressed into Hover, so the press
                // resumes if the pointer returns. Without a held left button the state goes back
                // to Normal.
                if (e.Button == MouseButtons.Left)
                {
                    if (currentDrawState == currentDrawStateEnum.Pressed)
                    {                       
                        currentDrawState = currentDrawStateEnum.Hover;
                        this.Invalidate();
                    }                
                }
                else if (currentDrawState != currentDrawStateEnum.Normal)
                {                    
                    currentDrawState = currentDrawStateEnum.Normal;
                        this.Invalidate();
                }
            }
        }

        #endregion

        #region Message Handling
        private currentDrawStateEnum currentDrawState;

        private void drawMessageIcon(PaintEventArgs e, Icon icon)
        {
            // The icon is drawn 16 x 16 inside the 24-pixel box, inset by 4 when Normal, 3 when
            // Hover and 5 when Pressed. It therefore shifts one pixel up-left on hover and one
            // pixel down-right on press.
            const int IconSize = 24;
            Graphics g = e.Graphics;

            Rectangle messageRectangle = new Rectangle(MessageDirectionLocation.X, MessageDirectionLocation.Y, IconSize, IconSize);
            switch (currentDrawState)
            {
                case currentDrawStateEnum.Normal:
                    g.DrawIcon(icon, new Rectangle(messageRectangle.X + 4, messageRectangle.Y + 4, (IconSize - 8), (IconSize - 8)));
                    break;

                case currentDrawStateEnum.Hover:
                    // Hover and Pressed fill the box first with the system control colour, then
                    // with a tint, and frame it in framecolor.
                    g.FillRectangle(new SolidBrush(SystemColors.Control), messageRectangle);
                    g.FillRectangle(new SolidBrush(Color.FromArgb(198, 211, 239)), messageRectangle);
                    g.DrawRectangle(new Pen(framecolor, 1), messageRectangle);
                    g.DrawIcon(icon, new Rectangle(messageRectangle.X + 3, messageRectangle.Y + 3, (IconSize - 8), (IconSize - 8)));
                    break;

                case currentDrawStateEnum.Pressed:
                    g.FillRectangle(new SolidBrush(SystemColors.Control), messageRectangle);
                    g.FillRectangle(new SolidBrush(selectioncolor), messageRectangle);
                    g.DrawRectangle(new Pen(framecolor, 1), messageRectangle);
                    g.DrawIcon(icon, new Rectangle(messageRectangle.X + 5, messageRectangle.Y + 5, (IconSize - 8), (IconSize - 8)));
                    break;
            }
        }

        Color window, framecolor, backcolor, barcolor, selectioncolor;
        private void updateColors()
        {
            // The system colours are read once, from the constructor, so a later change of system
            // colours is not picked up.
            window = SystemColors.Window;
            framecolor = SystemColors.Highlight;
            backcolor = SystemColors.ControlLightLight;
            barcolor = SystemColors.Control;
            selectioncolor = SystemColors.Highlight;

            int windowr = window.R;
            int windowg = window.G;
            int windowb = window.B;

            int backr = backcolor.R;
            int backg = backcolor.G;
            int backb = backcolor.B;

            int barr = barcolor.R;
            int barg = barcolor.G;
            int barb = barcolor.B;

            int selectr = selectioncolor.R;
            int selectg = selectioncolor.G;
            int selectb = selectioncolor.B;

            // Each derived colour moves from Window toward a system colour by a fixed fraction in
            // integer arithmetic: backcolor and selectioncolor go 2/5 of the way and barcolor goes
            // 4/5. Example: Window red 255 and Highlight red 0 give 255 - 255 * 2 / 5 = 153 for
            // selectioncolor.
            backcolor = System.Drawing.Color.FromArgb(windowr - (windowr - backr) * 2 / 5, windowg - (windowg - backg) * 2 / 5, windowb - (windowb - backb) * 2 / 5);
            barcolor = System.Drawing.Color.FromArgb(windowr - (windowr - barr) * 4 / 5, windowg - (windowg - barg) * 4 / 5, windowb - (windowb - barb) * 4 / 5);
            selectioncolor = System.Drawing.Color.FromArgb(windowr - (windowr - selectr) * 2 / 5, windowg - (windowg - selectg) * 2 / 5, windowb - (windowb - selectb) * 2 / 5);
        }
        #endregion

        private void configureDefaults()
        {
            // Going through the setters rebuilds the brushes for each colour. BorderColor becomes
            // Silver here, replacing the field's initial Black so that it matches its
            // DefaultValue. The font string is the same one ShouldSerializeFont compares against.
            this.BackColor = Color.White;
            this.ForeColor = Color.Black;
            this.BorderColor = Color.Silver;
            this.FontString = "Microsoft Sans Serif, 8.25pt";
        }

        private void drawMessage(PaintEventArgs e)
        {
            if (Message == null)
                return;

            // Skips drawing while Disposing is set.
            if(Disposing)
                return;

            try
            {
                // The size starts at 10 and is decremented before the first measurement, so 9 pt
                // is the largest size tried. It drops 1 pt at a time until the heading is no wider
                // than 80% of BorderRectangle; a 193-wide rectangle, for example, allows 154.4
                // pixels. If the size reaches 0 the Font constructor throws and the catch ends
                // drawing.
                float fontSize = 10;
                SizeF fontDimensions;
                string fontName = this.Font.Name;
                FontStyle fontStyle = this.Font.Style;
                RectangleF r = this.BorderRectangle;
                Font tmpFont;

                //keep reducing the font size until it will fit
                do
                {
                    fontSize--;
                    tmpFont = new Font(fontName, fontSize, fontStyle);
                    fontDimensions = e.Graphics.MeasureString(Message.Heading, tmpFont);
                }
                while (fontDimensions.Width > (0.80 * r.Width));

                // Centres the text using the border rectangle's width and height, then shrinks r
                // to exactly the measured text size for DrawString.
                r.X = r.Width / 2 - (fontDimensions.Width / 2);
                r.Y = r.Height / 2 - (fontDimensions.Height / 2);
                r.Height = fontDimensions.Height;
                r.Width = fontDimensions.Width;

                e.Graphics.DrawString(Message.Heading, tmpFont, ForeBrush, r);

                // The icon needs a message type other than None and either flag set, while the
                // heading above is drawn regardless.
                if (showMessages || showErrors )
                {
                    if (Message.MessageType != MessageType.None)
                        drawMessageIcon(e, SystemIcons.Warning);
                }
            }
            //Paint needs to be handled by all controls and the effects of exceptions will NOT
            //be felt until the dashboard goes live.
            catch (Exception )
            {
            }
        }

        private static GraphicsPath roundEdgePath(RectangleF borderRect, int radius)
        {
            // Traces clockwise from the top-left, with each corner a 90-degree arc in a square of
            // side 2 * radius joined by straight edges. Example: (0, 0, 199, 199) with radius 10
            // puts the top-left arc in (0, 0, 20, 20) and runs the top edge from x 10 to 189.
            GraphicsPath gp = new GraphicsPath();
            int cornerSize = 2 * radius;
            gp.StartFigure();
            gp.AddArc(borderRect.X, borderRect.Y, cornerSize, cornerSize, 180, 90);
            gp.AddLine(borderRect.X + radius, borderRect.Y, borderRect.X + borderRect.Width - radius, borderRect.Y);
            gp.AddArc(borderRect.X + borderRect.Width - cornerSize, borderRect.Y, cornerSize, cornerSize, 270, 90);
            gp.AddLine(borderRect.X + borderRect.Width, borderRect.Y + radius, borderRect.X + borderRect.Width, borderRect.Height + borderRect.Top - radius);
            gp.AddArc(borderRect.X + borderRect.Width - cornerSize, (borderRect.Y + borderRect.Height) - cornerSize, cornerSize, cornerSize, 0, 90);
            gp.AddLine(borderRect.X + borderRect.Width - radius, (borderRect.Height + borderRect.Top), borderRect.X + radius, borderRect.Height + borderRect.Top);
            gp.AddArc(borderRect.X, (borderRect.Y + borderRect.Height) - cornerSize, cornerSize, cornerSize, 90, 90);
            gp.AddLine(borderRect.X, (borderRect.Height + borderRect.Top) - radius, borderRect.X, borderRect.Y + radius);
            gp.CloseFigure();
            return gp;
        }

        private void clicked(MouseEventArgs e)
        {
            // Every click opens a new InfoTip for the current message. The tip is shown first and
            // then moved to the pointer position converted to screen coordinates.
            if (showMessages || showErrors)
            {
                if (Message != null)
                {
                    infoTip = new InfoTip(Message);
                    if (!infoTip.Visible)
                    {
                        infoTip.Show();
                        infoTip.Location = PointToScreen(new Point(e.X, e.Y));
                    }
                }
            }
        }

        private void disposeOfBrushes()
        {
            // Disposes the brushes but leaves the fields pointing at them; RefreshGdiObjects
            // assigns new ones straight after calling this.
            if (backBrush != null)
                backBrush.Dispose();

            if (parentBackBrush != null)
                parentBackBrush.Dispose();

            if (foreBrush != null)
                foreBrush.Dispose();

            if (borderBrush != null)
                borderBrush.Dispose();

            foreach (Brush b in borderBrushes)
            {
                if (b != null)
                    b.Dispose();
            }
        }
    }
}
