/*
 * Holds one host's Id and its list of hanger ids; AddHangerId keeps that list free of duplicates.
 */
using System.Collections.Generic;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    ///     Json specific host info.
    /// </summary>
    internal class JsonHostInfo
    {
        public JsonHostInfo(long id)
        {
            Id = id;
        }

        public long Id { get; set; }

        public List<long> HangerIds { get; set; } = new List<long>();

        /// <summary>
        /// Adds only ids not yet present, so repeated calls leave one copy.
        /// </summary>
        public void AddHangerId(long hangerId)
        {
            if (!HangerIds.Contains(hangerId)) HangerIds.Add(hangerId);
        }

        public void RemoveHangerId(long hangerId)
        {
            if (HangerIds.Contains(hangerId)) HangerIds.Remove(hangerId);
        }
    }
}
