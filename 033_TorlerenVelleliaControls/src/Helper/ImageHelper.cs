using System.Drawing;
using System.Drawing.Drawing2D;

namespace Torleren.Vellelia.Controls.Helper
{
	/// <summary>
	/// Draws the small trend images (arrows, flat line, error mark) that instruments show for the
	/// trend direction of a KPI.
	/// </summary>
	public sealed class ImageHelper
	{
		/// <summary>
		/// The images that can be drawn.
		/// </summary>
		public enum ImageTypes { ArrowUp, ArrowDown, FlatLine, Error }

		private ImageHelper() { }

		/// <summary>
		/// Draws the image of the given type in the given colour, filling the rectangle. An empty
		/// rectangle draws nothing.
		/// </summary>
		public static void DrawImageType(Graphics graphics, Color color, Rectangle rectangle, ImageTypes imageType)
		{
			if (rectangle.Width <= 0 || rectangle.Height <= 0)
				return;

			float left = rectangle.Left, top = rectangle.Top, right = rectangle.Right, bottom = rectangle.Bottom;
			float midX = left + rectangle.Width / 2f, midY = top + rectangle.Height / 2f;
			float shaft = rectangle.Width / 6f;
			PointF[] points = null;

			switch (imageType)
			{
				case ImageTypes.ArrowUp:
					points = new PointF[] {
						new PointF(midX, top), new PointF(right, midY), new PointF(midX + shaft, midY),
						new PointF(midX + shaft, bottom), new PointF(midX - shaft, bottom),
						new PointF(midX - shaft, midY), new PointF(left, midY) };
					break;
				case ImageTypes.ArrowDown:
					points = new PointF[] {
						new PointF(midX, bottom), new PointF(left, midY), new PointF(midX - shaft, midY),
						new PointF(midX - shaft, top), new PointF(midX + shaft, top),
						new PointF(midX + shaft, midY), new PointF(right, midY) };
					break;
				case ImageTypes.FlatLine:
					points = new PointF[] {
						new PointF(left, midY - shaft), new PointF(right, midY - shaft),
						new PointF(right, midY + shaft), new PointF(left, midY + shaft) };
					break;
			}

			using (Brush brush = new SolidBrush(color))
			using (Pen pen = new Pen(Color.Black, 1))
			{
				if (points != null)
				{
					graphics.FillPolygon(brush, points);
					graphics.DrawPolygon(pen, points);
				}
				else
				{
					// Error: a filled circle with an exclamation mark.
					graphics.FillEllipse(brush, left, top, rectangle.Width - 1, rectangle.Height - 1);
					graphics.DrawEllipse(pen, left, top, rectangle.Width - 1, rectangle.Height - 1);
					graphics.FillRectangle(Brushes.Black, midX - shaft / 2, top + rectangle.Height / 5f, shaft, rectangle.Height / 2.5f);
					graphics.FillRectangle(Brushes.Black, midX - shaft / 2, bottom - rectangle.Height / 4f, shaft, shaft);
				}
			}
		}
	}
}
