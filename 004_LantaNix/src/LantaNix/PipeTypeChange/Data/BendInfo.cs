/*
 * Bend element record derived from ElementInfo that adds no members of its own.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data
{
    public class BendInfo : ElementInfo
    {
        public BendInfo()
        {
        }
    }
}
