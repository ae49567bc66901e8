/// <summary>
/// The sides a connection editor can be opened for: top, long or short.
/// </summary>
public enum FamilyChooserSideEnum
{
	TopSide,
	LongSide,
	ShortSide,
}
