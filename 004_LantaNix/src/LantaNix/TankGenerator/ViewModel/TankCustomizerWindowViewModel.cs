/*
 * Backs the tank customizer window. It holds the chosen product series, tank system, unit families
 * and grid counts, and it shows derived dimensions, volumes and surface as text in metric or
 * imperial units. Changing the series resolves a TankSystem and rebuilds the family combo box
 * lists. Changing counts, orientation or the unit family asks the CubicTankUpdater to rebuild the
 * cube array, while switching between imperial and metric only refreshes dimensions. Viewport
 * selection flows through a custom rectangle selection command into Cubics, and delete and undo
 * act on Cubics through the UndoManager before dimensions are refreshed. Saving is delegated to
 * TankParametersSaver, which shares the same Cubics and undo manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows;
using HelixToolkit.Wpf;
using Prism.Commands;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;
using System.Collections.ObjectModel;
using LantaNix.TankGenerator.Data.GUI;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using LantaNix.TankGenerator.Data;
using LantaNix.TankGenerator.Interfaces;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using LantaNix.TankGenerator.GUI;
 
namespace LantaNix.TankGenerator.ViewModel
{
	internal class TankCustomizerWindowViewModel : FunctionButtonsViewModelBase, IConnectionEditorService
	{
		/// <summary>
		/// Filled in the constructor with the distinct values of one shared string parameter read
		/// from every family symbol.
		/// </summary>
		public List<string> ProductSeries { get; set; }
		string _sProdSerie;
		public string SProdSerie
		{
			get => _sProdSerie;
			set
			{
				// The tank system is resolved before the family lists are rebuilt. Any read of
				// SelectedTankSystem during the rebuild therefore returns the system for the new
				// series.
				if(_sProdSerie != value)
				{
					_sProdSerie = value;
					UpdateSelectedTankSystem();
					UpdateFamilyComboboxItems();
					OnPropertyChanged(nameof(SProdSerie));
				}
			}
		}
		private TankSystem _selectedTankSystem;
		public TankSystem SelectedTankSystem
		{
			get => _selectedTankSystem;
			set
			{
				_selectedTankSystem = value;
				// Base-only systems hide the side and top controls, and every other system shows
				// them.
				SideAndTopVisibility = !_selectedTankSystem.OnlyBase;
			}
		}
		public string TankName { get; set; } = "Tank";
		FamilyComboBoxItem _selectedUnit;
		public FamilyComboBoxItem SelectedUnit
		{
			get => _selectedUnit;
			set
			{
				if (_selectedUnit != value)
				{
					_selectedUnit = value;
					// For this series the unit name decides HeigthMmm and VolumeNetPerUnitM3, and
					// the first matching substring wins. For example, a name containing "160" sets
					// 160 and 0.164. A name matching none of the four values leaves the previous
					// figures unchanged.
					if (SProdSerie == "PolderRoof" && _selectedUnit != null)
					{
						if (_selectedUnit.Name.Contains("85"))
						{
							SelectedTankSystem.HeigthMmm = 85;
							SelectedTankSystem.VolumeNetPerUnitM3 = 0.082;
						}
						else if (_selectedUnit.Name.Contains("160"))
						{
							SelectedTankSystem.HeigthMmm = 160;
							SelectedTankSystem.VolumeNetPerUnitM3 = 0.164;
						}
						else if (_selectedUnit.Name.Contains("245"))
						{
							SelectedTankSystem.HeigthMmm = 245;
							SelectedTankSystem.VolumeNetPerUnitM3 = 0.246;
						}
						else if (_selectedUnit.Name.Contains("320"))
						{
							SelectedTankSystem.HeigthMmm = 320;
							SelectedTankSystem.VolumeNetPerUnitM3 = 0.328;
						}
					}
					// The null-conditional call is skipped while the constructor runs, because the
					// updater is created last.
					_cubicTankUpdater?.UpdateCubics();
					OnPropertyChanged(nameof(SelectedUnit));
				}
			}
		}
		FamilyComboBoxItem _selectedSidePlate;
		public FamilyComboBoxItem SelectedSidePlate {
			get
			{
				return _selectedSidePlate;
			}
			set 
			{
				_selectedSidePlate = value;
				OnPropertyChanged (nameof (SelectedSidePlate));
			}
		}
		bool _sideAndTopVisibility;
		public bool SideAndTopVisibility
		{
			get => _sideAndTopVisibility;
			set
			{
				_sideAndTopVisibility = value; 
				OnPropertyChanged(nameof(SideAndTopVisibility));
			}
		}
		bool _isLongerSideFrontChecked;
		public bool IsLongerSideFrontChecked
		{
			get => _isLongerSideFrontChecked;
			set
			{
				if (_isLongerSideFrontChecked != value)
				{
					_isLongerSideFrontChecked = value;
					// Flipping the orientation swaps which count is doubled in CalculatedWidth and
					// CalculatedLength, so those properties and the rebuilt cubes are refreshed
					// together.
					_cubicTankUpdater?.UpdateCubics();
					OnPropertyChanged(nameof(IsLongerSideFrontChecked));
					OnPropertyChanged(nameof(IsShorterSideFrontChecked));
					OnPropertyChanged(nameof(CalculatedWidth));
					OnPropertyChanged(nameof(CalculatedLength));
					OnPropertyChanged(nameof(Height));
				}
			}
		}
		TankParameters _parameters;
		public TankParameters Parameters
		{
			get { return _parameters; }
			set
			{
				_parameters = value;
			}
		}
		/// <summary>
		/// Has no field of its own and is always the inverse of IsLongerSideFrontChecked. Setting
		/// either property keeps the pair consistent and raises the same notifications.
		/// </summary>
		public bool IsShorterSideFrontChecked
		{
			get => !_isLongerSideFrontChecked;
			set
			{
				if (_isLongerSideFrontChecked != !value)
				{
					_isLongerSideFrontChecked = !value;
					_cubicTankUpdater?.UpdateCubics();
					OnPropertyChanged(nameof(IsLongerSideFrontChecked));
					OnPropertyChanged(nameof(IsShorterSideFrontChecked));
					OnPropertyChanged(nameof(CalculatedWidth));
					OnPropertyChanged(nameof(CalculatedLength));
					OnPropertyChanged(nameof(Height));
				}
			}
		}
		/// <summary>
		/// Infiltration and attenuation share this one flag, so exactly one of them reads as
		/// checked at any time.
		/// </summary>
		bool _isInfiltrationChecked = true;
		public bool IsInfiltrationChecked
		{
			get => _isInfiltrationChecked;
			set
			{
				if (_isInfiltrationChecked != value)
				{
					_isInfiltrationChecked = value;
					OnPropertyChanged(nameof(IsInfiltrationChecked));
					OnPropertyChanged(nameof(IsAttenuationChecked));
				}
			}
		}
		public bool IsAttenuationChecked { get => !_isInfiltrationChecked; }
		/// <summary>
		/// Width, Height and Length are cube counts and start at 1. Each change rebuilds the cubes
		/// before notifying, so bindings read values that match the new array.
		/// </summary>
		int _width = 1;
		public int Width
		{
			get => _width;
			set
			{
				if (_width != value)
				{
					_width = value;
					_cubicTankUpdater?.UpdateCubics();
					OnPropertyChanged(nameof(Width));
					OnPropertyChanged(nameof(IsLongerSideFrontChecked));
					OnPropertyChanged(nameof(IsShorterSideFrontChecked));
					OnPropertyChanged(nameof(CalculatedWidth));
					OnPropertyChanged(nameof(CalculatedLength));
					OnPropertyChanged(nameof(Height));
					OnPropertyChanged(nameof(DataOK));
					OnPropertyChanged(nameof(IsImperial));
				}
			}
		}
		int _height = 1;
		public int Height
		{
			get => _height;
			set
			{
				if (_height != value)
				{
					_height = value;
					_cubicTankUpdater?.UpdateCubics();
					OnPropertyChanged(nameof(Height));
					OnPropertyChanged(nameof(IsLongerSideFrontChecked));
					OnPropertyChanged(nameof(IsShorterSideFrontChecked));
					OnPropertyChanged(nameof(CalculatedWidth));
					OnPropertyChanged(nameof(CalculatedLength));
					OnPropertyChanged(nameof(DataOK));
					OnPropertyChanged(nameof(IsImperial));
				}
			}
		}
		int _length = 1;
		public int Length
		{
			get => _length;
			set
			{
				if (_length != value)
				{
					_length = value;
					_cubicTankUpdater?.UpdateCubics();
					OnPropertyChanged(nameof(Length));
					OnPropertyChanged(nameof(IsLongerSideFrontChecked));
					OnPropertyChanged(nameof(IsShorterSideFrontChecked));
					OnPropertyChanged(nameof(CalculatedWidth));
					OnPropertyChanged(nameof(CalculatedLength));
					OnPropertyChanged(nameof(Height));
					OnPropertyChanged(nameof(DataOK));
					OnPropertyChanged(nameof(IsImperial));
				}
			}
		}
		/// <summary>
		/// True only when all three counts are positive. A zero or negative value in any of them
		/// makes it false.
		/// </summary>
		public bool DataOK => (Width > 0 && Height > 0 && Length > 0);
		/// <summary>
		/// Doubles the width count when the longer side faces front. For example, Width 3 and
		/// Length 4 give 6 by 4 with the longer side in front, and 3 by 8 otherwise.
		/// </summary>
		public int CalculatedWidth
		{
			get
			{
				return IsLongerSideFrontChecked ? Width * 2 : Width;
			}
		}
		public int CalculatedLength
		{
			get
			{
				return IsLongerSideFrontChecked ? Length : Length * 2;
			}
		}

		/// <summary>
		/// The dimension, volume and surface strings are formatted text with a comma decimal
		/// default. They are set from outside this class and only raise change notifications when
		/// the text actually differs.
		/// </summary>
		string _calculatedDimWidth = "0,00";
		public string CalculatedDimWidth
		{
			get => _calculatedDimWidth;
			set
			{
				if (_calculatedDimWidth != value)
				{
					_calculatedDimWidth = value;
					OnPropertyChanged(nameof(CalculatedDimWidth));
				}
			}
		}
		string _calculatedDimLength = "0,00";
		public string CalculatedDimLength
		{
			get => _calculatedDimLength;
			set
			{
				if (_calculatedDimLength != value)
				{
					_calculatedDimLength = value;
					OnPropertyChanged(nameof(CalculatedDimLength));
				}
			}
		}
		string _calculatedDimHeight = "0,00";
		public string CalculatedDimHeight
		{
			get => _calculatedDimHeight;
			set
			{
				if (_calculatedDimHeight != value)
				{
					_calculatedDimHeight = value;
					OnPropertyChanged(nameof(CalculatedDimHeight));
				}
			}
		}

		string _volumeGross = "0,00";
		public string VolumeGross
		{
			get => _volumeGross;
			set
			{
				if (_volumeGross != value)
				{
					_volumeGross = value;
					OnPropertyChanged(nameof(VolumeGross));
				}
			}
		}

		string _volumeNetto = "0,00";
		public string VolumeNetto
		{
			get => _volumeNetto;
			set
			{
				if (_volumeNetto != value)
				{
					_volumeNetto = value;
					OnPropertyChanged(nameof(VolumeNetto));
				}
			}
		}

		string _totalTankSurface = "0,00";
		public string TotalTankSurface
		{
			get => _totalTankSurface;
			set
			{
				if (_totalTankSurface != value)
				{
					_totalTankSurface = value;
					OnPropertyChanged(nameof(TotalTankSurface));
				}
			}
		}
		/// <summary>
		/// Switching units only recomputes dimensions through the updater and leaves the cube array
		/// alone. It then re-notifies the unit labels and every displayed measurement string.
		/// </summary>
		bool _isImperial;
		public bool IsImperial
		{
			get => _isImperial;
			set
			{
				if (_isImperial != value)
				{
					_isImperial = value;
					_cubicTankUpdater?.UpdateDimensions();
					OnPropertyChanged(nameof(IsImperial));
					OnPropertyChanged(nameof(LengthUnit));
					OnPropertyChanged(nameof(SurfaceUnit));
					OnPropertyChanged(nameof(VolumeUnit));
					OnPropertyChanged(nameof(TotalTankSurface));
					OnPropertyChanged(nameof(VolumeNetto));
					OnPropertyChanged(nameof(VolumeGross));
					OnPropertyChanged(nameof(CalculatedDimHeight));
					OnPropertyChanged(nameof(CalculatedDimLength));
					OnPropertyChanged(nameof(CalculatedDimWidth));
				}
			}
		}
		public string LengthUnit
		{
			get => IsImperial ? "[ft]" : "[m]";
		}

		public string SurfaceUnit
		{
			get => IsImperial ? "[ft²]" : "[m²]";
		}

		public string VolumeUnit
		{
			get => IsImperial ? "[ft³]" : "[m³]";
		}
		FamilyChooserUserControl _familyChooserUserControl;
		public FamilyChooserUserControl FamilyChooserUserControl
		{
			get => _familyChooserUserControl;
			set
			{
				_familyChooserUserControl = value;
				OnPropertyChanged(nameof(FamilyChooserUserControl));
			}
		}
		/// <summary>
		/// Proxies the rectangle selection command, so it must not be read or written before the
		/// constructor has created that command.
		/// </summary>
		public SelectionHitMode SelectionMode
		{
			get { return RectangleSelectionCommand.SelectionHitMode; }
			set { RectangleSelectionCommand.SelectionHitMode = value; }
		}
		public IList<Model3D> selectedModels { get; set; }
		IList<Visual3D> selectedVisuals;

		public IEnumerable<SelectionHitMode> SelectionModes
		{
			get { return Enum.GetValues(typeof(SelectionHitMode)).Cast<SelectionHitMode>(); }
		}
		/// <summary>
		/// Joins the runtime type names of the last selected visuals with "; ". It returns an empty
		/// string before any selection event has arrived.
		/// </summary>
		public string SelectedVisuals
		{
			get
			{
				if (selectedVisuals != null)
				{
					return string.Join("; ", selectedVisuals.Select(x => x.GetType().Name));
				}

				return "";
			}
		}

		public ObservableCollection<FamilyComboBoxItem> FamilyComboBoxItems { get; set; }
		public ObservableCollection<FamilyComboBoxItem> MainUnitFamilyComboBoxItems { get; set; }
		public ObservableCollection<FamilyComboBoxItem> ShaftsFamilyComboBoxItems { get; set; }
        public ObservableCollection<FamilyComboBoxItem> ConnectionPlatesFamilyComboBoxItems { get; set; }
        public ObservableCollection<FamilyComboBoxItem> SidePlatesFamilyComboBoxItems { get; set; }
		public IEnumerable<FamilySymbol> Families { get; set; }
		public List<TankSystem> TankSystems { get; set; }
		public LinesVisual3D MeasureLine { get; set; }
        public BillboardTextVisual3D DistanceText { get; set; }
		public FamilyChooserUserControlViewModel FamilyChooserUserControlViewModel { get; set; }
		public List<FamilyChooserUserControl> FamilyChooserUserControls { get; set; }

		public FamilyComboBoxItem SelectedConnectionPlate { get; set; }
		public FamilyComboBoxItem SelectedShaftUnit { get; set; }
		public ContainerUIElement3D Models { get; set; }
		public ModelFactory ModelFactory { get; set; }
		public I3dViewport ViewPort { get; set; }
		/// <summary>
		/// Reads and writes the content of the shared tooltip that ShowToolTip opens.
		/// </summary>
		public object ToolTipContent
		{
			get { return _toolTip.Content; }
			set { _toolTip.Content = value; }
		}
		public ModelUIElement3D Box { get; set; }
		public SpherePoint KulkaPoint { get; set; } = new();
		/// <summary>
		/// Configured as one-shot in the constructor, so each Start raises ShowToolTip at most
		/// once.
		/// </summary>
		public System.Timers.Timer _timer;
		public System.Windows.Controls.ToolTip _toolTip;
        public ICommand HalfUnitClickCommand { get; set; }
        public ICommand MiddleUnitClickCommand { get; set; }
        public ICommand NUnitClickCommand { get; set; }
        public ICommand SUnitClickCommand { get; set; }
        public ICommand WUnitClickCommand { get; set; }
        public ICommand EUnitClickCommand { get; set; }
        public ICommand ClearMeasurementsCommand { get; set; }
		public ICommand ClearSelectionCommand { get; set; }
		public ICommand DeleteCommand { get; set; }
        public  DelegateCommand<object> UndoCommand { get; private set; }
        public RectangleSelectionCommand RectangleSelectionCommand { get; private set; }
		public Document ActiveDoc { get; set; }
		CubicArray Cubics { get; set; }
		private FamilyChooserUserControlViewModel _familyChooserUserControlViewModel;
        private CubicTankUpdater _cubicTankUpdater;
        private TankParametersSaver _parametersSaver;
        private UndoManager _undoManager;

        public TankCustomizerWindowViewModel(Document activeDoc, IEnumerable<FamilySymbol> families, List<TankSystem> tankSystems,
		out TankParameters data, I3dViewport viewport, FamilyChooserUserControlViewModel familyChooserUserControlViewModel)
		{
			ActiveDoc = activeDoc;
			Cubics = new CubicArray(this);
			ViewPort = viewport;
			TankSystems = tankSystems;
			Families = families;
			// Families.First() requires at least one family symbol. The unit system comes from
			// that symbol's document display setting.
			IsImperial = Families.First().Document.DisplayUnitSystem == DisplayUnit.IMPERIAL;
			// The parameter is looked up by a fixed GUID. Duplicates are removed, so each series
			// appears once, in first-seen order.
			ProductSeries = Families.Select(x => ValidationUtils.GetStringParamValue(x, new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"))).Distinct().ToList();
			FamilyChooserUserControlViewModel = familyChooserUserControlViewModel;
			// The caller's out argument receives this same TankParameters instance, so it is the
			// object referenced by Parameters.
			_parameters = new TankParameters();
			data = _parameters;
			ModelFactory = new ModelFactory();
			_toolTip = new System.Windows.Controls.ToolTip();
			_timer = new System.Timers.Timer();
			_timer.AutoReset = false;
			_timer.Elapsed += ShowToolTip;
			// Selecting the first series here runs the full SProdSerie setter, resolving the tank
			// system and filling the combo box lists before any cubes exist.
			if (ProductSeries.Count > 0)
			{
				SProdSerie = ProductSeries[0];
            }
			ClearMeasurementsCommand = new DelegateCommand<object>(ClearMeasurements);
			ClearSelectionCommand = new DelegateCommand<object>(DeselectAll);
			DeleteCommand = new DelegateCommand<object>(DeleteCubics);
			// Undo calls back into RefreshCubicWalls, so undone changes redraw walls and refresh
			// dimensions.
			_undoManager = new UndoManager(RefreshCubicWalls);
            UndoCommand = _undoManager.UndoCommand;
            // The selection command reports both model and visual selections to this view model
            // and also receives Cubics.
            RectangleSelectionCommand = new CustomRectangleSelectionCommand(ViewPort.Viewport, 
				HandleSelectionModelsEvent, HandleSelectionVisualsEvent, Cubics);
			// The saver and updater are built after Cubics, the undo manager and the commands. The
			// explicit UpdateCubics call then builds the first array, because earlier setter calls
			// skipped it.
			_parametersSaver = new TankParametersSaver(this, _undoManager, Cubics);
            _cubicTankUpdater = new CubicTankUpdater(this, Cubics);
            _cubicTankUpdater.UpdateCubics();

        }
		/// <summary>
		/// With top set, the chooser is filled from the shaft families on the top side. Otherwise
		/// it is filled from the connection plate families on the short side. The chosen connection
		/// is passed by ref through to the chooser view model.
		/// </summary>
		public void ShowConnectionEditor(FamilyChooserSideEnum showLocation, 
				ref WallConnection chosenFamily, bool leftEnabled, bool top)
		{
			if(top)
            {
				FamilyChooserUserControlViewModel.SetFamilyChooserUserControlViewModel(ActiveDoc, 
				ShaftsFamilyComboBoxItems, FamilyChooserSideEnum.TopSide, ref chosenFamily, leftEnabled);
            }
			else
            {
                FamilyChooserUserControlViewModel.SetFamilyChooserUserControlViewModel(ActiveDoc,
                ConnectionPlatesFamilyComboBoxItems, FamilyChooserSideEnum.ShortSide, ref chosenFamily,
                leftEnabled);
            }

            // Setting of FamilyChooserUserControlViewModel
		}
        /// <summary>
        /// The long-side overload edits two connections at once, each with its own enabled flag,
        /// using the connection plate families.
        /// </summary>
        public void ShowConnectionEditor(FamilyChooserSideEnum showLocation, 
			ref WallConnection chosenFamily, ref WallConnection chosenFamily2, bool leftEnabled, bool rightEnabled)
		{
            FamilyChooserUserControlViewModel.SetFamilyChooserUserControlViewModel(ActiveDoc,
                ConnectionPlatesFamilyComboBoxItems, FamilyChooserSideEnum.LongSide, ref chosenFamily, ref chosenFamily2,
                leftEnabled, rightEnabled);
        }
		private void ClearMeasurements(object parameter)
		{
			_cubicTankUpdater.ClearMeasureLine();
		}

		void UpdateSelectedTankSystem()
		{
			SelectedTankSystem = GetTankSystemByProdSerie(SProdSerie);
		}
		//Method for setting combobox by tank system
		void UpdateFamilyComboboxItems()
		{
			FamilyComboBoxUpdater FamilyComboBoxUpdater = new FamilyComboBoxUpdater(this);
			FamilyComboBoxUpdater.UpdateFamilyComboBoxItems();
			OnPropertyChanged(nameof(MainUnitFamilyComboBoxItems));
			OnPropertyChanged(nameof(SidePlatesFamilyComboBoxItems));
		}

		/// <summary>
		/// Matches on ProdSerie first and only falls back to VendorNeutralProdSerie when nothing
		/// matches. It returns null if neither matches.
		/// </summary>
		private TankSystem GetTankSystemByProdSerie(string sProdSerie)
		{
			TankSystem tankSystem = null;
			//Check for ProdSerie
			tankSystem = TankSystems.FirstOrDefault(x => x.ProdSerie == sProdSerie);
			//Check for Vendor neutral ProdSerie
			if (tankSystem == null)
			{
				tankSystem = TankSystems.FirstOrDefault(x => x.VendorNeutralProdSerie == sProdSerie);
			}
			return tankSystem;
		}
		/// <summary>
		/// Save is delegated entirely to the TankParametersSaver created in the constructor.
		/// </summary>
		protected override void SaveChanges() => _parametersSaver.Save();

        /// <summary>
        /// The timer's Elapsed event is raised off the UI thread. Opening the tooltip is therefore
        /// marshalled onto the tooltip's dispatcher with a blocking Invoke.
        /// </summary>
        void ShowToolTip(object sender, System.Timers.ElapsedEventArgs e)
        {
			_timer.Stop();
			if (_toolTip != null)
			{
				_toolTip.Dispatcher.Invoke(() =>
				{
					_toolTip.IsOpen = true;
				});
			}
        }
		/// <summary>
		/// Cubics gets the undo manager so the deletion can be undone. Dimensions are refreshed
		/// afterwards to reflect the remaining cubes.
		/// </summary>
		private void DeleteCubics(object parameter)
		{
            Cubics.DeleteCubics(_undoManager);
			_cubicTankUpdater.UpdateDimensions();
        }
        private void RefreshCubicWalls()
        {
            Cubics.RefreshCubicWalls();
            _cubicTankUpdater.UpdateDimensions();
        }
        void DeselectAll(object parameter)
		{
			Cubics.DeselectAll();
		}
		private void HandleSelectionVisualsEvent(object sender, VisualsSelectedEventArgs args)
		{
			selectedVisuals = args.SelectedVisuals;
			OnPropertyChanged(nameof(SelectedVisuals));
		}
		/// <summary>
		/// The previous selection is passed to ChangeMaterial before it is replaced. When the new
		/// selection is empty, nothing further happens.
		/// </summary>
		private void HandleSelectionModelsEvent(object sender, HelixToolkit.Wpf.ModelsSelectedEventArgs args)
		{
			ChangeMaterial(selectedModels, false);
			selectedModels = args.SelectedModels;
			if(selectedModels.Count == 0)
			{ 
				return;
			}
			if (args is ModelsSelectedByRectangleEventArgs customArgs)
			{
				// A rectangle event whose rectangle has default size counts as a point click
				// rather than a drag.
				bool isRectanlgeSelection = (customArgs.Rectangle.Size != default);
				ChangeMaterial(selectedModels, isRectanlgeSelection);
			}
			else
			{
				ChangeMaterial(selectedModels, true);
			}			
		}

        public void ChangeMaterial(IEnumerable<Model3D> models, bool select)
        {
            if (models == null)
			{
				return;
			}
			// Each model is cast to GeometryModel3D, which yields null for other model types, and
			// is handed to Cubics to pick the matching cubic column.
			foreach (Model3D item in models)
			{
                GeometryModel3D geometryModel3D = item as GeometryModel3D;
				Cubics.SelectCubicColumn(geometryModel3D);
            }
        }
	}
}
