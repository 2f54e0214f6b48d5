// Does the Windows Installer's part for ProjectInstaller: `install DIR` or `uninstall DIR`.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using InstallHelper;

namespace InstallHelperExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "install" && args[0] != "uninstall"))
            {
                Console.WriteLine("usage: install DIR | uninstall DIR");
                return 2;
            }
            // CustomActionData /TARGETDIR="[TARGETDIR]\": the folder with its separator, and one more.
            string sep = Path.DirectorySeparatorChar.ToString();
            string targetDir = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar) + sep + sep;
            using (var installer = new ProjectInstaller())
            {
                // Set directly: Mono's InstallContext command-line parsing lower-cases the value too.
                installer.Context = new InstallContext();
                installer.Context.Parameters["TARGETDIR"] = targetDir;
                string raise = args[0] == "install" ? "OnAfterInstall" : "OnBeforeUninstall";
                typeof(Installer).GetMethod(raise, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(installer, new object[] { new Hashtable() });
            }
            Console.WriteLine("log: " + ProjectInstaller.LogPath);
            return 0;
        }
    }
}
