using System.Windows;
using LantaNix.Utilities;

namespace LantaNix.PipeSystemEditor;

/// <summary>
///     Interaction logic for ViewWarning.xaml
/// </summary>
public partial class ViewWarning
{
    public ViewWarning(Window owner)
    {
        Owner = owner;
        WindowExtensions.SetUpBelvodorStyle(this);
        InitializeComponent();
    }

    public void DisplayDialog()
    {
        ShowDialog();
    }

    /// <summary>
    /// True when the colours go to the active view only.
    /// </summary>
    public bool GetViewChoice()
    {
        return ActiveViewRadioButton.IsChecked ?? false;
    }

    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
