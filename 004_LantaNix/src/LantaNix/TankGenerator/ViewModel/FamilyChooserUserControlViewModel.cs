/*
 * Holds the state behind a control where the user picks up to two Revit family types for wall
 * connections and a corner for each. One of the two SetFamilyChooserUserControlViewModel overloads
 * sets it up. It stores the document, clears errors, shows the panels for the given side, fills in
 * missing families with the first list item and turns each connection's stored location into
 * corner flags. After that, picking a family through Family1 or Family2 sets that connection's
 * Visible flag and reruns CheckFamily, which drives the error and enabled properties. Toggling any
 * corner flag writes a location back into both connections.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using LantaNix.TankGenerator.Data.GUI;
using LantaNix.Utilities.GUI;

namespace LantaNix.TankGenerator.ViewModel;

public class FamilyChooserUserControlViewModel : FunctionButtonsViewModelBase
{
    #region FamilyChooserUserControl
    /// <summary>
    /// Corner flags for the first connection. SetLocation leaves exactly one of them true, but the
    /// bound setters can leave several true; CalculateLocation then settles on one.
    /// </summary>
    private bool topLeft;
    private bool topRight;
    private bool bottomLeft;
    private bool bottomRight;

    /// <summary>
    /// Corner flags for the second connection, read by CalculateLocation the same way as the first
    /// set.
    /// </summary>
    private bool topLeft2;
    private bool topRight2;
    private bool bottomLeft2;
    private bool bottomRight2;



    private ObservableCollection<FamilyComboBoxItem> _familyComboBoxItems;
    public ObservableCollection<FamilyComboBoxItem> FamilyComboBoxItems
    {
        get => _familyComboBoxItems;
        set
        {
            _familyComboBoxItems = value;
            OnPropertyChanged(nameof(FamilyComboBoxItems));
        }
    }


    private WallConnection _chosenFamily;
    public WallConnection ChosenFamily
    {
        get => _chosenFamily;
        set
        {
            _chosenFamily = value;
            OnPropertyChanged(nameof(ChosenFamily));
            // The error is worked out again on every assignment, so setting null clears it,
            // because CheckFamily treats null as valid. Family1 is announced too, since its getter
            // reads through this connection.
            Error1 = !CheckFamily(ChosenFamily);
            OnPropertyChanged(nameof(Family1));
        }
    }

    public FamilyComboBoxItem Family1
    {
        // Reads through both levels with null checks, so a missing connection or family gives null
        // instead of throwing.
        get => ChosenFamily?.Family?.Family;
        set
        {
            if(ChosenFamily != null)
            {
                ChosenFamily.Family.Family = value;

                // A family item whose SymbolId is InvalidElementId hides the connection. Any real
                // symbol makes it visible.
                if (ChosenFamily.Family.Family.SymbolId != ElementId.InvalidElementId)
                    ChosenFamily.Visible = true;
                else
                    ChosenFamily.Visible = false;
                Error1 = !CheckFamily(ChosenFamily);
                OnPropertyChanged(nameof(Family1));
            }
        }
    }

    private WallConnection _chosenFamily2;
    public WallConnection ChosenFamily2
    {
        get => _chosenFamily2;
        set
        {
            _chosenFamily2 = value;
            OnPropertyChanged(nameof(ChosenFamily2));
            Error2 = !CheckFamily(ChosenFamily2);
            OnPropertyChanged(nameof(Family2));

        }
    }

    public bool RightEnabled
    {
        // Reports false whenever the second family failed its check, whatever was last set.
        // Error2's setter raises this property's change for that reason.
        get => _rightEnabled && !Error2;
        set
        {
            _rightEnabled = value;
            OnPropertyChanged(nameof(RightEnabled));
        }
    }

    private bool _rightEnabled;

    public bool LeftEnabled
    {
        // Same rule for the left side, tied to Error1.
        get => _leftEnabled && !Error1;
        set
        {
            _leftEnabled = value;
            OnPropertyChanged(nameof(LeftEnabled));
        }
    }

    private bool _leftEnabled;
    public FamilyComboBoxItem Family2
    {
        get => ChosenFamily2?.Family?.Family;
        set
        {
            if (ChosenFamily2 != null)
            {
                ChosenFamily2.Family.Family = value;

                if (ChosenFamily2.Family.Family.SymbolId != ElementId.InvalidElementId)
                    ChosenFamily2.Visible = true;
                else
                    ChosenFamily2.Visible = false;
                Error2 = !CheckFamily(ChosenFamily2);
                OnPropertyChanged(nameof(Family2));
            }
        }
    }

    public bool TopLeft
    {
        get => topLeft;
        set
        {
            topLeft = value;
            CalculateLocation();
            OnPropertyChanged(nameof(TopLeft));
        }
    }

    public bool TopRight
    {
        get => topRight;
        set
        {
            topRight = value;
            CalculateLocation();
            OnPropertyChanged(nameof(TopRight));
        }
    }

    public bool BottomLeft
    {
        get => bottomLeft;
        set
        {
            bottomLeft = value;
            CalculateLocation();
            OnPropertyChanged(nameof(BottomLeft));
        }
    }

    public bool BottomRight
    {
        get => bottomRight;
        set
        {
            bottomRight = value;
            CalculateLocation();
            OnPropertyChanged(nameof(BottomRight));
        }
    }

    //Simultaniously for the second family
    public bool TopLeft2
    {
        get => topLeft2;
        set
        {
            topLeft2 = value;
            CalculateLocation();
            OnPropertyChanged(nameof(TopLeft2));
        }
    }

    public bool TopRight2
    {
        get => topRight2;
        set
        {
            topRight2 = value;
            CalculateLocation();
            OnPropertyChanged(nameof(TopRight2));
        }
    }

    public bool BottomLeft2
    {
        get => bottomLeft2;
        set
        {
            bottomLeft2 = value;
            CalculateLocation();
            OnPropertyChanged(nameof(BottomLeft2));
        }
    }

    public bool BottomRight2
    {
        get => bottomRight2;
        set
        {
            bottomRight2 = value;
            CalculateLocation();
            OnPropertyChanged(nameof(BottomRight2));
        }
    }

    private bool shortSideVisible;
    public bool ShortSideVisible
    {
        get => shortSideVisible;

        set
        {
            if(shortSideVisible != value)
            {
                shortSideVisible = value;
                OnPropertyChanged(nameof(ShortSideVisible));
            }
        }
    }

    private bool longSideVisible;
    public bool LongSideVisible
    {
        get => longSideVisible;

        set
        {
            if (longSideVisible != value)
            {
                longSideVisible = value;
                OnPropertyChanged(nameof(LongSideVisible));
            }
        }
    }

    /// <summary>
    /// Both visibility properties are computed, so they change only through the notifications
    /// raised in the Error setters.
    /// </summary>
    public bool Error1Visible => Error1;

    /// <summary>
    /// The second error is shown only while the long side is shown.
    /// </summary>
    public bool Error2Visible => Error2 && LongSideVisible;

    private bool _error1;
    private bool _error2;

    /// <summary>
    /// Private and true when CheckFamily rejected the first connection. Setting it announces the
    /// dependent properties Error1Visible and LeftEnabled.
    /// </summary>
    private bool Error1
    {
        get => _error1;
        set
        {
            _error1 = value;
            OnPropertyChanged(nameof(Error1Visible));
            OnPropertyChanged(nameof(LeftEnabled));
        }
    }


    private bool Error2
    {
        get => _error2;
        set
        {
            _error2 = value;
            OnPropertyChanged(nameof(Error2Visible));
            OnPropertyChanged(nameof(RightEnabled));
        }
    }

    private bool familySelectionVisible;

    public bool FamilySelectionVisible
    {
        get => familySelectionVisible;
        set
        {
            if (familySelectionVisible != value)
            {
                familySelectionVisible = value;
                OnPropertyChanged(nameof(FamilySelectionVisible));
            }
        }
    }


    private bool topSideVisible;

    public bool TopSideVisible
    {
        get => topSideVisible;
        set
        {
            if (topSideVisible != value)
            {
                topSideVisible = value;
                OnPropertyChanged(nameof(TopSideVisible));
            }
        }
    }

    private FamilyChooserSideEnum familyChooserSideEnum;

    /// <summary>
    /// Used by CheckFamily to resolve symbols and open families. The Set methods assign it before
    /// any connection is assigned.
    /// </summary>
    private Document ActiveDoc { get; set; }
    #endregion


    /// <summary>
    /// Left empty. Properties that reach into ChosenFamily expect one of the Set methods to have
    /// run first.
    /// </summary>
    public FamilyChooserUserControlViewModel()
    {
    }

    /// <summary>
    /// Single-connection setup. Both connections are set to null first, which clears both errors. A
    /// missing family on the caller's connection is set to the first list item through the ref
    /// parameter, so the caller sees it. An empty list throws at the index. The second connection
    /// is a fresh object that only this view model holds, and the right side starts disabled.
    /// </summary>
    public void SetFamilyChooserUserControlViewModel(Document activeDoc, ObservableCollection<FamilyComboBoxItem> familyComboBoxItems,
        FamilyChooserSideEnum showLocation, ref WallConnection chosenFamily, bool leftEnabled)
    {
        ActiveDoc = activeDoc;
        LeftEnabled = leftEnabled;
        RightEnabled = false;
        ChosenFamily = null;
        ChosenFamily2 = null;
        Error1 = false;
        Error2 = false;
        SetVisibilityBasedOnEnum(showLocation);
        FamilyComboBoxItems = familyComboBoxItems;
        if(chosenFamily.Family == null)
        {
            chosenFamily.Family = new ChosenFamily() { Family = FamilyComboBoxItems[0] };
        }

        // Assigned only after ActiveDoc and the default family are in place, because the setter
        // calls CheckFamily on it.
        ChosenFamily = chosenFamily;

        ChosenFamily2 = new WallConnection() { Family = new ChosenFamily() { Family = FamilyComboBoxItems[0] } };
        SetLocation(ChosenFamily.Location, ChosenFamily2.Location);
    }

    /// <summary>
    /// Two-connection setup. Same steps as the overload above, but both connections come from the
    /// caller and each gets the first list item if its family is missing.
    /// </summary>
    public void SetFamilyChooserUserControlViewModel(Document activeDoc, ObservableCollection<FamilyComboBoxItem> familyComboBoxItems,
        FamilyChooserSideEnum showLocation, ref WallConnection chosenFamily, ref WallConnection chosenFamily2, bool leftEnabled, bool rightEnabled)
    {
        ActiveDoc = activeDoc;
        LeftEnabled = leftEnabled;
        RightEnabled = rightEnabled;
        ChosenFamily = null;
        ChosenFamily2 = null;
        Error1 = false;
        Error2 = false;
        SetVisibilityBasedOnEnum(showLocation);
        FamilyComboBoxItems = familyComboBoxItems;
        if (chosenFamily.Family == null)
        {
            chosenFamily.Family = new ChosenFamily() { Family = FamilyComboBoxItems[0] };
        }

        if (chosenFamily2.Family == null)
        {
            chosenFamily2.Family = new ChosenFamily() { Family = FamilyComboBoxItems[0] };
        }

        ChosenFamily = chosenFamily;
        ChosenFamily2 = chosenFamily2;
        SetLocation(ChosenFamily.Location, ChosenFamily2.Location);
    }

    /// <summary>
    /// Called by every corner setter. It maps the flags of each connection to a location with
    /// priority TopLeft, then TopRight, then BottomLeft, and falls back to BottomRight when none is
    /// set. Example: TopLeft and BottomLeft both true gives TopLeft; all four false gives
    /// BottomRight.
    /// </summary>
    private void CalculateLocation()
    {
        if(TopLeft)
        {
            ChosenFamily.Location = WallConnectionLocation.TopLeft;
        }
        else if (TopRight)
        {
            ChosenFamily.Location = WallConnectionLocation.TopRight;
        }
        else if (BottomLeft)
        {
            ChosenFamily.Location = WallConnectionLocation.BottomLeft;
        }
        else //BottomRight
        {
            ChosenFamily.Location = WallConnectionLocation.BottomRight;
        }

        if (TopLeft2)
        {
            ChosenFamily2.Location = WallConnectionLocation.TopLeft;
        }
        else if (TopRight2)
        {
            ChosenFamily2.Location = WallConnectionLocation.TopRight;
        }
        else if (BottomLeft2)
        {
            ChosenFamily2.Location = WallConnectionLocation.BottomLeft;
        }
        else //BottomRight
        {
            ChosenFamily2.Location = WallConnectionLocation.BottomRight;
        }
    }

    /// <summary>
    /// This clears all flags first and then sets one flag per connection to true, so flags
    /// left over from an earlier setup cannot win in CalculateLocation.
    /// </summary>
    private void SetLocation(WallConnectionLocation location1, WallConnectionLocation location2)
    {
        // Each assignment runs CalculateLocation, so clearing the flags briefly writes BottomRight
        // into both connections. That is why the original locations arrive as parameters rather
        // than being read back from the connections.
        TopLeft = TopRight = BottomLeft = BottomRight = false;
        TopLeft2 = TopRight2 = BottomLeft2 = BottomRight2 = false;
        if (location1 == WallConnectionLocation.TopLeft)
        {
            TopLeft = true;
        }
        else if (location1 == WallConnectionLocation.TopRight)
        {
            TopRight = true;
        }
        else if (location1 == WallConnectionLocation.BottomLeft)
        {
            BottomLeft = true;
        }
        else //BottomRight
        {
            BottomRight = true;
        }

        if (location2 == WallConnectionLocation.TopLeft)
        {
            TopLeft2 = true;
        }
        else if (location2 == WallConnectionLocation.TopRight)
        {
            TopRight2 = true;
        }
        else if (location2 == WallConnectionLocation.BottomLeft)
        {
            BottomLeft2 = true;
        }
        else //BottomRight
        {
            BottomRight2 = true;
        }
    }

    /// <summary>
    /// Returns true when the connection is acceptable, and the callers store its negation as the
    /// error. A null connection and a placeholder with InvalidElementId both pass. Otherwise the
    /// symbol passes if it has either shared parameter. Failing that, the family document is opened
    /// and passes if it defines "Connector Position Down" or "Total Height".
    /// </summary>
    private bool CheckFamily(WallConnection connection)
    {
        if (connection == null)
            return true;
        if (connection.Family.Family.SymbolId == ElementId.InvalidElementId)
            return true;
        var familySymbol = ActiveDoc.GetElement(connection.Family.Family.SymbolId) as FamilySymbol;
        if (familySymbol.get_Parameter(Guid.Parse("34efee70-4967-4eba-a114-975ec5e71955")) != null)
            return true;
        if (familySymbol.get_Parameter(Guid.Parse("0b8ed43b-a7a8-4773-accc-ae89e9f51393")) != null)
            return true;
        var family = ActiveDoc.GetElement(familySymbol.Family.Id) as Family;

        // Opens a separate family document. The finally block closes it without saving on every
        // path, including the early returns.
        var familyDoc = ActiveDoc.EditFamily(family);
        try
        {
            var manager = familyDoc.FamilyManager;
            if (manager.get_Parameter("Connector Position Down") != null)
                return true;
            if (manager.get_Parameter("Total Height") != null)
                return true;

            return false;
        }
        finally
        {
            familyDoc.Close(false);
        }
    }

    /// <summary>
    /// Each named side turns on family selection and exactly one side panel. Any other value hides
    /// all four. The setters raise a change only when the value differs.
    /// </summary>
    private void SetVisibilityBasedOnEnum(FamilyChooserSideEnum sideEnum)
    {
        switch (sideEnum)
        {
            case FamilyChooserSideEnum.TopSide:
                TopSideVisible = true;
                FamilySelectionVisible = true;
                LongSideVisible = false;
                ShortSideVisible = false;
                return;
            case FamilyChooserSideEnum.LongSide:
                FamilySelectionVisible = true;
                TopSideVisible = false;
                LongSideVisible = true;
                ShortSideVisible = false;
                return;
            case FamilyChooserSideEnum.ShortSide:
                FamilySelectionVisible = true;
                TopSideVisible = false;
                LongSideVisible = false;
                ShortSideVisible = true;
                return;
            default:
                TopSideVisible = false;
                LongSideVisible = false;
                ShortSideVisible = false;
                FamilySelectionVisible = false;
                return;
        }
    }

}
