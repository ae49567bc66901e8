using System.Windows.Controls;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// Lists the warnings and errors of its ReportControlViewModel.
    /// </summary>
    public partial class ReportControl : UserControl
    {
        public ReportControl()
        {
            InitializeComponent();
        }
    }
}
