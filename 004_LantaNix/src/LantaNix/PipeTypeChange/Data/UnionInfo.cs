/*
 * ElementInfo subtype for unions that adds an XYZ insertion point.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data
{
	public class UnionInfo : ElementInfo
	{
		public XYZ InsertionPoint { get; set; }
	}
}
