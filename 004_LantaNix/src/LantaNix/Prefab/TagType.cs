/*
 * The tag kinds: NA, PipeTag, OtherTag or All.
 */
namespace LantaNix.Prefab
{
    public enum TagType
    {
        NA,
        PipeTag,
        OtherTag,
        All
    }
}
