namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// CTAPI reports its own errors as Win32 errors with the customer bit (bit 29) set and the CT
    /// error number below it.
    /// </summary>
    public static class CTAPIErrors
    {
        const int CustomerErrorFlag = 0x20000000;

        public enum CT_API_ERROR
        {
            CT_ERROR_OBJECT_NOT_FOUND = 1,
            CT_ERROR_NO_RECORDS_OR_TABLES = 2
        }

        /// <summary>
        /// The CT error carried by a Win32 error; 0 for a Win32 error of the system's own.
        /// </summary>
        public static CT_API_ERROR Win32ToCtError(int win32Error)
        {
            return (CT_API_ERROR)((win32Error & CustomerErrorFlag) != 0 ? win32Error & ~CustomerErrorFlag : 0);
        }
    }

    /// <summary>
    /// The CT errors under the name the scheduler model compares them by.
    /// </summary>
    public static class CTError
    {
        public const CTAPIErrors.CT_API_ERROR CT_ERROR_NO_RECORDS_OR_TABLES = CTAPIErrors.CT_API_ERROR.CT_ERROR_NO_RECORDS_OR_TABLES;
    }
}
