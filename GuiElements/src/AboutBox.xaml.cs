/*
 * Shows the running executable's build details in an about window and, once the window is loaded,
 * centres it over the application's main window.
 */
using System.Windows;

namespace GuiElements
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox
    {
        public AboutBox()
        {
            InitializeComponent();
            var info = CustomAssemblyAttributes.AssemblyBuildInfo.CurrentExecutable;
            Title = "About " + info.ProgramName;
            ApplicationName.Text = info.ProgramName;
            Version.Text = info.Version;
            Warning.Text = info.GetReleaseStatusText();
            Git.Text = string.Format("{0} ({1})", info.CodeCommit, info.CodeBranch);
            Built.Text = string.Format("{0} on {1}", info.BuildDateTime, info.BuildMachine);
        }

        /// <summary>
        /// Centring uses ActualWidth and ActualHeight, which are known only after layout, so it
        /// runs on Loaded. For example, a main window with Left 100 and Width 800 and a box 400
        /// wide gives Left 100 + (800 - 400) / 2 = 300.
        /// </summary>
        private void AboutBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow;
            Left = mainWindow.Left + (mainWindow.Width - ActualWidth) / 2;
            Top = mainWindow.Top + (mainWindow.Height - ActualHeight) / 2;
        }
    }
}
