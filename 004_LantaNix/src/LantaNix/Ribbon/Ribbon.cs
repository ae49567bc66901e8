/*
 * Builds the LantaNix tab once at start-up. The constructor keeps the controlled application, and
 * either Create method runs CreatePanels, which makes the tab and then fills each panel in turn
 * through AddButton. Buttons on the Selection panel get an availability class, so Revit decides
 * from the current selection whether they are enabled. The tab must exist before any panel is
 * made, because panels are added to it by its name.
 */
using Autodesk.Revit.UI;
using LantaNix.App;
using LantaNix.LOD200.Translations;

namespace LantaNix.Ribbon
{
    /// <summary>
    /// The LantaNix tab: one push button per command, in panels; the context panel holds the
    /// commands that work on a selection of MEP elements.
    /// </summary>
    public class Ribbon
    {
        /// <summary>
        /// Panels are created under this name, and the last panel also uses it as its own title.
        /// </summary>
        public const string TabName = "LantaNix";

        /// <summary>
        /// Shown only while the selection holds elements its commands work on.
        /// </summary>
        public static RibbonPanel BelvodorContextPanel { get; private set; }

        /// <summary>
        /// Needed only while the ribbon is being built, since every tab, panel and button is made
        /// through it.
        /// </summary>
        private readonly UIControlledApplication _application;

        public Ribbon(UIControlledApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// CreateEmea and CreateLatam build exactly the same panels and buttons.
        /// </summary>
        public void CreateEmea() => CreatePanels();

        public void CreateLatam() => CreatePanels();

        private void CreatePanels()
        {
            // This has to come first, because every CreateRibbonPanel call below names this tab.
            _application.CreateRibbonTab(TabName);

            // The panel is stored in the static property so other code can reach it after the
            // ribbon is built.
            BelvodorContextPanel = _application.CreateRibbonPanel(TabName, "Selection");
            AddButton(BelvodorContextPanel, typeof(Compensation.CompensationCmd), Compensation.Translations.CompensationDict.Compensation, contextCommand: true);
            AddButton(BelvodorContextPanel, typeof(Hangers.InsertHangersCmd), "Hangers", contextCommand: true);
            AddButton(BelvodorContextPanel, typeof(Hangers.ReverseHangersCmd), "Reverse hangers", contextCommand: true);
            AddButton(BelvodorContextPanel, typeof(Prefab.CreatePrefabCommand), "Create prefab", contextCommand: true);
            AddButton(BelvodorContextPanel, typeof(TegraStraightener.TegraStraightenerCmd), "Straighten chambers", contextCommand: true);
            AddButton(BelvodorContextPanel, typeof(PipeTypeChange.Commands.TypeChangeCommand), PipeTypeChange.Translations.PipeTypeChangeDict.ChangeType, contextCommand: true);

            var prefabPanel = _application.CreateRibbonPanel(TabName, "Prefab");
            AddButton(prefabPanel, typeof(Prefab.EditPrefabCommand), "Edit prefab");

            var pipeSystemEditorPanel = _application.CreateRibbonPanel(TabName, "Pipe System Editor");
            AddButton(pipeSystemEditorPanel, typeof(PipeSystemEditor.PipeSystemEditorCmd), "Pipe System Editor");

            var directConnectorPanel = _application.CreateRibbonPanel(TabName, "Direct Connector");
            AddButton(directConnectorPanel, typeof(AutoConnector.Commands.AutoConnectCommand), "Direct Connector");

            var orderPanel = _application.CreateRibbonPanel(TabName, "Order");
            AddButton(orderPanel, typeof(Order.Order), "Order");
            AddButton(orderPanel, typeof(Order.BomToExcel), "BOM");

            var tankPanel = _application.CreateRibbonPanel(TabName, "Tank Generator");
            AddButton(tankPanel, typeof(TankGenerator.TankGeneratorCmd), TankGenerator.Translations.TankGeneratorDict.TankCustomizer);

            var pipeTypeChangePanel = _application.CreateRibbonPanel(TabName, "Pipe type change");
            AddButton(pipeTypeChangePanel, typeof(PipeTypeChange.Commands.TypeChangeReportCommand), PipeTypeChange.Translations.PipeTypeChangeDict.ChangeTypeReportName);
            AddButton(pipeTypeChangePanel, typeof(PipeTypeChange.Commands.TypeChangeCadToRvtCommand), PipeTypeChange.Translations.PipeTypeChangeDict.ChangeTypeCAD);
            AddButton(pipeTypeChangePanel, typeof(PipeTypeChange.Commands.BySelectionCad2RvtCommand), PipeTypeChange.Translations.PipeTypeChangeDict.BySelection);
            AddButton(pipeTypeChangePanel, typeof(PipeTypeChange.Commands.Ifc2RvtCommand), PipeTypeChange.Translations.PipeTypeChangeDict.IfcToRvt);

            // A bonus command is enabled only when the account lists it.
            var lodPanel = _application.CreateRibbonPanel(TabName, "LOD200");
            // AddButton returns the item so Enabled can be set here. IsCmdActivated is read only
            // once, while the ribbon is being built.
            AddButton(lodPanel, typeof(global::LOD200.Commands.SwitchCommand), LOD200Dict.VendorNeutral).Enabled =
                AbstractBonusCmd.IsCmdActivated(typeof(global::LOD200.Commands.SwitchCommand));

            var pipeDataPanel = _application.CreateRibbonPanel(TabName, "Pipe data");
            AddButton(pipeDataPanel, typeof(PipeData.Commands.FillPipeDataCmd), "Fill pipe data");

            // The application panel is titled with the tab name and holds the settings, about,
            // tutorials and debug buttons.
            var appPanel = _application.CreateRibbonPanel(TabName, TabName);
            AddButton(appPanel, typeof(Settings), simpleText.Settings);
            AddButton(appPanel, typeof(PluginVersion), simpleText.About);
            AddButton(appPanel, typeof(Tutorials.TutorialsCmd), "Tutorials");
            AddButton(appPanel, typeof(Utilities.DebugCommand), "Debug");
        }

        /// <summary>
        /// The button's internal name is the command type's short name. Revit loads the class by
        /// its full name from the assembly at BelvodorApp.ExecutingAssemblyPath, so every command
        /// type passed here must be in that assembly.
        /// </summary>
        private static RibbonItem AddButton(RibbonPanel panel, Type command, string text, bool contextCommand = false)
        {
            var data = new PushButtonData(command.Name, text, BelvodorApp.ExecutingAssemblyPath, command.FullName);
            // Only context commands get an availability class, named by its full type name. Revit
            // asks that class whether to enable the button; the other buttons have none.
            if (contextCommand)
                data.AvailabilityClassName = typeof(BelvodorContextPanelAvailability).FullName;
            // The added item is returned so the caller can change it, as the LOD200 button does
            // with Enabled.
            return panel.AddItem(data);
        }
    }
}
