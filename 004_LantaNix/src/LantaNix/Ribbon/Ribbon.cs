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
        public const string TabName = "LantaNix";

        /// <summary>
        /// Shown only while the selection holds elements its commands work on.
        /// </summary>
        public static RibbonPanel BelvodorContextPanel { get; private set; }

        private readonly UIControlledApplication _application;

        public Ribbon(UIControlledApplication application)
        {
            _application = application;
        }

        public void CreateEmea() => CreatePanels();

        public void CreateLatam() => CreatePanels();

        private void CreatePanels()
        {
            _application.CreateRibbonTab(TabName);

            BelvodorContextPanel = _application.CreateRibbonPanel(TabName, "Selection");

            var orderPanel = _application.CreateRibbonPanel(TabName, "Order");
            AddButton(orderPanel, typeof(Order.Order), "Order");
            AddButton(orderPanel, typeof(Order.BomToExcel), "BOM");

            var lodPanel = _application.CreateRibbonPanel(TabName, "LOD200");
            AddButton(lodPanel, typeof(global::LOD200.Commands.SwitchCommand), LOD200Dict.VendorNeutral);

            var pipeDataPanel = _application.CreateRibbonPanel(TabName, "Pipe data");
            AddButton(pipeDataPanel, typeof(PipeData.Commands.FillPipeDataCmd), "Fill pipe data");

            var appPanel = _application.CreateRibbonPanel(TabName, TabName);
            AddButton(appPanel, typeof(Settings), simpleText.Settings);
            AddButton(appPanel, typeof(PluginVersion), simpleText.About);
            AddButton(appPanel, typeof(Tutorials.TutorialsCmd), "Tutorials");
            AddButton(appPanel, typeof(Utilities.DebugCommand), "Debug");
        }

        private static void AddButton(RibbonPanel panel, Type command, string text, bool contextCommand = false)
        {
            var data = new PushButtonData(command.Name, text, BelvodorApp.ExecutingAssemblyPath, command.FullName);
            if (contextCommand)
                data.AvailabilityClassName = typeof(BelvodorContextPanelAvailability).FullName;
            panel.AddItem(data);
        }
    }
}
