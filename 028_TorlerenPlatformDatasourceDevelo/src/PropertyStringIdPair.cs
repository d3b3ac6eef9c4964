/*
 * Holds one pairing of a record field name with the property id its value is stored under. Both
 * values are set once in the constructor and are only read afterwards.
 */
using Torleren.Platform.PSI;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    public class PropertyStringIdPair
    {
        private string propertyString;
        private PropertyId propertyId;

        public PropertyStringIdPair(string propertyString, PropertyId propertyId)
        {
            this.propertyString = propertyString;
            this.propertyId = propertyId;
        }

        public string PropertyString
        {
            get
            {
                return propertyString;
            }
        }

        public PropertyId PropertyId
        {
            get
            {
                return propertyId;
            }
        }
    }
}
