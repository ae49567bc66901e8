/*
 * Lets the user pick, add and save prefab presets. It works on the PresetSettingsUtils instance
 * passed in, so the caller reads the final selection after the dialog closes. The combo box index
 * drives SelectPreset, and Refresh rebinds the preset panel and the view list to the newly
 * selected preset.
 */
using System.Windows;
using System.Windows.Controls;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUILibrary;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Edits the prefab presets; Save writes them to the presets file, and the preset shown when
    /// the window closes is the selected one.
    /// </summary>
    public partial class PrefabSettingsWindow : Window
    {
        private PresetSettingsUtils PresetUtils { get; }

        public PrefabSettingsWindow(PresetSettingsUtils presetUtils)
        {
            PresetUtils = presetUtils;
            WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
            this.SetUpBelvodorStyle();
            InitializeComponent();
            DataContext = PresetUtils;
            // When this changes the index, SelectionChanged fires, selecting the stored preset and
            // filling the panels.
            presetCbox.SelectedIndex = PresetUtils.PrefabPresets.SelectedIndex;
        }

        private void PresetCbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index arrives while the items are refreshed or cleared. It is ignored, so
            // the last selection stays.
            if (presetCbox.SelectedIndex < 0)
            {
                return;
            }

            PresetUtils.SelectPreset(presetCbox.SelectedIndex);
            Refresh();
        }

        private void NewBtn_Click(object sender, RoutedEventArgs e)
        {
            // Proposes the current preset's name plus "_copy". A cancelled or blank input adds
            // nothing.
            if (GuiUtilities.InputText(PresetUtils.SelectedPreset.Name + "_copy", "Preset name", out string name) && !string.IsNullOrWhiteSpace(name))
            {
                PresetUtils.AddPreset(name.Trim());
                // The list is refreshed first so the added preset has an item before the index is
                // set from PrefabPresets.SelectedIndex.
                presetCbox.Items.Refresh();
                presetCbox.SelectedIndex = PresetUtils.PrefabPresets.SelectedIndex;
            }
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing any other way leaves the presets file as it was, though edits remain in the
            // shared object.
            PresetUtils.SavePresetsToFile();
            Close();
        }

        private void Refresh()
        {
            presetPanel.DataContext = PresetUtils.SelectedPreset;
            // Clearing ItemsSource first forces the list to rebuild even when ViewSettings is the
            // same collection object.
            viewsList.ItemsSource = null;
            viewsList.ItemsSource = PresetUtils.ViewSettings;
        }
    }
}
