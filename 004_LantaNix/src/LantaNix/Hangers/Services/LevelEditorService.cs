/*
 * Opens the level window over the given observable collection as a modal dialog, so edits happen
 * in place.
 */
using System.Collections.ObjectModel;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.GUI;
using LantaNix.Hangers.Interfaces;

namespace LantaNix.Hangers.Services;

internal class LevelEditorService : ILevelEditorService
{
  public void EditLevels(ObservableCollection<CategoryType> levels)
  {
    var levelWindow = new LevelWindow(levels);
    levelWindow.ShowDialog();
  }
}
