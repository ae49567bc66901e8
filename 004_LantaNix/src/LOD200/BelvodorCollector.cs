/*
 * Finds the families in a Revit document whose types name Belvodor as manufacturer and keeps them
 * on the instance; BelvodorFamilies stays null until CollectFamilies runs or a caller assigns it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace LOD200;

public class BelvodorCollector
{
    #region Contructors
    public BelvodorCollector(Document doc)
    {
        Doc = doc;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Each call rebuilds the list from the document, replacing any earlier result rather than
    /// adding to it.
    /// </summary>
    public void CollectFamilies()
    {
        BelvodorFamilies = GetBelvodorFamilies();
    }

    private List<Family> GetBelvodorFamilies()
    {
        // Gathers families whose types report manufacturer exactly "Belvodor", case-sensitive; a
        // family appears once even with many matching types.
        return new FilteredElementCollector(Doc)
            .OfClass(typeof(FamilySymbol))
            .Where(x => x.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER) != null)
            .Where(x => x.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).HasValue)
            .Where(x => x.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString().Equals("Belvodor"))
            .Cast<FamilySymbol>()
            .Select(x => x.Family).Distinct().ToList();
    }
    #endregion

    #region Properties
    public List<Family> BelvodorFamilies { get; set; }

    public List<PipeType> BelvodorPipeTypes { get; set; }

    /// <summary>
    /// Fixed at construction, so every collection runs against this document.
    /// </summary>
    public Document Doc { get; }

    public List<ViewSchedule> BelvodorSchedules { get; set; }
    #endregion
}
