/*
 * Assembles the HangerInfo for one hanger on a curve element. Spacing is either the user's fixed
 * distance or derived from the curve length and hanger count. The position is then calculated from
 * the partly filled HangerInfo, so symbol, index, host and settings must be set before that call.
 * The mounting distance is written last, because it needs the computed insertion and head points.
 */
using LantaNix.Hangers.Data;
using LantaNix.ErrorManagement;
using Autodesk.Revit.DB;

namespace LantaNix.Hangers.Logic;

internal class HangerInfoBuilder
{
  public static HangerInfo Build(
    FamilySymbol equipmentFamilySymbol,
    Element curveElement,
    HangerValuesToInsert hangerValuesToInsert,
    int calculatedNoOfHangers,
    int index,
    UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits,
    bool isReversed,
    int startPointIndex,
    LogFile log)
  {
    log.AppendLine("----Start - Build hangerInfo----");
    var hangerInfo = new HangerInfo();

    hangerInfo.ValidatedSpacing = userDefinedHangerSettingInternalUnits.SpacingMethod == SpacingMethod.DefinedByUser
      ? userDefinedHangerSettingInternalUnits.SpacingDistance
      : SpacingCalculator.CalcSpacing(hangerValuesToInsert.CurveLength, calculatedNoOfHangers);

    hangerInfo.HangerSymbol = equipmentFamilySymbol;
    hangerInfo.HangerIndex = index;
    hangerInfo.HostId = curveElement.Id;
    hangerInfo.HangerValuesToInsert = hangerValuesToInsert;
    hangerInfo.UserDefinedHangerSettingInternalUnits = userDefinedHangerSettingInternalUnits;

    // The calculator receives the hangerInfo built so far, so the spacing and settings assigned
    // above are already in place.
    hangerInfo.HangerPosition =
      HangerPositionCalculator.CalculateHangerPosition(hangerInfo, curveElement, startPointIndex, isReversed, log);

    // When HeadToPoint is the origin, the fixed 0.0033 is used; otherwise the distance from the
    // insertion point to HeadToPoint is used.
    hangerInfo.HangerValuesToInsert.MountingDistance =
      hangerInfo.HangerPosition.HeadToPoint.IsAlmostEqualTo(new XYZ(0, 0, 0))
        ? 0.0033
        : hangerInfo.HangerPosition.InsertionPoint.DistanceTo(hangerInfo.HangerPosition.HeadToPoint);
    log.AppendLine("----End - Build hangerInfo----");
    return hangerInfo;
  }
}
