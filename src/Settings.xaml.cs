/*
 * Shows the stored user settings in the window. On save it validates the ads-per-window count,
 * persists the settings, and adds or removes the start-with-Windows registry value.
 */
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace AdsHelper
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
            cbPlaySound.IsChecked = Properties.Settings.Default.Playsound;
            txtAdsInGrid.Text = Properties.Settings.Default.AdsInGrid.ToString();
            cbShowPopup.IsChecked = Properties.Settings.Default.ShowPopup;
            cbStartOnWindows.IsChecked = Properties.Settings.Default.StartOnWindows;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox values are copied into the settings object before the count is
            // validated. If validation fails they stay changed in memory, but Save is not called.
            Properties.Settings.Default.Playsound = cbPlaySound.IsChecked == true;
            Properties.Settings.Default.ShowPopup = cbShowPopup.IsChecked == true;
            Properties.Settings.Default.StartOnWindows = cbStartOnWindows.IsChecked == true;
            int value = 0;
            if (!int.TryParse(txtAdsInGrid.Text, out value))
            {
                MessageBox.Show("Skelbimai lange turi būti teigiamas skaičius");
                return;
            }
            // The accepted range is 5 to 999: "4" and "1000" are rejected and "999" is accepted.
            // Non-numeric text has already failed at TryParse.
            if (value < 5 || value >= 1000)
            {
                MessageBox.Show("Skelbimai lange turi buti teigiamas skaičius nuo 5 iki 1000");
                return;
            }
            Properties.Settings.Default.AdsInGrid = value;
            Properties.Settings.Default.Save();

            // This runs only after a successful save. The configured key under the current user is
            // opened for writing. When the option is enabled the executable path is stored under
            // the app name; otherwise that value is deleted, with no error if it is absent.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Properties.Settings.Default.RegKeyStartOnWindows, true))
            {
                if (Properties.Settings.Default.StartOnWindows)
                    key.SetValue(Properties.Settings.Default.AppName, Assembly.GetExecutingAssembly().Location);
                else
                    key.DeleteValue(Properties.Settings.Default.AppName, false);
            }
            Close();
        }
    }
}
