/*
 * Opens the settings window for the hanger settings data, in inch or other units, as a blocking
 * modal dialog.
 */
using LantaNix.Hangers.Data;
using LantaNix.Hangers.GUI;
using LantaNix.Hangers.Interfaces;

namespace LantaNix.Hangers.Services;

internal class HangerDistanceEditorService : IHangerDistanceEditorService
{
  public void EditHangerDistanceTable(HangerSettingsDataPack data, bool isInch)
  {
    var settingsWindow = new SettingsWindow(data, isInch);
    settingsWindow.ShowDialog();
  }
}
