using System;
using System.Drawing;

namespace Torleren.Vellelia.Controls.Helper
{
	/// <summary>
	/// Colour conversions
	/// </summary>
	public class ColorHandler
	{
		/// <summary>
		/// Colour model. Hue Saturation Light
		/// </summary>
		public struct HSL
		{
			/// <summary>
			/// Colour
			/// </summary>
			public int Hue; // colour
			/// <summary>
			/// Colour intensity 
			/// </summary>
			public int Saturation;  // colour intensity 
			/// <summary>
			/// Kept private so that the Light setter can clamp it to the range 0 to 255.
			/// </summary>
			private int light;      // light.
		
            /// <summary>
            /// Colour model. Hue Saturation Light
            /// </summary>
            public HSL(int H, int S, int L)
			{
				Hue = H;
				Saturation = S;
				light = 0;
				Light = L;
			}

			/// <summary>
			/// Light
			/// </summary>
			public int Light 
			{
				get
				{
					return light;
				}
				set
				{
					// Light is clamped: 300 becomes 255 and -5 becomes 0. Hue and Saturation are
					// not clamped.
					if (value > 255)
						light = 255;
					else
					{
						if (value <0)
							light = 0;
						else
							light = value;
					}
				}
			}

			/// <summary>
			/// Conversion to string
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return string.Format("({0}, {1}, {2})",Hue,Saturation,Light);
			}
		}
	
		/// <summary>
		/// RGB Colours model
		/// </summary>
		public struct RGB
		{
			/// <summary>
			/// Red
			/// </summary>
			public int Red;
			/// <summary>
			/// Green
			/// </summary>
			public int Green;
			/// <summary>
			/// Blue
			/// </summary>
			public int Blue;

            /// <summary>
            /// RGB Colours model
            /// </summary>
            public RGB(int R, int G, int B)
			{
				Red = R;
				Green = G;
				Blue = B;
			}

			/// <summary>
			/// Conversion to string
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return string.Format("({0}, {1}, {2})",Red,Green,Blue);
			}
		}

		/// <summary>
		/// Convert struct data to Color record
		/// </summary>
		/// <param name="H">Hue</param>
		/// <param name="S">Saturation</param>
		/// <param name="L">Light</param>
		/// <returns>RGB record</returns>
		public static RGB HSLtoRGB(int H, int S, int L)
		{
			return HSLtoRGB(new HSL(H,S,L));
		}

		/// <summary>
		/// Convert HSL to color
		/// </summary>
		/// <param name="hsl">HSL structure</param>
		/// <returns>Eqivalent color</returns>
		public static Color HSLtoColor(ColorHandler.HSL hsl)
		{
			ColorHandler.RGB rgb = HSLtoRGB(hsl);
			return System.Drawing.Color.FromArgb(rgb.Red,rgb.Green,rgb.Blue);
		}

		/// <summary>
		/// Convert HSL to Color
		/// </summary>
		/// <param name="H">Hue</param>
		/// <param name="S">Saturation</param>
		/// <param name="L">Light</param>
		/// <returns>Color</returns>
		public static Color HSLtoColor(int H, int S, int L)
		{
			return HSLtoColor(new ColorHandler.HSL(H,S,L));
		}
        
		/// <summary>
		/// Convert HSL to RGB colour representation
		/// </summary>
		/// <param name="HSL">HSL record</param>
		/// <returns>RGB record</returns>
		public static RGB HSLtoRGB(HSL HSL)
		{

			double r = 0, g = 0, b = 0;

			double H;
			double S;
			double L;

			double totalH;
			int whatH;
			double H_Frac;

			double M;
			double m;
			double Use1;

			// Hue is on a 0 to 255 scale and is mapped to degrees; for example 128 gives about
			// 180.7 degrees, and 255 wraps to 0.
			H = ((double)HSL.Hue/255.0*360.0)%360.0;
			S = (double)HSL.Saturation/255.0;
			L = (double)HSL.Light/255.0;


			// if saturation is 0 there isn't any color, just shades of gray (data from H is discarded)
			if (S == 0)
			{
				r=L;
				g=L;
				b=L;
			}
			else
			{
				// grab the hue so we can calculate the primitive colors
				totalH = H/60.0; 
				whatH = (int)(System.Math.Floor(totalH));
				H_Frac = totalH-whatH;
				// This uses the HSV formula, with L acting as value: the brightest channel always
				// equals L.
				M = L * (1-S);
				m = L * (1 - S * H_Frac);
				Use1 = L * (1 - S * (1 - H_Frac));
				switch (whatH)
				{
					case 0:
						r = L;
						g = Use1;
						b = M;
						break;
					case 1:
						r=m;
						g=L;
						b=M;
						break;
					case 2:
						r=M;
						g=L;
						b=Use1;
						break;
					case 3:
						r=M;
						g=m;
						b=L;
						break;
					case 4:
						r=Use1;
						g=M;
						b=L;
						break;
					case 5:
						r=L;
						g=M;
						b=m;
						break;
				}
			}


			// Channels are truncated, not rounded, so a round trip through RGBtoHSL can lose 1 in
			// each channel.
			return new RGB((int)(r*(255.0)), (int)(g*(255.0)), (int)(b*(255.0)));

		}

		/// <summary>
		/// Convert RGB colour model to HSL
		/// </summary>
		/// <param name="RGB">RGB value</param>
		/// <returns>HSL colour model</returns>
		public static HSL RGBtoHSL(RGB RGB)
		{
		  
			double r,g,b;
  
			double H; // colour
			double S;  // colour intensity
			double L;// light.
    

			r = (double)(RGB.Red/255.0);
			g = (double)(RGB.Green/255.0);
			b = (double)(RGB.Blue/255.0);

			double cMaxValue, cMinValue, delMaxValue;

			cMinValue =  System.Math.Min(System.Math.Min(r, g), b);
			cMaxValue = System.Math.Max(System.Math.Max(r, g), b);
			
			// Lightness is taken as the maximum channel, which is HSV value, and matches what
			// HSLtoRGB expects.
			L = cMaxValue;
			delMaxValue = cMaxValue - cMinValue;

			// Black or grey has no defined hue, so hue and saturation are both set to 0.
			if(cMaxValue == 0 || delMaxValue == 0)
			{
				S = 0;
				H = 0;
			}
			else
			{

				S = delMaxValue / cMaxValue;

				if(r== cMaxValue)
				{
					H = (g - b) / delMaxValue;
				}
				else if (g == cMaxValue)
				{
					H = 2 + (b - r) / delMaxValue;
				}
				else
				{
					H = 4 + (r - g) / delMaxValue;
				}

			}
			
			// Gives sector-based hue in degrees; negative results from the red sector wrap into
			// the range 0 to 360.
			H = H * 60;
			if(H < 0 )
			{
				H = H + 360;
			}

			// Store resuilts
			return new HSL((int)((H / 360.0)*255.0), (int)(S  *255.0), (int)(L * 255.0));

		}
	}
}
