using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Constants;
using Torleren.Vellelia.General.Server.Helper;

namespace Torleren.Vellelia.General.Server.RecordStates
{
	/// <summary>
	/// Who starts a change into a state: a user, or the server when a record is edited.
	/// </summary>
	public enum StateChangeMode
	{
		Manual,
		Automatic
	}

	/// <summary>
	/// A record and where it is stored: the object it belongs to, its values by column, and the
	/// data manager and module that read its object's other records.
	/// </summary>
	public class DataContext
	{
		readonly Hashtable values = new Hashtable();

		public DataContext(string objectId, DataManager dataManager, ModuleDescriptor module, DataRow row)
		{
			ObjectId = objectId;
			DataManager = dataManager;
			Module = module;
			if (row != null)
			{
				foreach (DataColumn column in row.Table.Columns)
				{
					values[column.ColumnName] = row[column] == DBNull.Value ? null : row[column];
				}
			}
		}

		public string ObjectId { get; private set; }
		public DataManager DataManager { get; private set; }
		public ModuleDescriptor Module { get; private set; }

		/// <summary>
		/// Gets the record's values by column name.
		/// </summary>
		public IDictionary Values { get { return values; } }

		/// <summary>
		/// Gets a value in the type, or null.
		/// </summary>
		public object GetValue(string name, Type type)
		{
			object value = values[name];
			return value == null ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The states a module's records pass through, and the changes between them.
	/// </summary>
	[NoItemDisplay]
	[ChildAllowed(typeof(RecordStateDefinition))]
	public class RecordStateManager : ApplicationsItem
	{
		/// <summary>
		/// The name of a module's manager.
		/// </summary>
		public const string DefaultName = "Record States";

