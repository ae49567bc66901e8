/*
 * Shows the complete release notes, with the window itself as data context so that bindings read
 * AllReleaseNotes.
 */
using System.Windows;
using LantaNix.App;

namespace LantaNix.App;
/// <summary>
/// Interaction logic for ReleaseNotesWindow.xaml
/// </summary>
public partial class ReleaseNotesWindow : Window
{

    public string AllReleaseNotes { get; set; }
    public ReleaseNotesWindow(string allReleaseNotes)
    {
        AllReleaseNotes = allReleaseNotes;
        InitializeComponent();
        DataContext = this;
    }
}
