/*
 * Pairs a chosen family item with a wall connection location.
 */
namespace LantaNix.TankGenerator.Data.GUI;

public class ChosenFamily
{
    public FamilyComboBoxItem Family { get; set; }

    public WallConnectionLocation Location { get; set; }
}
