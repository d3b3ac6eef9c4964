using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Threshold are sorted list os sample boundaries with associated colours
	/// </summary>
	public class Threshold : IComparable, ICloneable
	{
        
		#region Construction =================================================
        
        /// <summary>
        /// Creates a new instance of the Threshold
        /// </summary>
		public Threshold()
		{
		}

        /// <summary>
        /// Create a specific threshold
        /// </summary>
        /// <param name="onset"></param>
        /// <param name="color"></param>
        /// <param name="name"></param>
		public Threshold(double onset, Color color, string name)
		{
			this.Onset = onset;
			this.ColorBand = color;
			this.Name = name;
		}

        /// <summary>
        /// Create a threshold at the specified sample onset
        /// </summary>
        /// <param name="onset"></param>
		public Threshold(double onset)
		{
			this.Onset = onset;
		}

		/// <summary>
		/// Create a new instance of the Threshold class
		/// </summary>
		/// <param name="sampleNode">XmlElement containing the Threshold properties</param>
		public Threshold(XmlElement sampleNode)
		{
			try
			{
				// Parses with the invariant culture; unparseable text leaves the onset as NaN.
				this.onset = Double.Parse(sampleNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(Exception)
			{}

			// GetAttribute returns an empty string rather than null for a missing attribute, so a
			// missing name becomes an empty string.
			string name = sampleNode.GetAttribute("name");
			if (name != null)
				this.Name = name; 

			string s = sampleNode.GetAttribute("color");

			// first pass to determine the colour
			this.ColorBand = getColor(s);

		}

		#endregion

		#region Publicly Visable Properties ==================================

		/// <summary>
		/// Start of the range (inclusive)
		/// </summary>
		public double Onset
		{
			get { return this.onset; }
			set { onset = value; }
		}

		/// <summary>
		/// Threshold color
		/// </summary>
		public Color ColorBand
		{
			get { return this.colorBand; }
			// The alpha copy always uses a fixed alpha of 20 and is recomputed on every set.
			set { this.colorBand = value;
				this.alphaColorBand = Color.FromArgb(20, value);
			}
		}

		/// <summary>
		/// Alpha blended colour
		/// </summary>
		public Color AlphaColorBand
		{
			get { return this.alphaColorBand; }
		}

		/// <summary>
		/// Name associated with a specific threshold
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { name = value; }
		}
		#endregion

		#region Private Methods ==============================================

		/// <summary>
		/// Converts a colour string to a Color
		/// </summary>
		/// <param name="colorString">Either a color name or a RGB 24-bit value or a known color name</param>
		/// <returns>Color</returns>
		static private Color getColor(string colorString)
		{
			// A plain number is a 24-bit RGB value with no alpha byte, as the server sends it, so it
			// is made opaque; the converters below would leave it fully transparent.
			int rgb;
			if (int.TryParse(colorString, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out rgb))
				return Color.FromArgb(255, Color.FromArgb(rgb));

			// try it as a windows color
			TypeConverter converter;
            
			try
			{
				converter = new ColorConverter();
				// First tries System.Drawing names and numeric forms; on failure it falls through
				// to the web converter.
				return (Color) converter.ConvertFromInvariantString(colorString);
			}
			catch(Exception)
			{
                // do not do anything yet, try web next
			}

			try
			{
                converter = new System.Web.UI.WebControls.WebColorConverter();
				return (Color) converter.ConvertFromInvariantString(colorString);
			}
			catch(Exception)
            {
                // not a web colour either
			}

			
			// do not know what is was...

			return Color.Transparent;
		}
		#endregion

		#region Data Members =================================================

		double onset = double.NaN;
		Color colorBand = Color.Transparent;
		Color alphaColorBand = Color.Transparent;
		string name = String.Empty;

		#endregion

		#region Clone Support=================================================

        /// <summary>
        /// Returns a clone of the current object
        /// </summary>
		public object Clone()
		{
			Threshold value = new Threshold(this.Onset,this.ColorBand,this.Name);
			return value;
		}
		#endregion
        
        #region IComparable Members

        /// <summary>
        /// Comparison to another threshold instance
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Non-Threshold or null arguments compare as equal. NaN onsets sort before every
            // number.
            Threshold other = obj as Threshold;
            if (other != null)
                return this.Onset.CompareTo(other.Onset);
            return 0;
        }

        #endregion
    }
}
