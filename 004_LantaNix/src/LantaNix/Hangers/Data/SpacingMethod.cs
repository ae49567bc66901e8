/*
 * Equal, DefinedByUser or Auto spacing; Equal, the first member, is the default.
 */
namespace LantaNix.Hangers.Data
{
    public enum SpacingMethod
	{
		Equal,
		DefinedByUser,
		Auto
	}
}
