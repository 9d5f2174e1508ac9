/*
 * Settings page for the weather plugin that lets the user search for cities by name. A search
 * sends the escaped text to a web service asynchronously, and the reply's loc elements fill
 * CityList as City items. Double-clicking an item makes it SelectedCity, whose name appears in
 * CityName. The search button stays disabled until a reply or an error arrives.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Def.Log;

namespace FrontDisplay.Weather
{
    /// <summary>
    /// Interaction logic for ParametersPage.xaml
    /// </summary>
    public partial class ParametersPage : UserControl
    {
        private City _selectedCity;

        public City SelectedCity
        {
            get { return _selectedCity; }
            set
            {
                _selectedCity = value;
                CityName.Text = _selectedCity.Name;
            }
        }

        public ParametersPage()
        {
            InitializeComponent();
        }

        private void LinkLabelMouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://weather.yahoo.com/");
        }

        private void SearchButtonClick(object sender, RoutedEventArgs e)
        {
            var searchString = SearchCityName.Text.Trim();
            // Whitespace-only input is ignored. Disabling the button means a second click cannot
            // start another search until this one completes.
            if (string.IsNullOrEmpty(searchString)) return;
            SearchButton.IsEnabled = false;
            var client = new WebClient();
            client.DownloadStringCompleted += DownloadCityListCompleted;
            Uri address = new Uri(string.Format("http://xoap.weather.com/search/search?where={0}", Uri.EscapeDataString(searchString)));
            // WebClient raises the completion event through the synchronization context captured
            // here, so the handler runs on the UI thread and may touch controls.
            client.DownloadStringAsync(address, null);
        }

        private void DownloadCityListCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            SearchButton.IsEnabled = true;
            // The list is cleared before the error check, so a failed search leaves it empty.
            CityList.Items.Clear();
            if (e.Error != null)
            {
                Logger.Error(e.Error);
                return;
            }
            try
            {
                // A null XmlResolver keeps the parser from fetching any external resources the
                // reply refers to.
                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.LoadXml(e.Result);
                if (xmlDoc.DocumentElement == null) return;
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    // Only loc children of the root element become entries; all other nodes are
                    // skipped.
                    if (node.Name != "loc") continue;
                    CityList.Items.Add(new City(node));
                }
            }
            catch (XmlException ex)
            {
                Logger.Error(ex);
            }
        }

        private void CityListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var city = CityList.SelectedItem as City;
            if (city == null) return;
            SelectedCity = city;
            CityName.Text = SelectedCity.Name;
        }
    }
}
