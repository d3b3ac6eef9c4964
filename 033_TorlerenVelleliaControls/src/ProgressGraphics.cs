/*
 * Provides shared state for progress-style instruments: colours, threshold marker options, an
 * owned axis pen, and a value range read from the KPI display settings for the current period,
 * with fixed fallbacks. PrepareSample can clamp a sample into that range, and GetSampleValueColor
 * maps the prepared sample to the colour of the highest threshold it reaches. GetTooltip builds a
 * multi-line summary from the same values. Most properties carry HtmlExport and designer
 * attributes, and the only resource released on disposal is the pen.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Summary description for ProgressGraphics.
	/// </summary>
	public abstract class ProgressGraphics : InstrumentGraphic
	{
		/// <summary>
		/// Parameterless construction delegates here, so every instance starts with an orange
		/// sample colour and target display switched on.
		/// </summary>
		protected ProgressGraphics()
            : this(Color.Orange)
		{}
		protected ProgressGraphics(Color sampleColor)
		{
			ShowTarget               = true;
			this.sampleColor            = sampleColor;
		}

		protected override void Dispose(bool disposing)
		{
			// Only the pen this class owns is released here, and the try lets base.Dispose still
			// run if disposing the pen throws.
			if (disposing)
			{
				try
				{
					if (drawingPen != null)
						drawingPen.Dispose();
				}
				catch {}
			}
	
			base.Dispose(disposing);
		}

		#region  UI - related Members

		[Category("Property.Category.Appearance")]
		[Description("Property.Description.AlphaBlendFactor")]
		[DefaultValue(20)]
		[HtmlExport(true)]
		public int AlphaBlendFactor
		{
			get { return this.alphaBlendFactor; }
			set 
			{ 
				// Values outside 0 to 255 are ignored and the old factor is kept; for example,
				// setting 300 leaves the default 20 in place.
				if (value>=0 && value<=255)
				alphaBlendFactor = value;
			}
		}

		[Category("Property.Category.Thresholds")]
		[Description("Property.Description.ThresholdMarkerSize")]
		[DefaultValue(6f)]
		[HtmlExport(true)]
		public virtual float ThresholdMarkerSize
		{
			get { return this.thresholdMarkerSize; }
			set { thresholdMarkerSize = value;}
		}

		[Category("Property.Category.Thresholds")]
		[Description("Property.Description.ShowThresholdMarkers")]
		[DefaultValue(true)]
		[HtmlExport(true)]
		public bool ShowThresholdMarkers
		{
			get { return this.showThresholdMarkers; }
			set 
			{
				showThresholdMarkers = value;
			}
		}

		[Category("Property.Category.Instruments")]
		[Description("Property.Description.ShowMultiColorProgress")]
		[DefaultValue(false)]
		[HtmlExport(true)]
		public virtual bool ShowMultiColorProgress
		{
			get { return this.showMultiColorProgress; }
			set 
			{
				this.showMultiColorProgress = value;
			}
		}

		[HtmlExport(true)]
		[Category("Property.Category.Instruments")]
		[Description("Property.Description.DefaultProgressColor")]
		[DefaultValue(typeof(Color),"Blue")]
        [TypeConverter(typeof(System.Web.UI.WebControls.WebColorConverter))]
		public virtual Color DefaultProgressColor
		{
			get { return this.defaultProgressColor; }
			set 
			{
				defaultProgressColor = value;
				// Invalidating redraws at once so the new colour shows; the other colour setters
				// in this class do not invalidate.
				this.Invalidate();
			}
		}

		[Browsable(false)]
		[DefaultValue(0)]
		public virtual double Minimum
		{
			get 
			{
				try
				{
                    // If no display settings exist for the current KPIPeriod, GetDisplaySettings
                    // returns null and the member access throws; the catch turns that, or any
                    // other failure, into 0. Maximum, MinorStep and Step follow the same pattern
                    // with 100, 5 and 20, matching their DefaultValue attributes.
                    return this.KPISettings.GetDisplaySettings(this.KPIPeriod).Minimum;
				}
				catch
				{
					return 0.0;
				}
			}
		}
		
		[Browsable(false)]
		[DefaultValue(100)]
		public virtual double Maximum
		{
			get 
			{
				try
				{		
                    return this.KPISettings.GetDisplaySettings(this.KPIPeriod).Maximum;
				}
				catch
				{
					return 100.0;
				}
			}
		}
        [Browsable(false)]
        [DefaultValue(5)]
        public virtual double MinorStep
		{
			get 
			{
				try
				{		
                    return this.KPISettings.GetDisplaySettings(this.KPIPeriod).MinorStep;
				}
				catch
				{
					return 5.0;
				}
			}
		}


		[DefaultValue(20)]
        [Browsable(false)]
        public virtual double Step
		{
			get 
			{
				try
				{		
                    return this.KPISettings.GetDisplaySettings(this.KPIPeriod).Step;
				}
				catch
				{
					return 20.0;
				}
			}
		}
		#endregion

		#region Drawing Utilites

		[Browsable(false)] // Do not show

		public Pen DrawingPen
		{
			get { return this.drawingPen; }
			// Assigning a pen hands it to the control, and the previously held pen is disposed, so
			// callers must not keep using a pen after replacing it.
			set 
			{ 
				// Dispose of old pen
				if (drawingPen!=null)
					drawingPen.Dispose();

				drawingPen = value; 
			}
		}

		[HtmlExport(true)]
		[Description("Property.Description.AxisColor")]
		[Category("Property.Category.Appearance")]
		[DefaultValue(typeof(Color),"Black")]
		public Color AxisColor
		{
			// The axis colour is stored on the drawing pen rather than in a field, so it follows
			// whichever pen is assigned; with a null DrawingPen both accessors throw.
			get { return this.drawingPen.Color; }
			set { this.drawingPen.Color = value; }
		}
		#endregion

		#region Sample and Threshold Management

		[Browsable(true)]
        [Description("Property.Description.ShowTarget")]
		[Category("Property.Category.Samples")]
		[DefaultValue(true)]
		[HtmlExport(true)]
		public override bool ShowTarget
		{
			get
			{
				// These overrides only add designer and HTML-export attributes, and the state
				// stays in the base class.
				return base.ShowTarget; 
			}
			set
			{
				base.ShowTarget=value;
			}
		}

		[Browsable(true)]
        [Category("Property.Category.Samples")]
		[DefaultValue(false)]
		[HtmlExport(true)]
        [Description("Property.Description.ShowTarget")]
		public override bool ShowBudget
		{
			get
			{
				return base.ShowBudget;
			}
			set
			{
				base.ShowBudget = value;
			}
		}

		[Description("Property.Description.SampleColor")]
		[DefaultValue(typeof(Color),"Orange")]
		[HtmlExport(true)]
		[Category("Property.Category.Samples")]
		public virtual Color SampleColor
		{
			get { return this.sampleColor; }
			set { this.sampleColor = value; }
		}

		[HtmlExport(true)]
		[DefaultValue(typeof(Color),"DarkGray")]
		[Category("Property.Category.Samples")]
		[Description("Property.Description.TargetColor")]
		public Color TargetColor
		{
			get { return this.targetColor; }
			set { this.targetColor = value; }
		}
		

		[Category("Property.Category.Samples")]
		[DefaultValue(typeof(Color),"YellowGreen")]
		[HtmlExport(true)]
		[Description("Property.Description.BudgetColor")]
		public Color BudgetColor
		{
			get { return this.budgetColor; }
			set { this.budgetColor = value; }
		}


		#endregion

		#region XmlExport Support Functions

		protected override string GetTooltip()
		{
			string value = "";
			// Because the catch is empty, a failure in any line stops the text there and returns
			// what was built so far, which starts as an empty string.
			try
			{
				value += String.Format("{0}", this.Title);

				// Any "EU" in the formatted number text is replaced by EscapedUnits; the target
				// and budget lines that follow do the same.
				value += String.Format("\r\n  value = {0}", this.CurrentSampleValue.ToString(this.Format,CultureInfo.CurrentCulture).Replace("EU",EscapedUnits));
                if (this.ShowTarget == true)
				    value += String.Format("\r\n  target = {0}", this.CurrentTargetValue.ToString(this.Format,CultureInfo.CurrentCulture).Replace("EU", EscapedUnits));
                if (this.ShowBudget == true)
                    value += String.Format("\r\n  budget = {0}", this.CurrentBudgetValue.ToString(this.Format, CultureInfo.CurrentCulture).Replace("EU", EscapedUnits));

				// Minimum and maximum always appear, so without display settings they show the 0
				// and 100 fallbacks.
				value += String.Format("\r\n  minimum = {0}", this.Minimum.ToString(System.Globalization.CultureInfo.CurrentCulture));
				value += String.Format("\r\n  maximum = {0}", this.Maximum.ToString(System.Globalization.CultureInfo.CurrentCulture));
				value += String.Format("\r\n  last update = {0}", this.LastUpdate);

			}
			catch
			{}

			return value;
		}

		protected virtual double PrepareSample(double value, bool forceRange)
		{
			// The base class prepares the value first, and clamping is applied afterwards only
			// when forceRange is true. Example: with Minimum 0 and Maximum 100, 130 becomes 100
			// and -5 becomes 0. A NaN sample fails both comparisons and ends up as Minimum.
			value = base.PrepareSample(value);

			// force the range of the result to take into account new instrument ranges
			if (forceRange)
			{
				value = (value > this.Minimum)?value:this.Minimum;
				value = (value < this.Maximum)?value:this.Maximum;
			}

			return value;
		}

		protected virtual Color GetSampleValueColor()
		{
			// this is the default colour
			Color result = this.DefaultProgressColor;

            // This resolves to the one-argument PrepareSample rather than the clamping overload
            // above, so the sample is not forced into the range before the threshold test.
            double sample = this.PrepareSample(this.CurrentSampleValue);
			// Thresholds are sorted smallest to largest
			// therefore we must test from the largest to smallest

			if (!Double.IsNaN(sample))
			{
				// Assuming thresholds are in ascending onset order, walking down from the last one
				// returns the highest onset the sample has reached. Example: with onsets 0, 50 and
				// 80, a sample of 65 skips 80, matches 50 and returns its colour. A sample below
				// every onset, or NaN, gets DefaultProgressColor.
				for(int i=this.Thresholds.Count-1; i>=0; i--)
				{
					if (sample >= this.Thresholds[i].Onset)
						return this.Thresholds[i].ColorBand;
				}
			}

			return result;
		}

		#endregion

		#region Private Members

		bool			showMultiColorProgress=false;

		#endregion
		#region Private Data

		Color			sampleColor;
		/// <summary>
		/// Created with the control and owned by it; Dispose and the DrawingPen setter are the
		/// places that release it.
		/// </summary>
		protected Pen	drawingPen		= new Pen(Color.Black,1.5F);
		protected NeedleType needleStyle;
		int				alphaBlendFactor  = 20;
		bool			showThresholdMarkers = true;
		float			thresholdMarkerSize = 6;

		// Available Colours
		Color			defaultProgressColor = Color.Blue;
		Color			targetColor	 = Color.DarkGray;
		Color			budgetColor     = Color.YellowGreen;
	
		#endregion
	}
}
