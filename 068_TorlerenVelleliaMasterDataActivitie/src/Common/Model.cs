using System;

namespace Torleren.Vellelia.MasterData.Common
{
    /// <summary>The Vellelia model of a site: which site, on which Vellelia server.</summary>
    [Serializable]
    public class Model
    {
        public string SiteName { get; set; }

        /// <summary>The server whose Vellelia web service holds the site's configuration.</summary>
        public string ServerName { get; set; }
    }
}
