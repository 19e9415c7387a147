/*
 * Walks the user through firmware updates for several device kinds, page by page, and reports
 * progress and results. Device reports come in on other threads: the native library calls MsgFunc
 * and DesFunc, and m_ValrevioMan raises UImsg. The handlers reduce each report to a ProcessState
 * and pass it to UpdateUI, which blanks the screen on the dispatcher and shows one panel. The
 * fields setup, update, superMode and the flags finish, finishok and enterdfu are shared by the
 * dispatcher, the callback threads and two worker threads: SearchDFU waits up to 20 s for a DFU
 * name, and UpdateFilter advances the progress bar for up to 50 s. Window_Loaded has to run first,
 * because it loads the target versions, registers the callbacks and starts the device searches.
 */
using log4net;
using GALDANIA.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace GALDANIA
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// StopNOLOHOME_Device uses this to find another top-level window by its title.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "FindWindow")]
		internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		/// <summary>
		/// StopNOLOHOME_Device sends its message through this. SendMessage waits until the target
		/// window has handled the message.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessageA")]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// Selected page: 0 head, 1 base, 2 and 3 controllers, as SetWaitForDeviceUI lays them out.
		/// NEXT_Click moves it 0→1→2→3. Super mode forces it back to 0.
		/// </summary>
		public int setup;
		/// <summary>
		/// Last name reported by DesFunc. SearchDFU passes it to DFUTYPE once enterdfu is set.
		/// </summary>
		public String dfuDeviceName = "";
		/// <summary>
		/// Worker started on each DFU update click. CloseALL aborts it if it exists.
		/// </summary>
		Thread searchDFU;
		/// <summary>
		/// False while a DFU flash is in progress. The first terminal report sets it back to true:
		/// MsgFunc success or failure, a "NO…" name in DesFunc, or the UpdateFilter timeout. After
		/// that, the !finish guards ignore any later report for the same flash.
		/// </summary>
		Boolean finish = true;
		/// <summary>
		/// Set by DesFunc when a DFU name arrives while finishok is false, which means a flash was
		/// requested. SearchDFU polls it.
		/// </summary>
		bool enterdfu = false;
		/// <summary>
		/// finishok is false from the update click until the user moves on, through NEXT, update
		/// again or failure handling. It stays false after a successful flash, and
		/// ConnectVALREVIODevice uses that to tell a reconnect after success from a fresh
		/// connection.
		/// </summary>
		Boolean finishok = true;
		/// <summary>
		/// Handles the CV1 update path. Its UImsg and Multipledevices events are wired in the
		/// constructor, before Window_Loaded starts it.
		/// </summary>
		ValrevioManager m_ValrevioMan = new ValrevioManager();
		ILog logger = LogManager.GetLogger(typeof(MainWindow));
		Thread updateFilter;
		/// <summary>
		/// The two callback delegates are kept in fields so they stay reachable for as long as the
		/// window lives after Window_Loaded registers them.
		/// </summary>
		DLLManager.DeviceTypeCallBack dtCallBack;
		DLLManager.MsgTypeCallBack mtCallBack;
		/// <summary>
		/// Last non-empty version reported through UImsg, with commas turned into dots. Case 1 of
		/// UImsgShow clears it so the version shows as unknown until case 2 delivers it.
		/// </summary>
		string CV1_version = "";
		/// <summary>
		/// Overwritten by every UImsg call. Zero means no CV1 device has reported. Button_Click
		/// uses this value to choose between the m_ValrevioMan path and the DFU path.
		/// </summary>
		int CV1_deviceType = 0;
		/// <summary>
		/// 获取到版本号展示升级成功就不展示
		/// </summary>
		bool showSuccess = false;
		/// <summary>
		/// WM_USER + 2. StopNOLOHOME_Device sends it with this process's id in wParam.
		/// </summary>
		public const int WM_USER_StopValrevioDevice = 0x0400 + 2;
		/// <summary>
		/// Chooses the DFU branch in SetConnected, Button_Click and GetNOLOdevice. 1 means the
		/// connected HID device is told to enter DFU itself; 2 is head, 3 controller, 4 base; 0 is
		/// the reset value.
		/// </summary>
		int update = 0;
		/// <summary>
		/// Last name handed to GetNOLOdevice.
		/// </summary>
		public string dfuname = "";
		/// <summary>
		/// Passed by reference to the native upgrade call in UpdateVALREVIO.
		/// </summary>
		public float filter;
		/// <summary>
		/// Each value maps to one branch of UpdateUI. CV1_UpdateSuccess and UpdateSuccess both end
		/// in SetUpdateSuccess.
		/// </summary>
		public enum ProcessState
		{
			FirstOpen,
			WaitForDevice,
			Connected,
			Updating,
			UpdateSuccess,
			UpdateFail,
			CV1_ConnectedSigle,
			CV1_ConnectedAll,
			CV1_UpdateSuccess,
			STMicroelectronics
		}
		/// <summary>
		/// Set by GetNOLOdevice: 1 head file, 2 base file, 3 controller file. In super mode
		/// SetUpdateFail uses it to pick the recovery guide.
		/// </summary>
		int currentUpdateDevice = 0;
		/// <summary>
		/// Ten-second timer. SetWaitForDeviceUI starts it and every UpdateUI call stops it. With
		/// AutoReset on, it fires every 10 s for as long as it runs.
		/// </summary>
		System.Timers.Timer notFoundTimer = new System.Timers.Timer(10000);
		/// <summary>
		/// Set by ConnectVALREVIODevice when a device that reconnects after a successful flash
		/// matches the page that comes next. NEXT_Click and ChongXinShengJi_Click then go straight
		/// to Connected with update 1, and clear the flag.
		/// </summary>
		bool finishnofinishok = false;
		/// <summary>
		/// False from a DFU update click until NoNeedUpdate runs, or until DesFunc sees a "NO…"
		/// name while the success panel is visible. While it is false, NEXT_Click and
		/// ChongXinShengJi_Click show the DFU_OUT dialog and do not advance.
		/// </summary>
		public bool DFUOUT = true;
		/// <summary>
		/// When true, any device type is accepted on any page and mismatch tips are not shown.
		/// Togglebtn_SelectionChanged sets it.
		/// </summary>
		bool superMode = false;
		/// <summary>
		/// 1 selects the air-style images and help pages. SetFirst sets it from the first choice,
		/// and CV1 type 4 or 2 sets it to 1 or 0.
		/// </summary>
		int AirOrhmd = 0;
		/// <summary>
		/// Hooks LocationChanged so the popup follows the window, and subscribes to the manager's
		/// events before Window_Loaded starts the manager.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();
			this.LocationChanged += new EventHandler(this.RuntimePopup_LocationChanged);
			m_ValrevioMan.UImsg += UImsgShow;
			m_ValrevioMan.Multipledevices += SetMultipledevices;
		}

		/// <summary>
		/// 检测到多个设备弹窗提示
		/// </summary>
		void SetMultipledevices()
		{
			// The event can arrive on any thread, so the work is queued to the dispatcher. Nothing
			// is shown while the first choice panel ChoiceDe is up. In super mode, 8 is passed as
			// setup, and CanSetTip accepts it together with type 8.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (ChoiceDe.Visibility != Visibility.Visible)
				{
					if (superMode)
					{
						if (CanSetTip(8, 8))
						{
							GALDANIA.Dialogs.Tip.CreateInstance().SetTip(8, 8);
							GALDANIA.Dialogs.Tip.CreateInstance().Show();
						}
					}
					else if (CanSetTip(setup, 8))
					{
						GALDANIA.Dialogs.Tip.CreateInstance().SetTip(setup, 8);
						GALDANIA.Dialogs.Tip.CreateInstance().Show();
					}
				}
			}));
		}

		/// <summary>
		/// DLL回调设备类型
		/// </summary>
		/// <param name="setup"> 进入界面选项 :0 头盔  1  基站   3 手柄左   4 手柄右</param>
		/// <param name="CV1_deviceType">回调的类型 1基站有线  2头盔有线  3手有线</param>
		/// <returns></returns>
		public bool CanSetTip(int setup, int CV1_deviceType)
		{
			// Returns true when the reported device belongs to a page other than setup. Type 8
			// (DFU) counts on setups 8 and 0–3. Example: setup 0 with type 1 → true, so a tip is
			// shown; setup 0 with type 2 → false. The parameters hide the fields of the same
			// names.
			if (CV1_deviceType == 8) //dfu
			{
				if (setup == 8 || setup == 0 || setup == 1 || setup == 2 || setup == 3)
				{
					return true;
				}
			}
			if (setup == 0)
			{
				if (CV1_deviceType == 3 || CV1_deviceType == 1)
				{
					return true;
				}
			}
			// On the base page (1), head (2 or 4) and controller (3) reports are mismatches.
			if (setup == 1)
			{
				if (CV1_deviceType == 2 || CV1_deviceType == 4 || CV1_deviceType == 3)
				{
					return true;
				}
			}
			// On either controller page, base (1) and head (2, 4) reports are mismatches.
			if (setup == 2 || setup == 3)
			{
				if (CV1_deviceType == 1 || CV1_deviceType == 2 || CV1_deviceType == 4)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 重新定位弹出框
		/// </summary>
		private void RuntimePopup_LocationChanged(object sender, EventArgs e)
		{
			try
			{
				// Popup has no public way to reposition itself. Calling its non-public
				// UpdatePosition through reflection moves Pop along with the window, and any
				// failure of the lookup or call is swallowed.
				typeof(System.Windows.Controls.Primitives.Popup).GetMethod("UpdatePosition",
				 BindingFlags.NonPublic |
				 BindingFlags.Instance).Invoke(this.Pop, null);
			}
			catch (Exception)
			{
			}
		}

		private void BtnPop_Click(object sender, RoutedEventArgs e)
		{
			Pop.IsOpen = true;
		}

		private void OnMouseMoveWindow(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// DragMove only while the left button is down; WPF throws if DragMove is called
				// without it.
				DragMove();
			}
		}

		private void OnMinSizeClicked(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void OnCloseBtnClicked(object sender, RoutedEventArgs e)
		{
			// Closing goes through CloseALL, which releases the devices and ends the process.
			CloseALL();
		}

		/// <summary>
		/// CV1 设备连接
		/// </summary>
		private void CV1_Connect()
		{
			// Zero means no CV1 device type has been reported yet, so nothing changes.
			if( CV1_deviceType == 0)
			{
				return;
			}
			// Super mode takes any device as a match for the current page.
			if (superMode)
			{
				UpdateUI(ProcessState.CV1_ConnectedSigle);
				return;
			}
			//基站选头盔
			if (setup == 0 && (CV1_deviceType == 2|| CV1_deviceType == 4))
			{
				UpdateUI(ProcessState.CV1_ConnectedSigle);
				return;
			}
			//头盔选基站
			if (setup == 1 && CV1_deviceType == 1)
			{
				UpdateUI(ProcessState.CV1_ConnectedSigle);
				return;
			}
			//左右手柄选左右手柄
			if ((setup == 2 || setup == 3) && (CV1_deviceType == 3))
			{
				UpdateUI(ProcessState.CV1_ConnectedSigle);
				return;
			}
			// The type does not fit the page. Example: setup 1 with type 2 passes no branch above,
			// CanSetTip(1, 2) is true, and the tip is shown unless ChoiceDe is visible.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (ChoiceDe.Visibility != Visibility.Visible)
				{
					if (!superMode)
					{
						if (CanSetTip(setup, CV1_deviceType))
						{
							GALDANIA.Dialogs.Tip.CreateInstance().SetTip(setup, CV1_deviceType);
							GALDANIA.Dialogs.Tip.CreateInstance().Show();
						}
					}
				}
			}));
		}

		/// <summary>
		/// 设备连接回调
		/// </summary>
		/// <param name="make">回调标记    3进度值  4升级完成  5 设备插入  6 升级失败 7.CV1基站插入获取到版本 8基站拔出</param>
		/// <param name="CV1_percent1">进度值</param>
		/// <param name="CV1_version1">版本号</param>
		/// <param name="CV1_deviceType1">设备类型</param>
		private void UImsgShow(int make, float CV1_percent1, string CV1_version1, int CV1_deviceType1)
		{
			// An empty version leaves the stored one alone, so progress and state messages that
			// carry no version keep it. Commas become dots so that Version can parse it later.
			if (CV1_version1 != "")
			{
				CV1_version = CV1_version1.Replace(",", ".");
			}
			// Set on every message, including progress, so CV1_deviceType always holds the type of
			// the latest report.
			CV1_deviceType = CV1_deviceType1;
			switch (make)
			{
				// Device attached but version not yet read. Clearing the version makes
				// CV1_Connected show it as unknown and offer the update.
				case 1:
					CV1_version = "";
					logger.Info("设备已连接等待获取版本号显示:"+ CV1_deviceType1+ "1基站有线  2头盔有线  3手有线");
					if (CV1_deviceType1 == 4)
					{
						AirOrhmd = 1;
					}
					if (CV1_deviceType1 == 2)
					{
						AirOrhmd = 0;
					}
					// While the success screen is up (showSuccess), a reconnect does not replace
					// it.
					if (!showSuccess)
					{
						CV1_Connect();
					}
					break;
				case 2:
					Console.WriteLine("获取到版本号显示"+ CV1_deviceType1 + ":"+CV1_version);
					if (CV1_deviceType1 == 4)
					{
						AirOrhmd = 1;
					}
					if (CV1_deviceType1 == 2)
					{
						AirOrhmd = 0;
					}
					if (!showSuccess)
					{
						// Re-lays out the connected screen only once a real version has arrived.
						if (CV1_version != "")
						{
							CV1_Connect();
						}
					}
					break;
				case 3:
					// Progress comes from a background thread, so the bar is set on the
					// dispatcher.
					Dispatcher.BeginInvoke(new Action(() =>
					{
						updateProgress.Value = CV1_percent1; //绑定UI	
					}));
					break;
				case 4:
					// The success screen is shown only while the static
					// ValrevioManager.ZhengZaiShengJi is false.
					if (!ValrevioManager.ZhengZaiShengJi)
					{
						UpdateUI(ProcessState.CV1_UpdateSuccess);
					}
					break;
				case 5:
					if (!showSuccess)
					{
						UpdateUI(ProcessState.WaitForDevice);
					}
					break;
				case 6:
					Console.WriteLine("UI显示升级失败");
					logger.Info("UI显示升级失败");
					// Shows the CV1_Fail window and returns to waiting. Unlike case 5, this runs
					// even when showSuccess is set.
					Dispatcher.BeginInvoke(new Action(() =>
					{
						CV1_Fail fail = new CV1_Fail();
						fail.Show();
					}));
					UpdateUI(ProcessState.WaitForDevice);
					break;
				case 7:
					Dispatcher.BeginInvoke(new Action(() =>
					{
						// Acts only when the manager's CurrentType is eAirHead or eHead. Type 2 or
						// 4 updates the head row, 5 hl, 6 hr and 7 base.
						if (ValrevioManager.CurrentType == EValrevioDeviceType.eAirHead || ValrevioManager.CurrentType == EValrevioDeviceType.eHead)
						{
							if (CV1_deviceType1 == 4 || CV1_deviceType1 == 2)
							{
								CV1_State_head.SetResourceReference(TextBlock.TextProperty, "Wuxian2");
							}
							if (CV1_deviceType1 == 5)
							{
								CV1_State_hl.SetResourceReference(TextBlock.TextProperty, "Wuxian2");
							}
							if (CV1_deviceType1 == 6)
							{
								CV1_State_hr.SetResourceReference(TextBlock.TextProperty, "Wuxian2");
							}
							if (CV1_deviceType1 == 7)
							{
								CV1_State_base.SetResourceReference(TextBlock.TextProperty, "Wuxian2");
							}
						}
					}));
					break;
				case 8:
					Dispatcher.BeginInvoke(new Action(() =>
					{
						// Same row selection as case 7, with the other resource text.
						if (ValrevioManager.CurrentType == EValrevioDeviceType.eAirHead || ValrevioManager.CurrentType == EValrevioDeviceType.eHead)
						{
							if (CV1_deviceType1 == 4 || CV1_deviceType1 == 2)
							{
								CV1_State_head.SetResourceReference(TextBlock.TextProperty, "Wuxian1");
							}
							if (CV1_deviceType1 == 5)
							{
								CV1_State_hl.SetResourceReference(TextBlock.TextProperty, "Wuxian1");
							}
							if (CV1_deviceType1 == 6)
							{
								CV1_State_hr.SetResourceReference(TextBlock.TextProperty, "Wuxian1");
							}
							if (CV1_deviceType1 == 7)
							{
								CV1_State_base.SetResourceReference(TextBlock.TextProperty, "Wuxian1");
							}
						}
					}));
					break;
			}
		}

		/// <summary>
		/// /开始新初始化功能
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Asks another window with the given title to stop its device use before this
				// window opens the devices.
				StopNOLOHOME_Device("VALREVIO HOME");
				//控件多语言没有翻译做差异处理
				if (System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToLower().Trim() == "de-de")
				{
					// Under de-de, each setting has its commas replaced before Version parses it.
					// If a setting is missing or malformed, the first exception lands in the catch
					// and the assignments after it are skipped.
					GlobalManagercs.T2_late_hmd = new Version(System.Configuration.ConfigurationManager.AppSettings["T2_late_hmd"].Replace(",", "."));
					GlobalManagercs.T2PRO_late_hmd = new Version(System.Configuration.ConfigurationManager.AppSettings["T2PRO_late_hmd"].Replace(",", "."));
					GlobalManagercs.T2PRO_late_controller = new Version(System.Configuration.ConfigurationManager.AppSettings["T2PRO_late_controller"].Replace(",", "."));
					GlobalManagercs.T2_BASE_Version = new Version(System.Configuration.ConfigurationManager.AppSettings["T2_BASE_Version"].Replace(",", "."));
					GlobalManagercs.CV1_PROhead = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_PROhead"].Replace(",", "."));
					GlobalManagercs.CV1_PROcontroller = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_PROcontroller"].Replace(",", "."));
					GlobalManagercs.CV1_PRObasestation = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_PRObasestation"].Replace(",", "."));
					GlobalManagercs.CV1_Air = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_Air"].Replace(",", "."));
				}
				else
				{
					GlobalManagercs.T2_late_hmd = new Version(System.Configuration.ConfigurationManager.AppSettings["T2_late_hmd"]);
					GlobalManagercs.T2PRO_late_hmd = new Version(System.Configuration.ConfigurationManager.AppSettings["T2PRO_late_hmd"]);
					GlobalManagercs.T2PRO_late_controller = new Version(System.Configuration.ConfigurationManager.AppSettings["T2PRO_late_controller"]);
					GlobalManagercs.T2_BASE_Version = new Version(System.Configuration.ConfigurationManager.AppSettings["T2_BASE_Version"]);
					GlobalManagercs.CV1_PROhead = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_PROhead"]);
					GlobalManagercs.CV1_PROcontroller = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_PROcontroller"]); ;
					GlobalManagercs.CV1_PRObasestation = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_PRObasestation"]); ;
					GlobalManagercs.CV1_Air = new Version(System.Configuration.ConfigurationManager.AppSettings["CV1_Air"]);
				}
			}
			catch (Exception)
			{
			}
			// Wired once here. The timer only starts when SetWaitForDeviceUI runs.
			notFoundTimer.Elapsed += new ElapsedEventHandler(notFoundTimer_Elapsed);
			notFoundTimer.AutoReset = true;
			// FirstOpen shows the choice panel; UpdateUI then ignores every other state until the
			// user picks.
			UpdateUI(ProcessState.FirstOpen);
			m_ValrevioMan.StartValrevioDevice();
			NativeInterfaces.EnableBlur(this);
			(RefreshDisConBtn.FindResource("StoryRefreshRotate") as Storyboard)?.Begin();
			try
			{
				// The callbacks are registered before the three searches start, so reports from
				// those searches have handlers.
				dtCallBack = new DLLManager.DeviceTypeCallBack(DesFunc);
				mtCallBack = new DLLManager.MsgTypeCallBack(MsgFunc);
				DLLManager.RegisterMsgFuncCallBack(mtCallBack);
				DLLManager.RegisterDeviceTypeCallBack(dtCallBack);
				DLLManager.search_Valrevio_Device();
				DLLManager.SearchGDDFU();
				DLLManager.SearchSTDFU();
			}
			catch (Exception ex)
			{
				logger.Info("regist callback fail with error:" + ex.Message);
			}
			// Checks the radio button that matches the saved language; any other value leaves all
			// three unchecked.
			if (GALDANIA.Properties.Settings.Default.language == "Japan")
			{
				japan.IsChecked = true;
			}
			if (GALDANIA.Properties.Settings.Default.language == "Chinese")
			{
				zhong.IsChecked = true;
			}
			if (GALDANIA.Properties.Settings.Default.language == "English")
			{
				english.IsChecked = true;
			}
			// Loaded runs after the window has its HwndSource. Before that the lookup in
			// EnableWndProc would find none and add no hook.
			EnableWndProc();
			// For example, BaseDirectory\OBTAVEX\a\b.bin is copied to
			// LocalApplicationData\OBTAVEX\Download\a\b.bin.
			CopyDir(AppDomain.CurrentDomain.BaseDirectory+ "\\OBTAVEX\\", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\OBTAVEX\\Download\\");
		}

		/// <summary>
		/// 发送消息到Client后台停止
		/// </summary>
		/// <param name="wndName"></param>
		public void StopNOLOHOME_Device(string wndName)
		{
			// A null class name makes FindWindow match on the title alone.
			IntPtr hwnd = FindWindow(null, wndName);
			if (hwnd != IntPtr.Zero)
			{
				Process myself = Process.GetCurrentProcess();
				// The message carries this process id in wParam. SendMessage blocks until the
				// other window handles it.
				SendMessage(hwnd, WM_USER_StopValrevioDevice, new IntPtr(myself.Id), IntPtr.Zero);
			}
			else
			{
				logger.Error("FindWindow  VALREVIO HOME 没有找到");
			}
		}

		public void notFoundTimer_Elapsed(object source, ElapsedEventArgs e)
		{
			//线程跳出来
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Runs on a timer thread, hence the dispatcher. Only if the waiting panel is still
				// shown does it swap the spinner for the "Notfind" text and the Msgbtn retry
				// button.
				if (WaitForDevice.Visibility == Visibility.Visible)
				{
					RefreshDisConBtn.Visibility = Visibility.Hidden;
					Msg.SetResourceReference(TextBlock.TextProperty, "Notfind");
					Msgbtn.Visibility = Visibility.Visible;
				}
			}));
		}

		/// <summary>
		/// 拷贝升级包到yuan目录
		/// </summary>
		/// <param name="srcPath"></param>
		/// <param name="aimPath"></param>
		private void CopyDir(string srcPath, string aimPath)
		{
			// Copies the tree recursively and overwrites existing files. Any exception, including
			// one from an empty aimPath, is logged and ends the copy, so entries not yet reached
			// are skipped.
			try
			{
				// 检查目标目录是否以目录分割字符结束如果不是则添加之
				if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
					aimPath += Path.DirectorySeparatorChar;
				// 判断目标目录是否存在如果不存在则新建之
				if (!Directory.Exists(aimPath))
					Directory.CreateDirectory(aimPath);
				// 得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
				string[] fileList = Directory.GetFileSystemEntries(srcPath);
				//遍历所有的文件和目录
				foreach (string file in fileList)
				{
					//先当作目录处理如果存在这个目录就递归Copy该目录下面的文件

					if (Directory.Exists(file))
						CopyDir(file, aimPath + Path.GetFileName(file));
					//否则直接Copy文件
					else
						File.Copy(file, aimPath + Path.GetFileName(file), true);
				}
			}
			catch (Exception ee)
			{
				logger.Info(ee.Message);
			}
		}

		/// <summary>
		/// 获取更新消息
		/// </summary>
		/// <param name="type"></param>
		private void MsgFunc(MsgType type)
		{
			// Called by the native library on its own thread. Screen changes go through UpdateUI
			// or Dispatcher.BeginInvoke.
			logger.Info("update process：" + type);
			Console.WriteLine("hid回调"+ type );
			switch (type)
			{
				case MsgType.ConnectHidDevice:
					ConnectVALREVIODevice();
					break;
				case MsgType.DisConnectHidDevice:
					DisConnectVALREVIODevice();
					break;
				case MsgType.UpgradeSuccess:
					// The !finish guard lets only the first terminal report of a flash act. The
					// progress worker is aborted, the library is told the flash is over, and the
					// bar is set to 100. The half-second sleep on this thread leaves 100 on screen
					// before UpdateSuccess hides the updating panel.
					if (!finish)
					{
						if (null != updateFilter)
						{
							logger.Info("progress stop loading！");
							updateFilter.Abort();
						}
						//DFU升级成功不检测拔插不弹窗
						finish = true;
						DLLManager.SuccessOver();
						Dispatcher.BeginInvoke(new Action(() =>
						{
							updateProgress.Value = 100;
						}));
						System.Threading.Thread.Sleep(500);
						UpdateUI(ProcessState.UpdateSuccess);
					}
					break;
				// Same shutdown as success, but ends in UpdateFail, which resets the IDs and flags
				// and opens the recovery guide.
				case MsgType.UpgradeFail:
					if (!finish)
					{
						if (null != updateFilter)
						{
							logger.Info("progress stop loading！");
							updateFilter.Abort();
						}
						logger.Info("==========MsgType.UpgradeFail");
						finish = true;
						DLLManager.SuccessOver();
						UpdateUI(ProcessState.UpdateFail);
					}
					break;
				// A firmware file that cannot be read is treated the same way as a failed flash.
				case MsgType.ReadDfuFileFail:
					if (!finish)
					{
						if (null != updateFilter)
						{
							logger.Info("progress stop loading！");
							updateFilter.Abort();
						}
						logger.Info("==========MsgType.ReadDfuFileFail");
						finish = true;
						DLLManager.SuccessOver();
						UpdateUI(ProcessState.UpdateFail);
					}
					break;
				// These stages are only logged, by the line at the top of the method.
				case MsgType.EnterDfuFail:
					break;
				case MsgType.EnterDfuSuccess:
					break;
				case MsgType.OptionBytes:
					break;
				case MsgType.Erase:
					break;
				case MsgType.MutipleDevice:
					SetMultipledevices();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// 获取DFU名称
		/// </summary>
		/// <param name="sptr"></param>
		private void DesFunc(IntPtr sptr)
		{
			// The name arrives as a native ANSI string. It is stored before any test, so SearchDFU
			// sees the latest name.
			string deviceName = Marshal.PtrToStringAnsi(sptr);
			Console.WriteLine(deviceName);
			logger.Info("获取到DFU名称" + deviceName);
			
			dfuDeviceName = deviceName;
			//设备上线
			//dfu设备上线，但以下判断正常设备如果已经进入 dfu升级过程   finishok = false  为false表示正在升级!确保了杀死升级失败进程后出现UI状态错误
			//和NOSTDFU 断开，GD dfu连接。是说明升级失败，参数需要是正常的
			if (deviceName == "NOSTDFU" || deviceName == "NOGDDFU")
			{
				// This runs on the library's thread, so the screen is read on the dispatcher.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (UpdateSuccess.Visibility == Visibility.Visible)
					{
						DFUOUT = true;
					}
				}));
				// During a flash, this report ends the flash as a failure and restores finishok.
				// Otherwise it is handled like a disconnect.
				if (!finish)
				{
					finish = true;
					finishok = true;
					DLLManager.SuccessOver();
					UpdateUI(ProcessState.UpdateFail);
				}
				else
				{
					DisConnectVALREVIODevice();
				}
				return;
			}
			//因为有NOSTDFU设备和  GD dfu也都会回调升级失败，所以要注意 
			//解释：批量一个批量第一个dfu设备出问题不会有NOSTDFU设备
			//第二个dfu设备更新需要再插入
			//但是：不批量  一个dfu设备出问题就会有NOSTDFU设备
			if (finishok)
			{
				string type = "";
				// The device digit is the fourth character. Example: "ST_4xyz" gives "4" and
				// "GD_1xyz" gives "1". This assumes the prefix starts the name.
				if (dfuDeviceName.Contains("GD_"))
				{
					type = dfuDeviceName.Substring(3, 1);
				}
				else if (dfuDeviceName.Contains("ST_"))
				{
					type = dfuDeviceName.Substring(3, 1);
				}
				if (type.Trim() != "")
				{
					// Digit 4 belongs to the base page and gives update 4.
					if (type.Trim() == "4")
					{
						// Super mode accepts any type.
						if (superMode || setup == 1)
						{
							update = 4;
							UpdateUI(ProcessState.Connected);
							return;
						}
					}
					else if (type.Trim() == "1")
					{
						// Digit 1 belongs to the head page and gives update 2. AirOrhmd is reset
						// to the non-air images.
						if (superMode || setup == 0)
						{
							AirOrhmd = 0;
							update = 2;
							UpdateUI(ProcessState.Connected);
							return;
						}
					}
					else if (type.Trim() == "2" || type.Trim() == "3")
					{
						// Digits 2 and 3 belong to the controller pages and give update 3.
						if (superMode || setup == 2 || setup == 3)
						{
							update = 3;
							UpdateUI(ProcessState.Connected);
							return;
						}
					}
					// The page does not match, so the DFU digit is turned into the type code that
					// CanSetTip uses: 2/3→3, 1→2, 4→1. Example: digit 4 on page 0 gives type 1,
					// CanSetTip(0, 1) is true, and a tip is shown. Because 1→2 is tested before
					// 4→1, no value is mapped twice.
					int devicetype = Convert.ToInt32(type.Trim());
					//基站更新类型按头盔
					if (devicetype == 2 || devicetype == 3)
					{
						devicetype = 3;
					}
					if (devicetype == 1)
					{
						devicetype = 2;
					}
					if (devicetype == 4)
					{
						devicetype = 1;
					}
					Dispatcher.BeginInvoke(new Action(() =>
					{
						if (ChoiceDe.Visibility != Visibility.Visible)
						{
							if (!superMode)
							{
								if (CanSetTip(setup, devicetype))
								{
									GALDANIA.Dialogs.Tip.CreateInstance().SetTip(setup, devicetype);
									GALDANIA.Dialogs.Tip.CreateInstance().Show();
								}
							}
						}
					}));
					return;
				}
				else
				{
					// No digit could be read. Super mode lets the user pick the device type by
					// hand. Otherwise the current page decides the update branch.
					if (superMode)
					{
						UpdateUI(ProcessState.STMicroelectronics);
					}
					else
					{
						if (setup == 1)
						{
							update = 4;
							UpdateUI(ProcessState.Connected);
						}
						else if (setup == 0)
						{
							update = 2;
							UpdateUI(ProcessState.Connected);
						}
						else if (setup == 2)
						{
							update = 3;
							UpdateUI(ProcessState.Connected);
						}
						else if (setup == 3)
						{
							update = 3;
							UpdateUI(ProcessState.Connected);
						}
					}		
					return;
				}
			}
			else
			{
				// A flash was requested, so this name is the device that has entered DFU.
				// SearchDFU sees the flag and starts the flash.
				enterdfu = true;
				logger.Info("hid-> update process：enterdfu--dfuname:" + dfuDeviceName);
			}
		}

		/// <summary>
		/// hid回调联机设备
		/// </summary>
		private void ConnectVALREVIODevice()
		{
			//如果是多个升级 前面设备A升级失败 当拔掉A插上设备B进入这个分支
			if (finish && finishok)
			{
				//点击是升级之后才能显示正确的版本号
				update = 1;
				// Both flags are true, so this is a fresh connection. update 1 makes Button_Click
				// ask the device to enter DFU by itself.
				enterdfu = false;
				//获取到版本号
				GlobalManagercs.ValrevioDeviceVIDT = new ValrevioDeviceVID();
				GlobalManagercs.DeviceIDST = new DeviceIDS();
				logger.Info("设置设备ID为空NoloDeviceVIDT=0&DeviceIDST=0:ConnectVALREVIODevice");
				while (GlobalManagercs.ValrevioDeviceVIDT.hmdHardwareVId <= 0)
				{
					GlobalManagercs.ValrevioDeviceVIDT = DLLManager.get_Valrevio_DeviceVID();
					GlobalManagercs.DeviceIDST = DLLManager.get_Valrevio_DeviceTypeID();
				}
				logger.Info("valrevio update conncet devices type:" + GlobalManagercs.DeviceIDST.deviceTypeID);
				logger.Info("valrevio update conncet devices hard:" + GlobalManagercs.DeviceIDST.HardwareVId);
				logger.Info("valrevio update conncet devices soft main:" + GlobalManagercs.DeviceIDST.PrimarySoftwareVId);
				logger.Info("valrevio update conncet devices soft second:" + GlobalManagercs.DeviceIDST.SecondarySoftwareVId);
				// Writes "type*hardware*primary*secondary". Button_Click reads these lines back
				// with log.Read to find the hardware value of a head.
				log.writelogMark(GlobalManagercs.DeviceIDST.deviceTypeID + "*" + GlobalManagercs.DeviceIDST.HardwareVId + "*" + GlobalManagercs.DeviceIDST.PrimarySoftwareVId + "*" + GlobalManagercs.DeviceIDST.SecondarySoftwareVId);

				// Type 1 matches the head page (0), type 4 the base page (1), and types 2 and 3
				// the controller pages (2, 3).
				if (GlobalManagercs.DeviceIDST.deviceTypeID == 1 && (setup == 0))
				{
					AirOrhmd = 0;
					UpdateUI(ProcessState.Connected);
				}

				else if (GlobalManagercs.DeviceIDST.deviceTypeID == 4 && setup == 1)
				{
					UpdateUI(ProcessState.Connected);
				}
				else 
				{
					if ((GlobalManagercs.DeviceIDST.deviceTypeID == 2|| GlobalManagercs.DeviceIDST.deviceTypeID == 3)&& (setup == 2 || setup == 3))
					{
						UpdateUI(ProcessState.Connected);
					}
					else
					{

						//在其他页面。弹出
						int devicetype = GlobalManagercs.DeviceIDST.deviceTypeID;
						if (devicetype == 2 || devicetype == 3)
						{
							devicetype = 3;
						}
						if (devicetype == 1)
						{
							devicetype = 2;
						}
						if (devicetype == 4)
						{
							devicetype = 1;
						}
						Dispatcher.BeginInvoke(new Action(() =>
						{
							if (ChoiceDe.Visibility != Visibility.Visible)
							{
								if (!superMode)
								{
									if (CanSetTip(setup, devicetype))
									{
										GALDANIA.Dialogs.Tip.CreateInstance().SetTip(setup, devicetype);
										GALDANIA.Dialogs.Tip.CreateInstance().Show();
									}
								}
							}
						}));
					}
				}
			}
			//异常处理修改为连接多个设备不限制慎重，多个设备的话至少是第三方设备一样时需要限制更新第二个大哥完成插拔的时候不出问题
			else if (finish && !finishok)
			{
				// finishok stays false after a successful flash, so this branch handles the device
				// coming back afterwards. The IDs are read again the same way as above.
				enterdfu = false;
				logger.Info("设置设备ID为空NoloDeviceVIDT=0&DeviceIDST=0:ConnectVALREVIODevice");
				GlobalManagercs.ValrevioDeviceVIDT = new ValrevioDeviceVID();
				GlobalManagercs.DeviceIDST = new DeviceIDS();
				while (GlobalManagercs.ValrevioDeviceVIDT.hmdHardwareVId <= 0)
				{
					GlobalManagercs.ValrevioDeviceVIDT = DLLManager.get_Valrevio_DeviceVID();
					GlobalManagercs.DeviceIDST = DLLManager.get_Valrevio_DeviceTypeID();
				}
				logger.Info("valrevio update conncet devices type:" + GlobalManagercs.DeviceIDST.deviceTypeID);
				logger.Info("valrevio update conncet devices hard:" + GlobalManagercs.DeviceIDST.HardwareVId);
				logger.Info("valrevio update conncet devices soft main:" + GlobalManagercs.DeviceIDST.PrimarySoftwareVId);
				logger.Info("valrevio update conncet devices soft second:" + GlobalManagercs.DeviceIDST.SecondarySoftwareVId);
				log.writelogMark(GlobalManagercs.DeviceIDST.deviceTypeID + "*" + GlobalManagercs.DeviceIDST.HardwareVId + "*" + GlobalManagercs.DeviceIDST.PrimarySoftwareVId + "*" + GlobalManagercs.DeviceIDST.SecondarySoftwareVId);
				// Sets finishnofinishok when the device fits the page that follows the current
				// one. From 3, ChongXinShengJi_Click goes back to the head page (type 1). From 0,
				// NEXT_Click goes to base (type 4). From 1 or 2, it goes to a controller (type 2
				// or 3).
				if (GlobalManagercs.DeviceIDST.deviceTypeID == 1 && (setup == 3))
				{
					AirOrhmd = 0;
					finishnofinishok = true;

				}
				else if (GlobalManagercs.DeviceIDST.deviceTypeID == 4 && setup == 0)
				{
					finishnofinishok = true;
				}
				//左右手柄
				else if (GlobalManagercs.DeviceIDST.deviceTypeID == 2 || GlobalManagercs.DeviceIDST.deviceTypeID == 3)
				{
					if (setup == 1 || setup == 2)
					{
						finishnofinishok = true;
					}
				}
				// update 1 is set whether or not the device matched, so the next update click on
				// this device goes through EnterDFU.
				update = 1;
				if (finish && finishok)
				{
					finishnofinishok = false;
					UpdateUI(ProcessState.Connected);
				}
			}
			// In super mode the connected screen is shown for every branch above.
			if (superMode)
			{
				UpdateUI(ProcessState.Connected);
			}
		}

		/// <summary>
		/// 设备拔出回调升级
		/// </summary>

		private void DisConnectVALREVIODevice()
		{
			{
				// While a flash is pending (finishok false), a HID disconnect leaves the screen as
				// it is. Otherwise the window returns to waiting, and both DFU searches restart
				// when Is_Search_dfu returns true.
				if (finishok)
				{
					UpdateUI(ProcessState.WaitForDevice);
					if (DLLManager.Is_Search_dfu())
					{
						DLLManager.SearchGDDFU();
						DLLManager.SearchSTDFU();
					}
				}
			}

		}

		/// <summary>
		/// 隐藏所有的UI界面
		/// </summary>
		private void HideALL()
		{
			// Every state starts from a blank screen. The manual-choice Next button is disabled
			// until a radio button is checked.
			DeviceImage.Visibility = Visibility.Hidden;
			Connected_NEXT.Visibility = Visibility.Hidden;
			updatebegin.Visibility = Visibility.Hidden;
			forceupdate.Visibility = Visibility.Hidden;
			CV1_Connected_All_V_updatebegin.Visibility = Visibility.Hidden;
			CV1_Connected_All_V_forceupdate.Visibility = Visibility.Hidden;
			updateProgressall.Visibility = Visibility.Hidden;
			UpdateSuccess_Close.Visibility = Visibility.Hidden;
			UpdateSuccess_NEXT.Visibility = Visibility.Hidden;
			ChongXinShengJi.Visibility = Visibility.Hidden;
			Togglebtn1.Visibility = Visibility.Hidden;
			BackSelect.Visibility = Visibility.Hidden;
			STMicroelectronics_next.IsEnabled = false;
			ChoiceDe.Visibility = Visibility.Hidden;
			STMicroelectronics.Visibility = Visibility.Hidden;
			CV1_Success.Visibility = Visibility.Hidden;
			UpdateSuccess.Visibility = Visibility.Hidden;
			Updating.Visibility = Visibility.Hidden;
			Connected.Visibility = Visibility.Hidden;
			WaitForDevice.Visibility = Visibility.Hidden;
			CV1_Connected_All_V.Visibility = Visibility.Hidden;
			ChoiceDe.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// UI统一界面管理
		/// </summary>
		/// <param name="state"></param>
		private void UpdateUI(ProcessState state)
		{
			Console.WriteLine("更新UIUpdateUI：   === " + state);
			// May be called from any thread. Requests are queued to the dispatcher and run in call
			// order.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// While the first choice panel is visible, every state request is dropped. Device
				// reports that arrive before the user picks a page therefore cannot cover it.
				// Button_Click_5 and Button_Click_6 hide it first.
				if (ChoiceDe.Visibility == Visibility.Visible)
				{
					return;
				}
				logger.Info("valrevio update process:" + state);
				HideALL();
				// Any state change stops the not-found timer; only SetWaitForDeviceUI starts it
				// again.
				if (notFoundTimer.Enabled)
				{
					notFoundTimer.Stop();
				}
				switch (state)
				{
					case ProcessState.FirstOpen:
						ChoiceDe.Visibility = Visibility.Visible;
						break;
					case ProcessState.WaitForDevice:
						SetWaitForDeviceUI();
						break;
					case ProcessState.Connected:
						SetConnected();
						break;
					case ProcessState.Updating:
						SetUpdating();
						break;
					case ProcessState.UpdateSuccess:
						SetUpdateSuccess();
						break;
					case ProcessState.UpdateFail:
						SetUpdateFail();
						break;
					case ProcessState.CV1_ConnectedSigle:
						CV1_Connected();
						break;
					case ProcessState.CV1_ConnectedAll:
						CV1_Connected_All();
						break;
					case ProcessState.CV1_UpdateSuccess:
						SetUpdateSuccess();
						break;
					case ProcessState.STMicroelectronics:
						STMicroelectronicsFunc();
						break;
				}
			}));
		}

		/// <summary>
		/// 手动选择设备类型界面
		/// </summary>
		private void STMicroelectronicsFunc()
		{
			// Clearing the three radio buttons keeps Next disabled until RadioButton_Checked runs.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				Rbase.IsChecked = false;
				Rcontrol.IsChecked = false;
				Rhmd.IsChecked = false;
				STMicroelectronics.Visibility = Visibility.Visible;
			}));
		}

		/// <summary>
		/// 更新设备
		/// </summary>
		private void SetUpdating()
		{
			// Called through UpdateUI on the dispatcher. It resets the bar to 0 and blanks the
			// tips that SetUpdateSuccess fills.
			DeviceImage.Visibility = Visibility.Visible;
			Updating.Visibility = Visibility.Visible;
			updateProgress.Value = 0;
			tip2_1.Text = "";
			tip2_2.Text = "";
			tip2_3.Text = "";
		}

		/// <summary>
		/// 等待联机
		/// </summary>
		private void SetWaitForDeviceUI()
		{
			logger.Info("设置设备ID为空NoloDeviceVIDT=0&DeviceIDST=0:SetWaitForDeviceUI");
			// Clears the global IDs so the connected screen cannot show the previous device's
			// version.
			GlobalManagercs.ValrevioDeviceVIDT = new ValrevioDeviceVID();
			GlobalManagercs.DeviceIDST = new DeviceIDS();
			// If nothing connects within 10 s, notFoundTimer_Elapsed replaces the prompt with the
			// not-found message.
			if (!notFoundTimer.Enabled)
			{
				notFoundTimer.Start();
			}
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (!superMode)
				{
					// Keeps the combo box in step with superMode: index 0 for normal, 1 for super.
					Togglebtn.SelectedIndex = 0;
				}
				else
				{
					Togglebtn.SelectedIndex = 1;
				}
				DeviceImage.Visibility = Visibility.Visible;
				Togglebtn1.Visibility = Visibility.Visible;
				BackSelect.Visibility = Visibility.Visible;
				Msgbtn.Visibility = Visibility.Hidden;
				RefreshDisConBtn.Visibility = Visibility.Visible;
				WaitForDevice.Visibility = Visibility.Visible;
				Connected.Visibility = Visibility.Hidden;
				// Clears the four CV1 rows and resets their state texts and icons to the
				// not-connected look.
				CV1_Connected_baseV.Text = "";
				CV1_Connected_headV.Text = "";
				CV1_Connected_hl.Text = "";
				CV1_Connected_hr.Text = "";
				CV1_State_base.SetResourceReference(TextBlock.TextProperty, "CV1_NOOK");
				CV1_State_head.SetResourceReference(TextBlock.TextProperty, "CV1_NOOK");
				CV1_State_hl.SetResourceReference(TextBlock.TextProperty, "CV1_NOOK");
				CV1_State_hr.SetResourceReference(TextBlock.TextProperty, "CV1_NOOK");
				CV1_State_hr_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-no.png"));
				CV1_State_hl_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-no.png"));
				CV1_State_head_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-no.png"));
				CV1_State_base_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-no.png"));
				// Super mode shows one prompt for any device. Otherwise the page and AirOrhmd
				// choose the prompt text and image.
				if (superMode)
				{
					Msg.SetResourceReference(TextBlock.TextProperty, "ShowMsg3");
					if (AirOrhmd == 1)
					{
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/17/gujian-all-wait-air.png"));
					}
					else
					{
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-all-wait.png"));
					}
				}
				else
				{
					if (setup == 2)
					{
						Msg.SetResourceReference(TextBlock.TextProperty, "ShowMsg1");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-wait.png"));
					}
					else if (setup == 3)
					{
						Msg.SetResourceReference(TextBlock.TextProperty, "ShowMsg2");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-wait.png"));
					}
					else if (setup == 1)
					{
						Msg.SetResourceReference(TextBlock.TextProperty, "ShowMsg0");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-base-wait.png"));
					}
					else if (setup == 0)
					{
						if (AirOrhmd == 1)
						{
							Msg.SetResourceReference(TextBlock.TextProperty, "ShowMsg4");
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/17/gujian-head-wait-air.png"));
						}
						else
						{
							Msg.SetResourceReference(TextBlock.TextProperty, "ShowMsg");
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-head-wait.png"));
						}
					}

				}
			}));
		}

		/// <summary>
		/// 设备已连接界面
		/// </summary>
		private void SetConnected()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				DeviceImage.Visibility = Visibility.Visible;
				Connected.Visibility = Visibility.Visible;
				WaitForDevice.Visibility = Visibility.Hidden;
				NewVersion.Visibility = Visibility.Visible;
				NewVersionValue.Visibility = Visibility.Visible;
				if (superMode)
				{
					Connected_NEXT.SetResourceReference(ContentProperty, "dfuoutok");

				}
				else
				{
					Connected_NEXT.SetResourceReference(ContentProperty, "next");
				}
				// Version is built as primary.secondary; primary 2 and secondary 5 give 2.5.
				Version currentVersion = new Version(GlobalManagercs.DeviceIDST.PrimarySoftwareVId, GlobalManagercs.DeviceIDST.SecondarySoftwareVId);
				Boolean ButtonShow1 = false;
				// Both parts zero means the version could not be read. It is shown as unknown and
				// the update button is offered.
				if (GlobalManagercs.DeviceIDST.PrimarySoftwareVId == 0 && GlobalManagercs.DeviceIDST.SecondarySoftwareVId == 0)
				{
					NowVersionValue.SetResourceReference(TextBlock.TextProperty, "weizhi");
					ButtonShow1 = true;
				}
				else
				{
					NowVersionValue.Text = currentVersion.ToString().Replace(",", ".");
					ButtonShow1 = ButtonShow(currentVersion);
				}
				NowVersion.SetResourceReference(TextBlock.TextProperty, "nowversion");
				// Head: a version below target offers T2PRO_late_hmd. Otherwise, if the current
				// version equals T2_late_hmd, T2PRO_late_hmd is written into the current-version
				// field. Any other version keeps the read value.
				if (update == 2)
				{
					Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui");
					if (AirOrhmd == 1)
					{
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/17/gujian-head-connected-air.png"));
					}
					else
					{
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-head-connected.png"));
					}
					if (ButtonShow1)
					{
						NeedUpdate(GlobalManagercs.T2PRO_late_hmd.ToString());
					}
					else
					{
						if (currentVersion == GlobalManagercs.T2_late_hmd)
						{
							NoNeedUpdate(GlobalManagercs.T2PRO_late_hmd.ToString());
						}
						else
						{
							NoNeedUpdate();
						}
					}
				}
				else if (update == 3)
				{
					// Controller: super mode or page 2 uses the first label and page 3 the second.
					// The target is T2PRO_late_controller.
					if (superMode || setup == 2)
					{
						Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui1");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-connected.png"));
					}
					else if (setup == 3)
					{
						Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui2");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-connected.png"));
					}

					if (ButtonShow1)
					{
						NeedUpdate(GlobalManagercs.T2PRO_late_controller.ToString());
					}
					else
					{
						NoNeedUpdate(GlobalManagercs.T2PRO_late_controller.ToString());
					}
				}
				else if (update == 4)
				{
					Connected_Device.SetResourceReference(TextBlock.TextProperty, "Findbase");
					DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-base-connected.png"));
					if (ButtonShow1)
					{
						NeedUpdate(GlobalManagercs.T2_BASE_Version.ToString());
					}
					else
					{
						NoNeedUpdate(GlobalManagercs.T2_BASE_Version.ToString());
					}
				}
				else
				{
					// For update 0 or 1, the reported deviceTypeID chooses the layout, with the
					// same targets as the branches above.
					if (GlobalManagercs.DeviceIDST.deviceTypeID == 1)
					{
						Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui");
						if (AirOrhmd == 1)
						{
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/17/gujian-head-connected-air.png"));
						}
						else
						{
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-head-connected.png"));
						}
						if (ButtonShow1)
						{
							NeedUpdate(GlobalManagercs.T2PRO_late_hmd.ToString());
						}
						else
						{
							if (currentVersion == GlobalManagercs.T2_late_hmd)
							{
								NoNeedUpdate(GlobalManagercs.T2PRO_late_hmd.ToString());
							}
							else
							{
								NoNeedUpdate();
							}
						}
					}
					else if (GlobalManagercs.DeviceIDST.deviceTypeID == 2 || GlobalManagercs.DeviceIDST.deviceTypeID == 3)
					{
						if (superMode || setup == 2)
						{
							Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui1");
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-connected.png"));
						}
						else if (setup == 3)
						{
							Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui2");
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-connected.png"));
						}
						if (ButtonShow1)
						{
							NeedUpdate(GlobalManagercs.T2PRO_late_controller.ToString());
						}
						else
						{
							NoNeedUpdate(GlobalManagercs.T2PRO_late_controller.ToString());
						}
					}
					else if (GlobalManagercs.DeviceIDST.deviceTypeID == 4)
					{
						Connected_Device.SetResourceReference(TextBlock.TextProperty, "Findbase");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-base-connected.png"));
						if (ButtonShow1)
						{
							NeedUpdate(GlobalManagercs.T2_BASE_Version.ToString());
						}
						else
						{
							NoNeedUpdate(GlobalManagercs.T2_BASE_Version.ToString());
						}
					}
				}
			}));
		}

		/// <summary>
		/// CV1设备连接后UI界面
		/// </summary>
		private void CV1_Connected()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				DeviceImage.Visibility = Visibility.Visible;
				Connected.Visibility = Visibility.Visible;
				WaitForDevice.Visibility = Visibility.Hidden;
				if (superMode)
				{
					Connected_NEXT.SetResourceReference(ContentProperty, "dfuoutok");
				}
				else
				{
					Connected_NEXT.SetResourceReference(ContentProperty, "next");
				}
				Boolean ButtonShow1 = false;
				// An empty version shows as unknown, and the update is offered anyway.
				if (CV1_version == "")
				{
					NowVersionValue.SetResourceReference(TextBlock.TextProperty, "weizhi");
					ButtonShow1 = true;
				}
				else
				{
					NowVersionValue.Text = CV1_version.Replace(",", ".");
					// Compared against the target for the type. Example: type 2 at "1.2.3" against
					// a target of 1.3: the minors are 2 < 3, so the update button is shown.
					Version currentVersion = new Version(GlobalManagercs.language == "de-de" ? CV1_version.Replace(",", ".") : CV1_version);
					if ((CV1_deviceType == 1 && currentVersion < GlobalManagercs.CV1_PRObasestation)
						|| (CV1_deviceType == 2 && currentVersion < GlobalManagercs.CV1_PROhead)
						|| (CV1_deviceType == 3 && currentVersion < GlobalManagercs.CV1_PROcontroller)
						|| (CV1_deviceType == 4 && currentVersion < GlobalManagercs.CV1_Air))
					{
						ButtonShow1 = true;
					}
				}
				NowVersion.SetResourceReference(TextBlock.TextProperty, "nowversion");
				// Types outside 1–4 leave the device label and image unchanged.
				switch (CV1_deviceType)
				{
					case 2: //头盔有线
					case 4: //一体机头盔有线
						Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui");
						if (AirOrhmd == 1)
						{
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/17/gujian-head-connected-air.png"));
						}
						else
						{
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-head-connected.png"));
						}
						if (ButtonShow1)
						{
							// For a head, AirOrhmd 1 compares against the CV1_Air target and any
							// other value against CV1_PROhead.
							if (AirOrhmd == 1)
							{
								NeedUpdate(GlobalManagercs.CV1_Air.ToString());
							}
							else
							{
								NeedUpdate(GlobalManagercs.CV1_PROhead.ToString());
							}
						}
						else
						{
							NoNeedUpdate();
						}
						break;
					case 3://手柄
						if (superMode || setup == 2)
						{
							Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui1");
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-connected.png"));
						}
						else if (setup == 3)
						{
							Connected_Device.SetResourceReference(TextBlock.TextProperty, "Inserttoukui2");
							DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-controller-connected.png"));
						}
						if (ButtonShow1)
						{
							NeedUpdate(GlobalManagercs.CV1_PROcontroller.ToString());
						}
						else
						{
							NoNeedUpdate();
						}
						break;
					case 1://基站
						Connected_Device.SetResourceReference(TextBlock.TextProperty, "Findbase");
						DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-base-connected.png"));
						if (ButtonShow1)
						{
							NeedUpdate(GlobalManagercs.CV1_PRObasestation.ToString());
						}
						else
						{
							NoNeedUpdate();
						}
						break;
				}
			}));
		}

		/// <summary>
		/// CV1全部连接后的界面
		/// </summary>
		private void CV1_Connected_All()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Only the row for the current type is filled. Rows from earlier reports keep
				// their text until SetWaitForDeviceUI clears them.
				CV1_Connected_All_V.Visibility = Visibility.Visible;
				DeviceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/gujian-all-connected.png"));
				CV1_Connected_All_headV.Text = GlobalManagercs.CV1_PROhead.ToString();
				CV1_Connected_All_baseV.Text = GlobalManagercs.CV1_PRObasestation.ToString();
				CV1_Connected_All_hl.Text = GlobalManagercs.CV1_PROcontroller.ToString();
				CV1_Connected_All_hr.Text = GlobalManagercs.CV1_PROcontroller.ToString();
				switch (CV1_deviceType)
				{
					case 1:
					case 7:
						CV1_Connected_baseV.Text = CV1_version;
						CV1_State_base_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-yes.png"));
						// Below the target, the row shows "Wuxian3"; otherwise "Wuxian4". The same
						// rule is applied to every row.
						if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_baseV.Text.Replace(",", ".") : CV1_Connected_baseV.Text) < GlobalManagercs.CV1_PRObasestation)
						{
							//If Machine is Old
							CV1_State_base.SetResourceReference(TextBlock.TextProperty, "Wuxian3");
						}
						else
						{
							CV1_State_base.SetResourceReference(TextBlock.TextProperty, "Wuxian4");
						}
						break;
					case 2:
					case 4:
						CV1_Connected_headV.Text = CV1_version;
						CV1_State_head_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-yes.png"));
						if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_headV.Text.Replace(",", ".") : CV1_Connected_headV.Text) < GlobalManagercs.CV1_PROhead)
						{
							//If Machine is Old
							CV1_State_head.SetResourceReference(TextBlock.TextProperty, "Wuxian3");
						}
						else
						{
							CV1_State_head.SetResourceReference(TextBlock.TextProperty, "Wuxian4");
						}
						// Type 2 shows the head picture and type 4 the air head picture.
						if (CV1_deviceType == 2)
						{
							airorhmd.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-device-head.png"));
						}
						if (CV1_deviceType == 4)
						{
							airorhmd.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-device-head-air.png"));
						}
						break;
					case 5:
						CV1_Connected_hl.Text = CV1_version;
						CV1_State_hl_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-yes.png"));
						if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_hl.Text.Replace(",", ".") : CV1_Connected_hl.Text) < GlobalManagercs.CV1_PROcontroller)
						{
							//If Machine is Old
							CV1_State_hl.SetResourceReference(TextBlock.TextProperty, "Wuxian3");
						}
						else
						{
							CV1_State_hl.SetResourceReference(TextBlock.TextProperty, "Wuxian4");
						}
						break;
					case 6:
						CV1_Connected_hr.Text = CV1_version;
						CV1_State_hr_IMG.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/NH15/cv1pro-ic-yes.png"));
						if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_hr.Text.Replace(",", ".") : CV1_Connected_hr.Text) < GlobalManagercs.CV1_PROcontroller)
						{
							//If Machine is Old
							CV1_State_hr.SetResourceReference(TextBlock.TextProperty, "Wuxian3");
						}
						else
						{
							CV1_State_hr.SetResourceReference(TextBlock.TextProperty, "Wuxian4");
						}
						break;
				}
				// The summary is built only when all four rows have a version.
				if (CV1_Connected_baseV.Text != "" && CV1_Connected_headV.Text != "" && CV1_Connected_hl.Text != "" && CV1_Connected_hr.Text != "")
				{

					// Labels of outdated parts are appended here, but only whether the string is
					// empty is checked.
					string outdated = "";
					if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_baseV.Text.Replace(",", ".") : CV1_Connected_baseV.Text) < GlobalManagercs.CV1_PRObasestation)
					{
						outdated += "基站，";
					}
					if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_headV.Text.Replace(",", ".") : CV1_Connected_headV.Text) < GlobalManagercs.CV1_PROhead)
					{
						outdated += "头盔定位器，";
					}
					if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_hl.Text.Replace(",", ".") : CV1_Connected_hl.Text) < GlobalManagercs.CV1_PROcontroller)
					{
						outdated += "左手柄，";
					}
					if (new Version(GlobalManagercs.language == "de-de" ? CV1_Connected_hr.Text.Replace(",", ".") : CV1_Connected_hr.Text) < GlobalManagercs.CV1_PROcontroller)
					{
						outdated += "右手柄，";
					}
					// Every part is current, so only a forced update is offered. Otherwise the
					// normal update button appears.
					if (outdated == "")
					{
						CV1_Connected_All_Tip.SetResourceReference(TextBlock.TextProperty, "CV1_PreUpdate2");
						CV1_Connected_All_V_forceupdate.SetResourceReference(TextBlock.TextProperty, "forceupdate");
						CV1_Connected_All_V_forceupdate.Visibility = Visibility.Visible;
					}
					else
					{
						CV1_Connected_All_Tip.SetResourceReference(TextBlock.TextProperty, "CV1_PreUpdate");
						CV1_Connected_All_V_updatebegin.Visibility = Visibility.Visible;
					}
				}
				else
				{
					// Some rows are still missing, so the user is offered to continue upgrading.
					CV1_Connected_All_V_forceupdate.SetResourceReference(TextBlock.TextProperty, "Continueupgrading");
					CV1_Connected_All_V_forceupdate.Visibility = Visibility.Visible;
					CV1_Connected_All_Tip.SetResourceReference(TextBlock.TextProperty, "CV1_PreUpdate1");
				}
			}));
		}

		/// <summary>
		/// 需要更新界面
		/// </summary>
		/// <param name="version"></param>
		private void NeedUpdate(string version)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Writes the target into the new-version field and shows the update button.
				NewVersionValue.Text = version.Replace(",", ".");
				updatebegin.Visibility = Visibility.Visible;
				NewVersion.Visibility = Visibility.Visible;
				NewVersionValue.Visibility = Visibility.Visible;
			}));
		}

		/// <summary>
		/// 不需要更新界面
		/// </summary>
		/// <param name="version"></param>
		private void NoNeedUpdate(string version = "")
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Hides the new-version line. A non-empty version replaces the current-version
				// text, and the forced update button appears. NEXT is shown only outside super
				// mode.
				NewVersion.Visibility = Visibility.Hidden;
				NewVersionValue.Visibility = Visibility.Hidden;
				NowVersion.SetResourceReference(TextBlock.TextProperty, "nowversion1");
				if (version != "")
				{
					NowVersionValue.Text = version.Replace(",", ".");
				}
				forceupdate.Visibility = Visibility.Visible;
				if (!superMode)
				{
					Connected_NEXT.Visibility = Visibility.Visible;
				}
			}));
			// Set at once on the calling thread, not in the queued action, so NEXT is unblocked
			// before the screen changes.
			DFUOUT = true;
		}

		/// <summary>
		/// 更新还是强制更新判断
		/// </summary>
		/// <param name="currentVersion"></param>
		/// <returns></returns>
		public Boolean ButtonShow(Version currentVersion)
		{
			// Returns true when the current version is below the target for the device type.
			// Hardware 2 compares a head with T2_late_hmd; every other hardware value uses
			// T2PRO_late_hmd. Controllers and base use the same targets in both branches. Example:
			// hardware 3, type 1, version 1.4 against a target of 1.5 → true. Unknown types return
			// false.
			if (GlobalManagercs.DeviceIDST.HardwareVId == 2)
			{
				if (GlobalManagercs.DeviceIDST.deviceTypeID == 1 && currentVersion < GlobalManagercs.T2_late_hmd)
				{
					return true;
				}
				else if ((GlobalManagercs.DeviceIDST.deviceTypeID == 2 && currentVersion < GlobalManagercs.T2PRO_late_controller))
				{
					return true;
				}
				else if ((GlobalManagercs.DeviceIDST.deviceTypeID == 3 && currentVersion < GlobalManagercs.T2PRO_late_controller))
				{
					return true;
				}
				else if (GlobalManagercs.DeviceIDST.deviceTypeID == 4 && currentVersion < GlobalManagercs.T2_BASE_Version)
				{
					return true;
				}
			}
			else
			{
				if (GlobalManagercs.DeviceIDST.deviceTypeID == 1 && currentVersion < GlobalManagercs.T2PRO_late_hmd)
				{
					return true;
				}
				else if ((GlobalManagercs.DeviceIDST.deviceTypeID == 2 && currentVersion < GlobalManagercs.T2PRO_late_controller))
				{
					return true;
				}
				else if ((GlobalManagercs.DeviceIDST.deviceTypeID == 3 && currentVersion < GlobalManagercs.T2PRO_late_controller))
				{
					return true;
				}
				else if (GlobalManagercs.DeviceIDST.deviceTypeID == 4 && currentVersion < GlobalManagercs.T2_BASE_Version)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 升级开始
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Types other than 0 and 9 are flashed through m_ValrevioMan; the rest go through DFU
			// with the native library.
			if (CV1_deviceType != 0 && CV1_deviceType != 9)
			{
				// The CV1 path: show the updating screen and let m_ValrevioMan flash. Progress and
				// results come back through UImsgShow.
				logger.Info("Mainwindow-CV1_PRO开始升级");
				UpdateUI(ProcessState.Updating);
				m_ValrevioMan.StartUpdate();
			}
			else
			{
				// The flags are set before any search restarts. A DFU name that arrives afterwards
				// is then taken as the device entering DFU (enterdfu), not offered as a new
				// device.
				DFUOUT = false;
				finishok = false;
				finish = false;
				enterdfu = false;
				if (update == 1)
				{
					// update 1: the connected HID device is asked to switch to DFU. Its name then
					// comes through DesFunc.
					DLLManager.EnterDFU();
				}
				else if (update == 2) //头盔
				{
					// Head: the hardware value is taken from the first logged "type*hardware*…"
					// line of type 1. Example: "1*4*2*5" gives HardwareVId 4, and GetNOLOdevice
					// then picks T2PRO_GD_HEAD.
					GlobalManagercs.DeviceIDST.deviceTypeID = 1;
					var dfuslst = log.Read();
					for (int i = 0; i < dfuslst.Count; i++)
					{
						var items = dfuslst[i].Split('*');
						if (items.Length == 4)
						{
							if (items[0].Trim() == "1")  
							{
								GlobalManagercs.DeviceIDST.HardwareVId = Convert.ToInt32(items[1].Trim());  //设置ST或者GD
								break;																	//1的DFU只有一个ST或者GD
							}
						}
					}
					if (GlobalManagercs.DeviceIDST.HardwareVId == 0)
					{
						//版本不正确强制ST
						GlobalManagercs.DeviceIDST.HardwareVId = 3;
					}
				}
				else if (update == 3) //手柄
				{
					// Controller and base only set the type; GetNOLOdevice reads the rest from the
					// DFU name.
					GlobalManagercs.DeviceIDST.deviceTypeID = 2;
					logger.Info("DFU手柄设置设备ID:GlobalManagercs.DeviceIDST.deviceTypeID = 2");
				}
				else if (update == 4) //基站
				{
					GlobalManagercs.DeviceIDST.deviceTypeID = 4;
					logger.Info("DFU基站设置设备ID:GlobalManagercs.DeviceIDST.deviceTypeID = 4");
				}
				if (DLLManager.Is_Search_dfu())
				{
					DLLManager.SearchGDDFU();
					DLLManager.SearchSTDFU();
				}
				// SearchDFU waits for enterdfu on its own thread, so the dispatcher stays free to
				// show the updating screen.
				searchDFU = new Thread(new ThreadStart(SearchDFU));
				searchDFU.Start();
				UpdateUI(ProcessState.Updating);
			}
		}

		/// <summary>
		/// 手动circle强制DFU升级需求状态
		/// </summary>
		private void SearchDFU()
		{
			// Polls once a second. Each tick tests the 20 s limit before it tests enterdfu;
			// reaching the limit ends in UpdateFail.
			int SearchTime = 0;
			while (true)
			{
				Thread.Sleep(1000);
				SearchTime = SearchTime + 1000;
				if (SearchTime >= 20000)
				{
					logger.Info("==========20s后还没能获取到DFU====");
					UpdateUI(ProcessState.UpdateFail);
					break;
				}
				if (enterdfu)
				{
					// Passes the latest DFU name to start the flash; the loop ends either way.
					DFUTYPE(dfuDeviceName);
					break;
				}
			}

		}

		/// <summary>
		/// 进入dfu模式
		/// </summary>
		/// <param name="args"></param>
		public void DFUTYPE(params object[] args)
		{
			// Runs on the SearchDFU thread. The first argument is the DFU name; the file chosen
			// for it is passed to UpdateVALREVIO.
			string str = (String)args[0];
			logger.Info("Mainwindow-获取到DFU名称:" + str);
			UpdateVALREVIO(GetNOLOdevice(str));
		}

		/// <summary>
		/// DFU文件选择
		/// </summary>
		/// <param name="str">DFU名称</param>
		/// <returns>返回升级文件</returns>
		private string GetNOLOdevice(string str)
		{
			string fs = "";
			// Splits the name on '_'. At most one part means there is no readable prefix, and the
			// file is chosen from the stored IDs.
			string[] g = str.Split('_');
			dfuname = str;
			//处理未乱码字节码
			if (g.Length <= 1)
			{
				//都没有，默认
				if (GlobalManagercs.DeviceIDST.deviceTypeID == 0)
				{
					// No type recorded: update 4 falls back to the base file and update 3 to the
					// controller file. Any other update leaves the result empty.
					logger.Info("hid->dfu impossible!");
					if (update == 4) //基站
					{
						fs = GlobalManagercs.T2_BASE;
						currentUpdateDevice = 2;
						logger.Info("hid->dfu impossible!DFU基站插入");
					}
					if (update == 3) //手柄
					{
						fs = GlobalManagercs.T2_HAND;
						currentUpdateDevice = 3;
						logger.Info("hid->dfu impossible!DFU手柄插入");
					}
				}
				else
				{
					switch (GlobalManagercs.DeviceIDST.deviceTypeID)
					{
						case 1: //头盔
							// Hardware 2, 3 or 4 picks the head file. Any other value leaves the
							// result empty and no flash starts.
							if (GlobalManagercs.DeviceIDST.HardwareVId == 2) //如果是2代
							{
								fs = GlobalManagercs.T2_HEAD;
								currentUpdateDevice = 1;
							}
							else if (GlobalManagercs.DeviceIDST.HardwareVId == 3) //3 STM 2代用T2PRO
							{
								fs = GlobalManagercs.T2PRO_ST_HEAD;
								currentUpdateDevice = 1;
							}
							else if (GlobalManagercs.DeviceIDST.HardwareVId == 4) //4 GD 2代用T2PRO
							{
								fs = GlobalManagercs.T2PRO_GD_HEAD;
								currentUpdateDevice = 1;
							}
							break;
						case 2: //左手柄
							fs = GlobalManagercs.T2_HAND;
							currentUpdateDevice = 3;
							break;
						case 3: //右手柄
							fs = GlobalManagercs.T2_HAND;
							currentUpdateDevice = 3;
							break;
						case 4: //基站
							fs = GlobalManagercs.T2_BASE;
							currentUpdateDevice = 2;
							break;
					}
				}
			}
			else
			{
				// The first character after the underscore is the device digit. Example: "GD_1ab"
				// splits into "GD" and "1ab" and gives T2PRO_GD_HEAD with device 1. "ST_3ab" gives
				// T2_HAND with device 3.
				if (g[0] == "GD")
				{
					//T2PRO头盔硬件值为1
					if (g[1].Substring(0, 1) == "1")
					{
						fs = GlobalManagercs.T2PRO_GD_HEAD;
						currentUpdateDevice = 1;
					}
				}
				else
				{
					//ST									
					//T2PRO头盔硬件值为1
					if (g[1].Substring(0, 1) == "1")  //插头盔加载T2pro
					{
						fs = GlobalManagercs.T2PRO_ST_HEAD;
						currentUpdateDevice = 1;
					}
					//右手柄硬件值为3 或 左手柄2
					if (g[1].Substring(0, 1) == "2")
					{
						fs = GlobalManagercs.T2_HAND;
						currentUpdateDevice = 3;
					}
					if (g[1].Substring(0, 1) == "3")
					{
						fs = GlobalManagercs.T2_HAND;
						currentUpdateDevice = 3;
					}
				}
				//基站4
				if (g[1].Substring(0, 1) == "4")
				{
					// Digit 4 selects the base file after either prefix branch.
					fs = GlobalManagercs.T2_BASE;
					currentUpdateDevice = 2;
				}
			}
			// An empty result makes UpdateVALREVIO return without flashing.
			return fs;
		}

		/// <summary>
		/// 设备升级
		/// </summary>
		/// <param name="str"></param>
		private void UpdateVALREVIO(string str)
		{
			if (str =="")
			{
				return;
			}
			logger.Info("Mainwindow-更新文件:" + GlobalManagercs.firmwareFilePath + str);
			// The path is firmwareFilePath plus the chosen name. A name containing "GD" goes to
			// the GD routine and any other name to the ST routine.
			if (str.Contains("GD"))
			{
				DLLManager.UpgradeValrevioGDHardware(new StringBuilder(GlobalManagercs.firmwareFilePath + str), ref filter);
			}
			else
			{
				DLLManager.UpgradeValrevioSTHardware(new StringBuilder(GlobalManagercs.firmwareFilePath + str), ref filter);
			}

			// The progress worker starts after the upgrade call returns and runs until finish
			// becomes true.
			updateFilter = new Thread(new ThreadStart(UpdateFilter));
			updateFilter.Start();
		}

		/// <summary>
		/// 升级成功界面
		/// </summary>
		private void SetUpdateSuccess()
		{
			// While showSuccess is set, UImsgShow does not re-lay out the screen on a reconnect.
			// NEXT_Click and ChongXinShengJi_Click clear it.
			showSuccess = true;
			DeviceImage.Visibility = Visibility.Visible;
			UpdateSuccess.Visibility = Visibility.Visible;
			UpdateSuccess_NEXT.Visibility = Visibility.Visible;
			if (superMode)
			{
				// Super mode returns here, so the ID reset at the end of the method is skipped.
				UpdateSuccess_NEXT.SetResourceReference(ContentProperty, "dfuoutok");
				tip2_1.SetResourceReference(Run.TextProperty, "SuperModeSucess");
				tip2_2.Text = "";
				tip2_3.Text = "";
				return;
			}
			else
			{
				// Page 3 is the last page. NEXT is replaced by Close and update-again
				// (ChongXinShengJi).
				if (setup == 3)
				{
					UpdateSuccess_NEXT.Visibility = Visibility.Hidden;
					UpdateSuccess_Close.Visibility = Visibility.Visible;
					ChongXinShengJi.Visibility = Visibility.Visible;
				}
				else
				{
					UpdateSuccess_NEXT.SetResourceReference(ContentProperty, "next");
				}
				if (setup == 0)
				{
					tip2_1.SetResourceReference(Run.TextProperty, "gengxinchenggong");
					tip2_2.Text = "";
					tip2_3.Text = "";
				}
				else if (setup == 1)
				{
					tip2_1.SetResourceReference(Run.TextProperty, "gengxinchenggong0");
					tip2_2.Text = "";
					tip2_3.Text = "";
				}
				else if (setup == 2)
				{
					tip2_1.SetResourceReference(Run.TextProperty, "gengxinchenggong1");
					tip2_2.Text = "";
					tip2_3.Text = "";
				}
				else if (setup == 3)
				{
					tip2_1.SetResourceReference(Run.TextProperty, "gengxinchenggong2");
					tip2_2.SetResourceReference(TextBlock.TextProperty, "gengxinchenggong0_1");
					tip2_3.SetResourceReference(Run.TextProperty, "gengxinchenggong0_2");
				}
			}
			//升级成功清空硬件软件容器 和DFU设备硬件软件相同 只升级MCU没有升级ST和GD需要持续升级
			GlobalManagercs.ValrevioDeviceVIDT = new ValrevioDeviceVID();
			GlobalManagercs.DeviceIDST = new DeviceIDS();
			logger.Info("设置设备ID为空NoloDeviceVIDT=0&DeviceIDST=0:SetUpdateSuccess");
		}

		/// <summary>
		/// CV1_升级成功界面
		/// </summary>
		private void CV1_SetUpdateSuccess()
		{
			// Shows the CV1 success panel over the device image.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				DeviceImage.Visibility = Visibility.Visible;
				CV1_Success.Visibility = Visibility.Visible;
			}));
		}

		/// <summary>
		/// 注册窗口消息处理
		/// </summary>
		private void EnableWndProc()
		{
			// Hooks WndProc into this window's message loop when an HwndSource exists.
			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			if (null != source)
			{
				source.AddHook(new HwndSourceHook(WndProc));
			}
		}

		public void ShowMainWindow()
		{
			// Restores a minimized window, then shows it and brings it to the front.
			this.WindowState = WindowState.Normal;
			this.Show();
			this.Activate();
			this.Focus();
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			//更新显示
			if (msg == 0x0400 + 1)
			{
				ShowMainWindow();
			}
			return hwnd;
		}

		/// <summary>
		/// 升级失败提示界面
		/// </summary>
		private void SetUpdateFail()
		{
			try
			{
				// IDs and flags are reset so the next device is treated as fresh. UpdateUI queues
				// the waiting screen before the guide is queued, so that screen is laid out before
				// the modal guide opens.
				logger.Info("设置设备ID为空NoloDeviceVIDT=0&DeviceIDST=0:SetUpdateFail");
				GlobalManagercs.DeviceIDST = new DeviceIDS();
				GlobalManagercs.ValrevioDeviceVIDT = new ValrevioDeviceVID();
				UpdateUI(ProcessState.WaitForDevice);
				if (DLLManager.Is_Search_dfu())
				{
					DLLManager.SearchGDDFU();
					DLLManager.SearchSTDFU();
				}
				finishok = true;
				finish = true;
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					DeviceImage.Visibility = Visibility.Visible;
					string guideFile = "";
					// Chooses a recovery guide animation. The language decides the file set, and
					// any language other than Chinese or English gets the _jp files. In super mode
					// currentUpdateDevice selects head (1), base (2) or controller (other).
					// Otherwise setup selects 0 head, 1 base or the controller guide.
					if (GALDANIA.Properties.Settings.Default.language == "Chinese")
					{
						if (superMode)
						{
							if (currentUpdateDevice == 1)
							{
								guideFile = "Assets/recover_hmd_guid_bmp_zh.gif";
							}
							else if (currentUpdateDevice == 2)
							{
								guideFile = "Assets/basechinese.gif";
							}
							else
							{
								guideFile = "Assets/recover_controller_guid_bmp_zh.gif";
							}
						}
						else
						{
							if (setup == 0)
							{
								guideFile = "Assets/recover_hmd_guid_bmp_zh.gif";
							}
							else if (setup == 1)
							{
								guideFile = "Assets/basechinese.gif";
							}
							else
							{
								guideFile = "Assets/recover_controller_guid_bmp_zh.gif";
							}
						}
					}
					else if (GALDANIA.Properties.Settings.Default.language == "English")
					{
						if (superMode)
						{
							if (currentUpdateDevice == 1)
							{
								guideFile = "Assets/recover_hmd_guid_bmp.gif";
							}
							else if (currentUpdateDevice == 2)
							{
								guideFile = "Assets/baseenglish.gif";
							}
							else
							{
								guideFile = "Assets/recover_controller_guid_bmp.gif";
							}
						}
						else
						{
							if (setup == 0)
							{
								guideFile = "Assets/recover_hmd_guid_bmp.gif";
							}
							else if (setup == 1)
							{
								guideFile = "Assets/baseenglish.gif";
							}
							else
							{
								guideFile = "Assets/recover_controller_guid_bmp.gif";
							}
						}
					}
					//日文
					else
					{
						if (superMode)
						{
							if (currentUpdateDevice == 1)
							{
								guideFile = "Assets/recover_hmd_guid_bmp_jp.gif";
							}
							else if (currentUpdateDevice == 2)
							{
								guideFile = "Assets/basejp.gif";
							}
							else
							{
								guideFile = "Assets/recover_controller_guid_bmp_jp.gif";
							}
						}
						else
						{
							if (setup == 0)
							{
								guideFile = "Assets/recover_hmd_guid_bmp_jp.gif";
							}
							else if (setup == 1)
							{
								guideFile = "Assets/basejp.gif";
							}
							else
							{
								guideFile = "Assets/recover_controller_guid_bmp_jp.gif";
							}
						}
					}
					// ShowDialog keeps this queued action open until the guide is closed.
					GALDANIA.Dialogs.TipContent1 ts = new GALDANIA.Dialogs.TipContent1(AppDomain.CurrentDomain.BaseDirectory + guideFile, setup, currentUpdateDevice, superMode);
					ts.ShowDialog();
				}));
			}
			catch (Exception m)
			{
				logger.Info(m.Message);
			}
		}

		/// <summary>
		/// 升级进度条显示
		/// </summary>
		private void UpdateFilter()
		{
			// The bar is not driven by the device. Each second it advances in steps of 2, so it
			// reaches about 100 at 50 s. It stops when another path sets finish, or when MsgFunc
			// aborts the thread.
			int TIME = 1;
			logger.Info("进度条开始加载！");
			while (!finish)
			{
				Thread.Sleep(1000);
				Dispatcher.BeginInvoke(new Action(() =>
				{
					updateProgress.Value = TIME * 2;
				}));
				TIME++;
				// After 50 ticks with no result, the flash is declared failed. The flags are
				// restored and the library is told the flash is over.
				if (TIME > 50)
				{
					finish = true;
					finishok = true;
					DLLManager.SuccessOver();
					UpdateUI(ProcessState.UpdateFail);
					logger.Info("升级失败50s还未升级完成");
					break;
				}
			}
			logger.Info("结束升级进度条");
		}

		/// <summary>
		/// 简体中文
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			// Saves the choice in settings and applies it. CloseALL writes the settings to disk.
			GALDANIA.Properties.Settings.Default.language = "Chinese";
			App.UpdateLanguage();
		}
		/// <summary>
		/// 英文
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Click_3(object sender, RoutedEventArgs e)
		{
			GALDANIA.Properties.Settings.Default.language = "English";
			App.UpdateLanguage();
		}

		/// <summary>
		/// 升级完成或者升级失败点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NEXT_Click(object sender, RoutedEventArgs e)
		{
			// Clearing showSuccess lets device reports re-lay out the screen again.
			showSuccess = false;
			// During a DFU flash, DFUOUT is false, and the DFU_OUT dialog stops the user from
			// moving on.
			if(DFUOUT == false)
			{
				new DFU_OUT().ShowDialog();
				return;
			}
			if (superMode)
			{
				// Super mode always returns to page 0. Otherwise the pages advance 0→1→2→3, and
				// from 3 the success screen is shown again.
				setup = 0;
			}
			else if (setup == 0)
			{
				setup = 1;
			}
			else if (setup == 1)
			{
				setup = 2;
			}
			else if (setup == 2)
			{
				setup = 3;
			}
			else if (setup == 3)
			{
				UpdateUI(ProcessState.UpdateSuccess);
				return;
			}
			// Reset so the next connection is treated as fresh and not as a reconnect after a
			// flash.
			finishok = true;
			finish = true;
			update = 0;
			// For a CV1 device, go back to waiting. For others, a device that already matched the
			// new page in ConnectVALREVIODevice is shown as connected right away with update 1,
			// using the IDs read then.
			if (CV1_deviceType != 0)
			{
				UpdateUI(ProcessState.WaitForDevice);
			}
			else
			{
				if (finishnofinishok)
				{
					Console.WriteLine("***.UpdateUI(ProcessState.Connected)");
					update = 1;
					UpdateUI(ProcessState.Connected);
				}
				else
				{
					Console.WriteLine("***.UpdateUI(ProcessState.WaitForDevice)");
					UpdateUI(ProcessState.WaitForDevice);
				}
			}
			finishnofinishok = false;
			// Restarts both DFU searches when Is_Search_dfu reports true.
			if (DLLManager.Is_Search_dfu())
			{
				DLLManager.SearchGDDFU();
				DLLManager.SearchSTDFU();
			}
		}

		/// <summary>
		/// 关闭全部
		/// </summary>
		public void CloseALL()
		{
			try
			{
				// The native close and the settings save run in a try, so a failure there does not
				// stop the exit below.
				DLLManager.close_Valrevio_Device();
				DLLManager.Close_Search_Dfu();
				GALDANIA.Properties.Settings.Default.Save();
			}
			catch (Exception)
			{
			}
			// Both workers are aborted before Environment.Exit ends the process.
			if (searchDFU != null)
			{
				logger.Info("********hid update in dfu stop ！");
				searchDFU.Abort();
			}
			if (updateFilter != null)
			{
				logger.Info("*********progress stop loading！");
				updateFilter.Abort();
			}
			Environment.Exit(0);
		}

		/// <summary>
		/// 需要怎么连接打开网页
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tip2_2_Click(object sender, RoutedEventArgs e)
		{
			string link = "";
			// Picks one of four help pages from the language (Chinese or any other) and AirOrhmd,
			// then opens it.
			if (GALDANIA.Properties.Settings.Default.language == "Chinese")
			{
				if (AirOrhmd == 1)
				{
					link = "https://www.vendor.example/air_pairing?lang=zh_CN";
				}
				else
				{
					link = "https://www.vendor.example/pairing";
				}
			}
			else
			{
				if (AirOrhmd == 1)
				{
					link = "https://www.vendor.example/air_pairing?lang=en_US";
				}
				else
				{
					link = "https://www.vendor.example/pairing?lang=en_US";
				}
			}
			ProcessStart(link);
		}

		public void ProcessStart(string url)
		{
			try
			{
				// Process.Start with an address opens it through the shell. On failure, a message
				// box shows the address to visit by hand.
				Process.Start(url);
			}
			catch (Exception)
			{
				MessageBox.Show("If you do not find a browser, please manually visit URLs." + url);
			}
		}

		/// <summary>
		/// 日文
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void jp_Click(object sender, RoutedEventArgs e)
		{
			GALDANIA.Properties.Settings.Default.language = "Japan";
			App.UpdateLanguage();
		}

		/// <summary>
		/// 找不到设备时提示点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Msgbtn_Click(object sender, RoutedEventArgs e)
		{
			// Shows the waiting screen again, which also restarts the not-found timer.
			UpdateUI(ProcessState.WaitForDevice);
		}
		/// <summary>
		/// 其他——升级弹出不打开文件成功但是升级失败的弹出
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Click_4(object sender, RoutedEventArgs e)
		{
			// Same as the retry button: back to the waiting screen.
			UpdateUI(ProcessState.WaitForDevice);
		}
		private void Connected_Close_Click(object sender, RoutedEventArgs e)
		{
			CloseALL();
		}

		//基站头盔手柄
		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			// Any checked radio button enables Next on the manual type panel.
			STMicroelectronics_next.IsEnabled = true;
		}
		private void STMicroelectronics_next_Click(object sender, RoutedEventArgs e)
		{
			// The IDs are cleared, so SetConnected finds both version parts zero, shows the
			// version as unknown and offers the update. The checked radio button sets update to 2
			// head, 3 controller or 4 base.
			logger.Info("设置设备ID为空NoloDeviceVIDT=0&DeviceIDST=0:STMicroelectronics_next_Click");
			GlobalManagercs.ValrevioDeviceVIDT = new ValrevioDeviceVID();
			GlobalManagercs.DeviceIDST = new DeviceIDS();
			if (Rhmd.IsChecked.Value == true)
			{
				update = 2;
			}
			if (Rcontrol.IsChecked.Value == true)
			{
				update = 3;
			}
			if (Rbase.IsChecked.Value == true)
			{
				update = 4;
			}
			UpdateUI(ProcessState.Connected);
		}
		private void Button_Click_5(object sender, RoutedEventArgs e)
		{
			// First choice 0 (non-air). ChoiceDe is hidden first, because UpdateUI drops every
			// request while it is visible.
			ChoiceDe.Visibility = Visibility.Hidden;
			SetFirst(0);
			// In super mode the combo box is reset to normal and the method returns without asking
			// for WaitForDevice itself.
			if (superMode)
			{
				Togglebtn.SelectedIndex = 0;
				superMode = false;
				return;
			}
			UpdateUI(ProcessState.WaitForDevice);

		}
		private void Button_Click_6(object sender, RoutedEventArgs e)
		{
			// First choice 1 (air), with the same flow as Button_Click_5.
			ChoiceDe.Visibility = Visibility.Hidden;
			SetFirst(1);
			if (superMode)
			{
				Togglebtn.SelectedIndex = 0;
				superMode = false;
				return;
			}
			UpdateUI(ProcessState.WaitForDevice);
		}

		/// <summary>
		/// 重置选择状态
		/// </summary>
		/// <param name="num"></param>
		private void SetFirst(int num)
		{
			// Back to the head page with no update branch chosen. num becomes AirOrhmd.
			update = 0;
			setup = 0;
			AirOrhmd = num;
		}

		/// <summary>
		/// 头盔基站
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BackSelect_Click(object sender, RoutedEventArgs e)
		{
			// Clears the choice and shows ChoiceDe again. From then on UpdateUI ignores device
			// states until the user picks.
			SetFirst(0);
			UpdateUI(ProcessState.FirstOpen);
		}

		/// <summary>
		/// SuperMode开关选择
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Togglebtn_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 0 is normal mode and any other index is super mode. The page and update branch
			// are reset, and the searches restart.
			if ((sender as System.Windows.Controls.ComboBox).SelectedIndex == 0)
			{
				superMode = false;
			}
			else
			{
				superMode = true;
			}
			update = 0;
			setup = 0;
			UpdateUI(ProcessState.WaitForDevice);
			if (DLLManager.Is_Search_dfu())
			{
				DLLManager.SearchGDDFU();
				DLLManager.SearchSTDFU();
			}
		}
		/// <summary>
		/// CV1连接后点进度条  
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void CV1_Connected_All_V_updatebegin_Click(object sender, RoutedEventArgs e)
		{
			// Both start buttons are hidden so the update cannot be started twice, and the overall
			// bar is shown.
			CV1_Connected_All_V_updatebegin.Visibility = Visibility.Hidden;
			CV1_Connected_All_V_forceupdate.Visibility = Visibility.Hidden;
			updateProgressall.Visibility = Visibility.Visible;
			m_ValrevioMan.StartUpdate();
		}

		/// <summary>
		/// 屏蔽按键
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Marks every key press handled during the preview pass, so no control in the window
			// gets keyboard input.
			e.Handled = true;
		}

		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Shown only on the page-3 success screen. It works like NEXT_Click, but page 3 wraps to 0
		/// instead of showing success again.
		/// </summary>
		private void ChongXinShengJi_Click(object sender, RoutedEventArgs e)
		{
			showSuccess = false;
			if (DFUOUT == false)
			{
				new DFU_OUT().ShowDialog();
				return;
			}

			if (superMode)
			{
				setup = 0;
			}
			else if (setup == 0)
			{
				setup = 1;
			}
			else if (setup == 1)
			{
				setup = 2;
			}
			else if (setup == 2)
			{
				setup = 3;
			}
			else if (setup == 3)
			{
				setup = 0;
			}
			finishok = true;
			finish = true;
			update = 0;
			if (CV1_deviceType != 0)
			{
				UpdateUI(ProcessState.WaitForDevice);
			}
			else
			{
				if (finishnofinishok)
				{
					Console.WriteLine("***.UpdateUI(ProcessState.Connected)");
					update = 1;
					UpdateUI(ProcessState.Connected);
				}
				else
				{
					Console.WriteLine("***.UpdateUI(ProcessState.WaitForDevice)");
					UpdateUI(ProcessState.WaitForDevice);
				}
			}
			finishnofinishok = false;
			if (DLLManager.Is_Search_dfu())
			{
				DLLManager.SearchGDDFU();
				DLLManager.SearchSTDFU();
			}
		}
	}
}
