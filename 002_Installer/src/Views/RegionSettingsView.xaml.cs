/*
 * Lets the user pick one of six world regions, preselecting it from the country of the current UI
 * culture, and reports the pick as a location value when moving on. The view is its own
 * DataContext and exposes six boolean flags whose setters keep at most one of them true. The
 * constructor calls InitializeRegionDecision, which asks GetContinentFromCountry for a continent
 * name and sets the matching flag, with Europe as the fallback. On Next, nextBtn_Click turns the
 * flags into the location property and only then raises the event; Previous is raised without
 * touching state.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for RegionSettingsView.xaml
    /// </summary>
    public partial class RegionSettingsView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only after BelvodorGroupLocation has been assigned, so handlers can read it.
        /// </summary>
        public event EventHandler Next;
        /// <summary>
        /// Raised when the user goes back; the location property is left as it was.
        /// </summary>
        public event EventHandler Previous;
        /// <summary>
        /// Written only in nextBtn_Click; before the first Next click it holds the enum's default
        /// value.
        /// </summary>
        public BelvodorGroupLocation BelvodorGroupLocation { get; set; }

        /// <summary>
        /// Backing fields for the six flags; each setter writes these directly to clear the other
        /// five instead of calling their setters.
        /// </summary>
        private bool _europeChecked;
        private bool _southAmericaChecked;
        private bool _northAmericaChecked;
        private bool _asiaChecked;
        private bool _africaChecked;
        private bool _oceaniaChecked;

        /// <summary>
        /// Europe flag; also the one InitializeRegionDecision falls back to when the culture's
        /// continent is unknown or has no flag of its own.
        /// </summary>
        public bool EuropeChecked
        {
            get/* region Getter */
            {
                return _europeChecked;
            }
            /* endregion */

            set/* region Setter */
            {
                // Skips work when the value is unchanged, so a binding pushing the same value back
                // causes no extra notification.
                if (value == _europeChecked) return;

                _europeChecked = value;

                // Only setting true clears the others; setting false clears just this flag, which
                // can leave all six false.
                if (value)
                {
                    _southAmericaChecked = false;
                    _northAmericaChecked = false;
                    _asiaChecked = false;
                    _africaChecked = false;
                    _oceaniaChecked = false;
                }

                OnPropertyChanged(nameof(EuropeChecked));
            }
            /* endregion */
        }

        /// <summary>
        /// South America flag; the only one nextBtn_Click reads, so it alone decides the location
        /// value. Set at start-up for cultures such as pt-BR, whose region name Brazil maps to
        /// South America.
        /// </summary>
        public bool SouthAmericaChecked
        {
            get/* region Getter */
            {
                return _southAmericaChecked;
            }
            /* endregion */

            set/* region Setter */
            {
                // Same equality guard as the other flags; an unchanged value returns before any
                // field is touched.
                if (value == _southAmericaChecked) return;

                _southAmericaChecked = value;

                // Selecting South America clears all five other backing fields, keeping the
                // at-most-one-true rule.
                if (value)
                {
                    _europeChecked = false;
                    _northAmericaChecked = false;
                    _asiaChecked = false;
                    _africaChecked = false;
                    _oceaniaChecked = false;
                }

                OnPropertyChanged(nameof(SouthAmericaChecked));
            }
            /* endregion */
        }

        /// <summary>
        /// North America flag, set at start-up for cultures such as en-US, whose region name United
        /// States maps to North America; nextBtn_Click treats it like every flag other than South
        /// America.
        /// </summary>
        public bool NorththAmericaChecked
        {
            get/* region Getter */
            {
                return _northAmericaChecked;
            }
            /* endregion */

            set/* region Setter */
            {
                // Returning here also means a repeated true assignment does not clear the other
                // fields again; they are already false by the same rule.
                if (value == _northAmericaChecked) return;


                _northAmericaChecked = value;

                if (value)
                {
                    _europeChecked = false;
                    _southAmericaChecked = false;
                    _asiaChecked = false;
                    _africaChecked = false;
                    _oceaniaChecked = false;
                }

                OnPropertyChanged(nameof(NorththAmericaChecked));
            }
            /* endregion */
        }

        /// <summary>
        /// Asia flag, chosen at start-up for cultures such as ja-JP, whose region name Japan is
        /// listed under Asia.
        /// </summary>
        public bool AsiaChecked
        {
            get/* region Getter */
            {
                return _asiaChecked;
            }
            /* endregion */

            set/* region Setter */
            {
                if (value == _asiaChecked) return;

                _asiaChecked = value;

                if (value)
                {
                    _europeChecked = false;
                    _southAmericaChecked = false;
                    _northAmericaChecked = false;
                    _africaChecked = false;
                    _oceaniaChecked = false;
                }

                OnPropertyChanged(nameof(AsiaChecked));
            }
            /* endregion */
        }

        /// <summary>
        /// Africa flag, chosen at start-up for cultures such as en-ZA, whose region name South
        /// Africa is listed under Africa.
        /// </summary>
        public bool AfricaChecked
        {
            get/* region Getter */
            {
                return _africaChecked;
            }
            /* endregion */

            set/* region Setter */
            {
                if (value == _africaChecked) return;

                _africaChecked = value;

                if (value)
                {
                    _europeChecked = false;
                    _southAmericaChecked = false;
                    _northAmericaChecked = false;
                    _asiaChecked = false;
                    _oceaniaChecked = false;
                }

                OnPropertyChanged(nameof(AfricaChecked));
            }
            /* endregion */
        }

        /// <summary>
        /// Oceania flag, chosen at start-up for cultures such as en-AU, whose region name Australia
        /// is listed under Oceania.
        /// </summary>
        public bool OceaniaChecked
        {
            get/* region Getter */
            {
                return _oceaniaChecked;
            }
            /* endregion */

            set/* region Setter */
            {
                if (value == _oceaniaChecked) return;

                _oceaniaChecked = value;

                if (value)
                {
                    _europeChecked = false;
                    _southAmericaChecked = false;
                    _northAmericaChecked = false;
                    _asiaChecked = false;
                    _africaChecked = false;
                }

                OnPropertyChanged(nameof(OceaniaChecked));
            }
            /* endregion */
        }

        /// <summary>
        /// DataContext is assigned before InitializeComponent so markup bindings resolve against
        /// the flags of this view.
        /// </summary>
        public RegionSettingsView()
        {
            DataContext = this;

            this.InitializeComponent();

            // Runs after InitializeComponent, so the controls created from markup already exist
            // when a flag is first set.
            InitializeRegionDecision();
        }

        /// <summary>
        /// Maps the continent name to a flag using case-insensitive comparisons in a fixed order;
        /// exactly one setter runs, and since every flag starts false it always changes a value and
        /// raises PropertyChanged.
        /// </summary>
        private void InitializeRegionDecision()
        {
            var continent = GetContinentFromCountry();

            if (string.Equals(continent, "South America", StringComparison.OrdinalIgnoreCase))
            {
                SouthAmericaChecked = true;
            }
            else if (string.Equals(continent, "North America", StringComparison.OrdinalIgnoreCase))
            {
                NorththAmericaChecked = true;
            }
            else if (string.Equals(continent, "Europe", StringComparison.OrdinalIgnoreCase))
            {
                EuropeChecked = true;
            }
            else if (string.Equals(continent, "Asia", StringComparison.OrdinalIgnoreCase))
            {
                AsiaChecked = true;
            }
            else if (string.Equals(continent, "Africa", StringComparison.OrdinalIgnoreCase))
            {
                AfricaChecked = true;
            }
            else if (string.Equals(continent, "Oceania", StringComparison.OrdinalIgnoreCase))
            {
                OceaniaChecked = true;
            }
            else
            {
                // Reached for Antarctica, which the country table uses but no flag covers, and for
                // the empty result returned when the country is not in the table.
                EuropeChecked = true;
            }
        }

        /// <summary>
        /// Order matters: the assignment must stay above the Invoke so handlers of Next read the
        /// current pick.
        /// </summary>
        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Two-way mapping: South America gives one value, and every other flag, including
            // North America, Asia, Africa and Oceania, gives the Europe value; with all flags
            // false the result is also Europe.
            BelvodorGroupLocation = SouthAmericaChecked ? BelvodorGroupLocation.SouthAmeria : BelvodorGroupLocation.Europe;
            Next?.Invoke(this, new EventArgs());
        }

        private void previousBtn_Click(object sender, RoutedEventArgs e)
        {
            // Raised without recomputing the location, so a value from an earlier Next click stays
            // in place.
            Previous?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raised by OnPropertyChanged for the flag whose setter ran.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes nameof explicitly; the CallerMemberName default would supply the
        /// calling member's name only if the argument were omitted.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the continent for the country of the current UI culture, or an empty string when
        /// that country cannot be found in the table.
        /// </summary>
        private string GetContinentFromCountry()
        {
            // Uses the UI culture rather than CurrentCulture, so the display language decides the
            // region, not the number and date format settings.
            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            // Keyed by English country names as RegionInfo reports them; the collection
            // initializer calls Add, so a repeated key would throw when this runs, and the table
            // is rebuilt on each call.
            var countryToContinentDictionary = new Dictionary<string, string>()
            {
            {"Andorra","Europe"},
            {"United Arab Emirates","Asia"},
            {"Afghanistan","Asia"},
            {"Antigua and Barbuda","North America"},
            {"Anguilla","North America"},
            {"Albania","Europe"},
            {"Armenia","Asia"},
            {"Angola","Africa"},
            {"Antarctica","Antarctica"},
            {"Argentina","South America"},
            {"American Samoa","Oceania"},
            {"Austria","Europe"},
            {"Australia","Oceania"},
            {"Aruba","North America"},
            {"Åland","Europe"},
            {"Azerbaijan","Asia"},
            {"Bosnia and Herzegovina","Europe"},
            {"Barbados","North America"},
            {"Bangladesh","Asia"},
            {"Belgium","Europe"},
            {"Burkina Faso","Africa"},
            {"Bulgaria","Europe"},
            {"Bahrain","Asia"},
            {"Burundi","Africa"},
            {"Benin","Africa"},
            {"Saint Barthélemy","North America"},
            {"Bermuda","North America"},
            {"Brunei","Asia"},
            {"Bolivia","South America"},
            {"Bonaire, Sint Eustatius, and Saba","North America"},
            {"Brazil","South America"},
            {"Bahamas","North America"},
            {"Bhutan","Asia"},
            {"Bouvet Island","Antarctica"},
            {"Botswana","Africa"},
            {"Belarus","Europe"},
            {"Belize","North America"},
            {"Canada","North America"},
            {"Cocos (Keeling) Islands","Asia"},
            {"DR Congo","Africa"},
            {"Central African Republic","Africa"},
            {"Congo Republic","Africa"},
            {"Switzerland","Europe"},
            {"Ivory Coast","Africa"},
            {"Cook Islands","Oceania"},
            {"Chile","South America"},
            {"Cameroon","Africa"},
            {"China","Asia"},
            {"Colombia","South America"},
            {"Costa Rica","North America"},
            {"Cuba","North America"},
            {"Cabo Verde","Africa"},
            {"Curaçao","North America"},
            {"Christmas Island","Oceania"},
            {"Cyprus","Europe"},
            {"Czechia","Europe"},
            {"Germany","Europe"},
            {"Djibouti","Africa"},
            {"Denmark","Europe"},
            {"Dominica","North America"},
            {"Dominican Republic","North America"},
            {"Algeria","Africa"},
            {"Ecuador","South America"},
            {"Estonia","Europe"},
            {"Egypt","Africa"},
            {"Western Sahara","Africa"},
            {"Eritrea","Africa"},
            {"Spain","Europe"},
            {"Ethiopia","Africa"},
            {"Finland","Europe"},
            {"Fiji","Oceania"},
            {"Falkland Islands","South America"},
            {"Micronesia","Oceania"},
            {"Faroe Islands","Europe"},
            {"France","Europe"},
            {"Gabon","Africa"},
            {"United Kingdom","Europe"},
            {"Grenada","North America"},
            {"Georgia","Asia"},
            {"French Guiana","South America"},
            {"Guernsey","Europe"},
            {"Ghana","Africa"},
            {"Gibraltar","Europe"},
            {"Greenland","North America"},
            {"The Gambia","Africa"},
            {"Guinea","Africa"},
            {"Guadeloupe","North America"},
            {"Equatorial Guinea","Africa"},
            {"Greece","Europe"},
            {"South Georgia and South Sandwich Islands","Antarctica"},
            {"Guatemala","North America"},
            {"Guam","Oceania"},
            {"Guinea-Bissau","Africa"},
            {"Guyana","South America"},
            {"Hong Kong","Asia"},
            {"Heard and McDonald Islands","Antarctica"},
            {"Honduras","North America"},
            {"Croatia","Europe"},
            {"Haiti","North America"},
            {"Hungary","Europe"},
            {"Indonesia","Asia"},
            {"Ireland","Europe"},
            {"Israel","Asia"},
            {"Isle of Man","Europe"},
            {"India","Asia"},
            {"British Indian Ocean Territory","Asia"},
            {"Iraq","Asia"},
            {"Iran","Asia"},
            {"Iceland","Europe"},
            {"Italy","Europe"},
            {"Jersey","Europe"},
            {"Jamaica","North America"},
            {"Jordan","Asia"},
            {"Japan","Asia"},
            {"Kenya","Africa"},
            {"Kyrgyzstan","Asia"},
            {"Cambodia","Asia"},
            {"Kiribati","Oceania"},
            {"Comoros","Africa"},
            {"St Kitts and Nevis","North America"},
            {"North Korea","Asia"},
            {"South Korea","Asia"},
            {"Kuwait","Asia"},
            {"Cayman Islands","North America"},
            {"Kazakhstan","Asia"},
            {"Laos","Asia"},
            {"Lebanon","Asia"},
            {"Saint Lucia","North America"},
            {"Liechtenstein","Europe"},
            {"Sri Lanka","Asia"},
            {"Liberia","Africa"},
            {"Lesotho","Africa"},
            {"Lithuania","Europe"},
            {"Luxembourg","Europe"},
            {"Latvia","Europe"},
            {"Libya","Africa"},
            {"Morocco","Africa"},
            {"Monaco","Europe"},
            {"Moldova","Europe"},
            {"Montenegro","Europe"},
            {"Saint Martin","North America"},
            {"Madagascar","Africa"},
            {"Marshall Islands","Oceania"},
            {"North Macedonia","Europe"},
            {"Mali","Africa"},
            {"Myanmar","Asia"},
            {"Mongolia","Asia"},
            {"Macao","Asia"},
            {"Northern Mariana Islands","Oceania"},
            {"Martinique","North America"},
            {"Mauritania","Africa"},
            {"Montserrat","North America"},
            {"Malta","Europe"},
            {"Mauritius","Africa"},
            {"Maldives","Asia"},
            {"Malawi","Africa"},
            {"Mexico","North America"},
            {"Malaysia","Asia"},
            {"Mozambique","Africa"},
            {"Namibia","Africa"},
            {"New Caledonia","Oceania"},
            {"Niger","Africa"},
            {"Norfolk Island","Oceania"},
            {"Nigeria","Africa"},
            {"Nicaragua","North America"},
            {"Netherlands","Europe"},
            {"Norway","Europe"},
            {"Nepal","Asia"},
            {"Nauru","Oceania"},
            {"Niue","Oceania"},
            {"New Zealand","Oceania"},
            {"Oman","Asia"},
            {"Panama","North America"},
            {"Peru","South America"},
            {"French Polynesia","Oceania"},
            {"Papua New Guinea","Oceania"},
            {"Philippines","Asia"},
            {"Pakistan","Asia"},
            {"Poland","Europe"},
            {"Saint Pierre and Miquelon","North America"},
            {"Pitcairn Islands","Oceania"},
            {"Puerto Rico","North America"},
            {"Palestine","Asia"},
            {"Portugal","Europe"},
            {"Palau","Oceania"},
            {"Paraguay","South America"},
            {"Qatar","Asia"},
            {"Réunion","Africa"},
            {"Romania","Europe"},
            {"Serbia","Europe"},
            {"Russia","Europe"},
            {"Rwanda","Africa"},
            {"Saudi Arabia","Asia"},
            {"Solomon Islands","Oceania"},
            {"Seychelles","Africa"},
            {"Sudan","Africa"},
            {"Sweden","Europe"},
            {"Singapore","Asia"},
            {"Saint Helena","Africa"},
            {"Slovenia","Europe"},
            {"Svalbard and Jan Mayen","Europe"},
            {"Slovakia","Europe"},
            {"Sierra Leone","Africa"},
            {"San Marino","Europe"},
            {"Senegal","Africa"},
            {"Somalia","Africa"},
            {"Suriname","South America"},
            {"South Sudan","Africa"},
            {"São Tomé and Príncipe","Africa"},
            {"El Salvador","North America"},
            {"Sint Maarten","North America"},
            {"Syria","Asia"},
            {"Eswatini","Africa"},
            {"Turks and Caicos Islands","North America"},
            {"Chad","Africa"},
            {"French Southern Territories","Antarctica"},
            {"Togo","Africa"},
            {"Thailand","Asia"},
            {"Tajikistan","Asia"},
            {"Tokelau","Oceania"},
            {"Timor-Leste","Oceania"},
            {"Turkmenistan","Asia"},
            {"Tunisia","Africa"},
            {"Tonga","Oceania"},
            {"Turkey","Asia"},
            {"Trinidad and Tobago","North America"},
            {"Tuvalu","Oceania"},
            {"Taiwan","Asia"},
            {"Tanzania","Africa"},
            {"Ukraine","Europe"},
            {"Uganda","Africa"},
            {"U.S. Outlying Islands","Oceania"},
            {"United States","North America"},
            {"Uruguay","South America"},
            {"Uzbekistan","Asia"},
            {"Vatican City","Europe"},
            {"St Vincent and Grenadines","North America"},
            {"Venezuela","South America"},
            {"British Virgin Islands","North America"},
            {"U.S. Virgin Islands","North America"},
            {"Vietnam","Asia"},
            {"Vanuatu","Oceania"},
            {"Wallis and Futuna","Oceania"},
            {"Samoa","Oceania"},
            {"Kosovo","Europe"},
            {"Yemen","Asia"},
            {"Mayotte","Africa"},
            {"South Africa","Africa"},
            {"Zambia","Africa"},
            {"Zimbabwe","Africa"},
            };

            string countryName;
            try
            {
                // RegionInfo needs a specific culture name; for example de-DE yields Germany,
                // which the table maps to Europe.
                countryName = new RegionInfo(currentCulture.Name).EnglishName;
            }
            catch (ArgumentException)
            {
                // A neutral culture such as en makes RegionInfo throw ArgumentException; the
                // culture's own English name, here English, is used instead and matches no country
                // key.
                countryName = currentCulture.EnglishName;
            }

            // The lookup uses the default case-sensitive comparer, so the name must match a key
            // exactly.
            bool resultFound = countryToContinentDictionary.TryGetValue(countryName, out var data);

            if (resultFound) return data;

            // This result matches none of the continent checks in InitializeRegionDecision, which
            // then picks Europe.
            return "";
        }
    }
}
