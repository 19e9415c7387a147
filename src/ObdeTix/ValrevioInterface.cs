using System;
using System.Runtime.InteropServices;

namespace ObdeTix
{
    /// <summary>
    /// The engine's native object: an opaque 200-byte block that only the engine reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 200)]
    public struct ValrevioInterface
    {
    }

    public delegate void ChangeChannelResultType(int result);

    /// <summary>
    /// Receives each request the phone sends.
    /// </summary>
    public delegate void OnRequestRecvType(string request);

    /// <summary>
    /// The form the engine calls: the request as a null-terminated ANSI string.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnRequestRecvCppType(IntPtr request);
}
