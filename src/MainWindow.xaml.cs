/*
 * Runs the main window and the background work behind it. A shared Core gets one background
 * checking thread per saved filter, and its GetRecentAdsCompleted batches are merged into the
 * all-ads grid with a tray balloon and an optional sound. Each ad's row state is held in its
 * StateColor string, which the XAML row style binds to the row background. Red marks unread ads,
 * since mark-as-read turns only Red rows White, and Yellow marks favourites. Handlers change that
 * string and then call Items.Refresh so the rows redraw. The Filters and threads dictionaries
 * share filter Ids, and the filter dialog's events start or abort the matching threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System.Windows.Documents;
using System.Windows.Controls;
using System.ComponentModel;
using AdsHelper.Properties;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Media;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace AdsHelper
{
    public partial class MainWindow
    {
        /// <summary>
        /// Logger named after MainWindow. The constructor and the error paths write to it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //Keyboard shortcuts
        //Command definitions
        public static RoutedUICommand MarkAsReadCmd = new RoutedUICommand("Mark all unread ads as read", "MarkAsRead", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Alt) });

        /// <summary>
        /// Alt+M clears every favourite. The clear-favourites button fires it through its Command
        /// binding, and the constructor binds it to RemoveFavoritesCmd_Executed.
        /// </summary>
        public static RoutedUICommand RemoveFavoritesCmd = new RoutedUICommand("Clear Favorit ads", "ClearFavorites", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.M, ModifierKeys.Alt) });

        /// <summary>
        /// Alt+T empties both grids. The constructor binds it to RemoveAllAdsCmd_Executed.
        /// </summary>
        public static RoutedUICommand RemoveAllAdsCmd = new RoutedUICommand("Remove All ads", "RemoveAllAds", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.T, ModifierKeys.Alt) });

        //Command handlers
        private void RemoveAllAdsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The favourites grid is filled through Items directly, so it can be cleared there.
            grdSkelbiuFavorit.Items.Clear();
            // The all-ads grid is driven by ItemsSource, and WPF refuses Items edits while
            // ItemsSource is set, so the underlying list is emptied instead. It is null before the
            // first non-empty batch arrives.
            List<AdStructure> ads = grdSkelbiu.ItemsSource as List<AdStructure>;
            if (ads != null)
            {
                ads.Clear();
            }
            grdSkelbiu.Items.Refresh();
            // The tab header shows the live row count, for example "Visi (0)" after a clear.
            tabAllAds.Header = string.Format(@"Visi ({0})", grdSkelbiu.Items.Count);
        }



        /// <summary>
        /// Tray icon taken from the resources. ShowCustomBalloon shows the new-ads balloon on it,
        /// and Window_Closing the still-running balloon.
        /// </summary>
        private TaskbarIcon tb;
        /// <summary>
        /// Single checker shared by every filter thread. Its events are handled on this window.
        /// </summary>
        private Core core;

        /// <summary>
        /// Saved filters keyed by filter Id. The same dictionary instance is handed to every
        /// FiltersList dialog, so edits there are seen here.
        /// </summary>
        private Dictionary<int, FilterStructure> Filters;

        /// <summary>
        /// One checking thread per filter Id. fl_FilterRemoved relies on every live filter having
        /// an entry here.
        /// </summary>
        private Dictionary<int, Thread> threads;

        public MainWindow()
        {
            InitializeComponent();
            // InitializeComponent must run first so the named controls and the tray resource
            // exist.
            WindowSettings.SetSave(this, true);
            tb = (TaskbarIcon)FindResource("MyNotifyIcon");
            tb.ToolTip = "AdsCrawler - automatizuotas skelbimu tikrinimas";
            log.Info("Program is starting");
            // The command bindings connect the static RoutedUICommands, their buttons and their
            // key gestures to the handlers below.
            CommandBindings.Add(new CommandBinding(MarkAsReadCmd, MarkAsReadCmd_Executed));
            CommandBindings.Add(new CommandBinding(RemoveFavoritesCmd, RemoveFavoritesCmd_Executed));
            CommandBindings.Add(new CommandBinding(RemoveAllAdsCmd, RemoveAllAdsCmd_Executed));

            core = new Core();
            // The handlers are attached before any checking thread starts, so the first batch or
            // error is not lost.
            core.GetRecentAdsCompleted += GetRecentAds;
            core.ErrorOccured += Core_ErrorOccured;
            threads = new Dictionary<int, Thread>();
            Filters = FiltersList.LoadList();
            // With no saved filters the filter dialog opens modally at once. Each filter created
            // there starts its thread through FilterListNewFilterCreated.
            if (Filters.Count == 0)
            {
                FiltersList fl = new FiltersList(Filters);
                fl.FilterRemoved += fl_FilterRemoved;
                fl.FilterListNewFilterCreated += filtersList_FilterListNewFilterCreated;
                fl.ShowDialog();
            }
            else
            {
                foreach (FilterStructure f in Filters.Values)
                {
                    // Under C# 5 each foreach iteration has its own f, so every thread checks its
                    // own filter. Setting IsBackground lets the process exit without waiting for
                    // these threads.
                    Thread t = new Thread(() => core.StartChecking(f));
                    t.IsBackground = true;
                    t.Name = f.Title;
                    t.Start();
                    // Dictionary.Add throws ArgumentException if two filters share an Id.
                    threads.Add(f.Id, t);
                }
            }

            // Statistics and the version check run off the UI thread so slow network calls never
            // delay the window.
            Thread thr = new Thread(() => doBackgroundChecks());
            thr.IsBackground = true;
            thr.Name = "StatisticThread";
            thr.Start();

            //REGISTRY
            try
            {
                // A Run-style key under HKCU is opened for writing, or created if it is missing. The
                // executable path is stored under AppName only when StartOnWindows is set and no
                // value exists yet, so an existing entry is left untouched.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Properties.Settings.Default.RegKeyStartOnWindows))
                {
                    if (Properties.Settings.Default.StartOnWindows)
                    {
                        if (key == null || key.GetValue(Properties.Settings.Default.AppName) == null)
                        {
                            key.SetValue(Properties.Settings.Default.AppName, Assembly.GetExecutingAssembly().Location);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry failures are only logged, and startup continues.
                log.Error(ex);
            }
        }

        /// <summary>
        /// Shows the Core error in a Yes/No box. Yes opens the issue-report dialog with true, and
        /// Dispatcher.Invoke moves that dialog onto the UI thread.
        /// </summary>
        private void Core_ErrorOccured(object sender, Exception ex)
        {
            if (MessageBox.Show(ex.Message, "Error", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                Dispatcher.Invoke(() =>
                {
                    new MIReportIssue(true).ShowDialog();
                });
            }
        }

        /// <summary>
        /// sendStatistic is async void, so it returns at its first await and the version check
        /// starts without waiting for the upload.
        /// </summary>
        private void doBackgroundChecks()
        {
            sendStatistic();
            checkForNewerVersion();
        }

        /// <summary>
        /// Same thread setup as the constructor loop, used for filters added later in the filter
        /// dialog.
        /// </summary>
        private void filtersList_FilterListNewFilterCreated(object sender, FilterStructure f)
        {
            Thread t = new Thread(() => core.StartChecking(f));
            t.IsBackground = true;
            t.Name = f.Title;
            t.Start();
            threads.Add(f.Id, t);
        }

        private void checkForNewerVersion()
        {
            try
            {
                string ver = new WebQuery().Get(Properties.Settings.Default.LatestVersionURL);
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // A malformed or empty response makes new Version throw, and the catch below
                // only logs it.
                Version latestVersion = new Version(ver);
                if (currentVersion < latestVersion)
                {
                    // Visibility is changed through the dispatcher because this code runs on
                    // the statistic thread.
                    Dispatcher.Invoke(() =>
                    {
                        NewVersionAnnouncement.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        ~MainWindow()
        {
            threads.Clear();
            Filters.Clear();
        }

        /// <summary>
        /// Merges a batch into the grid on the UI thread. New ads come first, older rows follow,
        /// and the total is trimmed to AdsInGrid.
        /// </summary>
        private void GetRecentAds(object sender, GetRecentAdsCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // An empty batch changes nothing, not even the last-check time.
                if (e.Ads.Count == 0)
                {
                    return;
                }
                lblLastCheck.Content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The count and the filter title are read before the merge, so the popup reports
                // only this batch, and every ad in a batch is taken to share its first ad's
                // filter.
                int count = e.Ads.Count;
                string filter = e.Ads[0].FilterTitle;
                List<AdStructure> shownAds = grdSkelbiu.ItemsSource as List<AdStructure>;
                if (shownAds != null)
                {
                    e.Ads.AddRange(shownAds);
                }
                if (e.Ads.Count > Properties.Settings.Default.AdsInGrid)
                {
                    // For example, with AdsInGrid 100, 5 new ads and 98 old ones the list holds
                    // 103. over is 3, so RemoveRange(100, 3) drops the three oldest rows.
                    int over = e.Ads.Count - Properties.Settings.Default.AdsInGrid;
                    e.Ads.RemoveRange(Properties.Settings.Default.AdsInGrid, over);
                }
                // The event's list object itself becomes the grid source, so later batches and the
                // clear or mark commands all change this same list.
                grdSkelbiu.ItemsSource = e.Ads;
                grdSkelbiu.Items.Refresh();
                tabAllAds.Header = string.Format(@"Visi ({0})", e.Ads.Count);
                if (Properties.Settings.Default.ShowPopup)
                {
                    ShowCustomBalloon(string.Format("Surasti nauji skelbimai {0} is \r\n{1}", count, filter));
                }
            });

        }

        /// <summary>
        /// Builds the custom balloon and slides it in from the tray icon for 4000 ms. The system
        /// asterisk sound plays when Playsound is set.
        /// </summary>
        private void ShowCustomBalloon(string msg)
        {
            FancyBalloon balloon = new FancyBalloon();
            balloon.BalloonText = "Skelbimai";
            balloon.MyTextBlock.Text = msg;
            //show it as a balloon with slide animation and a timeout of 4000 ms:
            tb.ShowCustomBalloon(balloon, PopupAnimation.Slide, 4000);
            if (Properties.Settings.Default.Playsound)
            {
                SystemSounds.Asterisk.Play();
            }
        }

        /// <summary>
        /// Shared by the grid hyperlink columns and the new-version link. UseShellExecute opens the
        /// URI in its default handler, and ErrorDialog lets Windows report a launch failure.
        /// </summary>
        public void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri uri = ((Hyperlink)e.OriginalSource).NavigateUri;
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = uri.ToString(),
                        UseShellExecute = true,
                        ErrorDialog = true
                    };
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nepavyko atidaryti skelbimo");
                log.Error(ex);
            }
        }

        /// <summary>
        /// Finds the row under the double-click by walking up from the clicked element. A
        /// double-click on headers or empty space yields null and is ignored.
        /// </summary>
        private void grdSkelbiu_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow dr = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (dr == null)
                return;
            // Any row that isn't White, including a Yellow favourite, is turned White. Rows that
            // are already White skip the refresh.
            if ((dr.Item as AdStructure).StateColor == "White")
            {
                return;
            }
            (dr.Item as AdStructure).StateColor = "White";
            grdSkelbiu.Items.Refresh();
        }

        private void MenuItemFilters_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is created each time, but it always gets the same Filters dictionary.
            // Its events keep the threads dictionary in step with the filters.
            FiltersList fl = new FiltersList(Filters);
            fl.FilterRemoved += fl_FilterRemoved;
            fl.FilterListNewFilterCreated += filtersList_FilterListNewFilterCreated;
            fl.ShowDialog();
        }

        private void MenuItemSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = new Settings();
            settings.ShowDialog();
        }

        private void MenuItemReportIssue_Click(object sender, RoutedEventArgs e)
        {
            MIReportIssue mi = new MIReportIssue();
            mi.ShowDialog();
        }

        private void MenuItemHowTo_Click(object sender, RoutedEventArgs e)
        {
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = Properties.Settings.Default.HowToURL,
                    UseShellExecute = true,
                    ErrorDialog = true
                };
                process.Start();
            }
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            MIAbout mi = new MIAbout();
            mi.ShowDialog();
        }

        /// <summary>
        /// Empties the favourites grid and returns every favourite row in the main grid to White.
        /// Ads that are not favourites keep their colour.
        /// </summary>
        private void RemoveFavoritesCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            grdSkelbiuFavorit.Items.Clear();
            for (int i = 0; i < grdSkelbiu.Items.Count; i++)
            {
                AdStructure ad = grdSkelbiu.Items[i] as AdStructure;
                if (ad.IsFavorite)
                {
                    ad.IsFavorite = false;
                    ad.StateColor = "White";
                }
            }
            grdSkelbiu.Items.Refresh();
        }

        /// <summary>
        /// Turns only Red rows White, so Yellow favourites keep their colour. Nothing happens
        /// before the first batch, while ItemsSource is still null.
        /// </summary>
        private void MarkAsReadCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            List<AdStructure> ads = grdSkelbiu.ItemsSource as List<AdStructure>;
            if (ads == null)
            {
                return;
            }
            foreach (AdStructure ad in ads)
            {
                if (ad.StateColor == "Red")
                {
                    ad.StateColor = "White";
                }
            }
            grdSkelbiu.Items.Refresh();
        }

        /// <summary>
        /// Aborts the removed filter's checking thread and forgets it. The indexer throws
        /// KeyNotFoundException if no thread was registered for that Id.
        /// </summary>
        private void fl_FilterRemoved(object sender, FilterStructure filter)
        {
            //if not all thread stoppled/aborted
            //then something goes wrong
            //thread need to be remove from list
            threads[filter.Id].Abort();
            threads.Remove(filter.Id);
        }

        private void fl_FilterListChanged(object sender, FilterListChangedEventArgs e)
        {
        }

        /// <summary>
        /// Closing is cancelled and the window is only hidden, so the checking threads keep running
        /// behind the tray icon.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            tb.ShowBalloonTip(Properties.Settings.Default.AppName, "Programa vis dar veikia", BalloonIcon.Info);
        }

        /// <summary>
        /// The checkbox binding is OneWay, so this handler writes the new state back to the ad
        /// itself. It climbs the visual tree from the checkbox to its DataGridRow, which the loop
        /// assumes exists.
        /// </summary>
        private void OnFavoriteChecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)e.OriginalSource;
            DependencyObject parentObject = VisualTreeHelper.GetParent(checkbox);
            while (!(parentObject is DataGridRow))
            {
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }
            DataGridRow row = (parentObject as DataGridRow);
            if (row.Item is AdStructure)
            {
                // The assignment stores the checkbox state in IsFavorite and the if then tests the
                // stored value. A checked box turns the row Yellow and adds it to the favourites
                // grid, and an unchecked box turns it White and removes it.
                if ((row.Item as AdStructure).IsFavorite = checkbox.IsChecked == true)
                {
                    (row.Item as AdStructure).StateColor = "Yellow";
                    grdSkelbiuFavorit.Items.Add(row.Item as AdStructure);
                }
                else
                {
                    (row.Item as AdStructure).StateColor = "White";
                    grdSkelbiuFavorit.Items.Remove(row.Item as AdStructure);
                }
                grdSkelbiu.Items.Refresh();
            }
            // Marking the event handled stops the click from bubbling further up into the grid.
            e.Handled = true;
        }

        /// <summary>
        /// Builds a GET query with the OS, app version, the first active adapter's MAC and IPv4
        /// address, the filter count, the current time and the computer name. The query is sent
        /// once at startup, and any failure is silently ignored.
        /// </summary>
        private async void sendStatistic()
        {
            string macAddresses = string.Empty;
            string ip = string.Empty;
            try
            {
                string compName = System.Windows.Forms.SystemInformation.ComputerName;
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        macAddresses = nic.GetPhysicalAddress().ToString();
                        foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ip = unicast.Address.ToString();
                                break;
                            }
                        }
                        // Only the first adapter whose status is Up is used. Its first IPv4
                        // unicast address, if it has one, becomes ip.
                        break;
                    }
                }

                //statistic string
                using (HttpClient client = new HttpClient())
                {
                    StringBuilder sb = new StringBuilder(Properties.Settings.Default.StatisticURL);
                    sb.Append("os=" + Environment.OSVersion.VersionString);
                    sb.Append("&version=" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    sb.Append("&MAC=" + macAddresses);
                    sb.Append("&ip=" + ip);
                    sb.Append("&filter_count=" + Filters.Count);
                    sb.Append("&start_date=" + DateTime.Now.ToString());
                    sb.Append("&computer=" + compName);
                    await client.GetAsync(sb.ToString());
                }
            }
            catch
            {
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // When the window is restored or maximised from the tray, it is shown in the taskbar
            // again.
            if (WindowState == WindowState.Normal || WindowState == WindowState.Maximized)
                ShowInTaskbar = true;
            base.OnStateChanged(e);
        }
    }
}
