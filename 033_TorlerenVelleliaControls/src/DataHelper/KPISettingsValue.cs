/*
 * Stores a KPI's flags and names together with display settings kept per period. The settings live
 * in a case-insensitive hashtable keyed by each value's KPIPeriod, so "Month" and "month" name the
 * same entry. AddDisplaySettings replaces an existing entry for that period rather than adding a
 * second one, and GetDisplaySettings returns null for a period it does not hold.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Torleren.Vellelia.Controls.DataHelper
{
	/// <summary>
	/// Summary description for KPISettingsValue.
	/// </summary>
	public class KPISettingsValue
	{
		public bool HasBudget
		{
			get { return hasBudget;} 
			set { hasBudget = value;}
		}
		public bool HasTarget
		{
			get { return hasTarget;} 
			set { hasTarget = value;}
		}
		public bool HasTrendDirection
		{
			get { return hasTrendDirection;} 
			set { hasTrendDirection = value;}
		}
		public string KPIDisplayName
		{
			get { return kpiDisplayName;} 
			set { kpiDisplayName = value;}
		}
		public string KPIFullName
		{
			get { return kpiFullName;} 
			set { kpiFullName = value;}
		}


		public KPISettingsValue()
		{
		}

		#region Public Methods

		public KPIDisplaySettingsValue GetDisplaySettings(string kpiPeriod)
		{
			// A null period makes the Hashtable lookup throw ArgumentNullException instead of
			// returning null.
			if (displaySettingsByName.ContainsKey(kpiPeriod))
			{
				return displaySettingsByName[kpiPeriod] as KPIDisplaySettingsValue;
			}
			return null;
		}
        
		public void AddDisplaySettings(KPIDisplaySettingsValue displaySettings)
		{
			// Removing first keeps Add from throwing on a duplicate key, so a later settings
			// object for the same period, in any letter case, replaces the earlier one.
			if (displaySettingsByName.ContainsKey(displaySettings.KPIPeriod))
				displaySettingsByName.Remove(displaySettings.KPIPeriod);
			displaySettingsByName.Add(displaySettings.KPIPeriod, displaySettings);
		}
		#endregion

		#region Private Fields

		private Hashtable displaySettingsByName = CollectionsUtil.CreateCaseInsensitiveHashtable();
		private bool hasBudget;
		private bool hasTarget;
		private bool hasTrendDirection;
		private string kpiDisplayName = string.Empty;
		private string kpiFullName = string.Empty;

		#endregion
	}
}
