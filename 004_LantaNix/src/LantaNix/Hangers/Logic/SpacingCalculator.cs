/*
 * Works out the hanger spacing for a curve and the number of hangers for a length and spacing.
 * FindSpacingForSpecifiedCurve stores its result in the settings' SpacingDistance as well as
 * returning it, so the caller's settings object is changed.
 */
namespace LantaNix.Hangers.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LantaNix.Hangers.Data;

    class SpacingCalculator
    {
        public static double FindSpacingForSpecifiedCurve(HangerValuesToInsert hangerValuesToInsert, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits)
        {
            switch (userDefinedHangerSettingInternalUnits.SpacingMethod)
            {
                case SpacingMethod.Equal:
                    // For example, length 6 with 3 hangers gives spacing 2, and CalcNoOfHangers
                    // then returns 3; zero hangers gives an infinite or NaN spacing.
                    userDefinedHangerSettingInternalUnits.SpacingDistance = CalcSpacing(hangerValuesToInsert.CurveLength, userDefinedHangerSettingInternalUnits.NumberOfHangers);
                    break;
                // The user value is kept as is, as it is for any unlisted method.
                case SpacingMethod.DefinedByUser:
                    userDefinedHangerSettingInternalUnits.SpacingDistance = userDefinedHangerSettingInternalUnits.SpacingDistance;
                    break;
                case SpacingMethod.Auto:
                    userDefinedHangerSettingInternalUnits.SpacingDistance = DefineAutoSpacingValue(hangerValuesToInsert.OutsideDiameter, hangerValuesToInsert.IsVerticalCurve, userDefinedHangerSettingInternalUnits.HangerSettingsDataRows);
                    break;
                default:
                    userDefinedHangerSettingInternalUnits.SpacingDistance = userDefinedHangerSettingInternalUnits.SpacingDistance;
                    break;
            }
            return userDefinedHangerSettingInternalUnits.SpacingDistance;
        }

        /// <summary>
        /// For example, 10 / 3 = 3.333 gives 4 hangers, while 9 / 3 gives exactly 3.
        /// </summary>
        public static int CalcNoOfHangers(double length, double spacing)
        {
            // Rounds up so that no gap is longer than the spacing; rounding to 8 decimals first
            // keeps float noise from adding a hanger. A spacing of zero gives an infinite quotient.
            return (int)Math.Ceiling(Math.Round(length / spacing, 8));
        }

        public static double CalcSpacing(double length, int noOfHangers)
        {
            return length / noOfHangers;
        }

        /// <summary>
        /// Uses the row with the smallest OD at or above the diameter, or the smallest OD overall
        /// if none is large enough; with ODs 20, 40, 60, a diameter of 35 picks 40 and 70 picks 20.
        /// Returns the row's vertical or horizontal spacing, and 0 when there are no rows.
        /// </summary>
        static double DefineAutoSpacingValue(double diameter, bool isVertical, List<HangerSettingsDataRow> hangerSettingsDataRows)
        {
            List<double> diameters = hangerSettingsDataRows.Select(x => x.OD).ToList();

            IEnumerable<double> largerOrEqualdiameters = diameters.Where(v => v >= diameter);

            if (largerOrEqualdiameters.Count() == 0)
            {
                return hangerSettingsDataRows.Where(data => data.OD == diameters.Min()).Select(data => isVertical ? data.Vertical : data.Horizontal).FirstOrDefault();
            }
            else
            {
                return hangerSettingsDataRows.Where(data => data.OD == largerOrEqualdiameters.Min()).Select(data => isVertical ? data.Vertical : data.Horizontal).FirstOrDefault();
            }
        }
    }
}
