/*
 * Watches a folder under the user's local app data for a command file, runs the command it holds
 * and answers by overwriting a response file beside it. The watcher raises OnChanged, which reads
 * the command and sends it to a handler that reads or writes registry keys or copies logs, then
 * reports through WriteResponse. Every file written under m_rootPath first passes through
 * SafeTarget. ShowLog keeps a running text log in a fixed ProgramData folder. All methods share
 * m_rootPath as both the watched tree and the destination for collected logs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;

namespace Win32Diagnostics
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A package's TempState folder under LocalApplicationData; both the command and response
        /// files and the collected log folders live beneath it.
        /// </summary>
        private string m_rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages\\B9ECED6F.ArmouryCrate_qmba6cd70vzyy\\TempState");
        /// <summary>
        /// Raises its events on worker threads, not the UI thread, which is why the Close command
        /// marshals back through the Dispatcher.
        /// </summary>
        private FileSystemWatcher m_watcher = new FileSystemWatcher();

        public MainWindow()
        {
            InitializeComponent();
            // The FileSystemWatcher.Path setter throws if the Diagnosis folder does not exist, so
            // the window cannot be built without it.
            m_watcher.Path = Path.Combine(m_rootPath, "Diagnosis");
            // With only LastWrite watched, rewriting the command file raises Changed, which is the
            // only change type OnChanged acts on.
            m_watcher.NotifyFilter = NotifyFilters.LastWrite;
            m_watcher.Filter = "ArmouryCrate.xml";

            // Add event handlers.
            m_watcher.Changed += new FileSystemEventHandler(OnChanged);
            // Created and Deleted share the handler but are only logged, because OnChanged's work
            // is limited to WatcherChangeTypes.Changed.
            m_watcher.Created += new FileSystemEventHandler(OnChanged);
            m_watcher.Deleted += new FileSystemEventHandler(OnChanged);

            // Begin watching.
            m_watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Appends one line per call. Any failure, such as a denied folder, is swallowed, so
        /// logging can never stop a command from running.
        /// </summary>
        public void ShowLog(string message)
        {
            try
            {
                if (!Directory.Exists("C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis\\"))
                {
                    Directory.CreateDirectory("C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis\\");
                }

                using (StreamWriter sw = new StreamWriter("C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis\\ArmouryCrate.Win32.Diagnostics.txt", true))
                {
                    sw.WriteLine(message);
                }
            }
            catch (Exception)
            {
            }
        }
        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // Specify what is done when a file is changed, created, or deleted.
            ShowLog($"File: {e.FullPath} {e.ChangeType}");
            // Stays empty if loading fails, so the error response in the catch is then written
            // with an empty command attribute.
            string command = "";
            try
            {
                // A save can raise Changed more than once; each event reloads the file and runs
                // the command again.
                if (e.ChangeType == WatcherChangeTypes.Changed)
                {
                    ShowLog("FullPath: " + e.FullPath);
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the loaded file cannot make the parser fetch DTDs or
                    // external entities.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(e.FullPath);
                    // Selects only a document element with this name, so at most one node is
                    // returned; its text is the command word.
                    XmlNodeList xmlNodeList = xmlDoc.SelectNodes("ArmouryCrate");
                    foreach (XmlNode node in xmlNodeList)
                    {
                        command = node.InnerText;
                        ShowLog("command: " + command);
                        // An unknown word matches no case, and nothing is written back for it.
                        switch (node.InnerText)
                        {
                            case "IsAlive":
                                WriteResponse(command, "Alive");
                                break;
                            // The TaskStart reply is overwritten when DoCheckVersion saves its
                            // version document to the same response file.
                            case "CheckVersion":
                                WriteResponse(command, "TaskStart");
                                DoCheckVersion();
                                break;
                            // The three log commands answer TaskStart first, then overwrite it
                            // with the handler's result: 0 on success or an exception's HResult.
                            case "EnableCollectLog":
                                {
                                    WriteResponse(command, "TaskStart");
                                    int exitCode = DoEnableAllLog();
                                    WriteResponse(command, exitCode.ToString());
                                    break;
                                }
                            case "DisableCollectLog":
                                {
                                    WriteResponse(command, "TaskStart");
                                    int exitCode = DoDisableAllLog();
                                    WriteResponse(command, exitCode.ToString());
                                    break;
                                }
                            case "ExportLog":
                                {
                                    WriteResponse(command, "TaskStart");
                                    int exitCode = DoCollectLog();
                                    WriteResponse(command, exitCode.ToString());
                                    break;
                                }
                            case "Close":
                                {
                                    // Shutdown must run on the UI thread, and this handler runs on
                                    // a watcher thread; BeginInvoke queues the call there without
                                    // waiting.
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        Application.Current.Shutdown();
                                    }));
                                    break;
                                }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from load or dispatch are reported to the caller as the HResult text in
                // place of a result.
                ShowLog("OnChanged: Exception" + ex.HResult.ToString());
                WriteResponse(command, ex.HResult.ToString());
            }
            ShowLog($"OnChanged end");
        }

        /// <summary>
        /// Replaces the response file with a single element, for example command "IsAlive" and text
        /// "Alive". Failures are only logged, so the caller gets no reply.
        /// </summary>
        private void WriteResponse(string command, string message)
        {
            try
            {
                ShowLog($"WriteResponse begin");
                // Create new XmlDocument
                XmlDocument doc = new XmlDocument();

                // Create and insert new nodes
                XmlElement eCommand = doc.CreateElement("ArmouryCrate");
                // The attribute echoes the command so a reader can match the reply to its request.
                eCommand.SetAttribute("command", command);
                eCommand.InnerText = message;
                doc.AppendChild(eCommand);

                // Save to a file and rewrite old contents

                doc.Save(SafeTarget(Path.Combine(m_rootPath, "Diagnosis", "Diagnosis.diag")));
            }
            catch (Exception ex)
            {
                ShowLog("WriteResponse: Exception" + ex.HResult.ToString());
            }
            ShowLog($"WriteResponse end");
        }

        /// <summary>
        /// Builds one element with a child per version found and saves it as the response. Missing
        /// keys add no child. The return value is always 0 and is not used by OnChanged.
        /// </summary>
        private int DoCheckVersion()
        {
            try
            {
                ShowLog($"DoCheckVersion begin");
                XmlDocument xmlDoc = new XmlDocument();

                // Create and insert new nodes
                XmlElement eCommand = xmlDoc.CreateElement("ArmouryCrate");
                eCommand.SetAttribute("command", "CheckVersion");

                // Opened read-only; a missing key leaves regkey null, which the null-conditional
                // Close tolerates.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\BRIVERIA\ROG Live Service", false);
                if (regkey != null)
                {
                    XmlElement eRLSVersion = xmlDoc.CreateElement("RLSVersion");
                    eRLSVersion.InnerText = (string)regkey.GetValue("Version");
                    eCommand.AppendChild(eRLSVersion);
                }
                regkey?.Close();

                regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Service", false);
                // The child element's name depends on which of two DisplayName values the key
                // holds; any other value adds no child.
                if (regkey != null && (string)regkey.GetValue("DisplayName") == "ARMOURY CRATE Service")
                {
                    XmlElement eACVersion = xmlDoc.CreateElement("ACSVersion");
                    eACVersion.InnerText = (string)regkey.GetValue("DisplayVersion");
                    eCommand.AppendChild(eACVersion);
                }
                else if (regkey != null && (string)regkey.GetValue("DisplayName") == "ARMOURY CRATE Lite Service")
                {
                    XmlElement eACVersion = xmlDoc.CreateElement("ACLSVersion");
                    eACVersion.InnerText = (string)regkey.GetValue("DisplayVersion");
                    eCommand.AppendChild(eACVersion);
                }
                regkey?.Close();

                regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\BRIVERIA\AsRogAuraService", false);
                if (regkey != null)
                {
                    XmlElement eLSVersion = xmlDoc.CreateElement("LSVersion");
                    eLSVersion.InnerText = (string)regkey.GetValue("Version");
                    eCommand.AppendChild(eLSVersion);
                }
                regkey?.Close();

                // The two HAL lists are appended in this order: the first registry tree, then the
                // third-party one.
                GetHALVersions(xmlDoc, eCommand, false);
                GetHALVersions(xmlDoc, eCommand, true);

                xmlDoc.AppendChild(eCommand);

                // Save to a file and rewrite old contents

                xmlDoc.Save(SafeTarget(Path.Combine(m_rootPath, "Diagnosis", "Diagnosis.diag")));
            }
            catch (Exception ex)
            {
                ShowLog("DoCheckVersion: Exception" + ex.HResult.ToString());
                WriteResponse("CheckVersion", ex.HResult.ToString());
            }
            ShowLog($"DoCheckVersion end");

            // Reached after a caught exception too; by then the error HResult has already been
            // written as the response.
            return 0;
        }

        /// <summary>
        /// Raises the service's EnableLog setting and sets up the Diagnosis keys in both registry
        /// views with LogPath and EnableLog. It returns an exception's HResult, which then becomes
        /// the response text.
        /// </summary>
        private int DoEnableAllLog()
        {
            try
            {
                ShowLog($"DoEnableAllLog begin");

                // CreateSubKey opens the key if it exists and creates it otherwise, so repeated
                // calls are harmless.
                var subkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Service", RegistryKeyPermissionCheck.ReadWriteSubTree);
                subkey.SetValue("EnableLog", "VERBOSE");
                subkey.Close();

                //For Diag, Both HKLM && HKLM\wow6432Node Should be checked
                var subKeyAcDiag = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Diagnosis", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile);
                subKeyAcDiag.SetValue("LogPath", "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis");
                // RegistryOptions.Volatile applies only when the key is created here; a key
                // created volatile does not survive a reboot.
                var subKeyAcDiagWow = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\BRIVERIA\ARMOURY CRATE Diagnosis", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile);
                subKeyAcDiagWow.SetValue("LogPath", "C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis");

                // Determine whether the directory exists.
                if (Directory.Exists("C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis"))
                {
                    Console.WriteLine("That path exists already.");
                }
                else
                {
                    // Try to create the directory.
                    Directory.CreateDirectory("C:\\ProgramData\\BRIVERIA\\ARMOURY CRATE Diagnosis");
                }

                // EnableLog is set only after the log folder that LogPath names is known to exist.
                subKeyAcDiag.SetValue("EnableLog", "6");
                subKeyAcDiagWow.SetValue("EnableLog", "6");
                subKeyAcDiag.Close();
                subKeyAcDiagWow.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("The process failed: {0}", ex.ToString());
                // Leaves without writing the end entry to ShowLog; the HResult is the only trace
                // left in the response.
                return ex.HResult;
            }
            ShowLog($"DoEnableAllLog end");
            return 0;
        }

        /// <summary>
        /// Undoes DoEnableAllLog's levels, writing INFO and 0. LogPath is left in place, so
        /// CollectCommonLogs can still find the folder later.
        /// </summary>
        private int DoDisableAllLog()
        {
            try
            {
                ShowLog($"DoDisableAllLog begin");

                var subkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Service", RegistryKeyPermissionCheck.ReadWriteSubTree);
                subkey.SetValue("EnableLog", "INFO");
                subkey.Close();

                var subKeyAcDiag = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Diagnosis", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile);
                subKeyAcDiag.SetValue("EnableLog", "0");
                subKeyAcDiag.Close();
                var subKeyAcDiagWow = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\BRIVERIA\ARMOURY CRATE Diagnosis", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile);
                subKeyAcDiagWow.SetValue("EnableLog", "0");
                subKeyAcDiagWow.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("The process failed: {0}", ex.ToString());
                return ex.HResult;
            }
            ShowLog($"DoDisableAllLog end");

            return 0;
        }

        /// <summary>
        /// Each collector catches its own errors, so this always returns 0, even when nothing was
        /// copied.
        /// </summary>
        private int DoCollectLog()
        {
            // One folder per calendar day; exporting again on the same day reuses it and replaces
            // files with the same name.
            string rootLogFolder = Path.Combine(m_rootPath, "Log_" + DateTime.Today.ToString("yyyyMMdd"));
            CollectServiceLogs(rootLogFolder);
            CollectCommonLogs(rootLogFolder);
            CollectWindowEventLog(rootLogFolder);

            return 0;
        }

        /// <summary>
        /// Copies the service's log files into a subfolder. A failure stops the rest of the copies
        /// and is only logged.
        /// </summary>
        private void CollectServiceLogs(string rootLogFolder)
        {
            ShowLog("CollectServiceLogs rootLogFolder: " + rootLogFolder);
            try
            {
                var destFolder = Path.Combine(rootLogFolder, "ArmouryCrate");
                Directory.CreateDirectory(destFolder);

                // GetFiles throws if the source folder is missing, and the catch below then skips
                // the whole step.
                foreach (string f in Directory.GetFiles(@"C:\ProgramData\BRIVERIA\ARMOURY CRATE Service", "ArmouryCrate.*.log"))
                {
                    File.Copy(f, SafeTarget(Path.Combine(destFolder, Path.GetFileName(f))), true);
                }
            }
            catch (Exception ex1)
            {
                ShowLog(ex1.Message);
            }
            ShowLog("CollectServiceLogs end ");
        }

        /// <summary>
        /// Copies the whole folder named by the Diagnosis key's LogPath, subfolders included, into
        /// Common.
        /// </summary>
        private void CollectCommonLogs(string rootLogFolder)
        {
            ShowLog("CollectCommonLogs rootLogFolder: " + rootLogFolder);
            try
            {
                var subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Diagnosis");
                if (subKey != null)
                {
                    // A missing value gives null, and Directory.Exists(null) is false, so the
                    // method returns early. That return also skips the end entry in the log.
                    string logPath = (string)subKey.GetValue("LogPath");
                    if (!Directory.Exists(logPath))
                        return;

                    var destFolder = Path.Combine(rootLogFolder, "Common");

                    Directory.CreateDirectory(destFolder);
                    DirectoryCopy(logPath, destFolder, true);
                }
            }
            catch (Exception ex1)
            {
                ShowLog("CollectCommonLogs fail message:" + ex1.Message);
            }
            ShowLog("CollectCommonLogs end ");
        }

        /// <summary>
        /// Both queries keep only events whose TimeCreated lies within a fixed timediff of the
        /// current time.
        /// </summary>
        private readonly string m_applicationQueryString = "<QueryList><Query Id=\"0\" Path=\"Application\"><Select Path=\"Application\">*[System[TimeCreated[timediff(@SystemTime)&lt;=1209600000]]]</Select></Query></QueryList>";
        private readonly string m_systemQueryString = "<QueryList><Query Id=\"0\" Path=\"System\"><Select Path=\"System\">*[System[TimeCreated[timediff(@SystemTime)&lt;=1209600000]]]</Select></Query></QueryList>";

        /// <summary>
        /// Exports the Application and System logs as separate .evtx files; each export has its own
        /// try, so one failing still lets the other run.
        /// </summary>
        private void CollectWindowEventLog(string rootLogFolder)
        {
            ShowLog("CollectWindowEventLog rootLogFolder: " + rootLogFolder);
            try
            {
                var destFolder = Path.Combine(rootLogFolder, "WindowsEventLog");
                Directory.CreateDirectory(destFolder);

                EventLogSession session = new EventLogSession();
                // ExportLogAndMessages writes the target path itself; SafeTarget first removes any
                // old file there.
                try
                {
                    session.ExportLogAndMessages("Application", PathType.LogName, m_applicationQueryString, SafeTarget(Path.Combine(destFolder, "Application.evtx")), false, CultureInfo.CurrentCulture);
                }
                catch (Exception ex2)
                {
                    ShowLog(ex2.Message);
                }

                try
                {
                    session.ExportLogAndMessages("System", PathType.LogName, m_systemQueryString, SafeTarget(Path.Combine(destFolder, "System.evtx")), false, CultureInfo.CurrentCulture);
                }
                catch (Exception ex2)
                {
                    ShowLog(ex2.Message);
                }
                // Skipped if the inner code throws past both inner catches, which it cannot,
                // because those catches take every Exception.
                session.Dispose();
            }
            catch (Exception ex1)
            {
                ShowLog(ex1.Message);
            }
            ShowLog("CollectWindowEventLog end ");
        }

        /// <summary>
        /// The folders under m_rootPath are the user's own and this process may run elevated: a file is
        /// written there only when no folder on its way from m_rootPath is a link, and after any old
        /// file or link in its place is removed.
        /// </summary>
        private string SafeTarget(string file)
        {
            // Walks from the file's folder up to m_rootPath itself and stops once a parent path is
            // shorter. For root\Diagnosis\Diagnosis.diag it checks root\Diagnosis, then root. A
            // folder that does not exist yet is not checked.
            for (DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(file)); dir != null && dir.FullName.Length >= m_rootPath.Length; dir = dir.Parent)
            {
                if (dir.Exists && (dir.Attributes & FileAttributes.ReparsePoint) != 0)
                    throw new IOException("A link stands on the way to " + file);
            }
            // Removes an old file or link at the target, so the write that follows creates a new
            // file. A missing file is fine, but a missing folder makes File.Delete throw, which is
            // why callers create folders first.
            File.Delete(file);
            return file;
        }

        /// <summary>
        /// Recursive copy. A missing source throws. A single file's failure is logged and skipped,
        /// but an error listing a subfolder propagates and ends the whole copy.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Listed before the destination is created, so copying into a folder inside the source
            // does not pick up that new folder in this pass.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.       
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            // SafeTarget runs per file, so each destination path below m_rootPath is checked
            // before it is written.
            foreach (FileInfo file in files)
            {
                try
                {
                    ShowLog("DirectoryCopy copy file, name: " + file.Name);
                    string temppath = Path.Combine(destDirName, file.Name);
                    file.CopyTo(SafeTarget(temppath), true);
                }
                catch (Exception ex)
                {
                    ShowLog(ex.Message);
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Adds one HAL element per instance subkey, named by its Name value, with its Version
        /// value as the text.
        /// </summary>
        private void GetHALVersions(XmlDocument xmlDoc, XmlElement rootElement, bool isThirdParty)
        {
            string regPath;
            if (!isThirdParty)
                regPath = @"WOW6432Node\CLSID\{9C9E903E-BBC7-4A0E-8326-ED6AC85B9FCC}\Instance\{E9BBD754-6CF4-492E-BA89-782177A2771B}\Instance";
            else
                regPath = @"WOW6432Node\CLSID\{109DC3E4-B9FF-4AF3-9008-AB13705D4E5F}\Instance\{E9BBD754-6CF4-492E-BA89-782177A2771B}\Instance";

            // Read from ClassesRoot; if the key is absent, nothing is added and no error is
            // raised.
            var subKey = Registry.ClassesRoot.OpenSubKey(regPath);
            if (subKey != null)
            {
                foreach (string subKeyName in subKey.GetSubKeyNames())
                {
                    RegistryKey instanceKey = subKey.OpenSubKey(subKeyName);
                    string halName = (string)instanceKey.GetValue("Name");
                    string halVersion = (string)instanceKey.GetValue("Version");
                    // Instances lacking either value are skipped rather than written with an empty
                    // field.
                    if (halName != null && halVersion != null)
                    {
                        XmlElement eHalVersion = xmlDoc.CreateElement("HAL");
                        eHalVersion.SetAttribute("name", halName);
                        eHalVersion.InnerText = halVersion;
                        rootElement.AppendChild(eHalVersion);
                    }
                    instanceKey.Close();
                }
                subKey.Close();
            }
        }
    }
}
