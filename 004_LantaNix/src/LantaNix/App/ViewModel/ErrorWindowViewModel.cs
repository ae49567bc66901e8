/*
 * Groups error items into one observable list per error type for a WPF window. Items count as
 * duplicates when they match under ErrorItemEqualityComparer. The Show and Ignore commands store
 * the chosen item on a handler and raise a Revit ExternalEvent, so the Revit work runs later in
 * API context. Ignore also drops the item from the list at once. UpdateCollections syncs the lists
 * with a fresh set of items, and Close disposes both events.
 */
#region Namespaces
using System.Collections.ObjectModel;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Prism.Commands;
using LantaNix.Utilities.GUI;
using LantaNix.App.Logic;
using LantaNix.App.Data;
#endregion

namespace LantaNix.App.ViewModel
{
    public class ErrorWindowViewModel : NotifyPropertyChangeBase
    {
        #region Props

        public string WindowName { get; set; }
        /// <summary>
        /// Holds one list per ErrorItemType. GetItemList creates each list the first time its type
        /// appears.
        /// </summary>
        public ObservableCollection<ErrorItemList> ErrorItemLists { get; set; } = new();
        public string PipeInfoContents { get; set; } = "";

        public ICommand ShowCommand { get; set; }
        public ICommand IgnoreCommand { get; set; }

        private ShowErrorItemHandler ShowHandler { get; set; }
        private IgnoreErrorItemHandler IgnoreHandler { get; set; }
        private ExternalEvent ExShowEvent { get; set; }
        private ExternalEvent ExIgnoreEvent { get; set; }

        #endregion
        #region Var

        /// <summary>
        /// This comparer decides which items count as the same in Distinct, Contains and Except.
        /// </summary>
        private ErrorItemEqualityComparer eComparer = new();
        #endregion

        #region C'tor

        public ErrorWindowViewModel(string windowName, List<ErrorItemInfo> nonConvertedItemInfos,
            ExternalEvent exShowEvent, ShowErrorItemHandler handler, 
            ExternalEvent exIgnoreEvent, IgnoreErrorItemHandler ignoreHandler)
        {
            // Distinct keeps the first item of each duplicate group before the items are sorted
            // into their type lists.
            nonConvertedItemInfos = nonConvertedItemInfos.Distinct(eComparer).ToList();
            foreach (var nonConvertedItemInfo in nonConvertedItemInfos)
            {
                GetItemList(nonConvertedItemInfo.Type).ErrorItemInfos.Add(nonConvertedItemInfo);
            }

            WindowName = windowName;
            ExShowEvent = exShowEvent;
            ShowHandler = handler;
            ExIgnoreEvent = exIgnoreEvent;
            IgnoreHandler = ignoreHandler;

            ShowCommand = new DelegateCommand<object>(Show);
            IgnoreCommand = new DelegateCommand<object>(Ignore);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds items not yet present, then removes items missing from the input. For example, a
        /// list holding A and B updated with B and C becomes B and C. An empty input empties every
        /// list but keeps the type groups.
        /// </summary>
        public void UpdateCollections(List<ErrorItemInfo> nonConvertedItemInfos)
        {
            foreach (var nonConvertedItemInfo in nonConvertedItemInfos)
            {
                var lst = GetItemList(nonConvertedItemInfo.Type);
                if (!lst.ErrorItemInfos.Contains(nonConvertedItemInfo, eComparer))
                {
                    lst.ErrorItemInfos.Add(nonConvertedItemInfo);
                }
            }
            //remove missings
            foreach (var itemList in ErrorItemLists)
            {
                //Except returns all elements of this collection that are not included in the given collection.
                var mustBeRemovedItemInfos = itemList.ErrorItemInfos.Except(nonConvertedItemInfos, eComparer).ToList();
                // Calling ToList on the Except result means the removals below do not change the
                // collection while the query is still reading it.
                foreach (var mustBeRemovedItemInfo in mustBeRemovedItemInfos)
                {
                    itemList.ErrorItemInfos.Remove(mustBeRemovedItemInfo);
                }
            }
        }

        public void IgnoreItem(ErrorItemInfo nonConvertedItemInfo)
        {
            if (nonConvertedItemInfo != null)
            {
                // GetItemList may create an empty group for an unseen type, even though nothing is
                // removed from it.
                GetItemList(nonConvertedItemInfo.Type).ErrorItemInfos.Remove(nonConvertedItemInfo);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Uses a linear search by type. When no list matches, a new one named after the enum value
        /// plus " Info" is appended and returned.
        /// </summary>
        private ErrorItemList GetItemList(ErrorItemType errorType)
        {
            foreach (var itemList in ErrorItemLists)
            {
                if (itemList.ErrorItemType == errorType)
                    return itemList;
            }
            var ret = new ErrorItemList() { ErrorItemType = errorType, Name = errorType.ToString() + " Info" };
            ErrorItemLists.Add(ret);
            return ret;
        }

        #endregion
        #region EventHandler

        private void Ignore(object obj)
        {
            if (obj is ErrorItemInfo nonConvertedItemInfo)
            {
                // The item must be set on the handler before Raise, because Revit runs the handler
                // later. The item leaves the UI list right away rather than waiting for that run.
                IgnoreHandler.IgnoredItemInfo = nonConvertedItemInfo;
                ExIgnoreEvent.Raise();
                IgnoreItem(nonConvertedItemInfo);
            }
        }

        private void Show(object obj)
        {
            if (obj is ErrorItemInfo nonConvertedItemInfo)
            {
                // Only the element id is passed on, for the handler to use when Revit runs the
                // event.
                ShowHandler.ElementIdToShow = nonConvertedItemInfo.ElId;
                ExShowEvent.Raise();
            }
        }

        public void Close()
        {
            // The events are disposed and all references released, so the view model no longer
            // holds the handlers or events after the window closes.
            ExShowEvent.Dispose();
            ExIgnoreEvent.Dispose();

            ExShowEvent = null;
            ShowHandler = null;
            ExIgnoreEvent = null;
            IgnoreHandler = null;
        }

        #endregion
    }
}
