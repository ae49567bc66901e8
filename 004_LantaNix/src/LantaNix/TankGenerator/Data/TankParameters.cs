using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.TankGenerator.Translations;

namespace LantaNix.TankGenerator.Data;

// Deze Class groepeert alle benodigde Revit.DB-objecten om aan te maken tijdens de gekozen selecties in het interface.

public class TankParameters
{
    /// <summary>
    /// Explicitly set symbol ids; while null, the getters fall back to the family's first symbol.
    /// </summary>
    private ElementId infiltrationUnitSymbolId;
    private ElementId sidePlateSymbolId;
    private ElementId connectionPlateSymbolId;
    private ElementId shaftInfiltrationUnitSymbolId;

    public double TankBottom { get; set; }

    /// <summary>
    /// Unit grid indexed like the editor's cubic array.
    /// </summary>
    public Box[,,] Boxes { get; set; }

    public TankDirection Direction { get; set; }

    /// <summary>
    ///     Gets/sets the saved family that the user has chosen.
    /// </summary>
    public Family InfiltrationUnit { get; set; }

    /// <summary>
    ///     Gets/sets the saved family that the user has chosen.
    /// </summary>
    public Family SidePlate { get; set; }

    public Family ConnectionPlate { get; set; }

    public Family ShaftInfiltrationUnit { get; set; }

    public TankSystem SelectedTankSystem { get; set; }

    /// <summary>
    /// The south side uses the module length and the west side the module width, in mm.
    /// </summary>
    public double SouthUnitDim => SelectedTankSystem.LengthMm;
    public double WestUnitDim => SelectedTankSystem.WidthMmm;

    public string Name { get; set; } = TankGeneratorDict.Tank;

    public bool Infiltration { get; set; } = true;

    public List<Shaft> Shafts { get; set; } = new List<Shaft>();

    /// <summary>
    ///     Gets/sets the saved symbol that corresponds to the default
    ///     familySymbol of the user's chosen family.
    /// </summary>
    public ElementId InfiltrationUnitSymbolId
    {
        // A stored id wins; else the first symbol of the chosen family; null if no family or no
        // symbols.
        get
        {
            if (infiltrationUnitSymbolId != null)
            {
                return infiltrationUnitSymbolId;
            }

            // With no family the null-conditional yields null, the comparison is false, and null
            // is returned.
            if (InfiltrationUnit?.GetFamilySymbolIds().Count > 0)
            {
                return InfiltrationUnit?.GetFamilySymbolIds().First();
            }

            return null;
        }
        set => infiltrationUnitSymbolId = value;
    }

    /// <summary>
    ///     Gets/sets the saved symbol that corresponds to the default
    ///     familySymbol of the user's chosen family.
    /// </summary>
    public ElementId SidePlateSymbolId
    {
        get
        {
            // Symbol has been before saved
            if (sidePlateSymbolId != null)
            {
                return sidePlateSymbolId;
            }

            if (SidePlate?.GetFamilySymbolIds().Count > 0)
            {
                return SidePlate?.GetFamilySymbolIds().First();
            }

            return null;
        }
        set => sidePlateSymbolId = value;
    }

    public ElementId ConnectionPlateSymbolId
    {
        get
        {
            // Symbol has been before saved
            if (connectionPlateSymbolId != null)
            {
                return connectionPlateSymbolId;
            }

            if (ConnectionPlate?.GetFamilySymbolIds().Count > 0)
            {
                return ConnectionPlate?.GetFamilySymbolIds().First();
            }

            return null;
        }
        set => connectionPlateSymbolId = value;
    }

    public ElementId ShaftInfiltrationUnitSymbolId
    {
        get
        {
            // Symbol has been before saved
            if (shaftInfiltrationUnitSymbolId != null)
            {
                return shaftInfiltrationUnitSymbolId;
            }

            if (ShaftInfiltrationUnit?.GetFamilySymbolIds().Count > 0)
            {
                return ShaftInfiltrationUnit?.GetFamilySymbolIds().First();
            }

            return null;
        }
        set => shaftInfiltrationUnitSymbolId = value;
    }

    public List<TankConnection> TankConnections { get; set; } = new List<TankConnection>();
}
