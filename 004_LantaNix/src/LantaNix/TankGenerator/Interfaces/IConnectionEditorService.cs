/*
 * Opens a connection editor for one side. The chosen wall connections are passed by ref, so the
 * editor can replace them, and the second overload fills two of them.
 */
using LantaNix.TankGenerator.Data.GUI;

namespace LantaNix.TankGenerator.Interfaces
{
    public interface IConnectionEditorService
    {
        void ShowConnectionEditor(FamilyChooserSideEnum showLocation, ref WallConnection chosenFamily, bool leftEnabled, bool top);
        void ShowConnectionEditor(FamilyChooserSideEnum showLocation, ref WallConnection chosenFamily, ref WallConnection chosenFamily2, bool leftEnabled, bool rightEnabled);
    }
}
