/*
 * Holds a display name, a Revit ElementId and an image for one list entry, set together by the
 * constructor and reassignable afterwards.
 */
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace LantaNix.TankGenerator.Data.GUI
{
    public class FamilyComboBoxItem
    {
        public string Name { get; set; }
        public ElementId SymbolId { get; set; }
        public ImageSource Img { get; set; }

        public FamilyComboBoxItem(string name, ElementId symbolId, ImageSource img)
        {
            Name = name;
            SymbolId = symbolId;
            Img = img;
        }
    }
}
