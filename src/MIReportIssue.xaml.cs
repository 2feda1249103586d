/*
 * Collects a problem description, a contact email and machine details, and can attach a desktop
 * screenshot, the filter file and a copy of the log, then posts them all as one multipart form to
 * the report URL from settings. All of this happens in the send handler. It gathers network
 * details first, checks the description, adds the form parts, waits for the post synchronously and
 * then deletes the temporary screenshot and log copies. The constructor flag only preselects the
 * log checkbox, and the user can still change it before sending.
 */
using System;
using System.Windows;
using System.IO;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace AdsHelper
{
    /// <summary>
    /// Interaction logic for MIReportIssue.xaml
    /// </summary>
    public partial class MIReportIssue : Window
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public MIReportIssue()
        {
            InitializeComponent();
        }

        public MIReportIssue(bool attachLog)
        {
            InitializeComponent();
            cbLog.IsChecked = attachLog;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            string description = txtDescription.Text.Trim();
            string appversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Both temporary files use fixed names in the user temp folder and are removed at the
            // end of the handler.
            string tempImagePath = Path.GetTempPath() + "PirikupasScreenCapture.jpg";
            string tempLogPath = Path.GetTempPath() + "log-file_tmp.txt";

            string macAddress = string.Empty;
            string macIpAddress = string.Empty;
            string cName = System.Windows.Forms.SystemInformation.ComputerName;
            // Takes the first adapter that is up, in the order the system lists them, and from it
            // the first IPv4 address. The outer break stops after that adapter even if it has no
            // IPv4 address, which leaves the IP empty. If no adapter is up, both values stay empty
            // strings.
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    macAddress = adapter.GetPhysicalAddress().ToString();
                    foreach (var unicast in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            macIpAddress = unicast.Address.ToString();
                            break;
                        }
                    }
                    break;
                }
            }

            // Trim has already turned a whitespace-only description into an empty string, so such
            // input stops here before any request or temp file is created.
            if (string.IsNullOrEmpty(description))
            {
                MessageBox.Show("Nėra problemos aprašymo", "Warning", MessageBoxButton.OK);
                return;
            }

            // Each text value is sent as its own UTF-8 stream part under its field key. The form
            // and every part, including the file streams, are disposed when this using block ends.
            using (var httpClient = new HttpClient())
            using (var formData = new MultipartFormDataContent())
            {
                var descriptionStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(description)));
                formData.Add(descriptionStream, "description");

                var osStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Environment.OSVersion.VersionString)));
                formData.Add(osStream, "os");

                var appVersionStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(appversion)));
                formData.Add(appVersionStream, "version");
                
                var macAddressStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(macAddress)));
                formData.Add(macAddressStream, "MAC");
                var macIpAddressStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(macIpAddress)));
                formData.Add(macIpAddressStream, "ip");

                var emailStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(tbEmail.Text)));
                formData.Add(emailStream, "email");
                
                var computerNameStream = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(cName)));
                formData.Add(computerNameStream, "computer");

                if (cbScreenshot.IsChecked == true)
                {
                    // The capture is saved as JPEG to the temp path first and then streamed from
                    // disk as a file part.
                    using (var capture = ScreenCapture.CaptureDesktop())
                        capture.Save(tempImagePath, ImageFormat.Jpeg);
                    if (File.Exists(tempImagePath))
                    {
                        var fileStream = new StreamContent(new FileStream(tempImagePath, FileMode.Open, FileAccess.Read));
                        fileStream.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("image/jpeg");
                        formData.Add(fileStream, "Screenshot", "PirikupasScreenCapture.jpg");
                    }
                }

                if (cbFilters.IsChecked == true)
                {
                    // The file FiltersList saves the filters to. A missing file skips this part
                    // without any message.
                    string path = FiltersList.filterFileName;
                    if (File.Exists(path))
                    {
                        var filtersStream = new StreamContent(new FileStream(path, FileMode.Open, FileAccess.Read));
                        filtersStream.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("text/xml");
                        formData.Add(filtersStream, "FiltersFile", "Filters.xml");
                    }
                }

                if (cbLog.IsChecked == true)
                {
                    // The log is copied to a temporary file, replacing one left by an earlier run, and
                    // the copy is what gets attached, under its temporary name.
                    File.Copy(Path.GetTempPath() + @"Pirikupas\" + @"log-file.txt", tempLogPath, true);
                    if (File.Exists(tempLogPath))
                    {
                        var logStream = new StreamContent(new FileStream(tempLogPath, FileMode.Open, FileAccess.Read));
                        logStream.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("text/plain");
                        formData.Add(logStream, "LogFile", "log-file_tmp.txt");
                    }
                }

                try
                {
                    // Result blocks until the post completes. Only a success status shows the
                    // confirmation, clears the description and closes the window. Any other status
                    // leaves the window open with no message, while network errors arrive as
                    // exceptions and are logged.
                    var result = httpClient.PostAsync(Properties.Settings.Default.ReportIssueURL, formData).Result;
                    if (result.IsSuccessStatusCode)
                    {
                        MessageBox.Show("Pranešimas išsiųstas sėkmingai", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDescription.Text = string.Empty;
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    MessageBox.Show("Įvyko klaida");
                }  
            }
            // Cleanup runs after the using block has disposed the form and its file streams, so
            // the temp files are no longer open. File.Delete does nothing when the screenshot was
            // never created.
            if (!string.IsNullOrEmpty(tempImagePath))
            {
                File.Delete(tempImagePath);
            }
            if (File.Exists(tempLogPath))
            {
                File.Delete(tempLogPath);
            }
        }
    }
}
