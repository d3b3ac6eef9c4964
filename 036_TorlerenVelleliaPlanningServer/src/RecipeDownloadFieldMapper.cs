/*
 * Maps one recipe parameter to a reporting point field beneath a recipe download action. The
 * parameter is named by Source, which defaults to "ParentName.Name". The field's type comes from
 * Destination's sample type code and sets DataType, which Minimum and Maximum are converted to
 * when stored. The source type is found by walking up the parent chain to the nearest
 * RecipeDownloadAction, reading its recipe schema and looking up the parameter named by Source.
 */
using System;
using System.ComponentModel;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Server;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Exceptions;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Common.Globalization;
using System.Data.SqlClient;
using Torleren.Vellelia.Runtime.Data.Helpers;
using Torleren.Vellelia.Planning.Recipe.Server;
using Torleren.Vellelia.Planning.Recipe.Server.Helper;

namespace Torleren.Vellelia.Planning.Server
{
    /// <summary>
    /// Defines a mapping from a recipe element to a reporting point field.
    /// </summary>
    [ParentAllowed(typeof(RecipeDownloadFieldMapper))]
    [ParentDenied(typeof(RecipeDownloadFieldMapper))]
    [NoItemDisplay]
    [NoChildrenAllowed]
    public class RecipeDownloadFieldMapper : FieldMapper, IDataTyped
    {
        protected RecipeDownloadFieldMapper(Project project, ItemRow itemDataRow)
            : base(project, itemDataRow)
        {
        }
        
        #region Configuration Properties

        private const string sourcePropertyName = "Source";
        [Category("FieldMapper.Behavior.Category")]
        [ConfigProperty]
        [ReadOnly(true)]
        [Description("RecipeFieldMapper.Source.Description")]
        [DefaultValue("")]
        [MergableProperty(false)]
        public override string Source
        {
            get
            {
                // A null or empty stored value means no explicit source, so a name is derived
                // instead. For example, a parent named A and this item named B give "A.B".
                string result = (string)ConfigProperties[sourcePropertyName];

                if ((result == null) || (result.Length == 0))
                {
                    result = String.Format(DisplayFormatInfo.InvariantDisplayFormat, "{0}.{1}",
                                            Parent.Name, Name);
                }

                return result;
            }
            set
            {
                ConfigProperties[sourcePropertyName] = value;
            }

        }



        [Browsable(false)]
        public TypeCode DataType
        {
            get
            {
                // With no Destination the type falls back to String, and Minimum and Maximum then
                // read as null and are not browsable.
                SampleTypeCode sampleTypeCode = (Destination != null) ? Destination.SampleTypeCode : SampleTypeCode.String;
                return SampleTypeCodeHelper.ConvertToTypeCode(sampleTypeCode);
            }
            // DataType is derived only, so assigning it always throws.
            set { throw new NotSupportedException(); }
        }

        private const string maximumPropertyName = "Maximum";
        [Description("RecipeDownloadFieldMapper.Maximum.Description")]
        [ConfigProperty]
        [TypeConverter(typeof(IDataTypedConverter))]
        [DefaultValue(null)]
        [Category("FieldMapper.Behavior.Category")]
        public object Maximum
        {
            get
            {
                // A string-typed mapper reports no maximum even if a value is still stored from an
                // earlier non-string type.
                if (DataType == TypeCode.String)
                    return null;

                return ConfigProperties[maximumPropertyName];
            }
            set
            {
                // The value is converted to the current DataType when set, not when read. A later
                // change of Destination type leaves the stored value in its old type.
                ConfigProperties[maximumPropertyName] = changeType(value, DataType);
            }
        }

        public bool ShouldSerializeMaximum()
        {
            // Checks the raw stored value rather than the getter, so a value kept while DataType
            // is String still counts as set.
            return ConfigProperties[maximumPropertyName] != null;
        }
        public void ResetMaximum()
        {
            ConfigProperties[maximumPropertyName] = null;
        }
        public bool MaximumBrowsable()
        {
            return (DataType != TypeCode.String);
        }

        /// <summary>
        /// Converts the value to a new type as specified by <paramref name="newDataType"/> and returns it
        /// </summary>
        /// <param name="oldValue">The value to convert.</param>
        /// <param name="newDataType">The type to convert to.</param>
        private static object changeType(object oldValue, TypeCode newDataType)
        {
            // Null skips conversion, which lets setting Minimum or Maximum to null clear the
            // stored bound.
            if (oldValue == null)
                return null;

            return IDataTypedConverter.GetNewValue(oldValue, newDataType, DisplayFormatInfo.InvariantDisplayFormat);
        }

        private const string minimumPropertyName = "Minimum";
        [TypeConverter(typeof(IDataTypedConverter))]
        [DefaultValue(null)]
        [Category("FieldMapper.Behavior.Category")]
        [Description("RecipeDownloadFieldMapper.Minimum.Description")]
        [ConfigProperty]
        public object Minimum
        {
            get
            {
                if (DataType == TypeCode.String)
                    return null;

                return ConfigProperties[minimumPropertyName];
            }
            set
            {
                // Converted in the same way as Maximum, using the invariant display format.
                ConfigProperties[minimumPropertyName] = changeType(value, DataType);
            }
        }
        public bool ShouldSerializeMinimum()
        {
            return ConfigProperties[minimumPropertyName] != null;
        }
        public void ResetMinimum()
        {
            ConfigProperties[minimumPropertyName] = null;
        }
        public bool MinimumBrowsable()
        {
            return (DataType != TypeCode.String);
        }
        #endregion


        public override bool CanRename
        {
            // Renaming is always refused. The default Source is built from Name.
            get { return false; }
        }

        protected override SampleTypeCode GetSourceSampleTypeCode()
        {
            // Each step can fail: no enclosing action, no schema, or no parameter matching Source.
            // Any of these falls through to 0.
            RecipeDownloadAction action = GetRecipeDownloadAction();

            if (action != null)
            {
                RecipeSchema recipeDefinition = action.GetRecipeSchema();

                if (recipeDefinition != null)
                {
                    RecipeParameter recipeElement = recipeDefinition.GetRecipeParameter(Source);

                    if (recipeElement != null)
                    {
                        TypeCode elementType = recipeElement.DataType;

                        // The parameter's TypeCode is mapped back into a SampleTypeCode so it can
                        // be compared with the destination's type.
                        return SampleTypeCodeHelper.ConvertFromTypeCode(elementType);
                    }
                }
            }

            // Returns 0 cast to SampleTypeCode whenever the recipe parameter cannot be resolved.
            return 0;
        }

        /// <summary>
        /// Starts at Parent, not at this item. It returns the nearest matching ancestor, or null
        /// once the root is passed without a match.
        /// </summary>
        protected RecipeDownloadAction GetRecipeDownloadAction()
        {
            // Walk up the tree to find the first RecipeDownloadAction.
            for (Item item = Parent; item != null; item = item.Parent)
            {
                if (item is RecipeDownloadAction)
                    return (RecipeDownloadAction)item;
            }

            return null;
        }
    }
}
