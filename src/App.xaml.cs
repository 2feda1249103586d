/*
 * Handles the tray icon's double-click and menu items: one action shuts the application down, the
 * other shows the main window and restores it from minimized.
 */
using System.Windows;

[assembly: log4net.Config.XmlConfigurator]

namespace AdsHelper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void TrayMenuItemClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void DoubleClick_Click(object sender, RoutedEventArgs e)
        {
            this.MainWindow.Show();
            // Show alone does not restore a minimized window, so the state is reset to Normal.
            this.MainWindow.WindowState = WindowState.Normal;
        }
    }
}
