using System;
using System.Runtime.InteropServices;

namespace GALDANIA
{
    public enum EValrevioDeviceType
    {
        eNone = 0,
        eHead = 1,
        eAirHead = 2,
        eBaseStation = 3,
        eLeftController = 4,
        eRightController = 5
    }

    /// <summary>
    /// What a query callback reports: a device's version, or a wireless device on the headset
    /// found or lost.
    /// </summary>
    public enum EQuerryType
    {
        eVersion = 0,
        eConnected = 1,
        eDisconnected = 2
    }

    /// <summary>
    /// The CV1 devices, through the CV1 library. Its callbacks become UImsg(make, percent,
    /// version, deviceType): 1 connected, 2 version ("main,sub,third"), 3 progress, 4 update
    /// finished, 5 unplugged, 6 update failed, 7 and 8 a wireless device on the headset found and
    /// lost. deviceType is 1 base station, 2 headset, 3 controller, 4 all-in-one headset, and for
    /// the wireless devices 5 left controller, 6 right controller, 7 base station.
    /// </summary>
    public class ValrevioManager
    {
        [DllImport(DLLManager.DllName, CallingConvention = CallingConvention.Cdecl)]
        static extern void CV1_RegisterCallBacks(pfnVoidCallBack unplugged, pfnVoidDevTypeCallBack connected, pfnVoidDTCharCharCallBack queried, pfnVoidFloatCallBack progress, pfnVoidIntBoolCallBack finished);

        [DllImport(DLLManager.DllName, CallingConvention = CallingConvention.Cdecl)]
        static extern void CV1_Start();

        [DllImport(DLLManager.DllName, CallingConvention = CallingConvention.Cdecl)]
        static extern void CV1_StartUpdate(string firmwareFolder);

        /// <summary>
        /// True while an update runs.
        /// </summary>
        public static bool ZhengZaiShengJi;

        /// <summary>
        /// The kind of the connected device.
        /// </summary>
        public static EValrevioDeviceType CurrentType;

        public event Action<int, float, string, int> UImsg;
        public event Action Multipledevices;

        // The library keeps these as raw function pointers, so they are held here.
        pfnVoidCallBack unplugged;
        pfnVoidDevTypeCallBack connected;
        pfnVoidDTCharCharCallBack queried;
        pfnVoidFloatCallBack progress;
        pfnVoidIntBoolCallBack finished;

        public void StartValrevioDevice()
        {
            unplugged = OnUnplugged;
            connected = OnConnected;
            queried = OnQueried;
            progress = OnProgress;
            finished = OnFinished;
            CV1_RegisterCallBacks(unplugged, connected, queried, progress, finished);
            CV1_Start();
        }

        /// <summary>
        /// Updates the connected device from the firmware in firmwareFilePath.
        /// </summary>
        public void StartUpdate()
        {
            ZhengZaiShengJi = true;
            CV1_StartUpdate(GlobalManagercs.firmwareFilePath);
        }

        void OnConnected(EValrevioDeviceType type, bool bSingleDevice)
        {
            if (!bSingleDevice)
            {
                Multipledevices?.Invoke();
                return;
            }
            CurrentType = type;
            UImsg?.Invoke(1, 0, "", Number(type, false));
        }

        void OnUnplugged()
        {
            CurrentType = EValrevioDeviceType.eNone;
            UImsg?.Invoke(5, 0, "", 0);
        }

        void OnQueried(EValrevioDeviceType type, EQuerryType qType, int MainVer, int SubVer, int third)
        {
            if (qType == EQuerryType.eVersion)
            {
                UImsg?.Invoke(2, 0, MainVer + "," + SubVer + "," + third, Number(type, false));
            }
            else
            {
                UImsg?.Invoke(qType == EQuerryType.eConnected ? 7 : 8, 0, "", Number(type, true));
            }
        }

        void OnProgress(float percent)
        {
            UImsg?.Invoke(3, percent, "", Number(CurrentType, false));
        }

        void OnFinished(int mode, bool res)
        {
            ZhengZaiShengJi = false;
            UImsg?.Invoke(res ? 4 : 6, 0, "", Number(CurrentType, false));
        }

        static int Number(EValrevioDeviceType type, bool wireless)
        {
            switch (type)
            {
                case EValrevioDeviceType.eBaseStation:
                    return wireless ? 7 : 1;
                case EValrevioDeviceType.eHead:
                    return 2;
                case EValrevioDeviceType.eAirHead:
                    return 4;
                case EValrevioDeviceType.eLeftController:
                    return wireless ? 5 : 3;
                case EValrevioDeviceType.eRightController:
                    return wireless ? 6 : 3;
                default:
                    return 0;
            }
        }
    }
}
