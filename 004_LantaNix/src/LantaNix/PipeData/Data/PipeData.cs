/*
 * Plain data holders: a SegmentData describes one pipe type and holds an array of PipeRecord
 * entries, each with its own identifiers and measurements.
 */
using System;
using System.Collections.Generic;

namespace LantaNix.PipeData.Data
{
    public class PipeRecord
    {
        public string Ean { get; set; }
        public string Gtin { get; set; }
        public int Sap { get; set; }
        public double Do { get; set; }
        public double L { get; set; }
        public string Description { get; set; }
        public string Cat { get; set; }
        public Dictionary<string, string> CustomCodes { get; set; }
    }

    public class SegmentData
    {
        public string PipeTypeName { get; set; }
        public bool IsPlainEnded { get; set; }
        public DateTime CreatedOn { get; set; }
        public Dictionary<string, string> CustomCodes { get; set; }
        /// <summary>
        /// Like both CustomCodes dictionaries, this array is not created here and stays null until
        /// a caller assigns it.
        /// </summary>
        public PipeRecord[] PipeRecords { get; set; }
    }
}
