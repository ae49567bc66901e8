// Example host that does Revit's part and no more: reads LantaNix.addin, loads the add-in, calls OnStartup with the
// stand-in application, prints the ribbon, runs a ribbon command the way Revit does, then calls OnShutdown.
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var manifest = Path.Combine(AppContext.BaseDirectory, "LantaNix.addin");
            string commandName = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--addin" && i + 1 < args.Length) manifest = Path.GetFullPath(args[++i]);
                else commandName = args[i];
            }
            if (!File.Exists(manifest))
            {
                Console.Error.WriteLine($"No add-in manifest at {manifest} (give one with --addin <path>).");
                return 2;
            }

            var addIns = XDocument.Load(manifest).Root.Elements("AddIn").ToList();
            var appEntry = addIns.FirstOrDefault(a => (string)a.Attribute("Type") == "Application");
            if (appEntry == null)
            {
                Console.Error.WriteLine($"{manifest} names no application.");
                return 2;
            }
            var assembly = Load(manifest, (string)appEntry.Element("Assembly"));
            var addInId = Guid.TryParse((string)appEntry.Element("AddInId") ?? (string)appEntry.Element("ClientId"), out var g) ? g : Guid.NewGuid();
            var application = new ControlledApplication();
            var uiControlled = new UIControlledApplication(application, new AddInId(addInId));
            var external = (IExternalApplication)Activator.CreateInstance(assembly.GetType((string)appEntry.Element("FullClassName"), true));

            Console.WriteLine($"OnStartup {external.GetType().FullName}: {Run(() => external.OnStartup(uiControlled))}");
            PrintRibbon(addIns);

            if (commandName != null)
            {
                // Revit runs a command against the open document and its current selection. This
                // host builds a new empty document, so the selection is always empty.
                var uiApp = new UIApplication(new UIDocument(new Document(application.Application)));
                RunCommand(manifest, addIns, commandName, uiApp);
                // Idling is raised just once, after the command, while Revit raises it again and
                // again whenever it is idle.
                uiControlled.RaiseIdling(uiApp);
            }

            Console.WriteLine($"OnShutdown: {Run(() => external.OnShutdown(uiControlled))}");
            return 0;
        }

        /// <summary>
        /// The manifest names the assembly as installed (LantaNix\LantaNix.dll beside the manifest); in a build folder
        /// the assembly sits beside the manifest itself.
        /// </summary>
        private static Assembly Load(string manifest, string assemblyPath)
        {
            var path = assemblyPath.Replace('\\', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(path)) path = Path.Combine(Path.GetDirectoryName(manifest), path);
            if (!File.Exists(path)) path = Path.Combine(Path.GetDirectoryName(manifest), Path.GetFileName(path));
            return Assembly.LoadFrom(path);
        }

        /// <summary>Runs an add-in call; an exception is printed with its type and message, as the add-in's failure.</summary>
        private static string Run(Func<Result> call)
        {
            try
            {
                return call().ToString();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException { InnerException: not null } tie) ex = tie.InnerException;
                Console.WriteLine($"  {ex.GetType().FullName}: {ex.Message}");
                return "exception";
            }
        }

        private static IEnumerable<PushButton> Buttons() => UIControlledApplication.Tabs.Values.SelectMany(p => p).SelectMany(p => p.GetItems()).OfType<PushButton>();

        private static void PrintRibbon(List<XElement> addIns)
        {
            foreach (var (tab, panels) in UIControlledApplication.Tabs)
            {
                Console.WriteLine($"Tab {tab}");
                foreach (var panel in panels)
                {
                    Console.WriteLine($"  Panel {panel.Name}{(panel.Visible ? "" : " (hidden)")}");
                    foreach (var item in panel.GetItems())
                    {
                        if (item is PushButton b) Console.WriteLine($"    {Label(b)}");
                    }
                }
            }
            foreach (var c in addIns.Where(a => (string)a.Attribute("Type") == "Command"))
                Console.WriteLine($"Command {(string)c.Element("Text")} -> {(string)c.Element("FullClassName")}");
        }

        private static string Label(PushButton b) =>
            $"{b.ItemText?.Replace("\n", " ")} -> {b.ClassName}{(b.AvailabilityClassName == null ? "" : " (availability " + b.AvailabilityClassName + ")")}{(b.Enabled ? "" : " (disabled)")}";

        /// <summary>Finds the command by its full or short class name among the ribbon's buttons and the manifest's commands, and runs it as Revit does.</summary>
        private static void RunCommand(string manifest, List<XElement> addIns, string name, UIApplication uiApp)
        {
            bool Matches(string className) => className != null &&
                (className.Equals(name, StringComparison.OrdinalIgnoreCase) || className.Split('.').Last().Equals(name, StringComparison.OrdinalIgnoreCase));
            var button = Buttons().FirstOrDefault(b => Matches(b.ClassName));
            var entry = addIns.FirstOrDefault(a => (string)a.Attribute("Type") == "Command" && Matches((string)a.Element("FullClassName")));
            if (button == null && entry == null)
            {
                Console.WriteLine($"No ribbon button or manifest command runs {name}.");
                return;
            }
            var assembly = button != null ? Load(manifest, button.AssemblyName) : Load(manifest, (string)entry.Element("Assembly"));
            var className = button?.ClassName ?? (string)entry.Element("FullClassName");
            var availability = button?.AvailabilityClassName ?? (string)entry?.Element("AvailabilityClassName");
            Console.WriteLine($"Running {className}");

            if (availability != null)
            {
                bool available = false;
                Run(() =>
                {
                    var checker = (IExternalCommandAvailability)Activator.CreateInstance(assembly.GetType(availability, true));
                    // Revit passes the categories of the current selection. Here the set is always
                    // empty.
                    available = checker.IsCommandAvailable(uiApp, new CategorySet());
                    return Result.Succeeded;
                });
                if (!available)
                {
                    Console.WriteLine($"  {availability} says the command is not available for an empty selection.");
                    return;
                }
            }

            string message = "";
            var result = Run(() =>
            {
                var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(className, true));
                // The element set starts empty and is never read afterwards, whereas Revit
                // highlights the elements that a failing command puts into it.
                return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
            });
            // Revit shows the message only when a command fails. This host prints it after any
            // result.
            Console.WriteLine($"Result: {result}{(string.IsNullOrEmpty(message) ? "" : " - " + message)}");
        }
    }
}
