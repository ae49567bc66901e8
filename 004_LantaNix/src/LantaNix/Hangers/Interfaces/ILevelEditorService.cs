/*
 * Edits the observable collection of CategoryType items given as levels.
 */
using System.Collections.ObjectModel;
using LantaNix.Hangers.Data;

namespace LantaNix.Hangers.Interfaces
{
    internal interface ILevelEditorService
    {
        void EditLevels(ObservableCollection<CategoryType> levels);
    }
}
