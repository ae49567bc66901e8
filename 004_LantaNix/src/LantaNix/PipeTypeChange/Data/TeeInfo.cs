/*
 * Tee-specific subtype of ElementInfo that adds no members of its own.
 */
namespace LantaNix.PipeTypeChange.Data
{
	public class TeeInfo : ElementInfo
	{
	}
}
