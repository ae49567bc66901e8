using System.Collections.Generic;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Json specific hanger info.
    /// </summary>
    internal class JsonHangerInfo
    {
        
        public JsonHangerInfo()
        {
        }

        /// <summary>
        /// ElementId of inserted hanger using UserDefineFraming.
        /// </summary>
        public long InstanceId { get; set; }
        
        /// <summary>
        /// ElementId of Parent.
        /// </summary>
        public long HostCurveId { get; set; }

        /// <summary>
        /// Hanger Start Point Index.
        /// </summary>
        public long StartPointIndex { get; set; }

        /// <summary>
        /// List of warning strings.
        /// </summary>
        public List<string> Warnings { get; set; } = new List<string>();

        /// <summary>
        /// Hanger settings in internal units.
        /// </summary>
        public UserDefinedHangerSettingInternalUnits UserDefinedHangerSettingInternalUnits { get; set; }
    }
}
