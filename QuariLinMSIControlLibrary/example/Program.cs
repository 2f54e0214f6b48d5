// A setup-style program: run it from the package folder, with /quiet, /uninstall or /nonroggc.
using System;
using System.IO;
using QuariLin.MSIControlLibrary;

namespace QuariLinSetupExample
{
    internal static class Program
    {
        private static int Main()
        {
            // Flags read from this process's own command line, tested below against the INSTALL
            // and UNINSTALL masks.
            UInt32 commandLine = MSIControlHelper.RetreiveCommandLine();
            // 1 selects RunAMDPackageProcess; any other value selects RunXTUPackageProcess.
            int vendor = MSIControlHelper.CPUVendor();
            Console.WriteLine("flags: {0}", commandLine);
            Console.WriteLine("vendor: {0}", vendor == 1 ? "AMD" : "Intel");
            int exitCode = 0;
            // Install is checked first, so if both masks match only the install runs; if neither
            // matches, the exit code stays 0.
            if ((commandLine & MSIControlHelper.INSTALL) == MSIControlHelper.INSTALL)
            {
                // The package folder is the working directory, so the program must be started from
                // inside it.
                string path = Directory.GetCurrentDirectory();
                exitCode = vendor == 1 ? MSIControlHelper.RunAMDPackageProcess(path, commandLine) : MSIControlHelper.RunXTUPackageProcess(path, commandLine);
            }
            else if ((commandLine & MSIControlHelper.UNINSTALL) == MSIControlHelper.UNINSTALL)
            {
                exitCode = MSIControlHelper.UninstallCPUVendorPackageProcess(commandLine, vendor);
            }
            Console.WriteLine("exit code: {0}", exitCode);
            return exitCode;
        }
    }
}
