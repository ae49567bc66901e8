/*
 * A named, typed group of error items for the UI. InfoVisible becomes true once the group holds at
 * least one item.
 */
using System.Collections.ObjectModel;
using LantaNix.Utilities.GUI;

namespace LantaNix.App.Data
{
    public class ErrorItemList : NotifyPropertyChangeBase
    {
        public ErrorItemList()
        {
            // Every add or remove on the collection created here tells bindings to re-read
            // InfoVisible.
            ErrorItemInfos.CollectionChanged += (sender, e) => OnPropertyChanged(nameof(InfoVisible));
        }

        public string Name { get; set; }
        public ErrorItemType ErrorItemType { get; set; }
        public ObservableCollection<ErrorItemInfo> ErrorItemInfos { get; set; } = new ObservableCollection<ErrorItemInfo>();
        public bool InfoVisible => ErrorItemInfos.Count > 0;
    }
}
