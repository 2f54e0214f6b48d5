using System;
using System.IO;

namespace QuariLin.Logger
{
    /// <summary>
    /// The setup's step log: one line per call, appended to QuariLin.log in the temp folder.
    /// </summary>
    public class Logger
    {
        public static readonly string LogPath = Path.Combine(Path.GetTempPath(), "QuariLin.log");
        private static readonly object LogLock = new object();

        public static void log_info(string message, string tag, string method)
        {
            try
            {
                lock (LogLock)
                {
                    File.AppendAllText(LogPath, string.Format("{0} [{1}] {2}: {3}{4}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), tag, method, message, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
