/*
 * Limits the app to one running instance: at startup it creates a named system mutex and shuts
 * down if that mutex already exists.
 */
namespace Win32Diagnostics
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App
    {
        private static System.Threading.Mutex m_mutex;

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            bool isCreatedNew;
            // The static field keeps the owned mutex referenced for as long as the app runs.
            m_mutex = new System.Threading.Mutex(true, "ACWin32Diagnostics", out isCreatedNew);
            if (!isCreatedNew)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
