/*
 * Tests MSIControlHelper against the registry under HKEY_LOCAL_MACHINE and against an msiexec
 * program from the stubs folder, which the constructor puts first on PATH. That program appends
 * one line per run to StandInLog, starting with its working directory. StandInLines reads only
 * what was added since the test began and strips this test's folder from each line, so assertions
 * compare bare argument lists. The program's exit code is chosen through MSIEXEC_EXIT_CODE.
 * Dispose deletes the keys SetValue created and removes the temporary folder. Parallel runs are
 * off because all tests share PATH, the current directory, the logs and the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using QuariLin.MSIControlLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuariLin.MSIControlLibrary.Tests
{
    public class MSIControlHelperTests : IDisposable
    {
        private const string CpuKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string ServiceKey = @"SOFTWARE\BRIVERIA\ARMOURY CRATE Service";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string TestProduct = "{00000000-1111-2222-3333-444444444444}";
        /// <summary>
        /// Five levels above the test binaries. The msiexec script there is both put on PATH and
        /// copied in as installer executables.
        /// </summary>
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
        private static readonly string StandInLog = Path.Combine(Path.GetTempPath(), "msiexec-stand-in.log");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "MSIControlHelperTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds only keys this test created, so Dispose never deletes a key that existed before
        /// the test.
        /// </summary>
        private readonly List<string> _createdKeys = new List<string>();
        private readonly long _standInStart;

        public MSIControlHelperTests()
        {
            Directory.CreateDirectory(_dir);
            // Log offset at the start of the test; StandInLines reads from here.
            _standInStart = File.Exists(StandInLog) ? new FileInfo(StandInLog).Length : 0;
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepends the folder only once per process; later instances find Stubs already first
            // and leave PATH alone.
            if (!path.StartsWith(Stubs))
                Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
            // Cleared so a value left by an earlier test cannot change this test's exit codes.
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", null);
        }

        public void Dispose()
        {
            // Passing false to DeleteSubKeyTree ignores a key that is already gone, such as one
            // the helper removed itself.
            foreach (string key in _createdKeys)
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Registry.LocalMachine.Flush();
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", null);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The key is recorded before CreateSubKey runs, because afterwards OpenSubKey could no
        /// longer tell whether the key was new.
        /// </summary>
        private void SetValue(string key, string name, object value)
        {
            if (Registry.LocalMachine.OpenSubKey(key) == null)
                _createdKeys.Add(key);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value);
                k.Flush();
            }
        }

        /// <summary>The stand-in's lines written since the test began, less their working directory.</summary>
        private string[] StandInLines()
        {
            if (!File.Exists(StandInLog))
                return new string[0];
            using (var stream = new FileStream(StandInLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(_standInStart, SeekOrigin.Begin);
                // A line run from this test's folder loses the folder and the space after it, so
                // "<_dir> /q /norestart" becomes "/q /norestart". A line from any other directory
                // is kept whole but prefixed with "elsewhere: ", so it fails equality checks.
                return new StreamReader(stream).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.StartsWith(_dir + " ") ? l.Substring(_dir.Length + 1) : "elsewhere: " + l).ToArray();
            }
        }

        /// <summary>A package folder with the files the Intel and AMD sets name; the vcredist programs are the stand-in too.</summary>
        private void MakePackage()
        {
            // The 2012 subfolder holds the two vcredist programs. The msi files only need to
            // exist, so they are empty.
            Directory.CreateDirectory(Path.Combine(_dir, "Intel", "2012"));
            Directory.CreateDirectory(Path.Combine(_dir, "AMD"));
            foreach (string msi in new[] { "Intel/SSCERuntime_x86-ENU.msi", "Intel/SSCERuntime_x64-ENU.msi", "Intel/ArmouryCrateServiceCore.msi", "AMD/ArmouryCrateServiceCore.msi" })
                File.WriteAllText(Path.Combine(_dir, msi), "");
            // The vcredist copies are the msiexec script, so their runs land in the same log; they
            // appear as the bare "/q /norestart" and "/passive /norestart" lines in the expected
            // lists.
            File.Copy(Path.Combine(Stubs, "msiexec"), Path.Combine(_dir, "Intel", "2012", "vcredist_x86.exe"));
            File.Copy(Path.Combine(Stubs, "msiexec"), Path.Combine(_dir, "Intel", "2012", "vcredist_x64.exe"));
        }

        private string RunSetup(string arguments)
        {
            // Runs the example as a separate process, so the arguments reach RetreiveCommandLine
            // through that process's own command line; its working directory is the package
            // folder.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuariLinSetupExample.exe"), arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = _dir,
            };
            using (Process setup = Process.Start(start))
            {
                // All output is read before WaitForExit, so a full output pipe cannot stall the
                // child process.
                string output = setup.StandardOutput.ReadToEnd();
                setup.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Each row sets the CPU vendor string, runs setup with the given switch and lists the
        /// expected installer calls in order. The first two rows expect two runtime msi files, both
        /// vcredist programs and then the core msi; the last two rows expect only the core msi.
        /// Upper-case /QUIET must act like /quiet, and no switch at all gives /passive.
        /// </summary>
        [Theory]
        [InlineData("GenuineIntel", "/quiet", "flags: 9", new[] { "/i IntelSSCERuntime_x86-ENU.msi /quiet /norestart", "/i IntelSSCERuntime_x64-ENU.msi /quiet /norestart", "/q /norestart", "/q /norestart", "/i IntelArmouryCrateServiceCore.msi /quiet /norestart" })]
        [InlineData("GenuineIntel", "", "flags: 10", new[] { "/i IntelSSCERuntime_x86-ENU.msi /passive /norestart", "/i IntelSSCERuntime_x64-ENU.msi /passive /norestart", "/passive /norestart", "/passive /norestart", "/i IntelArmouryCrateServiceCore.msi /passive /norestart" })]
        [InlineData("AuthenticAMD", "/QUIET", "flags: 9", new[] { "/i AMDArmouryCrateServiceCore.msi /quiet /norestart" })]
        [InlineData("AuthenticAMD", "", "flags: 10", new[] { "/i AMDArmouryCrateServiceCore.msi /passive /norestart" })]
        public void Setup_InstallsThePackageSetOfTheCpuVendor(string vendor, string arguments, string flags, string[] expected)
        {
            MakePackage();
            SetValue(CpuKey, "VendorIdentifier", vendor);
            // Offset into the helper's own log, so only lines from this run are searched.
            long logStart = File.Exists(QuariLin.Logger.Logger.LogPath) ? new FileInfo(QuariLin.Logger.Logger.LogPath).Length : 0;

            string output = RunSetup(arguments);

            Assert.Contains(flags, output);
            Assert.Contains("exit code: 0", output);
            Assert.Equal(expected, StandInLines());
            string log = File.ReadAllText(QuariLin.Logger.Logger.LogPath).Substring((int)logStart);
            // The matching package routine must appear in the log as the bracketed tag.
            Assert.Contains(vendor == "AuthenticAMD" ? "[RunAMDPackageProcess]" : "[RunXTUPackageProcess]", log);
        }

        [Fact]
        public void Setup_Uninstall_RemovesTheCoreProduct()
        {
            string output = RunSetup("/uninstall /nonroggc");

            Assert.Contains("flags: 22", output);
            // The setup does not wait for msiexec: its start is the result.
            Assert.Contains("exit code: 0", output);
            // The removal arguments end with /X and the core product code.
            string removal = "/quiet /norestart /X " + MSIControlHelper.GameCenterServiceCoreGUID;
            // The uninstall path does not wait for msiexec, so the test polls the log up to 50
            // times at 100 ms, about 5 seconds in all.
            for (int i = 0; i < 50 && !StandInLines().Contains(removal); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Contains(removal, StandInLines());
        }

        [Fact]
        public void Registry_CpuVendorBoardModelAndInstallPath()
        {
            // Before any value is set, the vendor is 0, and the model and install path come back
            // as empty strings rather than null.
            Assert.Equal(0, MSIControlHelper.CPUVendor());
            Assert.Equal("", MSIControlHelper.GetModel());
            Assert.Equal("", MSIControlHelper.GetInstalPath());

            SetValue(CpuKey, "VendorIdentifier", "AuthenticAMD");
            SetValue(BiosKey, "BaseBoardProduct", "BOARD-X1");
            SetValue(ServiceKey, "InstalledDir", @"C:\Program Files\Service\");

            Assert.Equal(1, MSIControlHelper.CPUVendor());
            Assert.Equal("BOARD-X1", MSIControlHelper.GetModel());
            Assert.Equal(@"C:\Program Files\Service\", MSIControlHelper.GetInstalPath());

            // Setting the other vendor string brings the result back to 0.
            SetValue(CpuKey, "VendorIdentifier", "GenuineIntel");
            Assert.Equal(0, MSIControlHelper.CPUVendor());
        }

        [Fact]
        public void MSIIsExist_NeedsTheMakersPublisher()
        {
            // A product counts as present only if its uninstall key exists and its Publisher
            // matches the maker's name; any other publisher reads as absent.
            Assert.False(MSIControlHelper.MSIIsExist(TestProduct, RegistryView.Registry64));
            SetValue(UninstallKey + TestProduct, "Publisher", "Someone Else");
            Assert.False(MSIControlHelper.MSIIsExist(TestProduct, RegistryView.Registry64));
            SetValue(UninstallKey + TestProduct, "Publisher", "BRIVERIA Inc.");
            Assert.True(MSIControlHelper.MSIIsExist(TestProduct, RegistryView.Registry64));
        }

        [Fact]
        public void InstallerRunningFlag_SetReadRemoved()
        {
            try
            {
                // After 1 is written, CanRunInstall is true; after 0, or after the flag is
                // removed, it is false.
                Assert.True(MSIControlHelper.SetROGGCStatusFlag(1));
                Assert.True(MSIControlHelper.CanRunInstall());
                Assert.True(MSIControlHelper.SetROGGCStatusFlag(0));
                Assert.False(MSIControlHelper.CanRunInstall());
                MSIControlHelper.SetROGGCStatusFlag(1);
                MSIControlHelper.RemoveROGGCStatusFlag();
                Assert.False(MSIControlHelper.CanRunInstall());
            }
            finally
            {
                // Removed again in finally, so a failed assertion cannot leave the flag behind for
                // later tests.
                MSIControlHelper.RemoveROGGCStatusFlag();
            }
        }

        [Fact]
        public void InstallMSI_HandsBackTheExitCode_AndRunsNothingForAMissingFile()
        {
            File.WriteAllText(Path.Combine(_dir, "product.msi"), "");
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "87");
            // Makes the logged lines carry this test's folder, which StandInLines strips.
            Directory.SetCurrentDirectory(_dir);

            Assert.Equal(87, MSIControlHelper.InstallMSI(_dir, "product.msi", "/quiet"));
            // -1 means the file was missing; msiexec is not started for it, as the single logged
            // line shows.
            Assert.Equal(-1, MSIControlHelper.InstallMSI(_dir, "missing.msi", "/quiet"));

            Assert.Equal(new[] { "/i product.msi /quiet" }, StandInLines());
        }

        [Fact]
        public void InstallExe_HandsBackTheExitCode_AndRunsNothingForAMissingFile()
        {
            File.Copy(Path.Combine(Stubs, "msiexec"), Path.Combine(_dir, "setup.exe"));
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "3");
            Directory.SetCurrentDirectory(_dir);

            Assert.Equal(3, MSIControlHelper.InstallExe(_dir, "setup.exe", "/s"));
            Assert.Equal(-1, MSIControlHelper.InstallExe(_dir, "missing.exe", "/s"));

            Assert.Equal(new[] { "/s" }, StandInLines());
        }

        [Theory]
        [InlineData(0u, "/qb /norestart")]
        [InlineData(1u, "/quiet /norestart")]
        public void ReuninstallCore_WaitsForMsiexecRemove(uint commandLine, string arguments)
        {
            // A process exit code here has 8 bits, so the stand-in cannot answer 3010 (reboot needed).
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "5");
            Directory.SetCurrentDirectory(_dir);

            // The helper waits for msiexec and returns its exit code; per the rows, commandLine 0
            // gives /qb and 1 gives /quiet.
            Assert.Equal(5, MSIControlHelper.ReuninstallCPUVendorPackageProcess(commandLine));

            Assert.Equal(new[] { arguments + " /X " + MSIControlHelper.GameCenterServiceCoreGUID }, StandInLines());
        }

        [Fact]
        public void UninstallMSI_HandsBackFailure_AndEmptyProductCodeRunsNothing()
        {
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "87");
            Directory.SetCurrentDirectory(_dir);

            Assert.Equal(87, MSIControlHelper.UninstallMSI(TestProduct, "/quiet", true));
            // An empty product code returns -1 without starting msiexec, so only one line is
            // logged.
            Assert.Equal(-1, MSIControlHelper.UninstallMSI("", "/quiet", true));

            Assert.Equal(new[] { "/quiet /X " + TestProduct }, StandInLines());
        }

        [Fact]
        public void UninstallEntry_RewrittenWithAndWithoutProductCode_ThenRemoved()
        {
            // Returns false while the product's uninstall key does not exist.
            Assert.False(MSIControlHelper.ChangeMSIUninstallProduceCode(RegistryView.Registry64, TestProduct, TestProduct, true));
            SetValue(UninstallKey + TestProduct, "UninstallString", "old");

            // With true, UninstallString, ModifyPath and DisplayIcon all become "MsiExec.exe /I",
            // then the code, then a space, and WindowsInstaller becomes 0.
            Assert.True(MSIControlHelper.ChangeMSIUninstallProduceCode(RegistryView.Registry64, TestProduct, TestProduct, true));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + TestProduct))
            {
                Assert.Equal("MsiExec.exe /I" + TestProduct + " ", key.GetValue("UninstallString"));
                Assert.Equal("MsiExec.exe /I" + TestProduct + " ", key.GetValue("ModifyPath"));
                Assert.Equal("MsiExec.exe /I" + TestProduct + " ", key.GetValue("DisplayIcon"));
                Assert.Equal(0, key.GetValue("WindowsInstaller"));
            }

            // With false, the given text is written unchanged to UninstallString.
            Assert.True(MSIControlHelper.ChangeMSIUninstallProduceCode(RegistryView.Registry64, TestProduct, @"C:\Setup\setup.exe /uninstall", false));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + TestProduct))
                Assert.Equal(@"C:\Setup\setup.exe /uninstall", key.GetValue("UninstallString"));

            // Deletes the product's whole key; Dispose's later delete of the same key then does
            // nothing.
            MSIControlHelper.RemoveInstallPackageInformation(RegistryView.Registry64, TestProduct);
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey + TestProduct));
        }

        [Fact]
        public void DeleteDataField_DeletesTheDataFolder()
        {
            // SetupCopyDest is static, so it is saved here and restored in finally for the other
            // tests.
            string saved = MSIControlHelper.SetupCopyDest;
            MSIControlHelper.SetupCopyDest = Path.Combine(_dir, "Data");
            try
            {
                Directory.CreateDirectory(Path.Combine(_dir, "Data", "Sub"));
                File.WriteAllText(Path.Combine(_dir, "Data", "Sub", "a.xml"), "x");

                // Expected to delete the folder recursively, nested subfolder and file included.
                MSIControlHelper.DeleteDataField();

                Assert.False(Directory.Exists(Path.Combine(_dir, "Data")));
            }
            finally
            {
                MSIControlHelper.SetupCopyDest = saved;
            }
        }
    }
}
