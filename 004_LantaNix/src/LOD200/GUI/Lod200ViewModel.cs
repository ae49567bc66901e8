/*
 * Holds the state of a three-way choice between visible, hidden and mixed, and exposes it to a
 * WPF-style view through change notifications. The nullable InitialState is the state currently
 * applied, and SelectedState is the user's pick, where true means visible, false means hidden and
 * null means mixed. The nested ApplyCmd is enabled only when mixed is not checked and the pick
 * differs from the applied state. Running it passes the pick to
 * SwitchCommand.CurrentInstance.SwitchLOD and then records it as the new initial state. An
 * expander lists any incompatible systems passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LOD200.Commands;

namespace LOD200.GUI;

public class Lod200ViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private bool _visibleChecked;


    private bool _hiddenChecked;

    private bool _mixedChecked;

    public bool? InitialState
    {
        get => _initialState;
        set
        {
            if (value == _initialState) return;
            _initialState = value;
            OnPropertyChanged(nameof(InitialState));
        }
    }

    private bool? _initialState;

    public bool? SelectedState => _selectedState;

    private bool? _selectedState;

    public bool VisibleChecked
    {
        get => _visibleChecked;
        set
        {
            if (value == _visibleChecked)
                return;
            _visibleChecked = value;
            // Checking this option clears the other two backing fields directly, so no
            // notifications are raised for them; unchecking leaves the other options and
            // _selectedState as they were.
            if (value)
            {
                _hiddenChecked = false;
                _mixedChecked = false;
                _selectedState = true;
            }
            OnPropertyChanged(nameof(VisibleChecked));
        }
    }

    public bool HiddenChecked
    {
        get => _hiddenChecked;
        set
        {
            if (value == _hiddenChecked)
                return;
            _hiddenChecked = value;
            if (value)
            {
                _visibleChecked = false;
                _mixedChecked = false;
                _selectedState = false;
            }

            OnPropertyChanged(nameof(HiddenChecked));
        }
    }

    public bool MixedChecked
    {
        get => _mixedChecked;
        set
        {
            if (value == _mixedChecked)
                return;
            _mixedChecked = value;
            // Mixed leaves _selectedState holding its last true or false value, but CanExecute
            // blocks applying while mixed is checked.
            if (value)
            {
                _visibleChecked = false;
                _hiddenChecked = false;
            }

            OnPropertyChanged(nameof(MixedChecked));
        }
    }

    public ICommand ApplyCmd { get; }

    private bool expanderVisible;

    public bool ExpanderVisible
    {
        get => expanderVisible;
        set
        {
            if (expanderVisible != value)
            {
                expanderVisible = value;
                OnPropertyChanged(nameof(ExpanderVisible));
            }
        }
    }
    public string ExpanderHeader { get; set; } = "For some Belvodor systems in this project LOI switching is not available yet and data will not be switched. Consider checking for updates on website.";
    public string ExpanderContents { get; set; } = "";

    public Lod200ViewModel(bool? initialState, IEnumerable<string> incompatibleSystems)
    {
        #region [What states are possible]

        // ApplyCmd does not exist yet, so these setters raise PropertyChanged with no subscribers;
        // the _selectedState they set is overwritten below.
        if (initialState == null)
            _mixedChecked = true; //a null initial state means the selection is mixed
        else if ((bool)initialState)
            VisibleChecked = true;
        else
            HiddenChecked = true;

        #endregion

        _initialState = initialState;
        // Selection starts equal to the initial state, so the command starts disabled.
        _selectedState = initialState;

        ApplyCmd = new ApplyCommand(this);
        // Each name becomes a tab-bulleted line, so ["A","B"] gives "\t• A\n\t• B"; an empty
        // sequence keeps the expander hidden.
        if (incompatibleSystems.Count() > 0)
        {
            ExpanderVisible = true;
            ExpanderContents = string.Join("\n",
                incompatibleSystems.Select(x => "\t• " + x));
        }
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private class ApplyCommand : ICommand
    {
        private readonly Lod200ViewModel _parent;

        public ApplyCommand(Lod200ViewModel parent)
        {
            _parent = parent;
            // Any change to any parent property raises CanExecuteChanged, so the view re-queries
            // CanExecute.
            parent.PropertyChanged += (a, b) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // For example, if the initial state is true and the user checks Hidden, the selection
            // becomes false, so the command is enabled; if the initial state is null and the user
            // checks Visible, true differs from null, so it is also enabled.
            return !_parent.MixedChecked && _parent.SelectedState != _parent.InitialState;
        }

        public void Execute(object parameter)
        {
            // The non-null assertion relies on CanExecute having returned true before this runs.
            SwitchCommand.CurrentInstance.SwitchLOD(_parent.SelectedState!.Value);
            // Matching the initial state to the selection raises PropertyChanged, which disables
            // the command again until the user picks something different.
            _parent.InitialState = _parent.SelectedState;
        }
    }
}