		protected RecordStateManager(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the states in display order.
		/// </summary>
		public RecordStateDefinition[] GetRecordStateDefinitions()
		{
			return ItemSorter.Sort(GetItemsByType(typeof(RecordStateDefinition))).Cast<RecordStateDefinition>().ToArray();
		}

		public string[] GetStateNames()
		{
			return GetRecordStateDefinitions().Select(state => state.Name).ToArray();
		}

		/// <summary>
		/// Gets the state of a new record: the first one that is not internal.
		/// </summary>
		public string GetInitialState()
		{
			RecordStateDefinition initial = GetRecordStateDefinitions().FirstOrDefault(state => !state.IsInternalState);
			return initial == null ? null : initial.Name;
		}

		/// <summary>
		/// Gets whether the user may edit the records of the object in the state.
		/// </summary>
		public bool HasPermissionToEditForState(string objectId, string state)
		{
			RecordStateDefinition definition = Items[state] as RecordStateDefinition;
			return definition != null && definition.Authorize("Edit Record");
		}

		/// <summary>
		/// Gets the states a user may move the record into from its state.
		/// </summary>
		public string[] GetValidManualStates(DataContext context)
		{
			return destinations(context).Where(state => state.StateChangeInitiation == StateChangeMode.Manual && state.Authorize("Change State"))
				.Select(state => state.Name).ToArray();
		}

		/// <summary>
		/// Gets the state an edited record moves into by itself, or null.
		/// </summary>
		public string GetNextValidState(DataContext context)
		{
			RecordStateDefinition next = destinations(context).FirstOrDefault(state => state.StateChangeInitiation == StateChangeMode.Automatic);
			return next == null ? null : next.Name;
		}

		/// <summary>
		/// Gets whether the record may move into the state: it is a destination of the record's
		/// state, and the state's record limit for the object is not reached.
		/// </summary>
		public bool CanChangeState(DataContext context, string requestedState, ref MessageDataDescriptor messageData)
		{
			RecordStateDefinition target = Items[requestedState] as RecordStateDefinition;
			string current = (string)context.GetValue(FieldConstants.Name.State, typeof(string));
			if (target == null || !destinations(context).Contains(target))
			{
				messageData.Merge(AssemblyResources.GetString("RecordStateManager.InvalidStateChange.Message", current, requestedState), MessageType.Warning);
				return false;
			}
			if (target.LimitNumberRecords)
			{
				FilterValues filter = new FilterValues();
				filter[FieldConstants.InvariantDisplayName.Location] = context.ObjectId;
				filter[FieldConstants.InvariantDisplayName.State] = requestedState;
				filter[FieldConstants.InvariantDisplayName.Deleted] = bool.FalseString;
				DataSet records = context.DataManager.GetSamplesByFilter(context.Module, filter, QueryFlags.None);
				if (records.Tables[0].Rows.Count >= target.MaximumRecordCount)
				{
					messageData.Merge(AssemblyResources.GetString("RecordStateManager.MaximumRecordCount.Message", requestedState, target.MaximumRecordCount), MessageType.Warning);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the display name of each state in the culture, by state name.
		/// </summary>
		public IDictionary GetLocalizedStates(CultureInfo culture)
		{
			Hashtable states = new Hashtable();
			foreach (RecordStateDefinition state in GetRecordStateDefinitions())
			{
				states[state.Name] = state.DisplayName[culture] ?? state.Name;
			}
			return states;
		}

		/// <summary>
		/// Gets the back colour of each state, by state name.
		/// </summary>
		public IDictionary GetRecordStateColors()
		{
			Hashtable colors = new Hashtable();
			foreach (RecordStateDefinition state in GetRecordStateDefinitions())
			{
				colors[state.Name] = state.DisplayBackColor;
			}
			return colors;
		}

		/// <summary>
		/// Gets whether the user may move records into each state, by state name.
		/// </summary>
		public IDictionary GetStateChangePermissions()
		{
			Hashtable permissions = new Hashtable();
			foreach (RecordStateDefinition state in GetRecordStateDefinitions())
			{
				permissions[state.Name] = state.Authorize("Change State");
			}
			return permissions;
		}

		IEnumerable<RecordStateDefinition> destinations(DataContext context)
		{
			string current = (string)context.GetValue(FieldConstants.Name.State, typeof(string));
			RecordStateDefinition state = current == null ? null : Items[current] as RecordStateDefinition;
			return state == null ? Enumerable.Empty<RecordStateDefinition>()
				: state.ValidDestinationStates.Select(name => Items[name] as RecordStateDefinition).Where(d => d != null);
		}
	}

	/// <summary>
	/// A state of records: how it shows, who moves records into it, how many records of an
	/// object it may hold, and the states records move on to.
	/// </summary>
	[ItemDisplay("Record State", "Items", "Resources.Icons.RecordState.ico")]
	public class RecordStateDefinition : ApplicationsItem
	{
		readonly List<string> destinations = new List<string>();

		protected RecordStateDefinition(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		[ConfigProperty, DefaultValue(false)]
		public bool LimitNumberRecords { get { return (bool)ConfigProperties["LimitNumberRecords"]; } set { ConfigProperties["LimitNumberRecords"] = value; } }

		[ConfigProperty, DefaultValue(0)]
		public int MaximumRecordCount { get { return (int)ConfigProperties["MaximumRecordCount"]; } set { ConfigProperties["MaximumRecordCount"] = value; } }

		[ConfigProperty, DefaultValue(false)]
		public bool MaximumRecordCountReadOnly { get { return (bool)ConfigProperties["MaximumRecordCountReadOnly"]; } set { ConfigProperties["MaximumRecordCountReadOnly"] = value; } }

		[ConfigProperty]
		public Color DisplayBackColor { get { return (Color)(ConfigProperties["DisplayBackColor"] ?? Color.White); } set { ConfigProperties["DisplayBackColor"] = value; } }

		[ConfigProperty, DefaultValue(StateChangeMode.Manual)]
		public StateChangeMode StateChangeInitiation { get { return (StateChangeMode)ConfigProperties["StateChangeInitiation"]; } set { ConfigProperties["StateChangeInitiation"] = value; } }

		[ConfigProperty]
		public string StateTransitionMenuText { get { return (string)ConfigProperties["StateTransitionMenuText"]; } set { ConfigProperties["StateTransitionMenuText"] = value; } }

		[ConfigProperty, DefaultValue(false)]
		public bool IsInternalState { get { return (bool)ConfigProperties["IsInternalState"]; } set { ConfigProperties["IsInternalState"] = value; } }

		/// <summary>
		/// Gets the names of the states records move on to from this one.
		/// </summary>
		public string[] ValidDestinationStates { get { return destinations.ToArray(); } }

		/// <summary>
		/// Drops the destinations that are not among the states.
		/// </summary>
		public void RefreshStateTransitions(RecordStateDefinition[] states)
		{
			destinations.RemoveAll(name => !states.Any(state => state.Name == name));
		}

		/// <summary>
		/// Lets records move on from this state to the state.
		/// </summary>
		public void SetValidDestinationState(RecordStateDefinition state)
		{
			if (!destinations.Contains(state.Name))
			{
				destinations.Add(state.Name);
			}
		}
	}
}
