/*
 * Static helpers drive an installer: they turn command-line switches into a bit mask, read
 * hardware, install-path and uninstall entries from the local-machine registry, and run packages
 * through msiexec or directly. The mask from RetreiveCommandLine is what the package methods test
 * for the QUIET bit when they choose silent or passive msiexec switches. A volatile registry key
 * at DEFAULT_SETUP_FLAG holds a Status value that SetROGGCStatusFlag writes, CanRunInstall reads
 * and RemoveROGGCStatusFlag deletes. Core-package installs and removals stop a Windows service
 * first and restart it only if it had been running, and uninstall files are copied to a shared
 * data folder with access rules added. Most methods log entry and exit; many catch exceptions and
 * return -1 or false, but the registry readers and ChangeMSIUninstallProduceCode have no try
 * block.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using QuariLin.Logger;

using Microsoft;
using Microsoft.Win32;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace QuariLin.MSIControlLibrary
{
    public class MSIControlHelper
    {
       
        /// <summary>
        /// Product codes in braces, used as subkey names under the Uninstall registry key and as
        /// msiexec targets; the uninstall methods below pass GameCenterServiceCoreGUID.
        /// </summary>
        public static String GameCenterServiceCoreGUID = "{66BF3195-7724-4A19-A9EE-FEB7DBF99722}";
        public static String GameCenterServiceGUID = "{01378DC3-088F-4F55-AAFA-DC6A9CCA292A}";



        /// <summary>
        /// Each flag is its own bit (0x1, 0x2, 0x4, 0x8, 0x10), so flags are combined with | and
        /// tested with (mask &amp; FLAG) == FLAG. RetreiveCommandLine keeps INSTALL and UNINSTALL
        /// apart, and NORMAL and QUIET apart, by clearing one bit whenever it sets the other.
        /// </summary>
        public static UInt32 QUIET                      = 0x00000001;
        public static UInt32 NORMAL                     = 0x00000002;
        public static UInt32 NON_ROG_GAMINCENTER_CENTER = 0x00000010;
        public static UInt32 UNINSTALL                  = 0x00000004;
        public static UInt32 INSTALL                    = 0x00000008;
        /// <summary>
        /// Registry path opened in the 32-bit view and created with RegistryOptions.Volatile, so a
        /// key created here is kept in memory and is gone after the system restarts.
        /// </summary>
        private static String DEFAULT_SETUP_FLAG        = @"SOFTWARE\BRIVERIA\Gaming Center\Installer";


        /// <summary>
        /// These static initializers run once, the first time the class is used, and every path
        /// follows the running executable. For example, an executable at C:\Setup\setup.exe gives
        /// SetupDirectory C:\Setup and SetupDataDirectory C:\Setup\Service\Data.
        /// </summary>
        public static string SetupPath      = Process.GetCurrentProcess().MainModule.FileName;
        public static string SetupDirectory = Path.GetDirectoryName(SetupPath);
        public static string SetupDataDirectory = SetupDirectory  + @"\Service\Data";
        /// <summary>
        /// Roots under the machine-wide application data folder: DeleteDataField removes
        /// SetupCopyDest recursively, and BackupUnisntallFiles copies into SetupCopyDest2.
        /// </summary>
        public static string SetupCopyDest = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ASUS\ARMOURY CRATE Service\Data";
        public static string SetupCopyFixedDest = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ASUS\ARMOURY CRATE Config\Data";
        public static string SetupCopyDest2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ASUS\ARMOURYCRATEServiceUninstall";

        /// <summary>
        /// Calls Start only when the service is Stopped or StopPending, then waits up to 10 seconds
        /// for Running. A missing service, a failed start or a timeout throws; the exception is
        /// logged and not passed on, so the caller gets no signal.
        /// </summary>
        public static void StartWindowsService(String ServiceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(ServiceName))
                {
                    if (service.Status == ServiceControllerStatus.Stopped || service.Status == ServiceControllerStatus.StopPending)
                    {
                        service.Start();
                    }
                    // When the service is already Running this wait returns at once; if it runs
                    // out, WaitForStatus throws the timeout exception that the catch below logs.
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    service.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "StartWindowsService", MethodBase.GetCurrentMethod().Name);
            }
        }

        
        /// <summary>
        /// Returns true only when the service was Running and Stop was issued. A service that is
        /// already stopped or stop-pending is waited on but not stopped, and the result is false.
        /// Callers use the result to decide whether to restart the service afterwards.
        /// </summary>
        public static Boolean StopWindowsService(String ServiceName)
        {
            Boolean Stop = false;
            try
            {
                using (ServiceController service = new ServiceController(ServiceName))
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        // The flag is set before the 10-second wait, so if the wait times out and
                        // throws, the method still returns true and the caller still restarts the
                        // service.
                        Stop = true;
                    }
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    service.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "StopWindowsService", MethodBase.GetCurrentMethod().Name);
            }
            return Stop;
        }




        /// <summary>
        /// Starts from INSTALL | NORMAL (0x0A) and changes bits for each recognised switch,
        /// compared case-insensitively; any other argument is ignored and repeating a switch
        /// changes nothing. Trace for "/Quiet /uninstall": 0x0A, then /quiet clears NORMAL and sets
        /// QUIET to get 0x09, then /uninstall clears INSTALL and sets UNINSTALL to get 0x05.
        /// </summary>
        public static UInt32 RetreiveCommandLine()
        {

            Logger.Logger.log_info("Being - ", "RetreiveCommandLine", MethodBase.GetCurrentMethod().Name);
            UInt32 CommandLine = INSTALL | NORMAL;
            string[] args = System.Environment.GetCommandLineArgs();
            if (args != null)
            {
                Logger.Logger.log_info("the count of Command Line : " + args.Length, "RetreiveCommandLine", MethodBase.GetCurrentMethod().Name);
            }
            // GetCommandLineArgs puts the program path at index 0, so that entry is checked as
            // well; it matches only if it equals a switch exactly.
            for (int i = 0; i < args.Length; i++)
            {
                if(args[i].ToLower() ==  "/uninstall" )
                {
                    CommandLine &= ~INSTALL;
                    CommandLine |= UNINSTALL;
                    Logger.Logger.log_info("/uninstall", "RetreiveCommandLine", MethodBase.GetCurrentMethod().Name);
                }
                else if (args[i].ToLower() == "/quiet")
                {
                    CommandLine &= ~NORMAL;
                    CommandLine |= QUIET;
                    Logger.Logger.log_info("/quiet", "RetreiveCommandLine", MethodBase.GetCurrentMethod().Name);
                }
                else if (args[i].ToLower() == "/nonroggc")
                {
                    // This switch only adds its bit and leaves the install/uninstall and
                    // quiet/normal bits as they are, e.g. 0x0A becomes 0x1A.
                    CommandLine |= NON_ROG_GAMINCENTER_CENTER;
                    Logger.Logger.log_info("/nonroggc", "RetreiveCommandLine", MethodBase.GetCurrentMethod().Name);
                }
            }
            Logger.Logger.log_info("End - ", "RetreiveCommandLine", MethodBase.GetCurrentMethod().Name);
            return CommandLine;
        }


        /// <summary>
        /// Reads VendorIdentifier of processor 0 from the 64-bit registry view and returns 1 when
        /// it contains the literal, otherwise 0. A missing key or value also gives 0, so callers
        /// cannot tell "other vendor" from "unreadable".
        /// </summary>
        public static int CPUVendor()
        {
            Logger.Logger.log_info("Being - ", "CPUVendor", MethodBase.GetCurrentMethod().Name);
            int Vendor = 0;

            RegistryKey regKeyLocalMachine = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine, RegistryView.Registry64);
            if (regKeyLocalMachine != null)
            {
                Logger.Logger.log_info("Open Local Machine - success" , "CPUVendor", MethodBase.GetCurrentMethod().Name);
                RegistryKey CPUVendorKey = regKeyLocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
                if (CPUVendorKey != null)
                {
                    Logger.Logger.log_info("Open HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0 - success", "CPUVendor", MethodBase.GetCurrentMethod().Name);
                    Object CPUNameObj = CPUVendorKey.GetValue("VendorIdentifier");
                    if (CPUNameObj != null)
                    {
                        Logger.Logger.log_info("Vendor Indentifier - " + CPUNameObj.ToString(), "CPUVendor", MethodBase.GetCurrentMethod().Name);
                        // The value is lowercased before the check, so the literal matches in any
                        // letter case within the vendor string.
                        if (CPUNameObj.ToString().ToLower().Contains("amd"))
                        {
                            Vendor = 1; // AMD
                        }
                    }
                    CPUVendorKey.Close();
                }
                regKeyLocalMachine.Close();
            }
            Logger.Logger.log_info("End - " + Vendor , "CPUVendor", MethodBase.GetCurrentMethod().Name);
            return Vendor;
        }


        /// <summary>
        /// Returns true when the Uninstall entry named by the product code exists in the given
        /// registry view and its Publisher contains the literal. RegView chooses which entries are
        /// searched: Registry32 sees the 32-bit Uninstall key, Registry64 the native one. The
        /// subkey is opened with write access even though it is only read.
        /// </summary>
        public static bool MSIIsExist(String ProcudeCode, RegistryView RegView)
        {
            Logger.Logger.log_info("Being - " + ProcudeCode + " - " + RegView.ToString(), " MSIIsExist", MethodBase.GetCurrentMethod().Name);
            bool Result = false;

            RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, RegView);
            if (regKeyLocalMachine != null)
            {
                RegistryKey subKey = null;

                subKey = regKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProcudeCode, true);

                if (subKey != null)
                {
                    // The String.Empty default means a missing Publisher yields false rather than
                    // null, and Contains is case-sensitive, so the literal has to appear in
                    // exactly that letter case.
                    Object PubliherObj = subKey.GetValue("Publisher", String.Empty);
                    if (PubliherObj != null)
                    {

                        Logger.Logger.log_info("Pulisher - " + PubliherObj.ToString(), "MSIIsExist", MethodBase.GetCurrentMethod().Name);
                        Result = PubliherObj.ToString().Contains("BRIVERIA");
                    }
                    subKey.Close();
                }
                regKeyLocalMachine.Close();
            }

            Logger.Logger.log_info("End - " + Result.ToString(), "MSIIsExist", MethodBase.GetCurrentMethod().Name);
            return Result;
        }


        /// <summary>
        /// Reads Status from the volatile flag key in the 32-bit view and returns true only when it
        /// equals 1; a missing value defaults to 0 and gives false. There is no try block, so
        /// registry errors reach the caller.
        /// </summary>
        public static Boolean CanRunInstall()
        {

            Logger.Logger.log_info("Being - ", "CanRunInstall", MethodBase.GetCurrentMethod().Name);
            bool Result = false;
            RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            if (regKeyLocalMachine != null)
            {
                Logger.Logger.log_info("Open LocalMachine - Success " , "CanRunInstall", MethodBase.GetCurrentMethod().Name);
                // CreateSubKey creates the key when it is missing, so just checking leaves an
                // empty volatile key behind.
                RegistryKey RegSubKey = regKeyLocalMachine.CreateSubKey(DEFAULT_SETUP_FLAG, true, RegistryOptions.Volatile);
                if (RegSubKey != null)
                {
                    Logger.Logger.log_info("Open SubKey - Success " , "CanRunInstall", MethodBase.GetCurrentMethod().Name);
                    Object StatusObj = RegSubKey.GetValue("Status", 0);
                    if (StatusObj != null)
                    {
                        Logger.Logger.log_info("Status - " + StatusObj.ToString(), "CanRunInstall", MethodBase.GetCurrentMethod().Name);
                        // The unboxing cast needs a DWORD value or the default int; a value stored
                        // as another type throws here.
                        Result = ((int)StatusObj == 1);
                    }
                    RegSubKey.Close();
                }
                regKeyLocalMachine.Close();
            }
            Logger.Logger.log_info("End - " + Result.ToString(), "CanRunInstall", MethodBase.GetCurrentMethod().Name);
            return Result;
        }

        
        /// <summary>
        /// Creates the volatile flag key if needed and writes Status as a DWORD; returns true once
        /// the write succeeds. For example, SetROGGCStatusFlag(1) makes a later CanRunInstall
        /// return true until RemoveROGGCStatusFlag runs or the system restarts.
        /// </summary>
        public static Boolean SetROGGCStatusFlag(int Status)
        {
            Logger.Logger.log_info("Being - " + Status, "SetROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
            bool Result = false;
             try
             {
                RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                               Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                 if (regKeyLocalMachine != null)
                 {

                     Logger.Logger.log_info("Open LocalMachine Success " , "SetROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
                     RegistryKey RegSubKey = regKeyLocalMachine.CreateSubKey(DEFAULT_SETUP_FLAG, true, RegistryOptions.Volatile);
                     if (RegSubKey != null)
                     {
                         RegSubKey.SetValue("Status", Status, RegistryValueKind.DWord);
                         Logger.Logger.log_info("Open Subkey Success ","SetROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
                         Result =true;
                         RegSubKey.Close();
                     }
                     regKeyLocalMachine.Close();
                 }
             }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "SetROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
            }
            Logger.Logger.log_info("End - " + Result.ToString(), "SetROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
            return Result;
        }

        /// <summary>
        /// Deletes the flag key and everything under it, so a later CanRunInstall sees the default
        /// 0 and returns false. Errors are logged and swallowed.
        /// </summary>
        public static void RemoveROGGCStatusFlag()
        {
            Logger.Logger.log_info("Being - ", "RemoveROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
            try
            {
                RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                               Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                if (regKeyLocalMachine != null)
                {
                    Logger.Logger.log_info("Open LocalMachine Success ", "RemoveROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
                    // Passing false means a key that is already missing raises no exception.
                    regKeyLocalMachine.DeleteSubKeyTree(DEFAULT_SETUP_FLAG, false);
                    regKeyLocalMachine.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "RemoveROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
            }
            Logger.Logger.log_info("End - ", "RemoveROGGCStatusFlag", MethodBase.GetCurrentMethod().Name);
        }


        /// <summary>
        /// Returns the BaseBoardProduct value under the BIOS description key in the 64-bit view, or
        /// an empty string when the key or value is missing.
        /// </summary>
        public static String  GetModel()
        {

            Logger.Logger.log_info("Being - ", "GetModel", MethodBase.GetCurrentMethod().Name);
            String Model = String.Empty;

            RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            if (regKeyLocalMachine != null)
            {
                Logger.Logger.log_info("Open Local Machine - success", "GetModel", MethodBase.GetCurrentMethod().Name);
                RegistryKey BIOSVendorKey = regKeyLocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
                if (BIOSVendorKey != null)
                {
                    Logger.Logger.log_info("Open HARDWARE\\DESCRIPTION\\System\\BIOS - success", "GetModel", MethodBase.GetCurrentMethod().Name);
                    Object ModelObj = BIOSVendorKey.GetValue("BaseBoardProduct");
                    if (ModelObj != null)
                    {
                        Model = ModelObj.ToString();
                    }
                    BIOSVendorKey.Close();
                }
                regKeyLocalMachine.Close();
            }
            Logger.Logger.log_info("End - " + Model, "GetModel", MethodBase.GetCurrentMethod().Name);
            return Model;
        }


        /// <summary>
        /// Returns the InstalledDir value under the service's own key in the 64-bit view, or an
        /// empty string when the key or value is missing; the value is returned as stored, with no
        /// check that the folder exists.
        /// </summary>
        public static String GetInstalPath()
        {

            Logger.Logger.log_info("Being - ", "GetInstalPath", MethodBase.GetCurrentMethod().Name);
            String  Path = String.Empty;

            RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            if (regKeyLocalMachine != null)
            {
                Logger.Logger.log_info("Open Local Machine - success", "GetModel", MethodBase.GetCurrentMethod().Name);
                RegistryKey BRIVERIAServiceKey = regKeyLocalMachine.OpenSubKey(@"SOFTWARE\BRIVERIA\ARMOURY CRATE Service");
                if (BRIVERIAServiceKey != null)
                {
                    Logger.Logger.log_info("Open HARDWARE\\DESCRIPTION\\System\\BIOS - success", "GetInstalPath", MethodBase.GetCurrentMethod().Name);
                    Object InstallPathObj = BRIVERIAServiceKey.GetValue("InstalledDir");
                    if (InstallPathObj != null)
                    {
                        Path = InstallPathObj.ToString();
                        
                    }
                    BRIVERIAServiceKey.Close();
                }
                regKeyLocalMachine.Close();
            }
            Logger.Logger.log_info("End - " + Path, "GetInstalPath", MethodBase.GetCurrentMethod().Name);
            return Path;
        }

        /// <summary>
        /// Deletes SetupCopyDest with all its contents. Every exception, including a missing
        /// directory, is swallowed without logging, so the caller cannot tell whether anything was
        /// removed.
        /// </summary>
        public static void DeleteDataField()
        {
            try
            {
                
                Directory.Delete(SetupCopyDest,true);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Starts FileName with ExePath as the working directory, blocks until it exits and returns
        /// its exit code. Returns -1 when ExePath\FileName does not exist (nothing is started) or
        /// when starting or waiting throws. FileName may include subfolders relative to ExePath, as
        /// in Intel\2012\vcredist_x86.exe.
        /// </summary>
        public static int InstallExe(String ExePath, String FileName, String argument)
        {
            Logger.Logger.log_info("Being - MSI Path : " + ExePath + " File Name : " + FileName + " argument : " + argument, "InstallExe", MethodBase.GetCurrentMethod().Name);
            int ExitCode = -1;
            try
            {
                if (File.Exists(ExePath + "\\" + FileName))
                {
                    ProcessStartInfo procStartInfo = new ProcessStartInfo();
                    procStartInfo.CreateNoWindow = false;
                    procStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    procStartInfo.WorkingDirectory = ExePath;
                    procStartInfo.FileName = FileName;
                    procStartInfo.Arguments = argument;
                    Logger.Logger.log_info("WorkingDirectory :" + procStartInfo.WorkingDirectory, "InstallExe", MethodBase.GetCurrentMethod().Name);
                    Logger.Logger.log_info("File Name :" + procStartInfo.FileName + " Argument : " + procStartInfo.Arguments , "InstallExe", MethodBase.GetCurrentMethod().Name);
                    Process proc = new Process() { StartInfo = procStartInfo };
                    proc.Start();
                    // WaitForExit has no timeout, so the caller blocks for as long as the started
                    // program runs.
                    proc.WaitForExit();
                    ExitCode = proc.ExitCode;
                    proc.Close();

                    Logger.Logger.log_info("Process Exit Code : " + ExitCode, "InstallExe", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "InstallExe", MethodBase.GetCurrentMethod().Name);
                ExitCode = -1;
            }

            Logger.Logger.log_info("End - " + ExitCode, "InstallExe", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }

        /// <summary>
        /// Runs msiexec /i on a package found relative to MSIPath, waits for it and returns
        /// msiexec's exit code, or -1 when the package file is missing or the launch fails. No exit
        /// code is remapped here, unlike in UninstallMSI.
        /// </summary>
        public static int InstallMSI(String MSIPath, String FileName, String argument)
        {
            Logger.Logger.log_info("Being - MSI Path : " + MSIPath + " File Name : " + FileName + " argument : " + argument, "InstallMSI", MethodBase.GetCurrentMethod().Name);
            int ExitCode = -1;
            try
            {
                if (File.Exists(MSIPath + "\\" + FileName))
                {
                    ProcessStartInfo procStartInfo = new ProcessStartInfo();
                    procStartInfo.CreateNoWindow = false;
                    procStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    procStartInfo.WorkingDirectory = MSIPath;
                    procStartInfo.FileName = "msiexec";
                    // Example: MSIPath C:\Pkg, FileName Intel\SSCERuntime_x86-ENU.msi and argument
                    // "/quiet /norestart" run "msiexec /i Intel\SSCERuntime_x86-ENU.msi /quiet
                    // /norestart" in C:\Pkg, so the relative path resolves against the working
                    // directory.
                    procStartInfo.Arguments = string.Format("/i {0} {1}", FileName, argument);
                    Logger.Logger.log_info("WorkingDirectory :" + procStartInfo.WorkingDirectory, "InstallMSI", MethodBase.GetCurrentMethod().Name);
                    Logger.Logger.log_info("File Name :" + procStartInfo.FileName + " Argument : " + procStartInfo.Arguments, "InstallMSI", MethodBase.GetCurrentMethod().Name);
                    Process proc = new Process() { StartInfo = procStartInfo };
                    proc.Start();
                    proc.WaitForExit();
                    ExitCode = proc.ExitCode;
                    proc.Close();

                    Logger.Logger.log_info("Process Exit Code : " + ExitCode ,"InstallMSI", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "InstallMSI", MethodBase.GetCurrentMethod().Name);
                ExitCode = -1;
            }

            Logger.Logger.log_info("End - " + ExitCode , "InstallMSI", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }

        /// <summary>
        /// Installs two runtime MSIs, then two redistributable executables, then the core MSI, one
        /// after another and each waited for. The returned code belongs to the core MSI only. The
        /// service is stopped around the core install and restarted only if StopWindowsService
        /// reports it was running.
        /// </summary>
        public static int RunXTUPackageProcess(String path, UInt32 CommandLine)
        {
            Logger.Logger.log_info("Being - path : " + path + " CommandLine : " + CommandLine , "RunXTUPackageProcess", MethodBase.GetCurrentMethod().Name);
            int ExitCode = 0;
            String XTUArguments = "/passive /norestart";
            String VCRuntimeArgument = "/passive /norestart";
            // Example: a mask of 0x09 has the QUIET bit, so MSIs get "/quiet /norestart" and the
            // executables get "/q /norestart"; 0x0A keeps the passive switches.
            if ((CommandLine & QUIET) == QUIET)
            {
                XTUArguments = "/quiet /norestart";
                VCRuntimeArgument = "/q /norestart";
            }
            Logger.Logger.log_info("Argument - " + XTUArguments, "RunXTUPackageProcess", MethodBase.GetCurrentMethod().Name);

            // ExitCode is overwritten by each later install, so a failure of these runtime
            // packages is only logged and does not stop the core install.
            ExitCode = InstallMSI(path, "Intel\\SSCERuntime_x86-ENU.msi", XTUArguments);
            Logger.Logger.log_info("Intel\\SSCERuntime_x86-ENU.msi - " + ExitCode, "RunXTUPackageProcess", MethodBase.GetCurrentMethod().Name);
            ExitCode = InstallMSI(path, "Intel\\SSCERuntime_x64-ENU.msi", XTUArguments);
            Logger.Logger.log_info("Intel\\SSCERuntime_x64-ENU.msi" + ExitCode, "RunXTUPackageProcess", MethodBase.GetCurrentMethod().Name);
            // The exit codes of these two runs are discarded.
            InstallExe(path, "Intel\\2012\\vcredist_x86.exe", VCRuntimeArgument);
            InstallExe(path, "Intel\\2012\\vcredist_x64.exe", VCRuntimeArgument);

            // Stopping the service before the core MSI runs and restarting it only when it had
            // actually been running leaves the service in the state it was in before.
            Boolean bIsLightingRunning = MSIControlHelper.StopWindowsService("LightingService");
            ExitCode = InstallMSI(path, "Intel\\ArmouryCrateServiceCore.msi", XTUArguments);
            Logger.Logger.log_info("Intel\\ARMOURYCRATECore.msi" + ExitCode, "RunXTUPackageProcess", MethodBase.GetCurrentMethod().Name);
            if (bIsLightingRunning == true)
            {
                MSIControlHelper.StartWindowsService("LightingService");
            }

            Logger.Logger.log_info("End - " + ExitCode, "RunXTUPackageProcess", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }


        /// <summary>
        /// Installs only the core MSI from the vendor subfolder, with passive switches unless the
        /// mask has QUIET, and returns msiexec's exit code or -1. Unlike the other install path, no
        /// service is stopped or restarted.
        /// </summary>
        public static int RunAMDPackageProcess(String path, UInt32 CommandLine)
        {
            Logger.Logger.log_info("Being - path : " + path + " CommandLine : " + CommandLine, "RunAMDPackageProcess", MethodBase.GetCurrentMethod().Name);
            int ExitCode = 0;
            String AMDArguments = "/passive /norestart";
            if ((CommandLine & QUIET) == QUIET)
            {
                AMDArguments = "/quiet /norestart";
            }
            Logger.Logger.log_info("Argument - " + AMDArguments, "RunAMDPackageProcess", MethodBase.GetCurrentMethod().Name);

            ExitCode = InstallMSI(path, "AMD\\ArmouryCrateServiceCore.msi", AMDArguments);
            Logger.Logger.log_info("AMD\\ARMOURYCRATECore.msi" + ExitCode, "RunAMDPackageProcess", MethodBase.GetCurrentMethod().Name);

            Logger.Logger.log_info("End - " + ExitCode, "RunAMDPackageProcess", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }

        /// <summary>
        /// Rewrites DisplayIcon, ModifyPath and UninstallString of an existing Uninstall entry to
        /// one command and sets WindowsInstaller to 0. Returns false without writing when the entry
        /// is missing; registry errors propagate because there is no try block.
        /// </summary>
        public static Boolean ChangeMSIUninstallProduceCode(RegistryView RegView, String ProcudeCode, String UnisntallString , Boolean IsProcudeCode)
        {
            Logger.Logger.log_info("Being - RegView : " + RegView.ToString()+ " Procude Code : " + ProcudeCode + "Uninstall String : " + UnisntallString + " Is Procude Code : " + IsProcudeCode.ToString(), "ChangeMSIUninstallProduceCode", MethodBase.GetCurrentMethod().Name);
            Boolean Result = false;
            RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegView);
            if (regKeyLocalMachine != null)
            {
                Logger.Logger.log_info("Local Machine - Success ", "ChangeMSIUninstallProduceCode", MethodBase.GetCurrentMethod().Name);
                RegistryKey subKey = regKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProcudeCode, true);
                if (subKey != null)
                {
                    String Path = UnisntallString;
                    if (IsProcudeCode == true)
                    {
                        // Example: with IsProcudeCode true and UnisntallString
                        // "{66BF3195-7724-4A19-A9EE-FEB7DBF99722}", all three values become
                        // "MsiExec.exe /I{66BF3195-7724-4A19-A9EE-FEB7DBF99722} ", trailing space
                        // included; otherwise the string is stored as given.
                        Path = String.Format("MsiExec.exe /I{0} ", UnisntallString);
                    }
                    Logger.Logger.log_info("Uninstall Path : " + Path, "ChangeMSIUninstallProduceCode", MethodBase.GetCurrentMethod().Name);

                    subKey.SetValue("DisplayIcon", Path, RegistryValueKind.String);
                    subKey.SetValue("ModifyPath", Path, RegistryValueKind.String);
                    subKey.SetValue("UninstallString", Path, RegistryValueKind.String);
                    subKey.SetValue("WindowsInstaller", 0, RegistryValueKind.DWord);

                    Result = true;
                    subKey.Close();

                }
                regKeyLocalMachine.Close();
            }


            Logger.Logger.log_info("End - " + Result.ToString(), "ChangeMSIUninstallProduceCode", MethodBase.GetCurrentMethod().Name);
            return Result;
        }


        /// <summary>
        /// Makes sure the directory exists, creating it if needed, and adds an Allow ACE for
        /// Everyone (the world SID) with FullControl. Returns false for a null or empty path or
        /// when any step throws, and true once the ACL is written.
        /// </summary>
        public static Boolean GrantAccess(string fullPath)
        {
            Logger.Logger.log_info("Being - full Path : " + fullPath, "GrantAccess", MethodBase.GetCurrentMethod().Name);
            if (String.IsNullOrEmpty(fullPath))
            {
                return false;
            }
            try
            {
                DirectoryInfo dInfo = null;
                if (Directory.Exists(fullPath))
                {
                    dInfo = new DirectoryInfo(fullPath);
                }
                else
                {
                    dInfo = Directory.CreateDirectory(fullPath);
                }

                Logger.Logger.log_info("Directory Info : " + dInfo.Name, "GrantAccess", MethodBase.GetCurrentMethod().Name);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // ContainerInherit | ObjectInherit applies the rule to subfolders and files, and
                // NoPropagateInherit limits that to direct children, so grandchildren do not
                // inherit it.
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                        FileSystemRights.FullControl,
                                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                        PropagationFlags.NoPropagateInherit,
                                        AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);

                Logger.Logger.log_info("End - true", "GrantAccess", MethodBase.GetCurrentMethod().Name);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "GrantAccess", MethodBase.GetCurrentMethod().Name);
            }
            Logger.Logger.log_info("End - false", "GrantAccess", MethodBase.GetCurrentMethod().Name);
            return false;
        }

        /// <summary>
        /// Copies the files of the Uninstall folder beside the running executable into
        /// SetupCopyDest2; the result is true when that source folder exists, even if single files
        /// failed to copy.
        /// </summary>
        public static Boolean BackupUnisntallFiles()
        {
            Logger.Logger.log_info("Being -  ", "BackupUnisntallFiles", MethodBase.GetCurrentMethod().Name);
            Boolean result = false;
            try
            {
                // This yields the same folder as SetupDirectory, worked out again from the
                // process's main module.
                string path = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                Logger.Logger.log_info("file - " + path, "BackupUnisntallFiles", MethodBase.GetCurrentMethod().Name);
                result = DirectoryCopy(path + "\\Uninstall", SetupCopyDest2);
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "BackupUnisntallFiles", MethodBase.GetCurrentMethod().Name);
            }

            Logger.Logger.log_info("End - " + result.ToString(), "BackupUnisntallFiles", MethodBase.GetCurrentMethod().Name);
            return result;

        }
        /// <summary>
        /// Ensures the destination exists, adds an inherited ReadAndExecute Allow rule for
        /// Everyone, then copies only the top-level files of the source, overwriting existing ones;
        /// subfolders are not copied. A failure while creating the folder or setting its ACL is
        /// logged and copying still goes ahead. Returns false only when the source folder is
        /// missing.
        /// </summary>
        private static  Boolean DirectoryCopy(string sourceDirName, string destDirName)
        {
            Logger.Logger.log_info("Being - sourceDirName : " + sourceDirName + " destDirName : " + destDirName , "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
            DirectoryInfo dInfo = null;
            try
            {
                

                // Create the destination directory if it doesn't exist
                if (Directory.Exists(destDirName))
                {
                    dInfo = new DirectoryInfo(destDirName);
                }
                else
                {
                    dInfo = Directory.CreateDirectory(destDirName);
                }
                Logger.Logger.log_info("Directory Info : " + dInfo.Name, "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // PropagationFlags.None, unlike NoPropagateInherit in GrantAccess, lets this read
                // rule reach all files and folders below the destination, not only direct
                // children.
                dSecurity.AddAccessRule(new FileSystemAccessRule(securityIdentifier,
                                            FileSystemRights.ReadAndExecute,
                                            InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                            PropagationFlags.None,
                                            AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
            }

            if (Directory.Exists( sourceDirName))
            {

                // Each file has its own try, so one locked or unreadable file is logged and
                // skipped while the remaining files are still copied.
                foreach(String file in Directory.GetFiles(sourceDirName))
                {
                    try
                    {
                        String fileName = Path.GetFileName(file);
                        string destFile = Path.Combine(destDirName, fileName);

                        Logger.Logger.log_info("file Name :" + fileName + " destFile : " + destFile , "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
                        File.Copy(file, destFile, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Logger.log_info(ex.ToString(), "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
                    }
                }

                Logger.Logger.log_info("End - true ", "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
                return true;
            }

            Logger.Logger.log_info("End - false ", "DirectoryCopy", MethodBase.GetCurrentMethod().Name);
            return false;
        }


        /// <summary>
        /// Starts msiexec for a product code and returns -1 for an empty code or a failed launch.
        /// When waiting, it returns the real exit code, with 3010 mapped to 0; when not waiting, it
        /// returns 0 as soon as the process has started.
        /// </summary>
        public static int UninstallMSI(String ProcudeCode, String argument ,Boolean IsWaiting)
        {
            Logger.Logger.log_info("Being - Procude Code : " + ProcudeCode + " Argument : " + argument + " Is Waiting :" + IsWaiting.ToString(), "UninstallMSI", MethodBase.GetCurrentMethod().Name);
            int ExitCode = -1;
            try
            {
                if (String.IsNullOrEmpty(ProcudeCode) == false)
                {
                    ProcessStartInfo procStartInfo = new ProcessStartInfo();
                    procStartInfo.CreateNoWindow = false;
                    procStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    procStartInfo.FileName = "msiexec";
                    // An empty argument gives " /I{code}", which runs the package again in install
                    // mode; any other argument gives "{argument} /X {code}", e.g. "/qb /norestart
                    // /X {66BF...}". A null argument does not equal String.Empty and so takes the
                    // /X branch.
                    if (argument == String.Empty)
                    {
                        procStartInfo.Arguments = string.Format("{1} /I{0}", ProcudeCode, String.Empty);
                    }
                    else
                    {
                        procStartInfo.Arguments = string.Format("{1} /X {0}", ProcudeCode, argument);
                    }
                    Process proc = new Process();
                    proc.StartInfo = procStartInfo;
                    proc.Start();
                    Logger.Logger.log_info("Process Start by Arguments " + procStartInfo.Arguments, "UninstallMSI", MethodBase.GetCurrentMethod().Name);
                    if (IsWaiting)
                        proc.WaitForExit();
                    // Without the wait msiexec still runs, and its start is the result.
                    ExitCode = IsWaiting ? proc.ExitCode : 0;
                    proc.Close();
                    Logger.Logger.log_info("Process Exit Code : " + ExitCode, "UninstallMSI", MethodBase.GetCurrentMethod().Name);
                    // Only a waited run can produce 3010, since the non-waiting path has already
                    // set ExitCode to 0.
                    if (ExitCode == 3010)
                    {
                        ExitCode = 0; // system reboot need
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.log_info(ex.ToString(), "UninstallMSI", MethodBase.GetCurrentMethod().Name);
                ExitCode = -1;
            }

            Logger.Logger.log_info("End - " + ExitCode , "UninstallMSI", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }

        /// <summary>
        /// Removes the core package with fixed quiet switches and without waiting for msiexec. For
        /// vendor ID 0, the value CPUVendor returns when the literal is not found, the service is
        /// stopped first and restarted afterwards only if it had been running.
        /// </summary>
        public static int UninstallCPUVendorPackageProcess(UInt32 CommandLine,int vendorID)
        {
            Logger.Logger.log_info("Being - CommandLine : " + CommandLine , "UninstallCPUVendorPackageProcess", MethodBase.GetCurrentMethod().Name);
            int ExitCode = 0;

            // The "/qb" value is replaced on the next line, so "/quiet /norestart" is what reaches
            // msiexec.
            String Arguments = "/qb";
            Arguments = "/quiet /norestart";
            Boolean Is_Stop_Lighting_Service = false;
            if (vendorID == 0) //Intel
            {
                Is_Stop_Lighting_Service = MSIControlHelper.StopWindowsService("LightingService");
            }

            int i = 0;
            // Up to two passes. Because UninstallMSI does not wait here, a successful launch
            // returns 0 and the loop goes on, so two msiexec processes are started. A -1 from a
            // failed launch pauses 2000 ms and ends the loop, and -1 is what the method returns.
            for (i = 0; i < 2; i++)
            {
                Logger.Logger.log_info("Uninstall CPU Vendor Package By Arugment : " + Arguments, "UninstallCPUVendorPackageProcess", MethodBase.GetCurrentMethod().Name);
                ExitCode = UninstallMSI(MSIControlHelper.GameCenterServiceCoreGUID, Arguments, false);
                if (ExitCode == -1)
                {
                    System.Threading.Thread.Sleep(2000);
                    break;
                }
            }
            if (Is_Stop_Lighting_Service == true)
            {
                MSIControlHelper.StartWindowsService("LightingService");
            }

            Logger.Logger.log_info("End - " + ExitCode, "UninstallCPUVendorPackageProcess", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }

        /// <summary>
        /// Deletes the product's Uninstall entry and all its subkeys in the given registry view.
        /// Any error, including an entry that does not exist, is swallowed without logging, and the
        /// method gives the caller no result.
        /// </summary>
        public static void RemoveInstallPackageInformation(RegistryView RegView, String ProcudeCode)
        {
            Logger.Logger.log_info("Being - RegView : " + RegView.ToString() + " Procude Code : " + ProcudeCode , "ChangeMSIUninstallProduceCode", MethodBase.GetCurrentMethod().Name);
            Boolean Result = false;
            try
            {
                RegistryKey regKeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegView);
                if (regKeyLocalMachine != null)
                {
                    Logger.Logger.log_info("Local Machine - Success ", "RemoveInstallPackageInformation", MethodBase.GetCurrentMethod().Name);
                    RegistryKey UninstallKey = regKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);
                    if (UninstallKey != null)
                    {
                        // This overload of DeleteSubKeyTree throws when the subkey is missing; the
                        // empty catch below absorbs it.
                        UninstallKey.DeleteSubKeyTree(ProcudeCode);
                        UninstallKey.Close();
                    }
                    regKeyLocalMachine.Close();
                }
            }
            catch (Exception ex)
            {

            }

            Logger.Logger.log_info("End - " + Result.ToString(), "RemoveInstallPackageInformation", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Removes the core package and waits for msiexec to finish, using "/qb /norestart", or
        /// "/quiet /norestart" when the mask has QUIET. Returns msiexec's exit code with 3010
        /// mapped to 0, or -1 when the launch fails.
        /// </summary>
        public static int ReuninstallCPUVendorPackageProcess(UInt32 CommandLine)
        {
            Logger.Logger.log_info("Being - ", "ReuninstallCPUVendorPackageProcess", MethodBase.GetCurrentMethod().Name);
            int ExitCode = 0;

            String Arguments = "/qb /norestart";
            if ((CommandLine & QUIET) == QUIET)
            {
                Arguments = "/quiet /norestart";
            }

            Logger.Logger.log_info("Uninstall CPU Vendor Package By Arugment  : " +  Arguments , "ReuninstallCPUVendorPackageProcess", MethodBase.GetCurrentMethod().Name);
            ExitCode = UninstallMSI(MSIControlHelper.GameCenterServiceCoreGUID,Arguments, true);
            Logger.Logger.log_info("End - " + ExitCode, "ReuninstallCPUVendorPackageProcess", MethodBase.GetCurrentMethod().Name);
            return ExitCode;
        }

    }


}
