/*
 * Code-behind for the tank customizer dialog. The constructor builds a view model from the Revit
 * document, family symbols, tank systems and the 3D viewport; that view model also fills the out
 * TankParameters. Left clicks in the viewport clear the selection and also feed the view model's
 * rectangle-selection command. Right clicks and Escape clear measurements.
 * ShowTankCustomizerWindowWindow runs the dialog modally and reports whether it ended with a true
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;
using LantaNix.TankGenerator.Data;
using LantaNix.TankGenerator.Interfaces;
using LantaNix.TankGenerator.ViewModel;

namespace LantaNix.TankGenerator.GUI;

public partial class TankCustomizerWindow : IClosable
{
    public TankCustomizerWindow(Document activeDoc, IEnumerable<FamilySymbol> families,
        List<TankSystem> tankSystems, out TankParameters data)
    {
        // Owner is assigned before the XAML content is loaded.
        SetWindowOwner();
        InitializeComponent();
        TankCustomizerWindowViewModel viewModel;
        // wallSettingsControl exists only after InitializeComponent. When its DataContext is not a
        // FamilyChooserUserControlViewModel, the view model receives null for that control.
        if (wallSettingsControl.DataContext is FamilyChooserUserControlViewModel userControlViewModel)
        {
            // data is produced by the view model constructor, which is how the out parameter is
            // always assigned.
            viewModel = new TankCustomizerWindowViewModel(activeDoc, families, tankSystems, out data, helixViewport, userControlViewModel);
            DataContext = viewModel;
        }
        else
        {
            viewModel = new TankCustomizerWindowViewModel(activeDoc, families, tankSystems, out data, helixViewport, null);
            DataContext = viewModel;
        }

        // The left-click handler is attached both to the inner Viewport and to the helix control
        // itself.
        helixViewport.Viewport.MouseRightButtonDown += Viewport_MouseRightButtonDown;
        helixViewport.Viewport.MouseLeftButtonDown += Viewport_MouseLeftButtonDown;
        helixViewport.MouseLeftButtonDown += Viewport_MouseLeftButtonDown;

        // Keybinding RelayCommand op het aanmaken van het object MouseBinding, zie link: ( https://stackoverflow.com/questions/7986304/relaycommand-for-mouse-double-click-in-mvvm-light )
        helixViewport.InputBindings.Add(new MouseBinding(viewModel.RectangleSelectionCommand, new MouseGesture(MouseAction.LeftClick)));
    }

    // Methode om de geselecteerde boxen te 'deselecteren' bij het klikken in een lege omgeving.
    private void Viewport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Clearing only happens when the command allows it, so a disabled command leaves the
        // selection unchanged.
        if (DataContext is TankCustomizerWindowViewModel viewModel && viewModel.ClearSelectionCommand.CanExecute(null))
        {
            viewModel.ClearSelectionCommand.Execute(null);
        }
    }

    // Methode om de TankCustomizer als Owner te kunnen stellen onder de doc.window handler.
    private void SetWindowOwner()
    {
        WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
    }

    // Methode om het venster te openen
    internal static bool ShowTankCustomizerWindowWindow(Document activeDoc,
        IEnumerable<FamilySymbol> families, List<TankSystem> tankSystems, out TankParameters data)
    {
        // data is assigned even when the user cancels, so callers must check the returned bool.
        var window = new TankCustomizerWindow(activeDoc, families, tankSystems, out data);
        var windowResult = window.ShowDialog();
        // ShowDialog returns a nullable bool; both null and false give false here.
        if (windowResult == true)
        {
            return true;
        }

        return false;
    }

    // De methodes voor KeyDown en RightButtonDown geven de verwijder-measurement-command een input.

    private void TankCustomizerWindowInstance_KeyDown(object sender, KeyEventArgs e)
    {
        // Sneltoets om het delete-measurement-command op te roepen.
        if (e.Key == Key.Escape)
        {
            // Escape only clears when a measurement line is currently in the viewport. Marking the
            // event handled stops its further routing.
            if (DataContext is TankCustomizerWindowViewModel viewModel && viewModel.ClearMeasurementsCommand.CanExecute(null) && helixViewport.Children.Contains(viewModel.MeasureLine))
            {
                viewModel.ClearMeasurementsCommand.Execute(null);
                e.Handled = true;
            }
        }
    }
    /// <summary>
    /// Unlike Escape, a right click runs the clear command without checking for a measurement line.
    /// </summary>
    private void Viewport_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Ook kan het delete-measurement-command worden opgeroepen met de rechtermuisknop.
        if (DataContext is TankCustomizerWindowViewModel viewModel && viewModel.ClearMeasurementsCommand.CanExecute(null))
        {
            viewModel.ClearMeasurementsCommand.Execute(null);
        }
    }

    /// <summary>
    /// Explicit interface members let code holding only an IClosable set the dialog result and
    /// close the window.
    /// </summary>
    bool? IClosable.DialogResult { get => DialogResult; set => DialogResult = value; }

    void IClosable.Close() =>
        Close();
}
