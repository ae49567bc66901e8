/*
 * Backs the license-agreement step: it builds a map from display names to agreement addresses,
 * lists those names in a combo box preselected from the current UI culture, and opens the chosen
 * address when the link is clicked. The view is its own DataContext and reports LicenseClicked and
 * CanContinue through INotifyPropertyChanged. The map must be filled in the constructor before
 * ComboBox_Loaded reads its keys, and Hyperlink_Click relies on a selection having been stored.
 * Next and Previous only notify the host, which moves between steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for AgreementView.xaml
    /// </summary>
    public partial class AgreementView : UserControl, INotifyPropertyChanged
    {
        public event EventHandler Next;
        public event EventHandler Previous;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Maps each combo-box entry, either a culture's English name or a raw label, to its
        /// agreement address; filled once by GetLangauageUrl.
        /// </summary>
        Dictionary<string, string> _languageUrl;
        /// <summary>
        /// Key of the entry currently selected in the combo box, used by Hyperlink_Click to pick
        /// the address.
        /// </summary>
        string _categoryName;
        private bool licenseClicked;
        private bool canContinue;

        /// <summary>
        /// Becomes true once the agreement link has been opened; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool LicenseClicked
        {
            get { return licenseClicked; }
            set 
            {
                if (value != licenseClicked)
                {
                    licenseClicked = value;
                    OnPropertyChanged(nameof(LicenseClicked));
                }
            }
        }

        public bool CanContinue
        {
            get { return canContinue; }
            set
            {
                if (value != canContinue)
                {
                    canContinue = value;
                    OnPropertyChanged(nameof(CanContinue));
                }
            }
        }

        public AgreementView()
        {
            // Set before InitializeComponent so bindings declared in the markup resolve against
            // this view's own properties.
            DataContext = this;
            InitializeComponent();
            GetLangauageUrl();
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            Next?.Invoke(this, new EventArgs());
        }

        private void previousBtn_Click(object sender, RoutedEventArgs e)
        {
            Previous?.Invoke(this, new EventArgs());
        }

        void GetLangauageUrl() 
        {
            string london_agreement_url = "https://myportal.vendor.example/terms-and-conditions";
            string US_agreement_url = "https://myportal.vendor.example/terms-and-conditions";
            string lithuania_agreement_url = "https://www.vendor.example/lt-lt/-/media/59CD84DEE879437687C6ECC16BE4BBE8.ashx";



            // Keys are culture names where one exists, or free labels such as Asia (English) and
            // English (Turkey) that match no culture name.
            var agreement_url_dictionary = new Dictionary<string, string>
            {
            {"Asia (English)","www.vendor.example/asia/BIM-Center/Legal-Agreement-Page" },
            {"nl-BE","www.vendor.example/nl-BE/BIM-Center/Legal-Agreement-Page" },
            {"fr-BE","www.vendor.example/fr-BE/BIM-Center/Legal-Agreement-Page" },
            {"cs-CZ","www.vendor.example/cs-CZ/BIM-Center/Legal-Agreement-Page" },
            {"da-DK","www.vendor.example/da-DK/BIM-Center/Legal-Agreement-Page" },
            {"fi-FI","www.vendor.example/fi-FI/BIM-Revit/Legal-Agreement-Page" },
            {"fr-FR","www.vendor.example/fr-FR/BIM/Legal-Agreement" },
            {"de-DE","www.vendor.example/de-DE/BIM-Center/Legal-Agreement" },
            {"hu-HU","www.vendor.example/hu-HU/BIM-Revit-Kozpont/Legal-Agreement-Page" },
            {"en-IE","www.vendor.example/en-IE/BIM-Centre/Legal-Agreement-Page" },
            {"it-IT","www.vendor.example/it-IT/BIM/Legal-Agreement-Page" },
            {"nl-NL","www.vendor.example/nl-NL/BIM-Center/Legal-Agreement-Page" },
            {"nn-NO","www.vendor.example/nn-NO/BIM-Senter/Legal-Agreement-Page" },
            {"nb-NO","www.vendor.example/nn-NO/BIM-Senter/Legal-Agreement-Page" },
            {"pl-PL","www.vendor.example/pl-PL/BIM-Centrum/Legal-Agreement-Page" },
            {"sv-SE","www.vendor.example/sv-SE/BIM-Center/Legal-Agreement-Page" },
            {"tr-TR" ,"www.vendor.example/tr-TR/BIM-Merkezi/Legal-Agreement-Page" },
            { "English (Turkey)", "www.vendor.example/tr-EN/BIM-Merkezi/Legal-Agreement-Page" },

            { "en-GB",london_agreement_url },//London Agreement URLs
            { "en-US",US_agreement_url },
            { "lt-LT",lithuania_agreement_url },//Lithuania Agreement URLs
            };
            
            _languageUrl = new Dictionary<string, string>();

            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

            foreach (var item in agreement_url_dictionary) 
            {
                // Case-insensitive match on the culture name; for example de-DE becomes German
                // (Germany), while Asia (English) matches no culture and stays as written.
                string key = cultures.SingleOrDefault(x => String.Equals(x.Name, item.Key, StringComparison.OrdinalIgnoreCase))?.EnglishName;

                if (key != null)
                {
                    _languageUrl.Add(key, item.Value);
                }
                else 
                {
                   // Unmatched keys are shown verbatim; Add throws if two entries end up with the
                   // same display name.
                   _languageUrl.Add(item.Key, item.Value);
                }                                                         
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = sender as ComboBox;
            // Stores the selected display name, which is also a key of _languageUrl because the
            // items come from its Keys.
            _categoryName = c.SelectedItem as string;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the address to the shell so its default handler opens it,
            // instead of the address being started as a program.
            Process.Start(new ProcessStartInfo(_languageUrl[_categoryName]) { UseShellExecute = true });
            // Set only after Process.Start returns, so an exception while opening leaves
            // LicenseClicked unchanged.
            LicenseClicked = true;
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Preselects the entry matching the UI culture's English name; for example fr-FR gives
            // French (France), the key built from fr-FR, while a culture with no entry, such as
            // en-AU, falls back to index 0.
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            var comboBox = sender as ComboBox;
            comboBox.ItemsSource = _languageUrl.Keys;
            if (_languageUrl.ContainsKey(ci.EnglishName))
            {
                // The index is the key's position in the same key sequence that was just assigned
                // as ItemsSource, so it points at the matching item.
                comboBox.SelectedIndex = _languageUrl.Keys.ToList().IndexOf(ci.EnglishName);
            }
            else
            {
                comboBox.SelectedIndex = 0;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void AgreeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CanContinue = true;
        }

        private void AgreeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CanContinue = false;
        }
    }
}
