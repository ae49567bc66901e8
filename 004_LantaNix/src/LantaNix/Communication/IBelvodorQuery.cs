/*
 * A query gives its resource path and its JSON form.
 */
namespace LantaNix.Communication
{
	public interface IBelvodorQuery
	{
		string GetResourcePath();
		string ToJson();
	}
}
