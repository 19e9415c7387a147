/*
 * Turns on blur-behind for a WPF window through user32's SetWindowCompositionAttribute. EnableBlur
 * fills an AccentPolicy and copies it into unmanaged memory. It then passes a
 * WindowCompositionAttributeData that points at that memory, together with the window's handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GALDANIA
{
    public static class NativeInterfaces
    {
        [StructLayout(LayoutKind.Sequential)]
        struct AccentPolicy
        {
            public int AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        const int WCA_ACCENT_POLICY = 19;
        const int ACCENT_ENABLE_BLURBEHIND = 3;

        [DllImport("user32.dll")]
        static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>
        /// Blurs what lies behind the transparent window.
        /// </summary>
        public static void EnableBlur(Window window)
        {
            // Only AccentState is set; flags, gradient colour and animation stay zero.
            AccentPolicy accent = new AccentPolicy { AccentState = ACCENT_ENABLE_BLURBEHIND };
            int size = Marshal.SizeOf(accent);
            // The data struct carries only a pointer and a byte count, so the policy must sit in
            // unmanaged memory of exactly this size.
            IntPtr accentPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(accent, accentPtr, false);
                WindowCompositionAttributeData data = new WindowCompositionAttributeData { Attribute = WCA_ACCENT_POLICY, Data = accentPtr, SizeOfData = size };
                // Handle is IntPtr.Zero until the window's native window exists, so this only
                // takes effect once the window is shown or initialised.
                SetWindowCompositionAttribute(new WindowInteropHelper(window).Handle, ref data);
            }
            finally
            {
                // Freeing in finally releases the block even when the call throws.
                Marshal.FreeHGlobal(accentPtr);
            }
        }
    }
}
