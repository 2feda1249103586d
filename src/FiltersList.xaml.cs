/*
 * Window that lists saved filters in a grid and works on the dictionary its caller passes in,
 * keyed by filter Id. Adding, editing or deleting a filter changes that dictionary, rebuilds the
 * grid's list, rewrites the whole XML file and then raises events for the caller. LoadList is the
 * static counterpart that reads the same file back into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AdsHelper
{
    public delegate void FilterListChangedDelegate(object sender, FilterListChangedEventArgs e);
    public delegate void FilterRemovedDelegate(object sender, FilterStructure filter);
    public delegate void FilterListNewFilterCreatedDelegate(object sender, FilterStructure filter);

    public partial class FiltersList : Window
    {
        public event FilterListChangedDelegate FilterListChanged;
        public event FilterRemovedDelegate FilterRemoved;
        public event FilterListNewFilterCreatedDelegate FilterListNewFilterCreated;
        /// <summary>
        /// The file sits in a subfolder of the user's temp directory and is named by the FilterFile
        /// setting.
        /// </summary>
        internal static string filterFileName = System.IO.Path.GetTempPath() + @"Welvono\" + AdsHelper.Properties.Settings.Default.FilterFile;
        /// <summary>
        /// This is the caller's dictionary itself, not a copy, so changes made here are visible to
        /// its owner.
        /// </summary>
        private Dictionary<int, FilterStructure> Filters { get; set; }
        public FiltersList(Dictionary<int, FilterStructure> filters)
        {
            InitializeComponent();

            this.Filters = filters;

            if (Filters.Count > 0)
            {
                // The grid is bound to a snapshot list, so the list is rebuilt after each change
                // to the dictionary.
                gFilters.ItemsSource = Filters.Select(kvp => kvp.Value).ToList();
                gFilters.Items.Refresh();
            }
        }
        public static Dictionary<int, FilterStructure> LoadList()
        {
            Dictionary<int, FilterStructure> list = new Dictionary<int, FilterStructure>();

            // A missing file yields an empty dictionary rather than an error.
            if (!File.Exists(filterFileName))
                return list;

            using (StreamReader sr = new StreamReader(filterFileName))
            using (XmlReader xr = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<FilterStructure>));

                List<FilterStructure> filtersArray = (List<FilterStructure>)serializer.Deserialize(xr);

                // Dictionary.Add throws on a repeated Id, so two stored filters with the same Id
                // stop the load.
                foreach (FilterStructure filter in filtersArray)
                    list.Add(filter.Id, filter);
            }

            return list;
        }
        private void btnNewFilter_Click(object sender, RoutedEventArgs e)
        {
            Filter f = new Filter();
            f.NewFilterCreated += new NewFilterCreatedDelegate(s_NewFilterCreated);            
            f.ShowDialog();
        }
        void s_NewFilterCreated(object sender, FilterStructure filter)
        {

            // A matching URL makes the dialog ask the user. No abandons the add; Yes stops at the
            // first match and carries on.
            foreach (FilterStructure f in Filters.Values)
            {
                if (f.Url == filter.Url)
                {
                    if (MessageBox.Show("Skelbimo nuoroda jau egzistuoja. Pavadinimas " + f.Title
                        + ". Ar vis tiek nori pridėti?", "Info", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                    else
                        break;
                }
            }

            int i;
            // Picks the lowest free non-negative Id; counting up to Count inclusive always finds
            // one. Keys 0, 1, 3 give 2; keys 0, 1, 2 give 3.
            for (i = 0; i <= Filters.Count; i++)
                if (!Filters.Keys.Contains(i))
                    break;

            filter.Id = i;

            Filters.Add(i, filter);
            gFilters.ItemsSource = Filters.Select(kvp => kvp.Value).ToList();
            gFilters.Items.Refresh();
            // The file is saved before the events are raised, so handlers see it already
            // rewritten.
            SaveFilters();

            if (FilterListChanged != null)
                FilterListChanged(this, new FilterListChangedEventArgs(Filters));

            if (FilterListNewFilterCreated != null)
                FilterListNewFilterCreated(this, filter);
        }
        /// <summary>
        /// Rewrites the whole file from the dictionary's values and creates the folder if needed.
        /// Any error is shown in a message box and not passed on.
        /// </summary>
        private void SaveFilters()
        {
            List<FilterStructure> filtersArray = Filters.Select(kvp => kvp.Value).ToList();

            XmlSerializer serializer = new XmlSerializer(filtersArray.GetType());
            
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filterFileName));
                TextWriter w = new StreamWriter(filterFileName);

                serializer.Serialize(w, filtersArray);

                w.Close();
                w.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void grdFilterDelete(object sender, RoutedEventArgs e)
        {
            // The delete button's DataContext is the row's filter, whose Id is its dictionary key.
            FilterStructure filter = (sender as System.Windows.Controls.Button).DataContext as FilterStructure;
            Filters.Remove(filter.Id);
            gFilters.ItemsSource = Filters.Select(kvp => kvp.Value).ToList();
            gFilters.Items.Refresh();
            SaveFilters();

            if(FilterRemoved != null)
                FilterRemoved(this, filter);
        }
        private void grdFilterEdit(object sender, MouseButtonEventArgs e)
        {
            // Finds the row under the clicked element; a click outside any row gives null and is
            // ignored.
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null)
                return;

            Filter f = new Filter((FilterStructure)row.Item);
            f.NewFilterCreated += new NewFilterCreatedDelegate(s_NewFilterCreated);
            f.FilterEditCompleted += new FilterEditCompletedDelegate(s_FilterEditCompleted);
            f.ShowDialog();
        }
        /// <summary>
        /// Button version of editing: it takes the filter from the button's DataContext instead of
        /// finding the row.
        /// </summary>
        private void grdFilterEdit(object sender, RoutedEventArgs e)
        {
            FilterStructure filter = (sender as System.Windows.Controls.Button).DataContext as FilterStructure;

            Filter f = new Filter(filter);
            f.NewFilterCreated += new NewFilterCreatedDelegate(s_NewFilterCreated);
            f.FilterEditCompleted += new FilterEditCompletedDelegate(s_FilterEditCompleted);
            f.ShowDialog();
        }
        void s_FilterEditCompleted(object sender, FilterStructure filter)
        {
            // The dialog hands back the same instance with its Id kept, so this replaces the entry
            // under that key.
            Filters[filter.Id] = filter;
            gFilters.ItemsSource = Filters.Select(kvp => kvp.Value).ToList();
            gFilters.Items.Refresh();
            SaveFilters();
            if (FilterListChanged != null)
                FilterListChanged(this, new FilterListChangedEventArgs(Filters));
            
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
