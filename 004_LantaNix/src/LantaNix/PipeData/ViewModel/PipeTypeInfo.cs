using Autodesk.Revit.DB;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeData.ViewModel
{
    /// <summary>
    /// One pipe, duct or conduit type in the pipe data window; the text shown is the type name.
    /// </summary>
    public class PipeTypeInfo : NotifyPropertyChangeBase
    {
        private bool isSelected;

        public PipeTypeInfo(Element pipeType)
        {
            PipeType = pipeType;
        }

        public Element PipeType { get; }

        public bool IsSelected { get => isSelected; set { isSelected = value; OnPropertyChanged(); } }

        public override string ToString() => PipeType.Name;
    }
}
