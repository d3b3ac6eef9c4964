/*
 * Pairs a tag name with the property ids to read for it. Both are fixed at construction, and the
 * list is kept by reference, so later changes made by the caller show through PropertyIds.
 */
namespace Torleren.Platform.PSI.Server
{
    using System.Collections.Generic;

    public class ReadTagPropertiesData
    {
        public ReadTagPropertiesData(string tagName, IList<PropertyId> propertyIds)
        {
            this._tagName = tagName;
            this._propertyIds = propertyIds;
        }

        public string TagName 
        { 
            get
            {
                return this._tagName;
            }
        }

        public IList<PropertyId> PropertyIds 
        { 
            get
            {
                return this._propertyIds;
            }
        }

        private string _tagName;
        private IList<PropertyId> _propertyIds;
    }
}
