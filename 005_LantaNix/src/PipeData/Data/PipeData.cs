using System;
using System.Collections.Generic;

namespace LantaNix.PipeData.Data
{

    /// <summary>
    /// Collected data on pipes
    /// </summary>
    public class PipeRecord
    {
        ///<summary> EAN-code</summary>
        public string Ean { get; set; }
        ///<summary> GTIN-code</summary>
        public string Gtin { get; set; }
        ///<summary> SAP-code</summary>
        public int Sap { get; set; }
        ///<summary> Diameter [mm]</summary>
        public double Do { get; set; }
        ///<summary> Length of pipe piece [m]</summary>
        public double L { get; set; }
        ///<summary> Pipe description</summary>
        public string Description { get; set; }
        ///<summary> Catalog code</summary>
        public string Cat { get; set; }
        /// <summary>
        /// Initialised to null, so callers must create the dictionary before adding codes.
        /// </summary>
        public Dictionary<string, string> CustomCodes { get; set; }
    }


    /// <summary>
    /// Used to ser/deser all datas on one pipe
    /// </summary>
    public class SegmentData
    {
        ///<summary> Name of multipipetype</summary>
        public string PipeTypeName { get; set; }
        /// <summary>
        /// Stored with the pipe type and travels with the rest of the segment data when it is
        /// serialised.
        /// </summary>
        public bool IsPlainEnded { get; set; }
        ///<summary> Date for template versioning</summary>
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Null unless assigned; holds string codes for the segment as a whole, apart from the
        /// per-record codes.
        /// </summary>
        public Dictionary<string, string> CustomCodes { get; set; }
        /// <summary>
        /// Null unless assigned; one entry per catalogue record of this segment.
        /// </summary>
        public PipeRecord[] PipeRecords { get; set; }
    }
}
