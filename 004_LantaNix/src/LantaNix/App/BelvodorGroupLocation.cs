/*
 * Three regions with the explicit values 0, 1 and 2.
 */
namespace LantaNix.App
{
    public enum BelvodorGroupLocation
    {
        Emea = 0,
        Latam = 1,
        Apac = 2
    }
}
