namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// The enumeration describing the display modes available
    /// </summary>
    public enum TorlerenDisplayMode
    {
        /// <summary>
        /// Lists the client types the program can be running under; TorlerenMode_None means none of
        /// them.
        /// </summary>
        TorlerenMode_PelnoVik_DisplayClient,
        TorlerenMode_SCADAReports_WebClient,
        TorlerenMode_PelnoVik_WebClient,
        TorlerenMode_None
    }
}
