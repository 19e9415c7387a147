/*
 * Declares cdecl callback signatures for native code to call; keep each delegate passed to native
 * code referenced, or the garbage collector may free it first.
 */
using System.Runtime.InteropServices;

namespace GALDANIA
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pfnVoidCallBack();
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pfnVoidDTCharCharCallBack(EValrevioDeviceType type, EQuerryType qType,int MainVer, int SubVer, int third);
    
    /// <summary>
    /// By default a bool here marshals as a four-byte Win32 BOOL.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pfnVoidDevTypeCallBack(EValrevioDeviceType type, bool bSingleDevice);
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pfnVoidFloatCallBack(float percent);
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pfnVoidIntBoolCallBack(int mode, bool res);
}
