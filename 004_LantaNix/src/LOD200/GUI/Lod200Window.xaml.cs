/*
 * Logs the initial state, makes the window returned by WindowHandleSearch.MainWindowHandle its
 * owner, then binds a new Lod200ViewModel built from the initial state and incompatible systems.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Context = LantaNix.Context;
using WindowHandleSearch = LantaNix.Utilities.GUI.WindowHandleSearch;

#endregion

namespace LOD200.GUI;

public partial class Lod200Window : Window
{
    #region Private Members

    /// <summary>
    /// Win32 index that selects the window style in GetWindowLong and SetWindowLong.
    /// </summary>
    private const int GWL_STYLE = -16;
    /// <summary>
    /// Win32 style bit for the title-bar system menu.
    /// </summary>
    private const int WS_SYSMENU = 0x80000;

    #endregion

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(
        IntPtr hWnd,
        int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(
        IntPtr hWnd,
        int nIndex,
        int dwNewLong);

    /// <summary>
    /// Gets or sets the instance of a Lod200ViewModel at runtime
    /// </summary>
    public Lod200ViewModel Lod200ViewModel { get; set; }

    /// <inheritdoc />
    public Lod200Window(bool? initialState, IEnumerable<string> incompatibleSystems)
    {
        Context.Current.LogFile.AppendLine($"Initializing main window with initial state: {initialState}");
        this.SetWindowOwner();
        Lod200ViewModel = new Lod200ViewModel(initialState, incompatibleSystems);
        // DataContext is set before InitializeComponent, so the XAML bindings resolve against the
        // view model when it loads.
        DataContext = Lod200ViewModel;
        InitializeComponent();
    }

    private void SetWindowOwner()
    {
        WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
    }
}
