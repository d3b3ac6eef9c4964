using Torleren.Vellelia.Data;
using System.Collections;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.ItemSpecializations;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Common;

namespace Torleren.Vellelia.Planning.Server
{
	[NoItemDisplay]
	[ParentAllowed(typeof(PlanningReportingPoint))]
	[ParentDenied(typeof(PlanningReportingPoint))]
	[ChildAllowed(typeof(Action))]
	public class PlanningActionsFolder : ApplicationsItem, IValidate
	{
		protected PlanningActionsFolder(Project project, Data.ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
		}

		#region Overrides for when the state of this item changes

		/// <summary>
		/// The folder cannot be deleted, moved or renamed by users.
		/// </summary>
		public override bool CanDelete
		{
			get { return false; }
		}

		public override bool CanMove
		{
			get { return false; }
		}

		public override bool CanRename
		{
			get { return false; }
		}

		/// <summary>
		/// During item validation duplicates are traced per offending item, and the collected
		/// message is not used.
		/// </summary>
		protected override bool OnValidate()
		{
			bool validated = base.OnValidate();

			MessageDataDescriptor messageData = new MessageDataDescriptor();

			validated &= validateUniqueDestinations(true, ref messageData);

			return validated;
		}

		/// <summary>
		/// Checks to see if the same destinations are used by multiple actions
		/// </summary>
		/// <param name="createValidationMessages">Indicates if individual validate failure messages should be created.</param>
		/// <param name="messageData">Contains the failure message. Is only set when createValidationMessages is false.</param> 
		/// <returns>true if there are no duplicate destinations</returns>
		private bool validateUniqueDestinations(bool createValidationMessages, ref MessageDataDescriptor messageData)
		{
			// One shared list spans the whole subtree, so a destination used by two different
			// actions is still caught.
			bool validated = true;
			ArrayList destinationList = new ArrayList();

			validated &= addDestinations(this, destinationList, createValidationMessages, ref messageData);

			return validated;
		}

		/// <summary>
		/// Recursively goes through an item collection looking for items with the IDestination interface.
		/// If a destination is specified and another item already contains that destination in the list
		/// an error message is produced.
		/// </summary>
		private bool addDestinations(Item item, ArrayList destinationList, bool createValidateMessages, ref MessageDataDescriptor messageData)
		{
			bool validated = true;

			// The walk goes depth first in item order. The first item to use a destination owns
			// it, and each later user is reported as the duplicate.
			foreach (Item subItem in item.Items)
			{
				// the item needs to have a Destination property
				IDestination dest = subItem as IDestination;
				if (dest != null)
				{
					VariableBase destination = dest.Destination;

					if (destination != null)
					{
						// Contains compares by reference equality unless VariableBase overrides
						// Equals.
						if (destinationList.Contains(destination))
						{
							// duplicate found
							validated = false;

							string message = AssemblyResources.GetString("ActionsFolder.DuplicateDestination.ValidationMessage", subItem.FullName, destination.FullName);

							if (createValidateMessages)
							{
								ValidateDiagnosticMessage validateMessage = new ValidateDiagnosticMessage(false, subItem, message);
								this.WriteTraceMessage(validateMessage);
							}
							else
							{
								messageData.Merge(message, MessageType.Error);
							}
						}
						else
						{
							destinationList.Add(destination);
						}
					}
				}

				// Recursion continues after a duplicate, so every duplicate in the subtree is
				// reported, not just the first.
				validated &= addDestinations(subItem, destinationList, createValidateMessages, ref messageData);
			}

			return validated;
		}
		#endregion
		#region IValidate Members

		/// <summary>
		/// From this path failures are merged into the caller's message rather than traced.
		/// </summary>
		virtual public bool Validate(ref MessageDataDescriptor messageData)
		{
			bool isValidated = true;

			// Check that we don't have any duplicate destinations.
			isValidated &= validateUniqueDestinations(false, ref messageData);

			return isValidated;
		}
		#endregion
	}
}
