/*
 * Edits a hanger distance table, with a flag saying whether inch units are used.
 */
using LantaNix.Hangers.Data;

namespace LantaNix.Hangers.Interfaces
{
    internal interface IHangerDistanceEditorService
    {
        void EditHangerDistanceTable(HangerSettingsDataPack data, bool isInch);
    }
}
