namespace LantaNix.Hangers.Logic
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using LantaNix.Utilities;

    /// <summary>
    /// Finds the MEP curves of the pipe line that a curve belongs to, by walking its connections
    /// through fittings and accessories.
    /// </summary>
    internal static class MepCurveSectionDetector
    {
        /// <summary>
        /// Returns the curve ids of the line, the given curve first and the others nearest first.
        /// </summary>
        public static List<ElementId> FindCurveIdsInPipeLine(ElementId curveId, Document doc)
        {
            var curveIds = new List<ElementId>();
            var start = doc.GetElement(curveId);
            if (start == null)
                return curveIds;

            var visited = new HashSet<ElementId> { curveId };
            var queue = new Queue<Element>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                if (element is MEPCurve)
                    curveIds.Add(element.Id);

                foreach (var connector in element.GetConnectors(true))
                {
                    var next = connector.GetConnectorConnectedWith()?.Owner;
                    if (next != null && visited.Add(next.Id))
                        queue.Enqueue(next);
                }
            }
            return curveIds;
        }
    }
}
