/*
 * Classifies a pair of elements being connected and a single selected element. Other, the first
 * member of each, is the default.
 */
namespace LantaNix.AutoConnector.Data
{
    public enum KindOfConnection
    {
        Other,
        BothFamilies,
        BothPipes,
        BothDucts,
        FamilyAndPipe,
        FamilyAndDuct
    }

    public enum SelectedElementType
    {
        Other,
        FamilyInstance,
        Pipe,
        Duct
    }
}
