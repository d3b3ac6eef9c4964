/*
 * Holds the attributes requested for a subscription and whether it is active. The attribute list
 * is fixed at construction, while the active flag can be switched later through its setter.
 */
namespace Torleren.Platform.PSI.Server
{
    using System.Collections.Generic;

    public class SubscribeData
    {
        public SubscribeData(IList<PSIAttribute> attributes, bool active)
        {
            this._attributes = attributes;
            this._active = active;
        }

        public IList<PSIAttribute> Attributes
        {
            get
            {
                return this._attributes;
            }
        }

        public bool Active
        {
            get
            {
                return this._active;
            }

            set
            {
                this._active = value;
            }
        }

        private IList<PSIAttribute> _attributes;

        private bool _active;
    }
}
