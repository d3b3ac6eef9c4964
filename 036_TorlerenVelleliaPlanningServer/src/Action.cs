/*
 * Base class for items that the planning server runs on request, each with a timeout, a validity
 * check and an Execute that takes a dictionary of inputs and reports into a MessageDataDescriptor.
 * OnValidate combines the framework's validation with the subclass's Validate.
 */
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Common.Globalization;
using Torleren.Vellelia.General.Common.Constants;

namespace Torleren.Vellelia.Planning.Server
{
	public abstract class Action : ApplicationsItem, IValidate
	{
		protected readonly static string ExecutionTimeoutPropertyName = "ExecutionTimeout";
		public abstract int ExecutionTimeout { get; set; }
		public abstract bool Validate(ref MessageDataDescriptor messageData);

		/// <summary>
		/// Implementations return whether the run succeeded and merge any problems into
		/// messageData.
		/// </summary>
		public abstract bool Execute(System.Collections.IDictionary dictionary, ref MessageDataDescriptor messageData);

		protected Action(Project project, Data.ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
		}

		#region Overrides for when the state of this item changes

		protected override bool OnValidate()
		{
			bool validationSucceeded = base.OnValidate();

			Torleren.Vellelia.General.Common.MessageDataDescriptor validateMessage = new Torleren.Vellelia.General.Common.MessageDataDescriptor();
			// &= still calls Validate when base.OnValidate failed, so its message is always
			// gathered.
			validationSucceeded &= Validate(ref validateMessage);

			if (!validateMessage.IsEmpty())
			{
				this.WriteTraceMessage(new Torleren.Vellelia.Framework.ValidateDiagnosticMessage(false, this, validateMessage.Message));
			}

			return validationSucceeded;
		}

		#endregion
	}
}
