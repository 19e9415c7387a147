using System;
using System.Threading;

namespace GALDANIA
{
    /// <summary>
    /// What the wizard's screens share: the latest firmware versions (Window_Loaded reads them
    /// from App.config), the device read last, and the firmware files.
    /// </summary>
    public static class GlobalManagercs
    {
        public static Version T2_late_hmd;
        public static Version T2PRO_late_hmd;
        public static Version T2PRO_late_controller;
        public static Version T2_BASE_Version;
        public static Version CV1_PROhead;
        public static Version CV1_PROcontroller;
        public static Version CV1_PRObasestation;
        public static Version CV1_Air;

        public static DeviceIDS DeviceIDST;
        public static ValrevioDeviceVID ValrevioDeviceVIDT;

        /// <summary>
        /// Firmware files in firmwareFilePath. Only T2PRO_GD_HEAD holds "GD", which sends it to
        /// the GD flasher.
        /// </summary>
        public const string T2_HEAD = "T2_HMD.bin";
        public const string T2PRO_ST_HEAD = "T2PRO_ST_HMD.bin";
        public const string T2PRO_GD_HEAD = "T2PRO_GD_HMD.bin";
        public const string T2_HAND = "T2_CONTROLLER.bin";
        public const string T2_BASE = "T2_BASE.bin";

        /// <summary>
        /// The download folder that Window_Loaded copies the bundled firmware into.
        /// </summary>
        public static string firmwareFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\OBTAVEX\\Download\\";

        /// <summary>
        /// The current culture's name in lower case, such as "de-de".
        /// </summary>
        public static string language = Thread.CurrentThread.CurrentCulture.Name.ToLower();
    }
}
