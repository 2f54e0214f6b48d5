/*
 * Shows a small topmost dialog driven through INI files in one shared folder, and writes the
 * user's choices back to that folder. On start it reads the Notify key from settings.ini and shows
 * one of five grids: hint, switch confirmation, process list, stop-all confirmation or processing.
 * Each grid resizes the window and background image; an unknown Notify value shuts the app down.
 * Choices go out as INI keys: a requested GPUStatus to action.ini, a StopGPU value to stop.ini,
 * and the hint opt-out to settings.ini. While processing, a thread-pool loop fills a progress bar,
 * and a FileSystemWatcher handler sets a shared static flag once action.ini is gone and the status
 * in settings.ini differs from the one captured when OK was clicked. The nested XmlEditor reads
 * and writes two-level XML files whose root element is named after the file, and the dialog uses
 * it to load the process list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml;

namespace GPUSwitchDialog
{
    public partial class MainWindow : Window
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int ShellExecute(string hwnd,
                                               string lpOperation,
                                               string lpFile,
                                               string lpParameters,
                                               string lpDirectory,
                                               int nShowCmd);

        /// <summary>
        /// Writes one key=value pair into a section of an INI file. The file is created if absent,
        /// but its folder must already exist, which is why the click handlers create
        /// settingFolderPath first.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Copies the value into the StringBuilder, up to nSize characters. It yields lpDefault
        /// when the file, section or key is missing, so an empty default later reaching Int32.Parse
        /// throws and lands in the caller's catch.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Serves as both the StringBuilder capacity and the nSize limit for every INI read, so
        /// longer values come back truncated.
        /// </summary>
        private static int MAX_PATH = 512;

        /// <summary>
        /// The watcher observes this folder, and the dialog creates it before writing. Keys such as
        /// GPUStatus, DockingStatus, SwitchStatus and ProcessCount are only ever read here, never
        /// written.
        /// </summary>
        private static string settingFolderPath = "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Service\\GPUSwitch\\";
        private static string settingFilePath = "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Service\\GPUSwitch\\settings.ini";
        /// <summary>
        /// The dialog writes the requested GPUStatus here and deletes the file on cancel. OnChanged
        /// and RunStatusBar treat its absence as a sign that the request has been consumed.
        /// </summary>
        private static string actionFilePath = "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Service\\GPUSwitch\\action.ini";
        /// <summary>
        /// StopAll_Button_Click writes the StopGPU key here.
        /// </summary>
        private static string stopFilePath = "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Service\\GPUSwitch\\stop.ini";
        /// <summary>
        /// Read by RefreshProcessList through XmlEditor.XmlGet; its file name also names the
        /// expected root element.
        /// </summary>
        private static string processListXmlPath = "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Service\\GPUSwitch\\NVGPUProcess.xml";

        /// <summary>
        /// Filled from Notify_CheckBox and saved lowercase as eGPUPluggedHide, the same key
        /// ShowTutorialHint compares against "true".
        /// </summary>
        private bool eGPUPluggedHide = true;
        /// <summary>
        /// Holds the raw GPUStatus text read at startup, expected to be "0" or "1". It picks the
        /// texts in the Show methods and, in ShowProcessing, the opposite value to request. The
        /// button click handlers overwrite it.
        /// </summary>
        private string gpuStatus = "";
        /// <summary>
        /// These sizes set the decode size of the hover image at 110%: 144 * 1.1 = 158.4 becomes
        /// 158 pixels wide, and 100 * 1.1 becomes 110 high.
        /// </summary>
        private double iGPUImgWidth = 144;
        private double eGPUImgWidth = 144;
        private double iGPUImgHeight = 100;
        private double eGPUImgHeight = 100;
        /// <summary>
        /// Static so the static OnChanged handler can compare against it. It stays -1 until
        /// GPUStatusOK_Button_Click parses GPUStatus from settings.ini.
        /// </summary>
        private static int currentGpuStatus = -1;

        /// <summary>
        /// Both flags are static and are touched from the pool thread and the watcher's thread.
        /// processingFinished only ever goes from false to true.
        /// </summary>
        private static bool allowRunStatusBar = false;
        private static bool processingFinished = false;
        /// <summary>
        /// Number of progress steps. At 10 ms per step, one pass takes at least about ten seconds.
        /// </summary>
        private int statusSector = 1000;

        public List<ProcessItem> ProcessList = new List<ProcessItem>();

        /// <summary>
        /// Captured once at type initialisation from the working directory, not the executable's
        /// folder. CloseProcess compares process locations against it.
        /// </summary>
        private static string currentDir = Directory.GetCurrentDirectory();

        public MainWindow()
        {
            // Must run before Initialize, because the Show methods use the named elements that the
            // markup creates.
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                this.Main_Window.Topmost = true;

                // This runs before the single-instance check, so an instance that is about to shut
                // down also starts a watcher. If the folder does not exist, setting the watcher's
                // Path throws, and the catch below skips every later step.
                CreateFileWatcher(settingFolderPath);

                // Another running process with this assembly's name means a second copy is open.
                // Shutdown only requests exit, so return to skip the steps below in this instance.
                if (Process.GetProcessesByName(Assembly.GetExecutingAssembly().GetName().Name).Length > 1)
                {
                    Application.Current.Shutdown();
                    return;
                }

                // Without settings.ini no grid is selected, and the window keeps whatever layout
                // the markup defines.
                if (File.Exists(MainWindow.settingFilePath))
                {
                    StringBuilder notifyValue = new StringBuilder(MainWindow.MAX_PATH);
                    // Missing keys read as empty, which matches none of the five names below and
                    // so shuts the app down.
                    MainWindow.GetPrivateProfileString("GPUSwitch", "Notify", "", notifyValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);

                    string notifyStr = notifyValue.ToString();

                    StringBuilder currentGPUStatusValue = new StringBuilder(MainWindow.MAX_PATH);
                    MainWindow.GetPrivateProfileString("GPUSwitch", "GPUStatus", "", currentGPUStatusValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);
                    // Stored before dispatching because every Show method branches on it.
                    gpuStatus = currentGPUStatusValue.ToString();
                    
                    // The comparisons are ordinal and case-sensitive, so "processing" would fall
                    // through to Shutdown.
                    if (notifyStr.Equals("TutorialHint"))
                    {
                        ShowTutorialHint();
                    }
                    else if (notifyStr.Equals("SwitchGPU"))
                    {
                        ShowSwitchGPU();
                    }
                    else if (notifyStr.Equals("ProcessList"))
                    {
                        ShowProcessList();
                    }
                    else if (notifyStr.Equals("StopAll"))
                    {
                        ShowStopAll();
                    }
                    else if (notifyStr.Equals("Processing"))
                    {
                        ShowProcessing();
                        
                    }
                    else
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void ShowTutorialHint()
        {
            try
            {
                StringBuilder tutorialHideValue = new StringBuilder(MainWindow.MAX_PATH);
                // The default "false" means a missing key shows the hint. The value is lowercased,
                // so "True" or "TRUE" also hide it.
                MainWindow.GetPrivateProfileString("GPUSwitch", "eGPUPluggedHide", "false", tutorialHideValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);

                if (tutorialHideValue.ToString().ToLower().Equals("true"))
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    // Each Show method sets all five grids and the minimize button explicitly, so
                    // the result does not depend on which grid was visible before.
                    this.eGPUPlugged_Grid.Visibility = System.Windows.Visibility.Visible;
                    this.SwitchGPU_Grid.Visibility = System.Windows.Visibility.Hidden;
                    this.ProcessList_Grid.Visibility = System.Windows.Visibility.Hidden;
                    this.StopAll_Grid.Visibility = System.Windows.Visibility.Hidden;
                    this.Processing_Grid.Visibility = System.Windows.Visibility.Hidden;
                    this.Minimize_Button.Visibility = System.Windows.Visibility.Hidden;

                    int w = 640;
                    int h = 480;
                    
                    this.Main_Window.Width = w;
                    this.Main_Window.Height = h;
                    // The background image is sized to the same values so it always covers the
                    // whole window.
                    this.Background_Image.Width = w;
                    this.Background_Image.Height = h;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Confirmation step whose wording depends on the current status: "0" offers activating the
        /// external device and "1" offers deactivating it. Any other value shuts the app down
        /// instead of showing an empty prompt.
        /// </summary>
        private void ShowSwitchGPU()
        {
            try
            {
                this.eGPUPlugged_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.SwitchGPU_Grid.Visibility = System.Windows.Visibility.Visible;
                this.ProcessList_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.StopAll_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.Processing_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.Minimize_Button.Visibility = System.Windows.Visibility.Hidden;

                int w = 640;
                int h = 316;

                this.Main_Window.Width = w;
                this.Main_Window.Height = h;
                this.Background_Image.Width = w;
                this.Background_Image.Height = h;

                if (gpuStatus.Equals("0"))
                {
                    this.SwitchGPUText_TextBlock.Text = "Activate the ROG XG Mobile";
                    this.switchGPU_TextBlock.Text = "Click OK to switch to the ROG XG Mobile.";
                }
                else if (gpuStatus.Equals("1"))
                {
                    this.SwitchGPUText_TextBlock.Text = "Deactivate the ROG XG Mobile";
                    this.switchGPU_TextBlock.Text = "Click OK to deactivate the ROG XG Mobile, and then safely remove the device.";
                }
                else
                {
                    Application.Current.Shutdown();
                }

            }
            catch (Exception)
            {

            }
        }

        private void ShowProcessList()
        {
            try
            {
                this.eGPUPlugged_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.SwitchGPU_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.ProcessList_Grid.Visibility = System.Windows.Visibility.Visible;
                this.StopAll_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.Processing_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.Minimize_Button.Visibility = System.Windows.Visibility.Hidden;

                int w = 640;
                int h = 480;

                this.Main_Window.Width = w;
                this.Main_Window.Height = h;
                this.Background_Image.Width = w;
                this.Background_Image.Height = h;

                string titleStr = "";
                string textStr = "";

                if (gpuStatus.Equals("0"))
                {
                    titleStr = "Activate the ROG XG Mobile";
                    textStr = "The following apps are currently using the Discrete GPU. Save and quit in these programs prior to switching GPUs.";
                }
                else if (gpuStatus.Equals("1"))
                {
                    titleStr = "Deactivate the ROG XG Mobile";
                    textStr = "The following apps are currently using the ROG XG Mobile. Save and quit these programs prior to switching GPUs.";
                }
                this.ProcessListText1_TextBlock.Text = titleStr;
                this.ProcessListText2_TextBlock.Text = textStr;
                // Relabelling OK routes the next click to ProcessListOK_Button_Click, which moves
                // to the stop-all confirmation.
                this.ProcessListOK_Button.Content = "Stop All";

                // Items are added to the ListView directly and are never cleared here.
                RefreshProcessList();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Confirmation before the stop request. titleStr is never assigned, so the first text
        /// block is always blank, and a status other than "0" or "1" also leaves the second one
        /// blank.
        /// </summary>
        private void ShowStopAll()
        {
            try
            {
                this.eGPUPlugged_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.SwitchGPU_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.ProcessList_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.StopAll_Grid.Visibility = System.Windows.Visibility.Visible;
                this.Processing_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.Minimize_Button.Visibility = System.Windows.Visibility.Hidden;

                int w = 484;
                int h = 252;

                this.Main_Window.Width = w;
                this.Main_Window.Height = h;
                this.Background_Image.Width = w;
                this.Background_Image.Height = h;

                // WindowStartupLocation only matters before the window is first shown, as when
                // Initialize calls this from the constructor.
                this.Main_Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                string titleStr = "";
                string textStr = "";
                if (gpuStatus.Equals("0"))
                {
                    textStr = "Are you sure you want to end all applications currently using the Discrete GPU? Unsaved data can't be restored.";
                }
                else if (gpuStatus.Equals("1"))
                {
                    textStr = "Are you sure you want to end all applications currently using the ROG XG Mobile? Unsaved data can't be restored.";
                }
                this.StopAllText1_TextBlock.Text = titleStr;
                this.StopAllText2_TextBlock.Text = textStr;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// This is the only grid that shows the minimize button. Entering it immediately requests
        /// the opposite GPU status and starts the progress bar.
        /// </summary>
        private void ShowProcessing()
        {
            try
            {
                this.eGPUPlugged_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.SwitchGPU_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.ProcessList_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.StopAll_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.Processing_Grid.Visibility = System.Windows.Visibility.Visible;

                this.Minimize_Button.Visibility = System.Windows.Visibility.Visible;

                int w = 640;
                int h = 280;

                this.Main_Window.Width = w;
                this.Main_Window.Height = h;
                this.Background_Image.Width = w;
                this.Background_Image.Height = h;

                if (gpuStatus.Equals("0"))
                {
                    // Requests the opposite status: current "0" writes 1, current "1" writes 0.
                    // The file's later disappearance is what OnChanged and RunStatusBar wait for.
                    WritePrivateProfileString("GPUSwitch", "GPUStatus", "1", actionFilePath);
                    this.ActiveNote_TextBlock.Text = "Activate the ROG XG Mobile.";

                    // The bar runs on a pool thread so the UI thread stays free to process the
                    // Dispatcher.Invoke calls it makes. The flag is set before RunStatusBar checks
                    // it.
                    ThreadPool.QueueUserWorkItem(o => {
                        allowRunStatusBar = true;
                        RunStatusBar();
                    });
                }
                else if (gpuStatus.Equals("1"))
                {
                    WritePrivateProfileString("GPUSwitch", "GPUStatus", "0", actionFilePath);
                    this.ActiveNote_TextBlock.Text = "Deactivate the ROG XG Mobile";

                    ThreadPool.QueueUserWorkItem(o => {
                        allowRunStatusBar = true;
                        RunStatusBar();
                    });
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Reads Info/Count and then nodes Process-1 to Process-N. For example, Count 2 reads
        /// Process-1 and Process-2. An exception on any entry stops the loop, and entries already
        /// added stay listed.
        /// </summary>
        private void RefreshProcessList()
        {
            try
            {
                // If the file or node is missing, XmlGet returns an error marker, int.Parse
                // throws, and the list stays empty.
                int count = int.Parse(XmlEditor.XmlGet("Info", "Count", processListXmlPath));

                for (int i = 0; i < count; i++)
                {
                    string nodeName = "Process-" + (i + 1).ToString();

                    string iconPathStr = XmlEditor.XmlGet(nodeName, "IconPath", processListXmlPath);
                    string exeNameStr = XmlEditor.XmlGet(nodeName, "ExeName", processListXmlPath);
                    string appNameStr = exeNameStr;
                    // CPU is shown as stored, with a percent sign appended. A missing value shows
                    // the error marker followed by "%".
                    string cpuStr = XmlEditor.XmlGet(nodeName, "CPU", processListXmlPath) + "%";
                    // Memory is integer-divided by 1000: 153600 shows as "153MB" and 999 as "0MB".
                    // A non-numeric value throws here.
                    string memoryStr = (int.Parse(XmlEditor.XmlGet(nodeName, "Memory", processListXmlPath)) / 1000) + "MB";
                    if (appNameStr.Equals(""))
                    {
                        appNameStr = exeNameStr;
                    }
                    ProcessItem item = new ProcessItem(iconPathStr, appNameStr, exeNameStr, cpuStr, memoryStr);
                    this.Process_ListView.Items.Add(item);
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Kills processes with the given name whose executable lies directly in currentDir. For
        /// example, "C:\Tools\app.exe" with name "app" reduces to "C:\Tools", which must equal
        /// currentDir exactly. An exception from any process, such as reading MainModule, ends the
        /// whole loop.
        /// </summary>
        private void CloseProcess(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);

                for (int i = 0, max = processes.Length; i < max; i++)
                {
                    if (processes[i].MainModule.FileName.Replace("\\" + processName + ".exe", "").Equals(currentDir))
                    {
                        processes[i].Kill();
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        private void eGPUPluggedOK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool. If it is null, its text is empty, Boolean.Parse
                // throws, nothing is saved and the window stays open.
                this.eGPUPluggedHide = Boolean.Parse(this.Notify_CheckBox.IsChecked.ToString());

                if (!Directory.Exists(MainWindow.settingFolderPath))
                {
                    Directory.CreateDirectory(MainWindow.settingFolderPath);
                }
                // Written lowercase so ShowTutorialHint's comparison with "true" matches.
                WritePrivateProfileString("GPUSwitch", "eGPUPluggedHide", this.eGPUPluggedHide.ToString().ToLower(), settingFilePath);

                Application.Current.Shutdown();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same progress loop as RunStatusBar, gated instead on GPUStatus in settings.ini being 0.
        /// An empty or non-numeric value throws and draws nothing.
        /// </summary>
        private void Plugin()
        {
            try
            {
                StringBuilder gpuStatusValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "GPUStatus", "", gpuStatusValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);

                if (Int32.Parse(gpuStatusValue.ToString()) == 0)
                {
                    for (int i = 0; i < statusSector; i++)
                    {
                        // The arithmetic is integer before conversion to double. i = 999 gives
                        // 479520 / 1000 = 479, so the loop alone never reaches 480.
                        double width = i * 480 / statusSector;

                        // CheckAccess is true only on the UI thread. From a pool thread, Invoke
                        // marshals the update and blocks until it has run.
                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<StatusBar, double>(UpdateScheduleBar), this.ScheduleBar_StatusBar, width);
                        }
                        else
                        {
                            UpdateScheduleBar(this.ScheduleBar_StatusBar, width);
                        }
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One pass of statusSector steps. The final jump to 480 depends on the state at the moment
        /// the pass ends; it does not wait for that state.
        /// </summary>
        private void RunStatusBar()
        {
            try
            {
                if (allowRunStatusBar)
                {
                    for (int i = 0; i < statusSector; i++)
                    {
                        double width = i * 480 / statusSector;

                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<StatusBar, double>(UpdateScheduleBar), this.ScheduleBar_StatusBar, width);
                        }
                        else
                        {
                            UpdateScheduleBar(this.ScheduleBar_StatusBar, width);
                        }
                        Thread.Sleep(10);
                    }

                    // The bar is set to the full 480 only after the action file has been removed
                    // and the watcher has seen a status change. Otherwise it stops at 479. This
                    // runs on the pool thread, so like the loop it goes through the Dispatcher.
                    if (!File.Exists(actionFilePath) && processingFinished)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<StatusBar, double>(UpdateScheduleBar), this.ScheduleBar_StatusBar, 480.0);
                    }

                    // This last pause comes after the final update and has no effect on the bar.
                    Thread.Sleep(100);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Static helper that sets only the bar's width. It must run on the UI thread, which is why
        /// callers go through the Dispatcher.
        /// </summary>
        private static void UpdateScheduleBar(StatusBar statusBar, double width)
        {
            try
            {
                statusBar.Width = width;
            }
            catch (Exception)
            {

            }

        }

        private void IGPU_Button_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// On hover, swaps in the "on" image decoded at 110% of the stored sizes.
        /// </summary>
        private void EGPU_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                string path = "Resources\\briveria_egpu_switch_on.png";

                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                image.DecodePixelWidth = (int)(eGPUImgWidth * 1.1);
                image.DecodePixelHeight = (int)(eGPUImgHeight * 1.1);
                image.EndInit();
                eGPU_Image.Source = image;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Captures GPUStatus into the static currentGpuStatus so OnChanged can tell when the
        /// status moves away from it. A non-numeric GPUStatus throws before anything is shown.
        /// ProcessCount defaults to "0", so a missing key goes straight to processing, while any
        /// nonzero count shows the process list instead.
        /// </summary>
        private void GPUStatusOK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Directory.Exists(settingFolderPath))
                {
                    Directory.CreateDirectory(settingFolderPath);
                }

                StringBuilder currentGPUStatusValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "GPUStatus", "", currentGPUStatusValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);
                currentGpuStatus = Int32.Parse(currentGPUStatusValue.ToString());

                StringBuilder processCountValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "ProcessCount", "0", processCountValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);

                if (Int32.Parse(processCountValue.ToString()) == 0)
                {
                    // ShowProcessing has already written a request from the gpuStatus field. The
                    // switch below writes one from the value just read from settings.ini.
                    ShowProcessing();
                    switch (currentGpuStatus)
                    {
                        case 0:
                            WritePrivateProfileString("GPUSwitch", "GPUStatus", "1", actionFilePath);
                            break;
                        case 1:
                            WritePrivateProfileString("GPUSwitch", "GPUStatus", "0", actionFilePath);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    ShowProcessList();
                }
                 
            }
            catch (Exception)
            {

            }

        }

        private void GPUStatusCancel_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Withdraws any pending request; File.Delete does not throw when the file is
                // absent.
                File.Delete(actionFilePath);
                Application.Current.Shutdown();
            }
            catch (Exception) { }
        }

        private void IGPU_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Changes only the field that later texts and EGPU_Button_MouseLeave read; nothing
                // is written to disk.
                gpuStatus = "0";
                var image = new BitmapImage();
                image.BeginInit();
                var switchImage = new BitmapImage();
                switchImage.BeginInit();
                if (gpuStatus.Equals("0")) { }
                else if (gpuStatus.Equals("1")) { }
            }
            catch (Exception) { }
        }

        private void EGPU_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets the field to "1", which makes EGPU_Button_MouseLeave keep the "on" image.
                gpuStatus = "1";
                var image = new BitmapImage();
                image.BeginInit();
                var switchImage = new BitmapImage();
                switchImage.BeginInit();
                if (gpuStatus.Equals("0")) { }
                else if (gpuStatus.Equals("1")) { }
            }
            catch (Exception) { }
        }

        private void IGPU_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                if (gpuStatus.Equals("0"))
                {

                }
                else
                {

                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// On leaving, restores the "on" image only when gpuStatus is "1", otherwise the "off"
        /// image, decoded at its natural size.
        /// </summary>
        private void EGPU_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                string path = "Resources\\briveria_egpu_switch_on.png";

                var image = new BitmapImage();
                image.BeginInit();
                if (gpuStatus.Equals("1"))
                {
                    path = "Resources\\briveria_egpu_switch_on.png";
                }
                else
                {
                    path = "Resources\\briveria_egpu_switch_off.png";
                }
                image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                image.EndInit();
                eGPU_Image.Source = image;
            }
            catch (Exception) { }
        }

        private void ProcessListOK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Persists StopAll as the Notify value in settings.ini, so a later launch of the
                // dialog opens directly at the confirmation.
                WritePrivateProfileString("GPUSwitch", "Notify", "StopAll", settingFilePath);
                this.eGPUPlugged_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.SwitchGPU_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.ProcessList_Grid.Visibility = System.Windows.Visibility.Hidden;
                this.StopAll_Grid.Visibility = System.Windows.Visibility.Visible;
                this.Main_Window.Width = 484;
                this.Main_Window.Height = 252;
                // Repeats the grid and size settings just made, and also sets the texts and the
                // 484 x 252 background size.
                ShowStopAll();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads GPUStatus afresh into a local that hides the field, then hands it on as StopGPU in
        /// stop.ini. This method does not end any process itself. A non-numeric status throws, so
        /// nothing is written and the window stays open.
        /// </summary>
        private void StopAll_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StringBuilder currentGPUStatusValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "GPUStatus", "", currentGPUStatusValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);
                
                int gpuStatus = Int32.Parse(currentGPUStatusValue.ToString());

                WritePrivateProfileString("GPUSwitch", "StopGPU", gpuStatus.ToString(), stopFilePath);
                Application.Current.Shutdown();
            }
            catch (Exception)
            {
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.Shutdown();
            }
            catch (Exception) { }
        }

        private void Main_Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the borderless window be dragged. DragMove throws if the left button is no
                // longer down, which the catch absorbs.
                this.DragMove();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// No file filter is set, so a change to any file in the folder, including the dialog's own
        /// writes, reaches OnChanged. The handlers run on pool threads, not the UI thread.
        /// </summary>
        public void CreateFileWatcher(string path)
        {
            // Create a new FileSystemWatcher and set its properties.
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = path;

            watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
               | NotifyFilters.FileName | NotifyFilters.DirectoryName;

            //// Add event handlers.
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Created += new FileSystemEventHandler(OnChanged);
            watcher.Deleted += new FileSystemEventHandler(OnChanged);
            watcher.Renamed += new RenamedEventHandler(OnRenamed);

            // Begin watching.
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Maps settings.ini to 0, 1 or -1. All three keys are parsed before any test, so a missing
        /// DockingStatus gives -1 even when GPUStatus is 0. For example, GPUStatus 1, DockingStatus
        /// 1 and SwitchStatus 0 return -1.
        /// </summary>
        private static int CheckStatus()
        {

            try
            {
                StringBuilder gpuStatusValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "GPUStatus", "", gpuStatusValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);
                int gpu = Int32.Parse(gpuStatusValue.ToString());

                StringBuilder dockingStatusValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "DockingStatus", "", dockingStatusValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);
                int docking = Int32.Parse(dockingStatusValue.ToString());

                StringBuilder gpuSwitchValue = new StringBuilder(MainWindow.MAX_PATH);
                MainWindow.GetPrivateProfileString("GPUSwitch", "SwitchStatus", "", gpuSwitchValue, MainWindow.MAX_PATH, MainWindow.settingFilePath);
                int gpuSwitch = Int32.Parse(gpuSwitchValue.ToString());

                if (gpu == 0)
                {
                    return 0;
                }
                else if (gpu == 1 && docking == 1 && gpuSwitch == 1)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // Define the event handlers.
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            // Sets processingFinished once action.ini is gone and the mapped status differs from
            // the captured one. For example, captured 0 against a new 1 finishes, and a -1 from an
            // incomplete file differs from 0 as well. Before OK is clicked, the captured value is
            // -1, so a status of 0 or 1 already counts as different.
            int status = CheckStatus();
            if (!File.Exists(MainWindow.actionFilePath))
                if (status != MainWindow.currentGpuStatus)
                {
                    processingFinished = true;
                    Thread.Sleep(10);
                }
        }

        /// <summary>
        /// Renames only log the old and new paths to the console; they never set
        /// processingFinished.
        /// </summary>
        private static void OnRenamed(object source, RenamedEventArgs e)
        {
            // Specify what is done when a file is renamed.
            Console.WriteLine("File: {0} renamed to {1}", e.OldFullPath, e.FullPath);
        }

        private void Minimize()
        {
            try
            {
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception)
            {

            }
        }

        private void Minimize_Button_Click(object sender, RoutedEventArgs e)
        {
            Minimize();
        }

        /// <summary>
        /// The minimize image swaps between the hover (_h), pressed (_p) and normal (_n) files on
        /// enter, press and leave.
        /// </summary>
        private void Minimize_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            //Mouse Hover
            var image = new BitmapImage();
            image.BeginInit();
            string path = "\\Resources\\" + "briveria_egpu_dailog_minimize_h.png";
            image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            image.EndInit();
            this.Minimize_Image.Source = image;
        }

        private void Minimize_Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var image = new BitmapImage();
            image.BeginInit();
            string path = "\\Resources\\" + "briveria_egpu_dailog_minimize_p.png";
            image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            image.EndInit();
            this.Minimize_Image.Source = image;
        }

        private void Minimize_Button_MouseLeave(object sender, MouseEventArgs e)
        {
            var image = new BitmapImage();
            image.BeginInit();
            string path = "\\Resources\\" + "briveria_egpu_dailog_minimize_n.png";
            image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            image.EndInit();
            this.Minimize_Image.Source = image;
        }

        /// <summary>
        /// Works on files shaped like
        /// &lt;data.xml&gt;&lt;Node&gt;&lt;Value&gt;text&lt;/Value&gt;&lt;/Node&gt;&lt;/data.xml&gt;,
        /// with the root named after the file, extension included. The method names call the third
        /// level "attributes", but they are child elements. Each call loads the file afresh.
        /// </summary>
        public class XmlEditor
        {

            //create or add xml nodes
            public static void XmlSet(string nodeName, string attName, string attValue, string xmlPath)
            {

                try
                {
                    //建立xml檔
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading fetches no external DTDs or entities.
                    xmlDoc.XmlResolver = null;

                    string fileName = Path.GetFileName(xmlPath);
                    //如果路徑下沒有檔案
                    if (!System.IO.File.Exists(xmlPath))
                    {
                        // A new file gets the root named after its own file name, so the name used
                        // to save fixes the root that later reads expect.
                        XmlElement elem = xmlDoc.CreateElement(fileName);
                        xmlDoc.AppendChild(elem);
                        XmlElement nodeChild = xmlDoc.CreateElement(nodeName);
                        elem.AppendChild(nodeChild);

                        XmlElement attChild = xmlDoc.CreateElement(attName);
                        attChild.InnerText = attValue;   //文字值
                        nodeChild.AppendChild(attChild);

                        //將變寫的值寫入檔路徑中
                        xmlDoc.Save(xmlPath);

                    }
                    else//路徑下有檔案
                    {
                        xmlDoc.Load(xmlPath);

                        //selectSingleNode方法:找到最上層的fileName文件
                        XmlNode file = xmlDoc.SelectSingleNode(fileName);

                        string xmlSelectPath = fileName + "/" + nodeName;

                        //selectSingleNode方法:找到對應的子節點
                        XmlNode nodeSelect = xmlDoc.SelectSingleNode(xmlSelectPath);


                        // A missing node is appended under the root. If the root itself is absent,
                        // file is null, the append throws, and nothing is saved.
                        if (nodeSelect == null)
                        {
                            XmlElement nodeChild = xmlDoc.CreateElement(nodeName);

                            file.AppendChild(nodeChild);//創建選擇的

                            XmlElement attChild = xmlDoc.CreateElement(attName);
                            attChild.InnerText = attValue;
                            nodeChild.AppendChild(attChild);


                        }
                        else
                        {
                            bool isCreated = false;
                            XmlNodeList nodeList = xmlDoc.SelectSingleNode(xmlSelectPath).ChildNodes;
                            // Casting each child to XmlElement throws on a comment or text node,
                            // and the catch then skips the save. Only the first child with a
                            // matching name is updated.
                            foreach (XmlElement attElement in nodeList)
                            {
                                if (attElement.Name == attName)
                                {
                                    attElement.InnerText = attValue;
                                    isCreated = true;
                                    break;
                                }
                            }
                            if (!isCreated)
                            {
                                XmlElement attChild = xmlDoc.CreateElement(attName);
                                attChild.InnerText = attValue;   //文字值
                                nodeSelect.AppendChild(attChild);
                            }
                        }

                        //將變寫的值寫入檔路徑中
                        xmlDoc.Save(xmlPath);

                    }

                }
                catch (Exception) { }
            }

            //get xml nodes attribute value
            public static string XmlGet(string nodeName, string attName, string xmlPath)
            {
                // Returns a value's inner text, ERROR_NOFILE when the file is absent, or
                // ERROR_NOVALUE when the root is absent.
                try
                {
                    //建立xml檔
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;

                    //得到xml檔名 檔名
                    string fileName = Path.GetFileName(xmlPath);
                    //得到對應的節點資訊

                    string xmlSelectPath = fileName + "/" + nodeName;

                    if (System.IO.File.Exists(xmlPath))//路徑下是否有檔案
                    {
                        xmlDoc.Load(xmlPath);

                        if (xmlDoc.SelectSingleNode(fileName) != null)
                        {
                            // A missing node or value element throws here. The catch then returns
                            // the ERROR_NOVALUE marker too.
                            string result = xmlDoc.SelectSingleNode(xmlSelectPath)[attName].InnerText;
                            if (result != null)
                            {
                                return result;
                            }
                            else
                            {
                                return "ERROR_NOVALUE";
                            }
                        }
                        else
                        {
                            return "ERROR_NOVALUE";
                        }
                    }
                    else
                    {
                        return "ERROR_NOFILE";
                    }

                }
                catch (Exception)
                {
                    // The marker is returned in place of a value; callers that parse it as a
                    // number will throw.
                    return "ERROR_NOVALUE";
                }
            }

            //Replace one xml file to the other xml file.
            public static void XmlReplace(string sourcePath, string targetPath)
            {
                // Copies by deleting the target and rebuilding it through one XmlSet call per
                // value, each a separate load and save. Only two-level text values survive, and
                // the root is renamed after the target file. The target is deleted before any
                // reading, so a failure partway leaves it missing or partial.
                try
                {
                    if (System.IO.File.Exists(sourcePath))
                    {
                        if (System.IO.File.Exists(targetPath))
                        {
                            System.IO.File.Delete(targetPath);
                        }

                        List<string> nodes = MainWindow.XmlEditor.XmlGetNodes(sourcePath);
                        foreach (string nodeValue in nodes)
                        {
                            List<string> atts = MainWindow.XmlEditor.XmlGetAttributes(nodeValue, sourcePath);
                            foreach (string attValue in atts)
                            {
                                string content = MainWindow.XmlEditor.XmlGet(nodeValue, attValue, sourcePath);
                                MainWindow.XmlEditor.XmlSet(nodeValue, attValue, content, targetPath);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            //Get xml file all node
            public static List<string> XmlGetNodes(string xmlPath)
            {
                // Returns the root's child names in document order, duplicates included. It
                // returns null for a missing file, a missing root, or a non-element child that
                // breaks the cast.
                try
                {
                    //建立xml檔
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;

                    if (System.IO.File.Exists(xmlPath))//路徑下是否有檔案
                    {
                        List<string> nodesPath = new List<string>();

                        //得到xml檔名 檔名
                        string xmlName = Path.GetFileName(xmlPath);

                        xmlDoc.Load(xmlPath);

                        foreach (XmlElement xmlNode in xmlDoc.SelectSingleNode(xmlName).ChildNodes)
                        {
                            string nodeValue = xmlNode.Name;

                            nodesPath.Add(nodeValue);
                        }

                        return nodesPath;
                    }
                    else//若找不到xml檔案 則回傳空值
                    {
                        return null;
                    }

                }
                catch (Exception)
                {
                    return null;
                }
            }

            //Get xml file all attribute value
            public static List<string> XmlGetAttributes(string nodeName, string xmlPath)
            {
                // Returns the child element names of one second-level node. index follows the
                // foreach position to read the same child again. A missing node makes thisNode
                // null, and the method returns null.
                try
                {
                    //建立xml檔
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;

                    if (System.IO.File.Exists(xmlPath))//路徑下是否有檔案
                    {
                        List<string> attsPath = new List<string>();

                        //得到xml檔名 檔名
                        string fileName = Path.GetFileName(xmlPath);

                        xmlDoc.Load(xmlPath);

                        XmlNode thisNode = xmlDoc.SelectSingleNode(fileName).SelectSingleNode(nodeName);

                        int index = 0;
                        foreach (XmlElement xmlNode in thisNode.ChildNodes)
                        {

                            string attValue = thisNode.ChildNodes[index].Name;
                            attsPath.Add(attValue);

                            index++;
                        }

                        return attsPath;
                    }
                    else//若找不到xml檔案 則回傳空值
                    {
                        return null;
                    }

                }
                catch (Exception)
                {
                    return null;
                }
            }

        }
    }
}
