using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GALDANIA
{
    /// <summary>
    /// The device library: HID devices, and the search and flashing of devices in GD or ST DFU
    /// mode. It reports through the two callbacks registered here.
    /// </summary>
    public static class DLLManager
    {
        public const string DllName = "ValrevioDevice.dll";

        /// <summary>
        /// The name of a DFU device that appeared, such as "ST_2...", or "NOSTDFU" / "NOGDDFU"
        /// when one is gone.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceTypeCallBack(IntPtr name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MsgTypeCallBack(MsgType type);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterMsgFuncCallBack(MsgTypeCallBack callBack);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterDeviceTypeCallBack(DeviceTypeCallBack callBack);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void search_Valrevio_Device();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_Valrevio_Device();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ValrevioDeviceVID get_Valrevio_DeviceVID();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern DeviceIDS get_Valrevio_DeviceTypeID();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnterDFU();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SearchGDDFU();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SearchSTDFU();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Is_Search_dfu();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close_Search_Dfu();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpgradeValrevioGDHardware(StringBuilder firmwareFile, ref float progress);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpgradeValrevioSTHardware(StringBuilder firmwareFile, ref float progress);

        /// <summary>
        /// Tells the library that the result of a flash has been taken.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SuccessOver();
    }

    public enum MsgType
    {
        ConnectHidDevice = 0,
        DisConnectHidDevice = 1,
        EnterDfuSuccess = 2,
        EnterDfuFail = 3,
        OptionBytes = 4,
        Erase = 5,
        UpgradeSuccess = 6,
        UpgradeFail = 7,
        ReadDfuFileFail = 8,
        MutipleDevice = 9
    }

    /// <summary>
    /// deviceTypeID: 1 headset, 2 and 3 controllers, 4 base station.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceIDS
    {
        public int deviceTypeID;
        public int HardwareVId;
        public int PrimarySoftwareVId;
        public int SecondarySoftwareVId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ValrevioDeviceVID
    {
        public int hmdHardwareVId;
    }
}
