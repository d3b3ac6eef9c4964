namespace Torleren.PelnoVik.TimeSynchronization.Service {
    /// <summary>
    /// Custom commands the service accepts from the service control manager (codes 128 to 255).
    /// </summary>
    public enum ServiceCommand {
        /// <summary>Re-read the settings and synchronize now.</summary>
        SyncNow = 128,

        /// <summary>Re-read the settings and synchronize if they changed.</summary>
        ConfigChanged = 129
    }
}
