using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.Prefab.Translations;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.ViewModel;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Name and preset of a new prefab assembly; the name must be given and not used by another
    /// assembly type.
    /// </summary>
    public class NameDialogViewModel : NotifyPropertyChangeBase, ICloseWindows
    {
        private readonly List<string> _usedNames;
        private readonly ReportControlViewModel _report;
        private string _givenName;

        public NameDialogViewModel(List<string> usedNames, ReportControlViewModel report)
        {
            _usedNames = usedNames;
            _report = report;
            PresetUtils.InitializePresetOptions(Context.Current.Doc);
            PresetUtils.SelectPreset(PresetUtils.PrefabPresets.SelectedIndex);
            GivenName = FirstFreeName(PresetUtils.SelectedPreset.PrefixName);
        }

        public PresetSettingsUtils PresetUtils { get; } = new PresetSettingsUtils();

        public Action Close { get; set; }

        public string GivenName
        {
            get => _givenName;
            set
            {
                _givenName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsNameValid));
                _report?.RemoveInfoWithTitle(PrefabDict.InvalidInput);
                if (!IsNameValid)
                {
                    _report?.AddInfo(PrefabDict.InvalidInput, PrefabDict.TheNameIsEmptyOrAlreadyUsed, true);
                }
            }
        }

        /// <summary>
        /// Assembly type names are compared in upper case, as the caller lists them.
        /// </summary>
        public bool IsNameValid => !string.IsNullOrWhiteSpace(GivenName) && !_usedNames.Contains(GivenName.Trim().ToUpper());

        public bool CanClose() => true;

        /// <summary>
        /// Shows the preset settings and selects the preset chosen there.
        /// </summary>
        public void RunSettings()
        {
            new PrefabSettingsWindow(PresetUtils).ShowDialog();
            PresetUtils.SelectPreset(PresetUtils.PrefabPresets.SelectedIndex);
            OnPropertyChanged(nameof(PresetUtils));
        }

        private string FirstFreeName(string prefix)
        {
            int i = 1;
            while (_usedNames.Contains((prefix + i).ToUpper()))
            {
                i++;
            }

            return prefix + i;
        }
    }
}
