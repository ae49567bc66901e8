using System.Collections.ObjectModel;

namespace LantaNix.App.Data
{
    /// <summary>
    /// One group of error items shown together in the window, with its name and item type.
    /// </summary>
    public class ErrorItemList
    {
        public string Name { get; set; }
        public ErrorItemType ErrorItemType { get; set; }
        public ObservableCollection<ErrorItemInfo> ErrorItemInfos { get; set; } = new ObservableCollection<ErrorItemInfo>();
        /// <summary>
        /// Lets the view hide a group with no items.
        /// </summary>
        public bool InfoVisible => ErrorItemInfos.Count > 0;
    }
}
