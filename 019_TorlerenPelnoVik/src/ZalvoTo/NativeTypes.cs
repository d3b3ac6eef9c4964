namespace Torleren.PelnoVik.ZalvoTo
{
    /// <summary>
    /// Window handle of the Windows API, a pointer to this opaque structure.
    /// </summary>
    public struct HWND__
    {
        public int unused;
    }

    /// <summary>
    /// Module instance handle of the Windows API, a pointer to this opaque structure.
    /// </summary>
    public struct HINSTANCE__
    {
        public int unused;
    }
}
