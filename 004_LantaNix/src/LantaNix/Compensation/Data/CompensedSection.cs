/*
 * Lays out a straight run to be redrawn with U-shaped loops. From its two end connectors it takes
 * the run length, the number of loops, the number of straight pieces between them and the length
 * of each piece. It also records the connectors on neighbouring elements that each end is joined
 * to, so the redrawn run can be attached to them again. The constructor does all the work: it
 * reads the end points, then the linked connectors, then the dimensions.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Data;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.Compensation.Data
{
    public class CompensedSection
    {
        #region properties
        public Ushape Ushape { get; set; }
        public PipeInfo PipeInfo { get; set; }
        public XYZ XYZStartConnector { get; set; }
        public XYZ XYZEndConnector { get; set; }
        /// <summary>
        /// The connector on another element that the run's start is joined to, or null if the start
        /// is free.
        /// </summary>
        public Connector StartConnectorTo { get; set; }
        public Connector EndConnectorTo { get; set; }
        public double TotalLength { get; set; }
        public double PipeLengthShort { get; set; }
        public int CountUshapes { get; set; }
        public int CountShortPipes { get; set; }
        private Connector StartConnector { get; set; }
        private Connector EndConnector { get; set; }
        private IUserInput UserInput { get; set; }
        private LogFile Log => Context.Current.LogFile;
        #endregion  

        #region constructors
        public CompensedSection(PipeInfo pipeInfo, Connector start, Connector end,IUserInput userInput)
        {

            this.PipeInfo = pipeInfo;
            StartConnector = start;
            EndConnector = end;
            UserInput = userInput;
         
            // Positions are copied out here so the later drawing can use them after the original
            // elements are deleted.
            XYZStartConnector = StartConnector.Origin;
            XYZEndConnector = EndConnector.Origin;

            GetLinkedConnectors();
            CalcCompensedSectionDimensions();
        }
        
        private void GetLinkedConnectors()
        {
            Log.AppendLine("CompensedSection - get linked connector START");
            StartConnectorTo = GetConnectorTo(StartConnector);
            Log.AppendLine("CompensedSection - get linked connector END");
            EndConnectorTo = GetConnectorTo(EndConnector);
        }

        private void CalcCompensedSectionDimensions()
        {
            Log.AppendLine("CompensedSection - begin calculate dimensions");
            TotalLength = StartConnector.Origin.DistanceTo(EndConnector.Origin);
            // Rounding to 8 decimals stops a ratio like 3.0000000001 from rounding up to 4. For
            // example, 30 ft over a defined length of 10 ft gives 3 loops.
            var test = Math.Round(TotalLength / UserInput.InternalUnitDefinedLength, 8);
            CountUshapes = (int)Math.Ceiling(test);
            // Every loop sits between two straight pieces, so there is always one more piece than
            // loops.
            CountShortPipes = CountUshapes + 1;
            Log.AppendLine("CompensedSection - initialize Ushape dimensions");
            // This even split ignores loop widths. It is only the length handed to Ushape, not the
            // final piece length.
            var shortpipeLength = TotalLength / CountShortPipes;
            Ushape = new Ushape(UserInput, shortpipeLength, PipeInfo.Diameter);
            // Loop widths along the run are subtracted and the rest is shared equally. For
            // example, 30 ft with 3 loops of 2 ft width gives (30 − 6) / 4 = 6 ft per piece.
            PipeLengthShort = (TotalLength - CountUshapes * Ushape.WidthFeet) / CountShortPipes;
        }

        private static Connector GetConnectorTo(Connector connectorFrom)
        {
            Connector toConnector = null;
            // An unconnected end yields null, which later means there is nothing to reconnect.
            if (connectorFrom.IsConnected)
            {
                var elId = connectorFrom.Owner.Id;
                // AllRefs can include connectors of the same element, so the first ref owned by a
                // different element is taken.
                toConnector = connectorFrom.AllRefs.Cast<Connector>().First(x => x.Owner.Id != elId);
            }
            return toConnector;
        }
        #endregion
    }
}
