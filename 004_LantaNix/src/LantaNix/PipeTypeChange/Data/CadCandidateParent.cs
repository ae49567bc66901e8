/*
 * Whether a CAD candidate comes from a Line or a PolyLine.
 */
namespace LantaNix.PipeTypeChange.Data
{
    public enum CadCandidateParent
    {
        Line,
        PolyLine
    }
}
