using System.Collections.Generic;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Rows are equal when OD, Horizontal and Vertical are all exactly equal.
    /// </summary>
    internal class HangerSettingsDataRowComparer : IEqualityComparer<HangerSettingsDataRow>
    {
        public bool Equals(HangerSettingsDataRow x, HangerSettingsDataRow y)
        {
            // Checks if two HangerSettingsDataRow objects are equal by comparing their OD, Horizontal,
            // and Vertical values. Returns true if all values are equal, otherwise returns false.

            if (ReferenceEquals(x, y)) return true;

            if (x is null || y is null) return false;

            // The getters turn non-positive values into 1, so a 0 and a 1 field compare equal.
            if (x.OD.Equals((y.OD)) && x.Horizontal.Equals(y.Horizontal) && x.Vertical.Equals(y.Vertical)) return true;

            return false;
        }

        public int GetHashCode(HangerSettingsDataRow obj)
        {
            // Combines all three fields so that equal rows hash the same, for example in Distinct.
            return (((obj.OD.GetHashCode() * 397) ^ obj.Horizontal.GetHashCode()) * 397) ^
                   obj.Vertical.GetHashCode();
        }
    }
}
