// Stand-in for the service executable that InstallHelper's ProjectInstaller runs from the install folder:
// it only prints what it was asked, then exits 0 for /Install and for /Remove /Clean, 1 otherwise.
using System;

namespace ServiceExe
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string request = string.Join(" ", args);
            Console.WriteLine("service stand-in asked: " + request);
            return request == "/Install" || request == "/Remove /Clean" ? 0 : 1;
        }
    }
}
