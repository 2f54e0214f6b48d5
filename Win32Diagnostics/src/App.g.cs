namespace Win32Diagnostics
{


    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application
    {

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {

            #line 5 "..\..\..\App.xaml"
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);

            #line default
            #line hidden
            System.Uri resourceLocater = new System.Uri("MainWindow.xaml", System.UriKind.Relative);

            #line 1 "..\..\..\MainWindow.xaml"
            this.StartupUri = resourceLocater;

            #line default
            #line hidden
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.STAThreadAttribute()]
        public static void Main()
        {
            Win32Diagnostics.App app = new Win32Diagnostics.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
