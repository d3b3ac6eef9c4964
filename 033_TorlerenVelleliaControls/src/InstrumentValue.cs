/*
 * Holds one instrument sample: its value, axis name, timestamp, optional trend, budget and target
 * figures, and a nested collection of further samples. Unset budget, target and trend stay NaN and
 * an unset timestamp stays DateTime.MinValue, so readers can tell missing data from a real zero.
 */
using System;
using System.Drawing.Drawing2D;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Summary description for InstrumentValue.
	/// </summary>
	public class InstrumentValue
	{
		#region Constructors =================================================

		public InstrumentValue(double newValue)
		{  
			Value = newValue;
			// Every new value starts with an empty, non-null sample collection, although the
			// SampleItems setter can later replace it with null.
			this.sampleItems = new InstrumentValueCollection();
		}
		#endregion

		#region Property Implementation ======================================

		public double TrendDirection
		{
			get { return this.trendDirection; }
			set { this.trendDirection = value; }
		}
		
		public double Value
		{
			get { return this.sampleValue; }
			set { this.sampleValue = value; }
		}

		public double Budget
		{
			get { return this.budget; }
			set { this.budget = value; }
		}

		public double Target
		{
			get { return this.target; }
			set { this.target = value; }
		}

		public string Axis
		{
			get { return this.axis; }
			set { this.axis = value; }
		}

		public DateTime Timestamp
		{
			get { return this.timestamp; }
			set { this.timestamp = value; }
		}
        
		public InstrumentValueCollection SampleItems
		{
			get { return this.sampleItems ; }
			set { this.sampleItems = value; }
		}
		#endregion

		#region Private Data =================================================

		private double sampleValue;
		private string axis;
		private InstrumentValueCollection sampleItems;
		private DateTime timestamp = DateTime.MinValue;
		/// <summary>
		/// NaN marks "not supplied"; test it with double.IsNaN, because NaN never compares equal to
		/// itself.
		/// </summary>
		private double trendDirection = double.NaN;
		private double budget = double.NaN;
		private double target = double.NaN;

		#endregion
	}
}
