#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;
using LOD200.Data;

#endregion

namespace LOD200.Logic
{
    /// <summary>
    /// Binds the pipe schedule strategy to the schedules it should process; each instance gets its
    /// own PipeScheduleHider.
    /// </summary>
    public class PipeScheduleHidingConfig : IHidingConfig
    {
        public string CategoryName { get; set; } = "Pipe Schedules";
        public AbstractHider HidingStrategy { get; set; } = new PipeScheduleHider();
        /// <summary>
        /// Keys are expected to be ViewSchedule elements, since the hider casts each key to
        /// ViewSchedule.
        /// </summary>
        public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
        /// <summary>
        /// Initializes a new PipeScheduleHidingConfig instance with the specified replace settings.
        /// </summary>
        /// <param name="replaceSettings">
        /// A dictionary containing elements as keys and their corresponding replace settings as values.
        /// </param>
        public PipeScheduleHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
        {
            // Stored as given, not copied, so later changes to the dictionary are seen by the
            // hider.
            ReplaceSettings = replaceSettings;
        }
    }
}
