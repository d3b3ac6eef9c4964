/*
 * Base request record for scheduler actions: each subclass fixes an ActionType in its constructor,
 * carries its inputs as properties and may expose settable outputs, while Result holds the outcome
 * and starts at Error.NoError unless one is given. ToString writes the action name and result, and
 * subclasses append their own fields to it.
 */
using System;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class ActionData
	{
		public enum ActionType
		{
			AddSchedule,
			SetRecurrence,
			ModifySchedule,
			DeleteSchedule,
			GetSchedule,
			GetResourceName,
			SetResourceProperty, 
			GetResourceProperty,
			DeleteEquipment,
			AddEquipment,
			ModifyEquipment,
			DeleteState,
			AddState,
			AddCategory,
			ModifyCategory,
			DeleteCategory,
			GetCategory,
			AddSpecialDay,
			ModifySpecialDay,
			DeleteSpecialDay,
			GetSpecialDay,
			StartSynchronisation,
			StopSynchronisation,
			PersistXml,
			GetSchedulingFileDiskTime
		}

		public ActionData(ActionType action)
		{
			Action = action;
			Result = Error.NoError;
		}

		public ActionData(ActionType action, Error result)
		{
			Action = action;
			Result = result;
		}

		public ActionType Action
		{
			get;
			private set;
		}

		public Error Result
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("Action:");
			sb.Append(Enum.GetName(typeof(ActionType), Action));
			
			sb.Append(", Result:");
			sb.Append(Result);

			return sb.ToString();
		}

		/// <summary>
		/// Keeps only the text before the first line break: "ab\r\ncd" gives "ab", a string
		/// starting with '\n' gives an empty string, and one with no break comes back unchanged; a
		/// null argument throws.
		/// </summary>
		public string TrimNewLine(string s)
		{
			int i = s.IndexOfAny(new char[] {'\n', '\r'});
			if (i == 0)
			{
				s = "";
			}
			else if (i > 0)
			{
				s = s.Substring(0, i);
			}

			return s;
		}
	}
}
