/*
 * Wraps a native engine held in a 200-byte unmanaged block, passing each call through Module1 with
 * the block's pointer. The constructor builds the engine and registers a callback. That callback
 * turns each incoming native string into a managed string for the handler set by
 * setOnRequestRecvRoutine. Dispose or the finalizer destroys and frees the block through clear_.
 */
using System;
using System.Runtime.InteropServices;

namespace ObdeTix
{
    public class ObdeTix : IDisposable
    {
        /// <summary>
        /// Points to the native engine from construction until clear_ sets it back to null.
        /// </summary>
        unsafe ValrevioInterface* valrevioInterface;
        ChangeChannelResultType changeChannelResult = null;
        OnRequestRecvType onRequestRecv = null;
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code keeps the function
        /// pointer made from it.
        /// </summary>
        OnRequestRecvCppType onRequestRecvCpp;
        IntPtr changeChannelResultPtr;
        IntPtr onRequestRecvCppPtr;

        public unsafe ObdeTix()
        {
            // The counterpart of clear_: the 200-byte block is allocated, the engine's
            // constructor runs on it, and the engine is handed the routine that passes each
            // request from the phone on to onRequestRecv.
            this.valrevioInterface = (ValrevioInterface*)Module1.@new(200ul);
            Module1.ValrevioInterfaceConstructor(this.valrevioInterface);
            this.onRequestRecvCpp = new OnRequestRecvCppType(request =>
            {
                // Reading the handler into a local once means a handler replaced with null between
                // the check and the call is never invoked.
                OnRequestRecvType onRequestRecv_ = this.onRequestRecv;
                if (onRequestRecv_ != null)
                {
                    // The native argument is read as a null-terminated ANSI string.
                    onRequestRecv_(Marshal.PtrToStringAnsi(request));
                }
            });
            this.onRequestRecvCppPtr = Marshal.GetFunctionPointerForDelegate(this.onRequestRecvCpp);
            Module1.ciCSetOnRequestRecvRoutine(this.valrevioInterface, this.onRequestRecvCppPtr);
        }

        unsafe void clear_()
        {
            if (this.valrevioInterface != null)
            {
                Module1.ValrevioInterfaceDestructor(this.valrevioInterface);

                Module1.delete(this.valrevioInterface, 200ul);
                // Resetting to null makes a second clear_ skip the destructor and delete.
                this.valrevioInterface = null;
            }
        }

        public unsafe void Stop()
        {
            Module1.ciCStop(this.valrevioInterface);
        }

        public unsafe void Disconnect()
        {
            Module1.ciCDisconnect(this.valrevioInterface);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SupportGpuEncoder()
        {
            return Module1.ciCSupportGpuEncoder(this.valrevioInterface);
        }

        public unsafe int DectectNetworkDelay(int timePerSeconds, int force)
        {
            return Module1.ciCDectectNetworkDelay(this.valrevioInterface, timePerSeconds, force);
        }

        public unsafe int DectectNetworkBandwidth(int atLeastDelay, int timePerSeconds, int force)
        {
            return Module1.ciCDectectNetworkBandwidth(this.valrevioInterface, atLeastDelay, timePerSeconds, force);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CheckWinSockState()
        {
            return Module1.ciCCheckWinSockState(this.valrevioInterface);
        }

        public unsafe int GetNetworkDelayFromAndroid()
        {
            return Module1.ciCGetNetworkDelayFromAndroid(this.valrevioInterface);
        }

        public unsafe int GetNetworkBandwidthFromAndroid()
        {
            return Module1.ciCGetNetworkBandwidthFromAndroid(this.valrevioInterface);
        }

        /// <summary>
        /// The handler can be replaced or set to null at any time, and the callback reads it on
        /// each request.
        /// </summary>
        public void setOnRequestRecvRoutine(OnRequestRecvType fun)
        {
            this.onRequestRecv = fun;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The native object is released only when disposing is true, as passed by the public
            // Dispose.
            if (disposing)
            {
                this.clear_();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Without this, the finalizer would still run after Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An engine that is never disposed is released when it is collected.
        /// </summary>
        ~ObdeTix()
        {
            // Calls clear_ directly because Dispose(false) would skip the release.
            this.clear_();
        }
    }
}
