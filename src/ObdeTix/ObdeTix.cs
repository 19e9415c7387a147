using System;
using System.Runtime.InteropServices;

namespace ObdeTix
{
    public class ObdeTix : IDisposable
    {
        unsafe ValrevioInterface* valrevioInterface;
        ChangeChannelResultType changeChannelResult = null;
        OnRequestRecvType onRequestRecv = null;
        OnRequestRecvCppType onRequestRecvCpp;
        IntPtr changeChannelResultPtr;
        IntPtr onRequestRecvCppPtr;

        public unsafe ObdeTix()
        {
            // The counterpart of clear_: the 200-byte block is allocated, the engine's
            // constructor runs on it, and the engine is handed the routine that passes each
            // request from the phone on to onRequestRecv.
            ValrevioInterface* valrevioInterface_ = (ValrevioInterface*)Module1.@new(200ul);
            Module1.ValrevioInterfaceConstructor(valrevioInterface_);
            this.valrevioInterface = valrevioInterface_;
            this.onRequestRecvCpp = new OnRequestRecvCppType(request =>
            {
                OnRequestRecvType onRequestRecv_ = this.onRequestRecv;
                if (onRequestRecv_ != null)
                {
                    onRequestRecv_(Marshal.PtrToStringAnsi(request));
                }
            });
            this.onRequestRecvCppPtr = Marshal.GetFunctionPointerForDelegate(this.onRequestRecvCpp);
            Module1.ciCSetOnRequestRecvRoutine(valrevioInterface_, this.onRequestRecvCppPtr);
        }

        unsafe void clear_()
        {
            ValrevioInterface* valrevioInterface_ = this.valrevioInterface;

            if (valrevioInterface_ != null)
            {
                // The native destructor runs first, because delete only releases the 200-byte
                // block and runs no cleanup of its own.
                Module1.ValrevioInterfaceDestructor(valrevioInterface_);

                Module1.delete((void*)valrevioInterface_, 200ul);
                // Nulling the field makes a second clear_ or Dispose call a no-op instead of
                // freeing the same block twice.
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

        /// <summary>
        /// The result is marshalled as a single byte, matching a one-byte native bool.
        /// </summary>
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

        public void setOnRequestRecvRoutine(OnRequestRecvType fun)
        {
            this.onRequestRecv = fun;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The native object is released only when A_0 is true, as passed by the public
            // Dispose.
            if (A_0)
            {
                this.clear_();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An engine that is never disposed is released when it is collected.
        /// </summary>
        ~ObdeTix()
        {
            this.clear_();
        }
    }
}
