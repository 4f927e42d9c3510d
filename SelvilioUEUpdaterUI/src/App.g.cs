#pragma warning disable 1591

namespace Selvilio.UEUpdaterUI {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/UEUpdaterUI;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            #pragma warning disable 436
            System.Windows.Application.LoadComponent(this, resourceLocater);
            #pragma warning restore 436
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            UEUpdaterUI.App app = new UEUpdaterUI.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
