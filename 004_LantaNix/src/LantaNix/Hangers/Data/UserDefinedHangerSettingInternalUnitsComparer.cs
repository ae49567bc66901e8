/*
 * Equality comparer for hanger settings that decides whether two settings carry the same values.
 * Equals compares every value field and both lists, while GetHashCode hashes only the scalar
 * values, which equal settings always share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Settings are equal when every value, the attach list and the spacing table rows are equal,
    /// so settings read from different hosts group together.
    /// </summary>
    internal class UserDefinedHangerSettingInternalUnitsComparer : IEqualityComparer<UserDefinedHangerSettingInternalUnits>
    {
        public bool Equals(UserDefinedHangerSettingInternalUnits x, UserDefinedHangerSettingInternalUnits y)
        {
            // This also covers two nulls, which count as equal.
            if (ReferenceEquals(x, y)) return true;

            if (x is null || y is null) return false;

            // A null list counts as empty, so a null attach list equals an empty one. Lists
            // compare in order, so attach ids [1, 2] and [2, 1] are not equal. Lengths compare
            // exactly, so 1.0 and 1.0000001 differ.
            return x.SelectedHangerSymbolId == y.SelectedHangerSymbolId &&
                   x.SelectedHangerSymbolName == y.SelectedHangerSymbolName &&
                   x.SpacingMethod == y.SpacingMethod &&
                   x.NumberOfHangers == y.NumberOfHangers &&
                   x.SpacingDistance.Equals(y.SpacingDistance) &&
                   x.DistanceFromCurveEndPoints.Equals(y.DistanceFromCurveEndPoints) &&
                   x.MinDistance.Equals(y.MinDistance) &&
                   x.MaxDistance.Equals(y.MaxDistance) &&
                   (x.AttachHangersTo ?? new List<long>()).SequenceEqual(y.AttachHangersTo ?? new List<long>()) &&
                   (x.HangerSettingsDataRows ?? new List<HangerSettingsDataRow>()).SequenceEqual(y.HangerSettingsDataRows ?? new List<HangerSettingsDataRow>(), new HangerSettingsDataRowComparer());
        }

        public int GetHashCode(UserDefinedHangerSettingInternalUnits obj)
        {
            // obj must not be null.
            return HashCode.Combine(obj.SelectedHangerSymbolId, obj.SpacingMethod, obj.NumberOfHangers,
                obj.SpacingDistance, obj.DistanceFromCurveEndPoints, obj.MinDistance, obj.MaxDistance);
        }
    }
}
