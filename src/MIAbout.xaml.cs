/*
 * About window that shows the running assembly's name and version and opens clicked hyperlinks
 * through the system shell.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using System.Reflection;
using System.Diagnostics;

namespace AdsHelper
{
    public partial class MIAbout : Window
    {
        public MIAbout()
        {
            InitializeComponent();

            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lblTitle.Content = Assembly.GetExecutingAssembly().GetName().Name;
        }

        /// <summary>
        /// Starts the link's absolute URI through the shell, so its registered handler opens it.
        /// Setting Handled marks the routed event as dealt with.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(e.Uri.AbsoluteUri)
                {
                    // make sure we Shell-Execute, sometimes launching a Uri can fail otherwise
                    UseShellExecute = true,
                    ErrorDialog = true
                };
                p.Start();
            }
            e.Handled = true;
        }
    }
}
