/*
 * Draws a status light whose look comes from the threshold range the current sample falls into.
 * For the built-in shapes, drawImage fills three nested layers with two gradient brushes and a
 * solid spot brush. These brushes are cached per colour and rebuilt when the colour changes or the
 * control is resized. For the Custom style, the property setters download one image per listed
 * file name from the base URL, and the threshold index picks which image to draw. Drawing runs
 * from OnInstrumentPaint only when the base class has not already painted.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Net;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Summary description for ThresholdImager.
	/// </summary>
	public class ThresholdImager : InstrumentGraphic
	{
		#region SharedTypes ==================================================

		public enum LightStyle {Circle, Square, Triangle, Diamond, Custom}

		#endregion

		#region Property Implementation ======================================

		[Category("Property.Category.Instruments")]
		[Description("Property.Description.BaseImage")]
		[DefaultValue("")]
		[HtmlExport(true)]
		public string BaseImageUrl
		{
			get { return this.baseImageUrl; }
			set
			{
				// Backslashes become forward slashes and a trailing slash is added, so "
				// images\lights " is stored as "images/lights/" and file names can be appended
				// directly. A null value throws before anything is stored.
				string newValue = value.Trim().Replace(@"\","/");
				if (!newValue.EndsWith("/"))
					newValue = newValue + "/";
				this.baseImageUrl = newValue;
				// Each of the three setters that call this reloads the image list, fetching every
				// image over the network when the style is Custom, so whichever of them runs last
				// decides the list.
				this.updateImageArray();
			}
		}

		[Category("Property.Category.Instruments")]
		[Description("Property.Description.CustomImageArray")]
		[DefaultValue("")]
		[HtmlExport(true)]
		public string CustomImageArray
		{
			get { return this.customImageArray; }
			set 
			{
				this.customImageArray = value;
				this.updateImageArray();
			}
		}

		[Category("Property.Category.Appearance")]
		[Description("Property.Description.ImageLightStyle")]
		[DefaultValue(LightStyle.Circle)]
		[HtmlExport(true)]
		public LightStyle ImageLightStyle
		{
			get { return this.lightStyle; }
			set {
				this.lightStyle = value;
				this.updateImageArray();
			}
		}

		[Category("Property.Category.Appearance")]
		[Description("Property.Description.StretchCustomImage")]
		[DefaultValue(true)]
		[HtmlExport(true)]
		public bool StretchCustomImage
		{
			get { return this.stretchCustomImage; }
			set
			{
				this.stretchCustomImage = value;
			}
		}

		[Category("Property.Category.Appearance")]
		[Description("Property.Description.CustomImagePosition")]
		[DefaultValue(AnchorStyles.None)]
		[HtmlExport(true)]
		public AnchorStyles CustomImagePosition
		{
			get { return this.customImagePosition; }
			set { 
				AnchorStyles position = value;
				// Opposing anchors cancel: Left with Right keeps only any Top or Bottom bits, then
				// Top with Bottom keeps only any Left or Right bits. Example: Left|Right|Top
				// becomes Top, and all four together become None.
				if ((position & AnchorStyles.Left) != 0 
					&& (position & AnchorStyles.Right) != 0)
					position = (AnchorStyles.Top | AnchorStyles.Bottom) & position;
				if ((position & AnchorStyles.Top) != 0
					&& (position & AnchorStyles.Bottom) != 0)
					position = (AnchorStyles.Left | AnchorStyles.Right) & position;
				this.customImagePosition = position; 
			}
		}

		#endregion

		#region Rendering Implementation =====================================

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Brushes are cached across paints, so they are released only here and when
					// the light colour changes.
					disposeOf(this.outerBevelBrush);
					disposeOf(this.innerBevelBrush);
					disposeOf(this.innerSpotBrush);
				}
				catch{}
			}
	
			base.Dispose(disposing);
		}

		protected override bool OnInstrumentPaint(PaintEventArgs e)
		{
			bool result = base.OnInstrumentPaint (e);
			// Drawing happens only when the base class reports it did not paint and the control
			// still has a live handle.
			if (!result && this.IsHandleCreated && !this.IsDisposed)
			{
				this.drawImage(e.Graphics);
				result = true;
			}
			return result;

		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Clearing the cached colour makes the next paint build new brushes even if the sample
			// colour is unchanged.
			this.currentColour = Color.Empty;
		}

		#endregion

		#region Private Implementation =======================================

		
		private void drawImage(Graphics graphics)
		{
			// Any exception while drawing is swallowed by the outer catch, leaving that paint
			// blank or partial.
			try
			{
				RectangleF totalD = this.DrawingAreaRectangle;
				// The layers are nested: bevelD is inset by an eighth of the size on each side and
				// innerD by a quarter. Example: an 80x80 area at 0,0 gives a bevel at 10,10 of
				// size 61x61 and an inner spot at 20,20 of size 41x41, the +1 widening each
				// slightly.
				RectangleF bevelD = new RectangleF(totalD.X+totalD.Width/8, totalD.Y+totalD.Height/8, totalD.Width+1-totalD.Width/4, totalD.Height+1-totalD.Height/4);
				RectangleF innerD = new RectangleF(totalD.X+totalD.Width/4, totalD.Y+totalD.Height/4, totalD.Width+1-totalD.Width/2, totalD.Height+1-totalD.Height/2);

				Color sampleColour = Color.Gray;
				// With no matching threshold the light is gray; the threshold colour is rebuilt
				// from its RGB parts, so its alpha is dropped and the spot is opaque.
				Threshold threshold = this.Thresholds.Find(this.CurrentSampleValue);
				if (threshold != null)
				{
					Color thresholdColour = threshold.ColorBand;
					sampleColour = Color.FromArgb(thresholdColour.R, threshold.ColorBand.G, threshold.ColorBand.B);
				}
				// The gradient brushes from GetGradientBrushes are cloned and the originals
				// disposed, so the cached copies are the only ones this control keeps.
				if (sampleColour != this.currentColour)
				{
					disposeOf(this.outerBevelBrush);
					disposeOf(this.innerBevelBrush);
					disposeOf(this.innerSpotBrush);
					this.currentColour = sampleColour;
					this.innerSpotBrush = new SolidBrush(this.currentColour);
					Brush[] brushes = GetGradientBrushes(sampleColour);
					this.outerBevelBrush = (Brush) brushes[0].Clone();
					this.innerBevelBrush = (Brush) brushes[1].Clone();
					disposeOf(brushes[0]);
					disposeOf(brushes[1]);
				}

				switch (this.ImageLightStyle)
				{
					case LightStyle.Square:
						graphics.FillRectangle(this.outerBevelBrush, totalD);
						graphics.FillRectangle(this.innerBevelBrush, bevelD);
						graphics.FillRectangle(this.innerSpotBrush, innerD);
						break;
					case LightStyle.Circle:
						graphics.FillEllipse(this.outerBevelBrush, totalD);
						graphics.FillEllipse(this.innerBevelBrush, bevelD);
						graphics.FillEllipse(this.innerSpotBrush, innerD);
						break;
					case LightStyle.Triangle:
						this.drawTriangle(graphics, totalD, this.outerBevelBrush);
						this.drawTriangle(graphics, bevelD, this.innerBevelBrush);
						this.drawTriangle(graphics, innerD, this.innerSpotBrush);
						break;
					case LightStyle.Diamond:
						this.drawDiamond(graphics, totalD, this.outerBevelBrush);
						this.drawDiamond(graphics, bevelD, this.innerBevelBrush);
						this.drawDiamond(graphics, innerD, this.innerSpotBrush);
						break;
					case LightStyle.Custom:
						this.drawCustomImage(graphics);
						break;
				}
			}
			catch {}
		}

		private void disposeOf(IDisposable obj)
		{
			if (obj != null)
				obj.Dispose();
		}

		private void drawTriangle(Graphics graphics, RectangleF rectangle, Brush brush)
		{
			PointF[] verticies = new PointF[3];
			// Point-up triangle: the base runs along the bottom edge and the apex sits at the top
			// centre.
			verticies[0] = new PointF(rectangle.Left, rectangle.Bottom);
			verticies[1] = new PointF(rectangle.Right, rectangle.Bottom);
			verticies[2] = new PointF((rectangle.Left+rectangle.Right)/2, rectangle.Top);
			graphics.FillPolygon(brush, verticies);
		}

		private void drawDiamond(Graphics graphics, RectangleF rectangle, Brush brush)
		{
			PointF[] verticies = new PointF[4];
			// The diamond's vertices are the midpoints of the four edges, taken top, left, bottom,
			// right.
			verticies[0] = new PointF((rectangle.Left+rectangle.Right)/2, rectangle.Top);
			verticies[1] = new PointF(rectangle.Left, (rectangle.Top+rectangle.Bottom)/2);
			verticies[2] = new PointF((rectangle.Left+rectangle.Right)/2, rectangle.Bottom);
			verticies[3] = new PointF(rectangle.Right, (rectangle.Top+rectangle.Bottom)/2);
			graphics.FillPolygon(brush, verticies);
		}

		private void drawCustomImage(Graphics graphics)
		{
			int thresholdIndex = this.Thresholds.FindIndex(this.CurrentSampleValue);
			try
			{
				// int.MinValue is treated as no matching threshold, and then nothing is drawn. An
				// index past the end of the list, or a null entry from a failed download, throws
				// inside the try and is ignored.
				if (thresholdIndex > int.MinValue)
				{
					Image image = (Image) this.imageArray[thresholdIndex];
					if (this.stretchCustomImage)
						graphics.DrawImage(image, Rectangle.Round(this.DrawingAreaRectangle));
					else
					{
						Rectangle area = Rectangle.Round(this.DrawingAreaRectangle);
						// Unstretched images are centred first, then each anchor pins one edge;
						// because the setter cancels opposing anchors, at most one horizontal and
						// one vertical override apply. Example: a 40x20 image in a 100x60 area
						// centres at 30,20, and with Right it moves to 60,20 before being offset
						// by the area's position.
						Point upperLeft = new Point((area.Width-image.Size.Width)/2, (area.Height-image.Size.Height)/2);
						if ((this.CustomImagePosition & AnchorStyles.Left) != 0)
							upperLeft.X = 0;
						if ((this.CustomImagePosition & AnchorStyles.Top) != 0)
							upperLeft.Y = 0;
						if ((this.CustomImagePosition & AnchorStyles.Right) != 0)
							upperLeft.X = area.Width - image.Size.Width;
						if ((this.CustomImagePosition & AnchorStyles.Bottom) != 0)
							upperLeft.Y = area.Height - image.Size.Height;
						upperLeft.Offset(area.Left, area.Top);
						graphics.DrawImageUnscaled(image, upperLeft);
					}
				}
			}
			catch {}
		}

		private void updateImageArray()
		{
			// Images load only for the Custom style, one per comma-separated name in order, so
			// list positions line up with threshold indexes. A failed download adds null to keep
			// that alignment. Other styles leave the existing list untouched.
			if (this.ImageLightStyle == LightStyle.Custom)
			{
				this.imageArray.Clear();
				string[] fileNames = this.CustomImageArray.Split(',');
				foreach (string fileName in fileNames)
				{
					string url = this.baseImageUrl + fileName.Trim();
					Image image = this.getImage(url);
					this.imageArray.Add(image);
				}
			}
		}

		private Image getImage(string url)
		{
			Image result = null;
			try
			{
				if (url != String.Empty)
				{
					// The request runs synchronously inside the property setter. The response is
					// closed in finally even when decoding fails, and any error leaves the result
					// null.
					WebRequest request = WebRequest.Create(url);
					WebResponse response = request.GetResponse();
					try
					{
						using (Stream stream = response.GetResponseStream())
						using (Image loaded = Image.FromStream(stream))
							result = new Bitmap(loaded);
					}
					finally
					{
						response.Close();
					}
				}
			}
			catch{}
			return result;
		}

		#endregion

		#region Private Data =================================================

		/// <summary>
		/// Entries are indexed by threshold position and may be null.
		/// </summary>
		private ArrayList imageArray = new ArrayList();
		private string baseImageUrl = String.Empty;
		private string customImageArray = String.Empty;
		/// <summary>
		/// The colour the cached brushes were built for; it starts as Color.Empty, which makes the
		/// first paint build them.
		/// </summary>
		private Color currentColour;
		private Brush outerBevelBrush;
		private Brush innerBevelBrush;
		private Brush innerSpotBrush;
		private LightStyle lightStyle;
		private bool stretchCustomImage = true;
		private AnchorStyles customImagePosition;

		#endregion
	}
}
