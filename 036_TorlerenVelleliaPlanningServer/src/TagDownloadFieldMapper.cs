/*
 * Maps a field of the reporting point's data, named by Source, onto the Destination variable
 * inherited from FieldMapper, and checks that both are set up correctly. Validate first runs the
 * base destination check, which compares the destination's type against GetSourceSampleTypeCode,
 * and then runs ValidateSource. GetSourceSampleTypeCode finds the field through the nearest
 * PlanningReportingPoint ancestor at any depth. ValidateSource instead requires a fixed chain of
 * parents: an Action, then a PlanningActionsFolder, then a ReportingPoint. Any errors are merged
 * into the shared messageData.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Xml.Serialization;

using Torleren.Vellelia.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Helpers;

using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Server;


namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// Field mapper that maps a plan field to a variable for tag downloads.
	/// </summary>
	[ItemDisplay("Field Mapper", "Items", "Resources.Icons.TagDownloadFieldMapper.ico")]
	[ParentAllowed(typeof(TagDownloadAction))]
	[NoChildrenAllowed]
    public class TagDownloadFieldMapper : FieldMapper
    {
		// The name of properties (these are used as indexers to the ConfigProperties collection)
        private const string sourcePropertyName = "Source";

		/// <summary>
		/// Contructor for new instances of TagDownloadFieldMapper
		/// </summary>
		/// <param name="project">a reference to the project instance</param>
		/// <param name="itemDataRow">a reference to the data row for this instance</param>
        protected TagDownloadFieldMapper(Project project, ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
		}

		#region Properties

		/// <summary>
		/// The recipe extract field source name
		/// </summary>
		[ConfigProperty]
		[DefaultValue("")]
		[Description("TagDownloadFieldMapper.Source.Description")]
		[Category("FieldMapper.Behavior.Category")]
		public override string Source
		{
			get
			{
				// The value is read back with a direct cast, so a null stored value comes back as
				// null, which is why ValidateSource tests for both null and empty.
				return (string)this.ConfigProperties[sourcePropertyName];
			}
			set
			{
				ConfigProperties[sourcePropertyName] = value;
			}
		}
		#endregion

        #region IValidate Members

        /// <summary>
        /// Used to validate the field mapper
        /// </summary>
        public override bool Validate(ref MessageDataDescriptor messageData)
        {
            // The compound & does not short-circuit, so ValidateSource still runs after a failed
            // destination check and its messages are added to the same collection.
            bool auto = base.Validate(ref messageData);
            auto &= ValidateSource(ref messageData);
            return auto;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// The base destination check compares this result with the Destination's SampleTypeCode,
        /// but only when it is not None.
        /// </summary>
        protected override SampleTypeCode GetSourceSampleTypeCode()
        {
            PlanningReportingPoint planningRp = GetPlanningReportingPoint();
            if (planningRp != null)
            {
                FieldDescriptor fd = planningRp.GetFieldDescriptors()[Source];
                if (fd != null)
                {
                    // The field's SystemDataType string is resolved with Type.GetType, so
                    // "System.Int32" gives TypeCode.Int32. If the name cannot be resolved,
                    // Type.GetType returns null and Type.GetTypeCode(null) yields TypeCode.Empty.
                    Type t = Type.GetType(fd.SystemDataType);
                    TypeCode tc = Type.GetTypeCode(t);
                    return SampleTypeCodeHelper.ConvertFromTypeCode(tc);
                }
            }
            // This is reached when there is no PlanningReportingPoint ancestor or Source names no
            // field, and None makes the base check skip the type comparison.
            return SampleTypeCode.None;
        }
        #endregion
        #region Validation methods

        /// <summary>
        /// Validate the converter source
        /// </summary>
		protected bool ValidateSource(ref MessageDataDescriptor messageData)
        {
            string err = string.Empty;
            string source = this.Source;

            // An unset or empty Source is reported as missing before any lookup through the parent
            // chain.
            if ((source == null) || (source.Length == 0))
            {
                err = AssemblyResources.GetString("TagDownloadFieldMapper.NoSource.ValidationMessage",
                    this.FullName,
                    this.Source);
            }
            else
            {
                // check extract definition is well defined
                Action action = this.Parent as Action;
                if (action == null)
                {
                    err = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.39");
                }
                else
                {
                    // The mapper must sit in an Action whose own parent is a
                    // PlanningActionsFolder. Each missing link produces its own message, prefixed
                    // with the full name of the item that broke the chain.
                    PlanningActionsFolder paf = action.Parent as PlanningActionsFolder;
                    if (paf == null)
                    {
                        err = action.FullName + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.40");
                    }
                    else
                    {
                        ReportingPoint rp = paf.Parent as ReportingPoint;
                        if (rp == null)
                        {
                            err = paf.FullName + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.41");
                        }
                        else
                        {
                            // The field is looked up in the ReportingPoint's descriptors, and a
                            // null result means Source names no known field.
                            FieldDescriptor fd = rp.GetFieldDescriptors()[Source];
                            if (fd == null)
                            {
                                err = AssemblyResources.GetString("TagDownloadFieldMapper.InvalidSource.ValidationMessage",
                                    this.FullName,
                                    source);
                            }
                        }
                    }
                }
            }

            // The checks form one else-chain, so each call merges at most one error from this
            // method.
            if (err.Length > 0)
            {
                messageData.Merge(err, MessageType.ValidateError);
                return false;
            }

            return true;
        } 
        #endregion
    }
}
