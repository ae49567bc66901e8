/*
 * WPF user control that gives each instance its own new family chooser view model as the data
 * context for its XAML bindings.
 */
using System.Windows.Controls;
using LantaNix.TankGenerator.ViewModel;

namespace LantaNix.TankGenerator.GUI
{
    /// <summary>
    /// Interaction logic for FamilyChooserUserControl.xaml
    /// </summary>
    public partial class FamilyChooserUserControl : UserControl
    {
        public FamilyChooserUserControlViewModel FamilyChooserUserControlViewModel { get; set; }

        public FamilyChooserUserControl()
        {
            // Set before InitializeComponent so the bindings built from the XAML already find this
            // view model when they are created.
            DataContext = new FamilyChooserUserControlViewModel();
            InitializeComponent();
        }
    }
}
