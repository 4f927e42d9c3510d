/*
 * Window code-behind. After loading its markup, the constructor sets the title from the running
 * executable's build info and logs the startup command-line arguments. ShowAboutDialog opens a
 * modal AboutBox.
 */
using System;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using GuiElements;
using Selvilio.Logging;

namespace Selvilio.UEUpdaterUI
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = CustomAssemblyAttributes.AssemblyBuildInfo.CurrentExecutable.TitleTextForUi;
            LoggingAssistance.LogApplicationStartupAndArguments(Environment.GetCommandLineArgs());
        }

        private void ShowAboutDialog(object sender, RoutedEventArgs e)
        {
            var aboutBox = new AboutBox();
            aboutBox.ShowDialog();
        }
    }
}
