using System;
using System.ComponentModel;
using System.Resources;

namespace Torleren.Vellelia.Workflow.Common.Resources
{
    /// <summary>A property's description in the property grid, read from this assembly's strings by key.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SRDescriptionAttribute : DescriptionAttribute
    {
        public SRDescriptionAttribute(string key)
            : base(SR.GetString(key))
        {
        }
    }

    /// <summary>A property's category in the property grid, read from this assembly's strings by key.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SRCategoryAttribute : CategoryAttribute
    {
        public SRCategoryAttribute(string key)
            : base(key)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            return SR.GetString(value);
        }
    }

    internal static class SR
    {
        private static readonly ResourceManager manager = new ResourceManager("Torleren.Vellelia.Workflow.Common.Strings", typeof(SR).Assembly);

        /// <summary>The text of the key, or the key itself where no text is held.</summary>
        public static string GetString(string key)
        {
            try
            {
                return manager.GetString(key) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }
}
