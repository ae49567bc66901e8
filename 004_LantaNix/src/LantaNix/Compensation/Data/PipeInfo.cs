/*
 * Pipe properties taken from a section's first pipe, used to create new pipes with the same type,
 * system, level and diameter.
 */
using Autodesk.Revit.DB;

namespace LantaNix.Compensation.Data
{

    public class PipeInfo
    {
        #region properties
        public string Name { get; set; }
        public double Diameter { get; set; }
        public ElementId PipeTypeId { get; set; }
        public ElementId SystemId { get; set; }
        public ElementId LevelId { get; set; }
        #endregion
    }
}
