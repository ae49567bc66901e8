/*
 * Adapts a PrefabViewPreset for binding: the selection, assignment, orientation and selected
 * template properties read and write through to the preset in PrefabViewPresetRef, while the
 * available template list lives on this object. Only setting the selected template raises
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LantaNix.Prefab.Data;

namespace LantaNix.Prefab
{
    public class ViewSetting : INotifyPropertyChanged
    {
        public List<ViewTemplateInfo> AvailableViewTemplates
        { 
            get; 
            set; 
        }


        public bool IsSelected
        {
            get { return PrefabViewPresetRef.IsSelected; }
            set { PrefabViewPresetRef.IsSelected = value; }
        }

        public bool IsAssigned 
        { 
            get { return PrefabViewPresetRef.IsAssigned; } 
            set { PrefabViewPresetRef.IsAssigned = value; } 
        }

        public BelvodorPrefabViewOrientation BelvodorPrefabViewOrientation 
        { 
            get { return PrefabViewPresetRef.BelvodorPrefabViewOrientation; }
            set { PrefabViewPresetRef.BelvodorPrefabViewOrientation = value; }
        }

        public ViewTemplateInfo SelectedViewTemplateInfo 
        { 
            get { return PrefabViewPresetRef.SelectedViewTemplate; }
            // Notifies only when set through this property; changing the preset's template
            // directly is not reported.
            set { PrefabViewPresetRef.SelectedViewTemplate = value; OnPropertyChanged(nameof(SelectedViewTemplateInfo)); }
        }

        /// <summary>
        /// Starts as a fresh preset; assigning another one changes what every forwarding property
        /// returns, with no change event.
        /// </summary>
        public PrefabViewPreset PrefabViewPresetRef { get; set; } = new PrefabViewPreset();

        public ViewSetting() 
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
