using Torleren.Vellelia.Data;
using System.ComponentModel;
using System.Drawing.Design;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Server;
using Torleren.Vellelia.UIElements;
using Torleren.Vellelia.Runtime.Data;


namespace Torleren.Vellelia.Planning.Server
{
    /// <summary>
	/// Base class for extract field mappers. This class is used by extracts to map 
    ///	from extract fields to vellelia model variables.
	/// </summary>
	public abstract class FieldMapper : ApplicationsItem, IValidate, IDestination
	{
		/// <summary>
		/// Contructor for instances of FieldMapper
		/// </summary>
		/// <param name="project">a reference to the project instance</param>
		/// <param name="itemDataRow">a reference to the data row for this instance</param>
        protected FieldMapper(Project project, ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
			// Do nothing
		}

		// Property name constants
        private const string destinationPropertyName = "Destination";

		/// <summary>
		/// The action source for the the field mapping
		/// </summary>
		public abstract string Source { get; set; }

        /// <summary>
		/// The destination variable
		/// </summary>
		[ConfigProperty]
        [Description("FieldMapper.Destination.Description")]
		[Category("FieldMapper.Behavior.Category")]
		[Editor(typeof(ItemSelectorEditor), typeof(UITypeEditor))]
		[MergableProperty(false)]
        [ItemSelector(typeof(Torleren.Vellelia.Framework.ItemSpecializations.VariableBase), true)]
		public Torleren.Vellelia.Framework.ItemSpecializations.VariableBase Destination
        {
			// Returns null both when no destination is set and when the stored value is not a
			// VariableBase.
			get
            {
				return ConfigProperties[destinationPropertyName] as Torleren.Vellelia.Framework.ItemSpecializations.VariableBase;
			}
			set
            {
				ConfigProperties[destinationPropertyName] = value;
			}
		}
		#region IValidate Members

		/// <summary>
		/// Validates that this item has been correctly configured
		/// </summary>
		/// <param name="messageData">The validation messages that may have been appended to the collection containing invalid data</param>
		/// <returns>Returns true if the item is configured correctly</returns>
        public virtual bool Validate(ref MessageDataDescriptor messageData)
		{
			// Results are combined with a non-short-circuit AND so every check runs and all
			// messages are collected.
			bool data = true;

            data &= validateDestination(ref messageData);

			return data;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Used to validate the field mapper
		/// </summary>
        protected override bool OnValidate()
		{
			// The base validation result and this item's result are combined with a
			// non-short-circuit AND, so both always run.
			bool auto = base.OnValidate();
            MessageDataDescriptor md = new MessageDataDescriptor();
            auto = auto & Validate(ref md);
            // A trace message is written only when validation produced messages; a failing check
            // with no text writes nothing.
            if (!md.IsEmpty())
            {
                WriteTraceMessage(new ValidateDiagnosticMessage(false, this, md.Message));
            }
			return auto;
		}

		#endregion

        #region Helper methods

        // get the plan reporting point the plan event is in
        protected PlanningReportingPoint GetPlanningReportingPoint()
        {
            // Walks up from the parent, not from this item, and returns the nearest
            // PlanningReportingPoint ancestor, or null if none is found.
            Item item = this.Parent;
            while(item != null)
            {
                if (item is PlanningReportingPoint)
                {
                    return item as PlanningReportingPoint;
                }
                item = item.Parent;
            }
            return null;
        }

        /// <summary>
        /// None means the source type is unknown, which makes the destination type check pass for
        /// any destination.
        /// </summary>
        protected virtual SampleTypeCode GetSourceSampleTypeCode()
        {
            return SampleTypeCode.None;
        }
        #endregion
        #region Validation methods

        bool validateDestination(ref MessageDataDescriptor validateMessage)
        {
            string err = string.Empty;
            
            //check destination exists
            if (this.Destination == null)
            {
                err = AssemblyResources.GetString("FieldMapper.NoDestination.ValidationMessage", this.FullName);
            }
            else
            {
                // The earlier null check already covers this branch, so the null test below can
                // never be true here.
                Framework.ItemSpecializations.VariableBase errDestination = this.Destination;
                if (errDestination == null)
                {
                    err = AssemblyResources.GetString("FieldMapper.InvalidDestination.ValidationMessage", this.FullName, Destination);
                }
                else if (errDestination.ValueReadOnly)
                {
                    err = AssemblyResources.GetString("FieldMapper.ReadOnlyDestination.ValidationMessage", this.FullName, Destination);
                }
                else
                {
                    // check source and destination types match
                    SampleTypeCode sourceType = this.GetSourceSampleTypeCode();
                    // A type mismatch is reported only when the source type is known.
                    if (sourceType != SampleTypeCode.None && sourceType != errDestination.SampleTypeCode)
                    {
                        err = AssemblyResources.GetString("FieldMapper.SourceDestinationTypeMismatched.ValidationMessage", this.FullName, errDestination.FullName, sourceType);
                    }
                }
            }

            // At most one destination error is reported; the checks stop at the first failure.
            if (err.Length > 0)
            {
                validateMessage.Merge(err, MessageType.ValidateError);
                return false;
            }

            return true;
        }
        #endregion
    }
}
