/*
 * Declares PipeInfo, which adds nothing to ElementInfo.
 */
namespace LantaNix.PipeTypeChange.Data;

public class PipeInfo : ElementInfo { }
