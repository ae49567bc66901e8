/*
 * Converts double values between a fixed set of length and angle units, and between those units
 * and Revit's internal units. Convert uses a hard-coded factor for each allowed pair. The two
 * internal-unit methods look the unit up in UnitMapping and pass the matching ForgeTypeId to
 * UnitUtils. Any unsupported pair or unmapped unit throws a plain Exception.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace LantaNix.Utilities
{
    public static class UnitConversionUtils
    {
        /// <summary>
        /// Only the units listed here can go to or from internal units; any other unit makes both
        /// internal-unit methods throw.
        /// </summary>
        private static Dictionary<BelvodorUnit, ForgeTypeId> UnitMapping { get; set; }
            = new Dictionary<BelvodorUnit, ForgeTypeId>()
            {
                {BelvodorUnit.Meters, UnitTypeId.Meters},
                {BelvodorUnit.Millimeters, UnitTypeId.Millimeters },
                {BelvodorUnit.Centimeters, UnitTypeId.Centimeters },
                {BelvodorUnit.Inch, UnitTypeId.Inches },
                {BelvodorUnit.Feet, UnitTypeId.Feet },
                {BelvodorUnit.Degrees, UnitTypeId.Degrees },
                {BelvodorUnit.Radians, UnitTypeId.Radians },
                {BelvodorUnit.CubicMillimeters, UnitTypeId.CubicMillimeters },
                {BelvodorUnit.SquareMillimeters, UnitTypeId.SquareMillimeters },
            };

        /// <summary>
        /// Extension on double that picks a factor from the from/to pair. Same-unit pairs such as
        /// Meters to Meters have no case and throw, as does any pair that mixes length and angle,
        /// and every conversion starting from the cubic or square millimetre units.
        /// </summary>
        public static double Convert(this double unit, BelvodorUnit from, BelvodorUnit to)
        {
            //internal metric units Feet
            switch (from)
            {
                case BelvodorUnit.Meters:
                    switch (to)
                    {
                        case BelvodorUnit.Millimeters:
                            return unit * 1000;
                        case BelvodorUnit.Centimeters:
                            return unit * 100;
                        case BelvodorUnit.Feet:
                            // Rounded feet-per-metre factor, so a round trip drifts slightly: 1 ft
                            // becomes 0.3048 m, which converts back to 1.000000032 ft.
                            return unit * 3.28084;
                        case BelvodorUnit.Inch:
                            return unit * 39.370078;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                case BelvodorUnit.Millimeters:
                    switch (to)
                    {
                        case BelvodorUnit.Meters:
                            return unit / 1000;
                        case BelvodorUnit.Centimeters:
                            return unit / 10;
                        case BelvodorUnit.Feet:
                            // 304.8 mm per foot: 609.6 mm becomes 2 ft.
                            return unit / 304.8;
                        case BelvodorUnit.Inch:
                            return unit / 25.4;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                case BelvodorUnit.Centimeters:
                    switch (to)
                    {
                        case BelvodorUnit.Meters:
                            return unit / 100;
                        case BelvodorUnit.Millimeters:
                            return unit * 10;
                        case BelvodorUnit.Feet:
                            return unit / 30.48;
                        case BelvodorUnit.Inch:
                            return unit / 2.54;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                case BelvodorUnit.Feet:
                    switch (to)
                    {
                        case BelvodorUnit.Meters:
                            return unit * 0.3048;
                        case BelvodorUnit.Millimeters:
                            return unit * 304.8;
                        case BelvodorUnit.Centimeters:
                            return unit * 30.48;
                        case BelvodorUnit.Inch:
                            // 12 inches per foot: 1.5 ft becomes 18 in.
                            return unit * 12;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                case BelvodorUnit.Inch:
                    switch (to)
                    {
                        case BelvodorUnit.Meters:
                            // 39.370078 inches per metre: 100 in becomes about 2.54 m.
                            return unit / 39.370078;
                        case BelvodorUnit.Millimeters:
                            return unit * 25.4;
                        case BelvodorUnit.Centimeters:
                            return unit * 2.54;
                        case BelvodorUnit.Feet:
                            return unit / 12;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                case BelvodorUnit.Degrees:
                    switch (to)
                    {
                        case BelvodorUnit.Radians:
                            // The factor is pi/180: 90 degrees becomes about 1.5708 radians.
                            return 0.017453292519943295 * unit;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                case BelvodorUnit.Radians:
                    switch (to)
                    {
                        case BelvodorUnit.Degrees:
                            // Pi radians becomes exactly 180 degrees.
                            return unit * 180 / Math.PI;
                        default:
                            throw new Exception("Wrong Conversion");
                    }
                default:
                    throw new Exception("Wrong Conversion");
            };
        }


        /// <summary>
        /// Revit stores lengths in feet and angles in radians internally: 1.0 converted to
        /// Millimeters gives 304.8.
        /// </summary>
        public static double ConvertFromInternalUnits(this double fromRevit, BelvodorUnit belvodorUnit)
        {
            if (UnitMapping.TryGetValue(belvodorUnit, out ForgeTypeId ftype))
                return UnitUtils.ConvertFromInternalUnits(fromRevit, ftype);
            else
                throw new Exception("Invalid unit mapping");
        }

        /// <summary>
        /// Declared without this, so it is called as a plain static method: 90 with Degrees gives
        /// about 1.5708 internal radians.
        /// </summary>
        public static double ConvertToInternalUnits(double toRevit, BelvodorUnit belvodorUnit)
        {
            if (UnitMapping.TryGetValue(belvodorUnit, out ForgeTypeId ftype))
                return UnitUtils.ConvertToInternalUnits(toRevit, ftype);
            else
                throw new Exception("Invalid unit mapping");
        }
    }
}
