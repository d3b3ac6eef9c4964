namespace Torleren.Vellelia.Controls
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Provides the ability to obtain services that might be part of some service 
    /// programming model. This interface is provided so a client obtain an object 
    /// reference without being concerned about the outer details, supports 
    /// object-specific services, and navigates enclosed services.
    /// </summary>
    [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        /// <summary>
        /// The GUID and signature must match the COM interface exactly. Members are bound by vtable
        /// order, so methods must not be added or reordered.
        /// </summary>
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }
}
