/*
 * Dialog for creating or editing one ad filter. It lists the portals from a fresh
 * PortalCollection, grouped by country, and fills the link from the clipboard when the window is
 * activated. On save it checks the period, the portal and the link before raising an event.
 * Without a filter it builds a new FilterStructure and raises NewFilterCreated; given one, it
 * copies the checked values into that same instance and raises FilterEditCompleted. The owner must
 * subscribe before ShowDialog, because the window closes itself right after raising the event.
 */
using System;

using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AdsHelper
{    
    public delegate void NewFilterCreatedDelegate(object sender, FilterStructure filter);
    public delegate void FilterEditCompletedDelegate(object sender, FilterStructure filter);

    public partial class Filter : Window
    {
        /// <summary>
        /// Set only by the editing constructor; when it is set, btnSave_Click takes the edit path.
        /// </summary>
        public FilterStructure editableFilter;
        PortalCollection pc;
        public event NewFilterCreatedDelegate NewFilterCreated;
        public event FilterEditCompletedDelegate FilterEditCompleted;
        public Filter()
        {
            InitializeComponent();

            pc = new PortalCollection();
            
            // Grouping by Category shows the portals under their country codes in the combo box.
            ListCollectionView view = new ListCollectionView(pc.portals);
            view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            
            cbPortalCollection.ItemsSource = view;
            cbPortalCollection.Items.Refresh();
        }
        public Filter(FilterStructure filter)
        {
            InitializeComponent();

            editableFilter = filter;

            txtAdLinkName.Text = filter.Title;
            cbShowImages.IsChecked = filter.ShowImages;
            txtAdsCheckPeriodDec.Value = filter.AdsCheckPeriodD;
            txtAdLink.Text = filter.Url;

            pc = new PortalCollection();

            ListCollectionView view = new ListCollectionView(pc.portals);

            // Each PortalCollection creates new Portal objects, and Portal does not override
            // Equals. So the filter's stored Portal is swapped for the list instance with the same
            // DisplayName, or SelectedItem below would not match any entry.
            foreach (Portal p in view)
            {
                if (p.DisplayName == filter.Portal.DisplayName)
                {
                    filter.Portal = p;
                    break;
                }
            }
            view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));

            cbPortalCollection.ItemsSource = view;
            cbPortalCollection.Items.Refresh();

            cbPortalCollection.SelectedItem = filter.Portal;
        }
        
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A fresh object has Id 0; for new filters the list window assigns the real Id.
            FilterStructure filter = new FilterStructure();

            // IsChecked is a nullable bool, so a null state counts as false.
            filter.ShowImages = cbShowImages.IsChecked == true;

            if (txtAdsCheckPeriodDec.Value == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Nurodykite periodą", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
                filter.AdsCheckPeriodD = txtAdsCheckPeriodDec.Value.Value;

            if (cbPortalCollection.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("Nurodykite portalą", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
                filter.Portal = cbPortalCollection.SelectedItem as Portal;

            string url = txtAdLink.Text;

            if (string.IsNullOrEmpty(url))
            {
                System.Windows.MessageBox.Show("Skelbimo nuoroda privalo būti užpildyta", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!Regex.IsMatch(url, @"^(https?://)?([\w-]+\.)*" + Regex.Escape(filter.Portal.Url) + @"($|[/?])", RegexOptions.IgnoreCase))
            {
                //check autoplius
                if (filter.Portal.Url == "autoplius.lt" || filter.Portal.Url == "auto.plius.lt")
                {
                    // For either autoplius host, the optional dot in this pattern lets both
                    // autoplius.lt and auto.plius.lt pass.
                    if (!Regex.IsMatch(url, @"^(https?://)?([\w-]+\.)*auto\.?plius\.lt($|[/?])", RegexOptions.IgnoreCase))
                    {
                        System.Windows.MessageBox.Show("Leidžiamas tik " + filter.Portal.Url + " puslapis", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Leidžiamas tik " + filter.Portal.Url + " puslapis", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Relative strings are accepted too, so this only rejects text that is not a
            // well-formed URI at all.
            if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                System.Windows.MessageBox.Show("Patikrinkite ar teisingai nurodėte skelbimų portalo adresą", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            filter.Url = url;

            filter.Title = txtAdLinkName.Text;

            if (editableFilter != null)
            {
                // The checking thread reads the edited object, so the checked values go into it
                // only now.
                editableFilter.ShowImages = filter.ShowImages;
                editableFilter.AdsCheckPeriodD = filter.AdsCheckPeriodD;
                editableFilter.Portal = filter.Portal;
                editableFilter.Url = filter.Url;
                editableFilter.Title = filter.Title;
                // The event carries the original instance, which keeps its Id so the list can
                // replace it by key.
                filter = editableFilter;
                if (FilterEditCompleted != null)
                    FilterEditCompleted(this, filter);
            }
            else
            {
                if (NewFilterCreated != null)
                    NewFilterCreated(this, filter);
            }

            Close();
        }

        /// <summary>
        /// Runs every time the window becomes active, but only fills the link while the box is
        /// empty, so typed text is left alone.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            //check clipboard for url
            if (Clipboard.ContainsText() && string.IsNullOrEmpty(txtAdLink.Text))
            {
                string url = Clipboard.GetText();
                if (Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                {
                    txtAdLink.Text = url;

                    //select target portal if exhists
                    Uri uri = null;

                    if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri)
                    {
                        Portal p;
                        if (pc.TryFindByUrl(uri.Host.Replace("www.", ""), out p))
                            cbPortalCollection.SelectedItem = p;
                        else
                            return;
                    }
                }
            }
        }

        private void cbPortalCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // "autobilislt" is the Code of autobilis.lt. For that portal the image option is
            // forced off and locked; any other portal unlocks it without changing its value.
            if (((Portal)e.AddedItems[0]).Code == "autobilislt")            
            {
                cbShowImages.IsChecked = false;
                cbShowImages.IsEnabled = false;
            }
            else
            {
                cbShowImages.IsEnabled = true;
            }
        }
    }
}
