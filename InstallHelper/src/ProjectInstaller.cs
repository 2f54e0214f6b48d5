/*
 * Runs as an installer custom action. After install, it runs the service executable in the target
 * directory with an install switch. Before uninstall, it runs that executable with remove
 * switches, waits for or kills processes started from that directory, and deletes the install
 * folder, a data folder and a registry key. Both handlers read TARGETDIR from the installer
 * context and return at once without it. Most steps catch their own exceptions and write them
 * through Log to one shared text file, so later steps still run.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallHelper
{
    /// <summary>
    /// The attribute lets install tools find this Installer subclass by reflection and call its
    /// event handlers.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;

        /// <summary>
        /// One log file under the machine-wide application data folder, appended to by every call;
        /// Log creates its parent folder on first use.
        /// </summary>
        public static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRIVERIA\\ArmouryCrateSetupLog.txt");
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            if (Context == null || Context.Parameters == null || !Context.Parameters.ContainsKey("TARGETDIR"))
            {
                return;
            }
            // Drops the last character of TARGETDIR and appends the file name with no separator.
            // For example, a value of C:\App\\ becomes C:\App\ followed by the name. An empty
            // value makes Substring throw here, outside the try below.
            string target = Context.Parameters["TARGETDIR"].Substring(0, Context.Parameters["TARGETDIR"].Length - 1) + @"ArmouryCrate.Service.exe";
            try
            {
                if (File.Exists(target))
                {
                    // Waits with no timeout for the executable to finish so that its exit code can
                    // be logged.
                    using (Process proc = Process.Start(target, "/Install"))
                    {
                        // https://stackoverflow.com/questions/139010/how-to-run-an-exe-file-in-c-sharp
                        proc.WaitForExit();
                        Log("Done to install ArmouryCrateService and result: {0}", proc.ExitCode);
                    }
                }
                else
                {
                    Log("Failed to install ArmouryCrateService for no ArmouryCrate.Service.exe");
                }
            }
            catch (Exception ex)
            {
                Log("Failed to install ArmouryCrateService for {0}", ex);
            }
        }

        void ProjectInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            if (Context == null || Context.Parameters == null || !Context.Parameters.ContainsKey("TARGETDIR"))
            {
                return;
            }
            // The trimmed folder path is kept in path because the same folder is deleted
            // recursively further down.
            string path = Context.Parameters["TARGETDIR"].Substring(0, Context.Parameters["TARGETDIR"].Length - 1);
            // service path
            string target = path + @"ArmouryCrate.Service.exe";
            try
            {
                if (File.Exists(target))
                {
                    using (Process proc = Process.Start(target, "/Remove /Clean"))
                    {
                        // https://stackoverflow.com/questions/139010/how-to-run-an-exe-file-in-c-sharp
                        proc.WaitForExit();
                        Log("Done to remove ArmouryCrateService and result: {0}", proc.ExitCode);
                    }
                }
                else
                {
                    Log("No ArmouryCrate.Service.exe to remove ArmouryCrateService");
                }
            }
            catch (Exception ex)
            {
                Log("Failed to remove ArmouryCrateService for {0}", ex);
            }

            // install directory
            string folder = Path.GetDirectoryName(target);
            // uninstall all process by folder
            foreach (Process process in Process.GetProcesses())
            {
                string processPath = null;
                // Reading MainModule throws for processes this installer cannot open, and the
                // outer catch handles those.
                try
                {
                    // https://stackoverflow.com/questions/328631/how-do-i-get-the-full-path-of-a-process-that-is-running-on-windows-computer
                    if (process.MainModule == null || string.IsNullOrWhiteSpace(process.MainModule.FileName))
                    {
                        continue;
                    }
                    // The next comparison ignores case and matches only the exact parent folder,
                    // so processes running from subfolders of the install directory are left
                    // alone.
                    processPath = process.MainModule.FileName;
                    // make sure processPath and install folder
                    if (0 != string.Compare(Path.GetDirectoryName(processPath), folder, true))
                    {
                        // ignore do not install folder and skip it.
                        continue;
                    }
                    // waiting the process exit for 3 seconds
                    Log("Waiting for process {0}, {1} exit", processPath, process.Id);
                    // Returns true if the process exits within 3000 ms, in which case no kill is
                    // needed; this call only waits and never asks the process to close.
                    if (process.WaitForExit(3000))
                    {
                        continue;
                    }
                    // wait 3 second and kill process force
                    try
                    {
                        Log("Try to kill {0}, {1}", processPath, process.Id);
                        process.Kill();
                        Log("Done to kill {0}, {1}", processPath, process.Id);
                    }
                    catch (Exception ex)
                    {
                        Log("Failed to kill {0}, {1} for {2}", processPath, process.Id, ex);
                        // Even on this continue, the finally block still closes the Process
                        // object.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // always skip system-critical process
                    // The process was terminated due to an unhandled exception. The exception code is <System.ComponentModel.Win32Exception (0x80004005) 'System error %1 has occurred (error from Process.get_MainModule).')>.
                    if (ex.ToString().Contains("get_MainModule()"))
                    {
                        // Failures from the MainModule getter are skipped without a log entry; any
                        // other exception is logged with the process id.
                        continue;
                    }
                    Log("Process {0} occur unknown exception {1}", process.Id, ex);
                    continue;
                }
                finally
                {
                    /* https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process.close?view=netframework-4.7.2#remarks
                     * If a process has terminated, probably because of a call to the CloseMainWindow method, the Process component still holds system resources associated with the process 
                     * until the Close method or the Dispose method is called. Be sure to call the Close method either in the user interface before closing, or in your code before exiting the scope of the Process instance.
                     * System resources are kept related to process even if the Process Component is terminated. 
                     */
                    process.Close();
                }
            }


            // This step comes after the service removal and process shutdown, because Windows
            // refuses to delete files of running executables; the recursive delete removes
            // everything under the install folder.
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                    Log("Done to delete folder {0}", path);
                }
            }
            catch (Exception ex)
            {
                Log("Failed to delete folder {0} for {1}", path, ex);
            }
            try
            {
                // Reassigning path here makes the catch below report the folder it actually tried
                // to delete.
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRIVERIA\\ARMOURY CRATE Service");
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                    Log("Done to delete folder {0}", path);
                }
            }
            catch (Exception ex)
            {
                Log("Failed to delete folder {0} for {1}", path, ex);
            }

            try
            {
                // Passing false means a missing key is not an error, so repeated uninstalls log
                // success.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\BRIVERIA\\ARMOURY CRATE Service", false);
                Log("Done to delete AC Registry");
            }
            catch (Exception ex)
            {
                Log("Failed to delete AC Registry for {0}", ex);
            }
        }

        /// <summary>
        /// Two steps each fail silently: a failure creating or securing the folder returns without
        /// writing, and a failure writing the file is swallowed.
        /// </summary>
        private void Log(string format, params object[] args)
        {
            try
            {
                string path = Path.GetDirectoryName(LogPath);
                if (!Directory.Exists(path))
                {
                    // The access rule is added only when the folder is newly created. It gives
                    // everyone read and execute access, inherited by subfolders and files, and
                    // NoPropagateInherit limits that inheritance to direct children.
                    var di = Directory.CreateDirectory(path);
                    // https://stackoverflow.com/questions/1410127/c-sharp-test-if-user-has-write-access-to-a-folder#answer-21996976
                    DirectorySecurity ds = di.GetAccessControl();
                    // Add the FileSystemAccessRule to the security settings. 
                    ds.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                    // https://docs.microsoft.com/en-us/dotnet/api/system.io.filesystemaclextensions.setaccesscontrol?view=netframework-4.7.2
                    // https://docs.microsoft.com/en-us/dotnet/api/system.io.directory.getaccesscontrol?view=netframework-4.7.2
                    di.SetAccessControl(ds);
                }
            }
            catch
            {
                return;
            }
            try
            {
                // The file is opened, appended to and closed on every call, so nothing stays open
                // between entries.
                using (StreamWriter w = File.AppendText(LogPath))
                {
                    // Formats in two stages. First the timestamp is joined with the caller's
                    // format, then WriteLine applies args. For example, Log("result: {0}", 5)
                    // writes "<time>] result: 5".
                    w.WriteLine(string.Format("{0}] {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), format), args);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Releases the component container when disposing and then lets the base Installer release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor so that both handlers are attached before the install tools
        /// raise the AfterInstall and BeforeUninstall events.
        /// </summary>
        private void InitializeComponent()
        {
            this.AfterInstall += new InstallEventHandler(this.ProjectInstaller_AfterInstall);
            this.BeforeUninstall += new InstallEventHandler(this.ProjectInstaller_BeforeUninstall);
        }
    }
}
