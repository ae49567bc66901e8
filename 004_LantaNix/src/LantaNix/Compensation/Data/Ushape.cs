using System;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.Compensation.Data;

/// <summary>
/// Sizes a U-shaped expansion loop once, in the constructor; the mm results are also exposed in
/// feet for the model.
/// </summary>
public class Ushape
{
    public double ArmLength { get; set; }//pt [mm]
    public double Width { get; set; }    //l  [mm]
    public double ArmLengthFeet { get; set; }
    public double WidthFeet { get; set; }

    public IUserInput UserInput { get; }
    public double PipeLengthShortCheck { get; }
    public double PipeDiameter { get; }

    private LogFile Log => Context.Current.LogFile;

    public Ushape(IUserInput userInput, double pipeLengthShortCheck, double pipeDiameter)
    {
        UserInput = userInput;
        // Input lengths arrive in feet; the expansion formula works in metres for pipe length and
        // millimetres for diameter.
        PipeLengthShortCheck = UnitConversionUtils.Convert(pipeLengthShortCheck, BelvodorUnit.Feet, BelvodorUnit.Meters);
        PipeDiameter = UnitConversionUtils.Convert(pipeDiameter, BelvodorUnit.Feet, BelvodorUnit.Millimeters);
        CalcUshape();
    }

    //Everything in this class should be in mm, m, m2, K (or mm, m, m2, °C)
    private void CalcUshape()
    {
        Log.AppendLine("Ushape - calculate Ushape dimensions from SQLdatabase");
        // Get expansion coefficient depending on system
        var thermalExpansion = ThermalExpansionSQLData.GetAllDataFromTable()
            .Where(x => x.System.Equals(UserInput.SystemName, StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault();
        //Calc expansion length of pipe
        var deltaL = @PipeLengthShortCheck * thermalExpansion!.Alfa * UserInput.UserDefinedDeltaTemperature; // [mm]
        //Calc pt - arm length      
        ArmLength = thermalExpansion.K * Math.Sqrt(@PipeDiameter * deltaL); // [mm]
        // Width, when there is a fixing point:// minimum 9d.when there is minimum one beam-hanger or cantilever arm-mount: minimum 5d
        var minimumWidthD = 5 * @PipeDiameter; // [mm]
        // A fixing point raises the minimum width from 5 to 9 pipe diameters, e.g. 100 mm pipe
        // gives 900 mm instead of 500 mm.
        if (UserInput.IsFixingPoint)
        {
            minimumWidthD = 9 * @PipeDiameter;
        }

        // Fixed margin in mm added on top of twice the expansion, so width is never below 150 mm
        // before the diameter minimum.
        Double fittingLength1AndAdditionalPipeMargin = 150;
        // Calculate width ib mm
        Width = (2 * deltaL) + fittingLength1AndAdditionalPipeMargin; // [mm]
        // The diameter-based minimum wins when expansion is small, e.g. deltaL 10 mm gives 170 mm,
        // raised to 500 mm for a 100 mm pipe.
        if (Width < minimumWidthD)
        {
            Width = minimumWidthD;
        }
        Log.AppendLine("Ushape dimensions");
        Log.AppendLine($"K: {thermalExpansion.K}");
        Log.AppendLine($"Alfa {thermalExpansion.Alfa} [mm/mK]");
        Log.AppendLine($"PipeLengthShortCheck: {PipeLengthShortCheck} [m]");
        Log.AppendLine($"Width: {Width} [mm]");
        Log.AppendLine($"ArmLength: {ArmLength} [mm]");
        
        // Converted last, after the minimum-width clamp, so the feet values match the logged mm
        // values.
        WidthFeet = UnitConversionUtils.Convert(Width, BelvodorUnit.Millimeters, BelvodorUnit.Feet);
        ArmLengthFeet = UnitConversionUtils.Convert(ArmLength, BelvodorUnit.Millimeters, BelvodorUnit.Feet); 
    }
}
