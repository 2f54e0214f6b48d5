/*
 * Runs ProjectInstaller's after-install and before-uninstall handlers as the Windows Installer
 * would, and checks what they did through the text they add to ProjectInstaller.LogPath. Each test
 * gets its own temporary target folder. The constructor records the log's length, so NewLog
 * returns only what the current test added. Dispose removes the folder unless the uninstall test
 * already deleted it. Parallel runs are turned off for the assembly because every test shares the
 * log file, the machine data folder and the registry key.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using InstallHelper;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallHelper.Tests
{
    public class ProjectInstallerTests : IDisposable
    {
        /// <summary>
        /// The executable the handlers act on; AddServiceExe copies it from the test output folder
        /// into the target folder.
        /// </summary>
        private const string ServiceExe = "ArmouryCrate.Service.exe";
        private const string ServiceKey = "SOFTWARE\\BRIVERIA\\ARMOURY CRATE Service";
        /// <summary>
        /// Machine-wide data folder that the uninstall test creates and expects to be gone
        /// afterwards.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRIVERIA", "ARMOURY CRATE Service");
        /// <summary>
        /// A new name for each test, because xUnit builds a new class instance for every test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "InstallHelper Tests " + Guid.NewGuid().ToString("N"));
        private readonly long _logStart;

        public ProjectInstallerTests()
        {
            // Under Mono the Log call that creates this folder loses its line: make it first.
            Directory.CreateDirectory(Path.GetDirectoryName(ProjectInstaller.LogPath));
            // Only text past this offset counts as this test's log; the offset is 0 when the log
            // does not exist yet.
            _logStart = File.Exists(ProjectInstaller.LogPath) ? new FileInfo(ProjectInstaller.LogPath).Length : 0;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>The Windows Installer's part: TARGETDIR ends in two separators, then the event is raised.</summary>
        private static void Raise(string method, string targetDir)
        {
            using (var installer = new ProjectInstaller())
            {
                // Set directly: Mono's command-line parsing lower-cases the value too.
                installer.Context = new InstallContext();
                // A null argument leaves TARGETDIR unset, which WithoutTargetDir_DoesNothing
                // relies on.
                if (targetDir != null)
                    installer.Context.Parameters["TARGETDIR"] = targetDir;
                // OnAfterInstall and OnBeforeUninstall are protected on Installer, so they are
                // reached through reflection; the empty Hashtable is the saved-state argument.
                typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(installer, new object[] { new Hashtable() });
            }
        }

        /// <summary>
        /// For example, a folder /tmp/x becomes /tmp/x//.
        /// </summary>
        private string TargetDir => _dir + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar;

        private string NewLog()
        {
            if (!File.Exists(ProjectInstaller.LogPath))
                return "";
            // FileShare.ReadWrite lets the log be read while another handle still has it open for
            // writing.
            using (var stream = new FileStream(ProjectInstaller.LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(_logStart, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private void AddServiceExe()
        {
            // File.Copy throws if the target already exists, so a test can call this only once.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServiceExe), Path.Combine(_dir, ServiceExe));
        }

        [Fact]
        public void AfterInstall_RunsServiceWithInstallAndLogsItsResult()
        {
            AddServiceExe();

            Raise("OnAfterInstall", TargetDir);

            // The stand-in exits 0 only when it was asked /Install.
            Assert.Contains("Done to install ArmouryCrateService and result: 0", NewLog());
        }

        [Fact]
        public void AfterInstall_WithoutServiceExe_LogsFailure()
        {
            Raise("OnAfterInstall", TargetDir);

            Assert.Contains("Failed to install ArmouryCrateService for no " + ServiceExe, NewLog());
        }

        [Theory]
        [InlineData("OnAfterInstall")]
        [InlineData("OnBeforeUninstall")]
        public void WithoutTargetDir_DoesNothing(string method)
        {
            AddServiceExe();

            Raise(method, null);

            // With TARGETDIR absent, nothing may be logged and the executable must still be in
            // place.
            Assert.Equal("", NewLog());
            Assert.True(File.Exists(Path.Combine(_dir, ServiceExe)));
        }

        [Fact]
        public void BeforeUninstall_RemovesServiceEndsProcessesAndDeletesFolderDataAndKey()
        {
            AddServiceExe();
            // Gives the handler a running program inside the target folder to end; without that,
            // the copy of /bin/sleep would live for 60 seconds.
            File.Copy("/bin/sleep", Path.Combine(_dir, "sleep"));
            Process running = Process.Start(Path.Combine(_dir, "sleep"), "60");
            Directory.CreateDirectory(DataFolder);
            // Creates the key and releases the handle at once; the uninstall is expected to delete
            // the key.
            Registry.LocalMachine.CreateSubKey(ServiceKey).Close();

            Raise("OnBeforeUninstall", TargetDir);

            string log = NewLog();
            Assert.Contains("Done to remove ArmouryCrateService and result: 0", log);
            // Waits up to 5 seconds for the handler to have ended the sleep process.
            Assert.True(running.WaitForExit(5000));
            Assert.Contains("Done to kill " + Path.Combine(_dir, "sleep"), log);
            Assert.False(Directory.Exists(_dir));
            Assert.Contains("Done to delete folder " + _dir, log);
            Assert.False(Directory.Exists(DataFolder));
            Assert.Null(Registry.LocalMachine.OpenSubKey(ServiceKey));
            Assert.Contains("Done to delete AC Registry", log);
        }
    }
}
