/*
 * Stand-in for the maker's native device library (HID devices, GD and ST DFU search and
 * flashing) and CV1 library, which GALDANIA's DLLManager and ValrevioManager import from
 * ValrevioDevice.dll. Neither the libraries nor the devices can be had here. No device is
 * attached to this stand-in: searches find nothing, so no callback reports a device and the
 * wizard waits on its screens; a flash or update asked for all the same fails. Only the
 * functions the two classes import are here.
 *
 * Build it beside GALDANIA.exe:
 *   Windows (MinGW-w64): gcc -shared -o ValrevioDevice.dll ValrevioDevice.c
 *   Linux:               gcc -shared -fPIC -o libValrevioDevice.so ValrevioDevice.c
 */
#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

typedef struct { int deviceTypeID, HardwareVId, PrimarySoftwareVId, SecondarySoftwareVId; } DeviceIDS;
typedef struct { int hmdHardwareVId; } ValrevioDeviceVID;

enum { UpgradeFail = 7 }; /* MsgType.UpgradeFail */

typedef void (*MsgTypeCallBack)(int type);
typedef void (*DeviceTypeCallBack)(const char *name);
typedef void (*VoidCallBack)(void);
typedef void (*DevTypeCallBack)(int type, int singleDevice);
typedef void (*QueryCallBack)(int type, int queryType, int mainVer, int subVer, int third);
typedef void (*FloatCallBack)(float percent);
typedef void (*IntBoolCallBack)(int mode, int res);

static MsgTypeCallBack msgCallBack;
static DeviceTypeCallBack deviceTypeCallBack;
static IntBoolCallBack cv1Finished;
static int searchingDfu;

EXPORT void RegisterMsgFuncCallBack(MsgTypeCallBack callBack) { msgCallBack = callBack; }
EXPORT void RegisterDeviceTypeCallBack(DeviceTypeCallBack callBack) { deviceTypeCallBack = callBack; }

/* No HID device is attached, so the search reports none. */
EXPORT void search_Valrevio_Device(void) { }
EXPORT void close_Valrevio_Device(void) { }

EXPORT ValrevioDeviceVID get_Valrevio_DeviceVID(void)
{
    ValrevioDeviceVID none = { 0 };
    return none;
}

EXPORT DeviceIDS get_Valrevio_DeviceTypeID(void)
{
    DeviceIDS none = { 0, 0, 0, 0 };
    return none;
}

/* No device to send into DFU mode. */
EXPORT void EnterDFU(void) { }

/* The DFU searches run until closed, and find nothing. */
EXPORT void SearchGDDFU(void) { searchingDfu = 1; }
EXPORT void SearchSTDFU(void) { searchingDfu = 1; }
EXPORT int Is_Search_dfu(void) { return searchingDfu; }
EXPORT void Close_Search_Dfu(void) { searchingDfu = 0; }

/* No device in DFU mode to flash. */
static void flash(float *progress)
{
    *progress = 0;
    if (msgCallBack) msgCallBack(UpgradeFail);
}

EXPORT void UpgradeValrevioGDHardware(const char *firmwareFile, float *progress) { flash(progress); }
EXPORT void UpgradeValrevioSTHardware(const char *firmwareFile, float *progress) { flash(progress); }
EXPORT void SuccessOver(void) { }

/* CV1 library: no CV1 device is attached, so none is reported and an update fails. */
EXPORT void CV1_RegisterCallBacks(VoidCallBack unplugged, DevTypeCallBack connected, QueryCallBack queried,
                                  FloatCallBack progress, IntBoolCallBack finished)
{
    cv1Finished = finished;
}

EXPORT void CV1_Start(void) { }

EXPORT void CV1_StartUpdate(const char *firmwareFolder)
{
    if (cv1Finished) cv1Finished(0, 0);
}
