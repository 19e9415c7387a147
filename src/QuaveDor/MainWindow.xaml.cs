/*
 * Runs an update session in a window. The constructor asks an HTTP info service for the update
 * server address and release notes, then picks the port. It then subscribes handlers to the
 * updater's events and starts the updater. Each handler moves onto the window's dispatcher thread
 * before it touches controls, and fileCount, stored by the count handler, feeds the later
 * messages. When no files need updating, or the update completes, a one-second timer closes the
 * window with startAppAfterClose set. A disruption closes it with the flag cleared. On closing,
 * the callback executable in the parent folder starts only when the flag is set.
 */
using ESFramework.OAUS;
using ESFramework.OAUS.Core.Classess;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using System.Threading;
using ESBasic.Helpers;
using ESBasic.Net;
using ESFramework.OAUS.Core;

namespace QuaveDor
{
    public partial class MainWindow : Window
    {
        private AutoUpdater.Updater updater;
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, which is why TimeUp marshals itself onto the
        /// dispatcher.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        private int fileCount;
        /// <summary>
        /// Built in the constructor from the parent of the base directory and callBackExeName;
        /// Window_Closing_1 starts this file only if it exists.
        /// </summary>
        private string callBackPath = "";
        private string callBackExeName;
        /// <summary>
        /// Stays in use when the info request, its JSON parsing or the "ip" lookup throws, since
        /// the inner catch swallows the failure.
        /// </summary>
        private string serverIP = "203.0.113.20";
        /// <summary>
        /// InitServerInfo overwrites this before the updater is created.
        /// </summary>
        private int serverPort = 4550;
        /// <summary>
        /// Only TimeUp sets this to true; every other close path leaves it false or clears it, so
        /// the callback executable is not started.
        /// </summary>
        private bool startAppAfterClose = false;
        private string _callBackExeName = "VALREVIO_HOME.exe";
        /// <summary>
        /// Limits the progress text to one refresh per second while the bar updates on every event.
        /// </summary>
        private DateTime lastShowTime = DateTime.Now;
        public MainWindow()
        {
            InitializeComponent();
            try
            {
                //init webservice ip
                try
                {
                    // The base address comes from the "HomeInfoAddress" app setting. A body that
                    // is not a JSON object fails the JObject cast, and the inner catch then keeps
                    // the default address.
                    string tempResources = GetResponseString(CreateGetHttpResponse(System.Configuration.ConfigurationManager.AppSettings["HomeInfoAddress"] + "getValueByType?type=1"));
                    JObject jObjectResourceInfo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(tempResources);
                    serverIP = jObjectResourceInfo["ip"].ToString();
                    // Release notes are fetched only when both version fields are non-empty;
                    // otherwise the text boxes keep their markup contents.
                    if (CommonHelper.versioncode!="" && CommonHelper.version != "")
                    {
                        VersionInfo1.Text = CommonHelper.version; 
                        string language = "zh_CN";
                        // The culture name is lowercased before matching, so "zh-CN" selects zh_CN
                        // and a culture such as "en-GB" selects en_US.
                        if (Thread.CurrentThread.CurrentCulture.Name.ToLower().Contains("zh-cn"))
                        {
                            language = "zh_CN";
                        }
                        else
                        {
                            language = "en_US";
                        }
                        string tempHomeInfo = GetResponseString(CreateGetHttpResponse(System.Configuration.ConfigurationManager.AppSettings["HomeInfoAddress"] + "queryHomeInfo?language=" + language + "&versioncode=" + CommonHelper.versioncode));
                        JObject jObjectHomeInfo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(tempHomeInfo);
                        // The nested entry holds JSON as a string, so it is parsed a second time
                        // to reach its fields.
                        JObject jObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jObjectHomeInfo["PCValrevioHome"].ToString());

                        // Notes are separated by '#'. For example, "Fix A#Fix B##" splits into
                        // "Fix A", "Fix B" and two empty strings, and the Trim check skips the
                        // empties.
                        string[] tempNoteArray = jObject["updatedinstruction"].ToString().Split('#');
                        VersionInfo3.Text = jObject["versionname"].ToString();
                        VersionInfo2.Document.Blocks.Clear();
                        for (int i = 0; i < tempNoteArray.Length; i++)
                        {
                            if (tempNoteArray[i].Trim() != "")
                            {
                                Paragraph para = new Paragraph();
                                para.Margin = new Thickness(10, 0, 0, 0);
                                para.Padding = new Thickness(0, 10, 0, 0);
                                para.Inlines.Add(tempNoteArray[i]);
                                VersionInfo2.Document.Blocks.Add(para);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                 
                }
                // A failure here is ignored, leaving serverPort at its field value of 4550.
                try
                {
                    InitServerInfo();
                }
                catch (Exception)
                {
                }
                // Created only after serverIP and serverPort are final, because they are passed in
                // here.
                updater = new AutoUpdater.Updater(serverIP, serverPort);
                this.updater.ToBeUpdatedFilesCount += updater_ToBeUpdatedFilesCount;
                this.updater.UpdateStarted += updater_UpdateStarted;
                this.updater.FileToBeUpdated += updater_FileToBeUpdated;
                this.updater.CurrentFileUpdatingProgress += updater_CurrentFileUpdatingProgress;
                this.updater.UpdateDisruptted += updater_UpdateDisruptted;
                this.updater.UpdateCompleted += updater_UpdateCompleted;
                this.updater.ConnectionInterrupted += updater_ConnectionInterrupted;
                this.updater.UpdateContinued += updater_UpdateContinued;
                // The timer is the pause between the final message and the close that launches the
                // callback.
                timer.Interval = 1000;
                timer.Elapsed += timer_Tick;
                DirectoryInfo dinfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                callBackExeName = _callBackExeName;
                // For example, an updater running from C:\App\Updater points this at C:\App
                // followed by the callback name.
                callBackPath = dinfo.Parent.FullName + "\\" + callBackExeName;
                this.label1.Content = Application.Current.Resources["InitialInformation"] as string;
                // Stays hidden until ShowMessage(2) reveals it when the update starts.
                this.progressBar1.Visibility = Visibility.Hidden;
                // All subscriptions are attached before this call, so the handlers are in place
                // when the updater begins.
                this.updater.Start();

            }
            catch (Exception)
            {
                // This runs for failures outside the two inner try blocks. Closing is deferred
                // through the dispatcher, as the comment below explains.
                MessageBox.Show(Application.Current.Resources["Error"] as string);
                // Closed once the application has shown the window; a window closed in its
                // constructor cannot be shown.
                this.Dispatcher.BeginInvoke(new Action(this.Close));
            }
        }
        /// <summary>
        /// The presence of a marker file chooses port 4546 over 4550; any exception leaves the
        /// previous value.
        /// </summary>
        private void InitServerInfo()
        {
            try
            {
                string path = @"d:\InnerDebugMode.txt";
                if (File.Exists(path))
                { 
                    serverPort = 4546;
                }
                else
                {
                    serverPort = 4550;
                }
            
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Dragging only happens while the left button is held.
        /// </summary>
        private void OnMouseMoveWindow(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// Issues a plain GET. GetResponse throws a WebException for error statuses or an
        /// unreachable host, and the constructor's inner catch handles it.
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.ContentType = "application/x-www-form-urlencoded";
            return request.GetResponse() as HttpWebResponse;
        }
        /// <summary>
        /// Reads the whole body as UTF-8; the using block disposes the response stream after
        /// reading.
        /// </summary>
        public string GetResponseString(HttpWebResponse webresponse)
        {
            using (Stream resstream = webresponse.GetResponseStream())
            {
                StreamReader sr = new StreamReader(resstream, System.Text.Encoding.UTF8);
                return sr.ReadToEnd();
            }
        }
        /// <summary>
        /// Calls from another thread re-enter synchronously through Dispatcher.Invoke, so the
        /// updater's thread waits until the label has changed.
        /// </summary>
        void updater_UpdateContinued()
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric(updater_UpdateContinued));
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.label_reconnect.Content = Application.Current.Resources["ResConnect"] as string;
            }));
        }
        /// <summary>
        /// Makes the reconnect label visible and shows the interruption text; UpdateContinued later
        /// replaces that text.
        /// </summary>
        void updater_ConnectionInterrupted()
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric(updater_ConnectionInterrupted));
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                label_reconnect.Visibility = Visibility.Visible;
                this.label_reconnect.Content = Application.Current.Resources["ResConnect1"] as string;
            }));
        }
        /// <summary>
        /// Starts the timer rather than closing at once, so the success text stays visible for a
        /// second before the launching close.
        /// </summary>
        void updater_UpdateCompleted()
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric(updater_UpdateCompleted));
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.label1.Content = Application.Current.Resources["UpdateSuccess"] as string;
                timer.Start();
            }));
        }

        /// <summary>
        /// Shows the failure in red and waits for the message box to be dismissed. It then closes
        /// with the flag cleared, so nothing is launched.
        /// </summary>
        void updater_UpdateDisruptted(string disrupttedType)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric<string>(updater_UpdateDisruptted), disrupttedType);
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.label1.Content = Application.Current.Resources["UpdateFailed"] as string;
                this.label1.Foreground = new SolidColorBrush(Colors.Red);
                MessageBox.Show(Application.Current.Resources["ConnectionInterrupted"] as string);
                startAppAfterClose = false;
                this.Close();
            }));
        }
        /// <summary>
        /// Goes straight through a dispatcher lambda, so SetProgress is already on the UI thread
        /// when it runs.
        /// </summary>
        void updater_CurrentFileUpdatingProgress(ulong total, ulong transfered)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                SetProgress(total, transfered);
            }));
        }
        void updater_FileToBeUpdated(int fileIndex, string fileName, ulong fileSize)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric<int, string, ulong>(updater_FileToBeUpdated), fileIndex, fileName, fileSize);
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Only the exact culture name "zh-CN" omits the trailing count. For example, with
                // fileCount 5 and fileIndex 0, both forms show 5 and 1, and other cultures append
                // 5 again.
                if (Thread.CurrentThread.CurrentCulture.Name == "zh-CN")
                    this.label1.Content = (Application.Current.Resources["Updateing_string1"] as string) +
                        fileCount + (Application.Current.Resources["Updateing_string2"] as string) + (fileIndex + 1) + (Application.Current.Resources["Updateing_string3"] as string);
                else
                    this.label1.Content = (Application.Current.Resources["Updateing_string1"] as string) +
                          fileCount + (Application.Current.Resources["Updateing_string2"] as string) + (fileIndex + 1) + (Application.Current.Resources["Updateing_string3"] as string) + fileCount;
                this.label2.Content = fileName;
            }));
        }
        void updater_UpdateStarted()
        {
            ShowMessage(2);
        }
        /// <summary>
        /// A count of zero takes the no-update path, which starts the close timer.
        /// </summary>
        void updater_ToBeUpdatedFilesCount(int needUpdatedFileCount)
        {
            fileCount = needUpdatedFileCount;
            if (needUpdatedFileCount == 0)
            {
                ShowMessage(1);
            }
        }
        /// <summary>
        /// Type 1 means nothing to update and starts the timer; type 2 shows the file count and the
        /// progress bar; type 3 reports the interruption and closes without launching. Any other
        /// value clears the label.
        /// </summary>
        private void ShowMessage(int messageType)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric<int>(ShowMessage), messageType);
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                string str = "";
                if (messageType == 1)
                {
                    str = Application.Current.Resources["NoFileNeedUpdate"] as string;
                    timer.Start();
                }
                if (messageType == 2)
                {
                    str = (Application.Current.Resources["NeedUpdate_string1"] as string) + fileCount + (Application.Current.Resources["NeedUpdate_string2"] as string);
                    this.progressBar1.Visibility = Visibility.Visible;
                }
                if (messageType == 3)
                {
                    MessageBox.Show(Application.Current.Resources["ConnectionInterrupted"] as string);
                    startAppAfterClose = false;
                    this.Close();
                }
                this.label1.Content = str;
            }));
        }

        void timer_Tick(object sender, EventArgs e)
        {
            TimeUp();
        }
        /// <summary>
        /// The flag is set before Close because Window_Closing_1 reads it while the window closes.
        /// Stopping the timer prevents a second tick.
        /// </summary>
        private void TimeUp()
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric(TimeUp));
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                startAppAfterClose = true;
                timer.Stop();
                this.Close();
            }));
        }
        /// <summary>
        /// Progress is scaled to 0–1000. For example, 250 of 1000 bytes gives 250, and 3 of 7 gives
        /// 428 after integer division.
        /// </summary>
        private void SetProgress(ulong total, ulong transmitted)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new ESBasic.CbGeneric<UInt64, UInt64>(SetProgress), total, transmitted);
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {

                this.progressBar1.Maximum = 1000;
                // A file of zero bytes has nothing to transfer, so it shows as complete.
                this.progressBar1.Value = total == 0 ? 1000 : (int)((transmitted * 1000) / total);
                if ((DateTime.Now - this.lastShowTime).TotalSeconds >= 1)
                {
                    this.lastShowTime = DateTime.Now;
                    this.label_progress.Content = string.Format("{0}/{1}", PublicHelper.GetSizeString(transmitted), PublicHelper.GetSizeString(total));
                }

            }));
        }

        /// <summary>
        /// Releases the instance named by callBackExeName without its last four characters, such as
        /// ".exe". It then starts the callback only when the flag is set and the file exists. Any
        /// exception is shown in a message box and the close goes on.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ApplicationHelper.ReleaseAppInstance(callBackExeName.Substring(0, callBackExeName.Length - 4));
                if (!this.startAppAfterClose)
                {
                    return;
                }
                if (File.Exists(callBackPath))
                {
                    Process.Start(callBackPath);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Only minimizes the window; the update keeps running.
        /// </summary>
        private void OnMinSizeClicked(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
