using System.Collections.Generic;

namespace LantaNix.PipeData.ViewModel
{
    /// <summary>
    /// The types listed in the pipe data window; the items are the caller's, so their IsSelected is
    /// the user's choice.
    /// </summary>
    public class PipeInfoUpdateViewModel
    {
        public PipeInfoUpdateViewModel(List<PipeTypeInfo> pipeTypes)
        {
            PipeTypes = pipeTypes;
        }

        public IEnumerable<PipeTypeInfo> PipeTypes { get; }
    }
}
