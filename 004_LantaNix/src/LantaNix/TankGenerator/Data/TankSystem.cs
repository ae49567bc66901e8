using System.Windows.Media;
using LOD200.Data;

namespace LantaNix.TankGenerator.Data;

/// <summary>
/// One product series with its module size in mm and net volume per unit.
/// </summary>
public class TankSystem
{
    // de namen van de producten binnen een 'group'
    public string ProdSerie { get; set; }

    public string VendorNeutralProdSerie { get; set; }

    // de dimensies van een module van de productserie, in mm
    public double LengthMm { get; set; }

    public double WidthMmm { get; set; }

    public double HeigthMmm { get; set; }

    // Volume per container, van deze productserie
    public double VolumeNetPerUnitM3 { get; set; }

    // Hoogte van de vloerplaat van de productserie.
    public double BottomPlateHeigthMm { get; set; }

    public Color Color { get; set; }

    public bool OnlyBase { get; set; }

    public TankSystem(string prodSerie, double lengthMm, double widthMmm, double heigthMmm, 
        double volumeNetPerUnit, double bottomPlateHeigthMm, Color color, bool onlyBase)
    {
        ProdSerie = prodSerie;
        // Resolved once at construction from the SQLite replacement table; null when the series
        // has no entry.
        VendorNeutralProdSerie = GetVendorName(prodSerie);
        LengthMm = lengthMm;
        WidthMmm = widthMmm;
        HeigthMmm = heigthMmm;
        VolumeNetPerUnitM3 = volumeNetPerUnit;
        BottomPlateHeigthMm = bottomPlateHeigthMm;
        Color = color;
        OnlyBase = onlyBase;
    }

    private string GetVendorName(string prodSerie)
    {
        var replacements = ReplaceSettingsSQLData.GetSystemReplacementNames();
        // A lookup miss gives null rather than the original name.
        return replacements.ContainsKey(prodSerie) ? replacements[prodSerie] : null;
    }
}
